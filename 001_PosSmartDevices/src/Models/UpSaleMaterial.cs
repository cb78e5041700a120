/*
 * Links a material GUID to a parent GUID as a SQLite row keyed by Guid, with both GUID columns
 * indexed.
 */
using SQLite;
using System;
using Xamarin.Forms;

namespace PosSmartDevices.Models
{
    public class UpSaleMaterial
    {


        [PrimaryKey]
        public Guid Guid { get; set; }
        public int Number { get; set; }
        [Indexed]
        public Guid ParentGuid { get; set; }
        [Indexed]
        public Guid MaterialGuid { get; set; }


    }
}

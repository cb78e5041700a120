/*
 * Holds a print design type record, keyed by Guid, with its number, name and integer design type.
 */
using System;
using SQLite;

namespace PosSmartDevices.Models.PrintDesigns
{
    public class PrintDesignsType
    {
        [PrimaryKey, Column("Guid")]
        public Guid Guid { get; set; }
        public int Number { get; set; }
        public string Name { get; set; }
        public int DesignType { get; set; }
    }
}

/*
 * SQLite row keyed by Guid that links a Barcode string to a MatGuid, with optional MatUnit and
 * IsDefault integers.
 */
using System;
using SQLite;

namespace PosSmartDevices.Models
{
    public class MatExBarcode
    {
        [PrimaryKey]
        public Guid Guid { get; set; }
        public Guid MatGuid { get; set; }
        public int? MatUnit { get; set; }
        public string Barcode { get; set; }
        public int? IsDefault { get; set; }
    }
}

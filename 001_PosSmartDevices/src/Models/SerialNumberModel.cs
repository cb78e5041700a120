/*
 * A serial number row tied to a ticket item, stored in the SerialNumbers table with GUID as its
 * primary key.
 */
using System;

namespace PosSmartDevices.Models
{
    [SQLite.Table("SerialNumbers")]
    public class SerialNumberModel
    {
        [SQLite.PrimaryKey]
        public Guid GUID { get; set; }
        public int Number { get; set; }
        public Guid TicketItemGUID { get; set; }
        public string SN { get; set; }
    }
}

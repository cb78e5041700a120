/*
 * Rows of the "Options" table: Name and Value strings, optionally tied to a station Guid.
 */
using System;
using SQLite;

namespace PosSmartDevices.Models
{
    [Table("Options")]
    public class Options
    {
        public Guid GUID { get; set; }
        public Guid? StationGUID { get; set; }
        public string Name { get; set; }
        public string Value { get; set; }
    }
}

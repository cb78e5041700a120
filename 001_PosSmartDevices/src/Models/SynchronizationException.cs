/*
 * A stored synchronization error row with its patch, option and message. SQLite assigns Number
 * automatically on insert.
 */
namespace PosSmartDevices.Models
{
    public class SynchronizationException
    {
        [SQLite.PrimaryKey, SQLite.AutoIncrement]
        public int Number { get; set; }
        public string Patch { get; set; }
        public string Option { get; set; }
        public string Message { get; set; }
    }
}

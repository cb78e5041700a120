/*
 * A key-value row stored in SQLite, with Key as its unique primary key.
 */
namespace PosSmartDevices.Models
{
    public class Properties
    {
        [SQLite.Unique, SQLite.PrimaryKey]
        public string Key { get; set; }
        public string Value { get; set; }

        public Properties()
        {
        }
    }
}

using PosSmartDevices.Enum;

namespace PosSmartDevices.Models
{
    /// <summary>
    /// Model Class that represents a local table field 
    /// </summary>
    public class LocalTableField
    {
        /// <summary>
        /// Table field that this entry names.
        /// </summary>
        public CustomerTableField Id { get; set; }
        public string Name { get; set; }
    }
}

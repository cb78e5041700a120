/*
 * Holds one item to print: its section type, print and column kinds, alignment, bold flags, and a
 * value carried as text, bytes, a stream, or bytes plus text. Each valued constructor sets
 * ItemType and the matching value fields, leaving the rest at defaults for the caller to fill.
 */
using System.IO;
using PosSmartDevices.Enum;

namespace PosSmartDevices.PageModels.Printing
{
    public class PrintItem
    {
        public PrintSectionItemType ItemType { get; set; }
        public PrintItemType PrintType { get; set; }
        public PrintColumnType ColumnType { get; set; }

        public string ItemValueString { get; set; }
        public byte[] ItemValueByteArray { get; set; }
        public Stream ItemValueStream { get; set; }
        public bool Column1BoldStyle { get; set; }
        public bool Column21BoldStyle { get; set; }
        public PrintItemAlignment Align { get; set; }

        /// <summary>
        /// Leaves every property at its default, so all values must come from object initializers
        /// or later assignments.
        /// </summary>
        public PrintItem()
        {

        }
        public PrintItem(PrintSectionItemType itemType, string itemValue)
        {
            ItemType = itemType;
            ItemValueString = itemValue;
        }
        public PrintItem(PrintSectionItemType itemType, byte[] itemValue)
        {
            ItemType = itemType;
            ItemValueByteArray = itemValue;
        }
        public PrintItem(PrintSectionItemType itemType, Stream itemValue)
        {
            ItemType = itemType;
            ItemValueStream = itemValue;
        }
        public PrintItem(PrintSectionItemType itemType, byte[] itemByteValue, string itemStringValue)
        {
            ItemType = itemType;
            ItemValueByteArray = itemByteValue;
            ItemValueString = itemStringValue;
        }

    }
}

/*
 * A field entry holding a numeric Id and a Name.
 */
namespace PosSmartDevices.Models
{
    public class TableField
    {
        public double Id { get; set; }
        public string Name { get; set; }
    }
}

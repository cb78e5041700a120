/*
 * Holds one entry of the customer menu: which item it is, its shown text and whether it is
 * enabled.
 */
using PosSmartDevices.Controls;
using PosSmartDevices.Enum;

namespace PosSmartDevices.PageModels.Customers
{
    public class CustomerItemPageModel : ViewCellViewModel
    {
        public CustomerMenuItem MenuItem { get; set; }

        public string MenuName { get; set; }

        public bool IsEnabled { get; set; }
    }
}

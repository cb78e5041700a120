/*
 * Holds a ticket menu item and its menu name as settable properties; the constructor does nothing.
 */
using PosSmartDevices.Common;
using PosSmartDevices.Enum;

namespace PosSmartDevices.PageModels
{
    public class ExtraInfoItemPageModel : BindableBase
    {

        public TicketMenuItem MenuItems { get; set; }
        public string MenuName { get;set; }

        public ExtraInfoItemPageModel()
        {                       
        }
    }
}

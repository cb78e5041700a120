/*
 * A page view model with no members beyond an empty constructor.
 */
using PosSmartDevices.PageModels.Base;

namespace PosSmartDevices.PageModels
{
    public class ShiftTicketsPageViewModel : ViewModelBase
    {
        public ShiftTicketsPageViewModel()
        {
        }
    }
}

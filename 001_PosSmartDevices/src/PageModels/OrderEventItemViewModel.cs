/*
 * Bindable title and value row for an order-event list. It gets a white background at
 * construction, and both texts raise change notifications.
 */
using PosSmartDevices.Controls;
using Xamarin.Forms;

namespace PosSmartDevices.PageModels
{
    public class OrderEventItemViewModel : ViewCellViewModel
    {
        private string _title;
        private string _value;
        public OrderEventItemViewModel()
        {
            BackgroundColor = Color.White;
        }
        public string Title
        {
            get => _title;
            set { SetProperty(ref _title, value); }
        }

        public string Value
        {
            get => _value;
            set { SetProperty(ref _value, value); }
        }

    }
}

/*
 * Shows a popup for customizing customer address info, sized relative to the available space. Save
 * asks the view model, which was built with the caller's onSave callback, to store the info and
 * then closes the popup. Cancel closes it without saving.
 */
using PosSmartDevices.PageModels.Customers;
using PosSmartDevices.Pages.Base;
using Rg.Plugins.Popup.Extensions;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PosSmartDevices.Pages.Customer
{
    public partial class CustomerAddressCustomizePage : PopupPageBase
    {
        public CustomerAddressCustomizeViewModel ViewModel;
        private double _width;
        private double _height;

        public CustomerAddressCustomizePage(Action onSave)
        {
            InitializeComponent();
            ViewModel = new CustomerAddressCustomizeViewModel(onSave);
            BindingContext = ViewModel;
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            // OnSizeAllocated can fire repeatedly with the same size, so the grid is only resized
            // when the width or height actually changes.
            if (_width != width || _height != height)
            {
                _width = width;
                _height = height;
                CalculatePageSize();
            }
        }

        private void CalculatePageSize()
        {
            // The grid takes 30% of the width and 80% of the height, truncated to whole units. For
            // example, 1280x800 gives 384x640.
            MainGrid.WidthRequest = (int)(_width * 30 / 100);
            MainGrid.HeightRequest = (int)(_height * 80 / 100);
        }

        private async void OnSaveButtonClicked(object sender, EventArgs e)
        {
            ViewModel.SaveCustomizeInfo();
            await Navigation.PopPopupAsync();
        }

        private async void OnCancelButtonClicked(object sender, EventArgs e)
        {
            await Navigation.PopPopupAsync();      
        }        
    }
}

/*
 * Shows a message in a modal popup whose grid is sized as a share of the available space. Tapping
 * the background does not close it. The close button pops the top popup.
 */
using PosSmartDevices.PageModels;
using PosSmartDevices.Pages.Base;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
namespace PosSmartDevices.Pages
{
    public partial class AlertPage : PopupPageBase
    {
        double _width = 0;
        double _height = 0;
        AlertPageViewModel _viewModel;
        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            // OnSizeAllocated can run many times; the size is only recomputed when width or height
            // changes.
            if (_width != width || _height != height)
            {
                _width = width;
                _height = height;

                //Calculate content page size
                CalculatePageSize();
            }
        }

        private void CalculatePageSize()
        {
            // For example, a width of 1000 gives 400 on iOS and 300 elsewhere; a height of 800
            // gives 160.
            MainGrid.WidthRequest = (int)((_width * (Device.RuntimePlatform == Device.iOS ? 40 : 30)) / 100);
            MainGrid.HeightRequest = (int)((_height * (20)) / 100);
        }
        public AlertPage(string msg)
        {
            InitializeComponent();
            BindingContext = _viewModel = new AlertPageViewModel(msg);
        }

        /// <summary>
        /// Returning false keeps the popup open when the background is tapped.
        /// </summary>
        protected override bool OnBackgroundClicked()
        {
            return false;
        }

        async void OnCloseButtonClicked(object sender, EventArgs e)
        {
            // This pops whichever popup is on top of the shared stack.
            await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopAsync(true);
        }

    }
}

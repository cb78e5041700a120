using System;
using Syncfusion.XForms.ComboBox;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using PosSmartDevices.Common;
using PosSmartDevices.Interfaces;
using PosSmartDevices.PageModels.SettingViewModels;
using PosSmartDevices.Pages.Base;
using PosSmartDevices.Resources;
using PosSmartDevices.Services;

namespace PosSmartDevices.Pages.SettingViews
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DeviceRegistration : ContentPageBase
	{
        /// <summary>
        /// Data Bindig Source of  <seealso cref="SettingViewModels.DeviceInfoViewModel"/>
        /// </summary>
        public DeviceInfoViewModel ViewModel { get; set; }

        /// <summary>
        /// Initializes a new instance of the class.
        /// </summary>
        public DeviceRegistration ()
		{
			InitializeComponent ();

            // Padding is set only for UWP and Android; other platforms keep just the XAML margin.
            if (Device.RuntimePlatform == Device.UWP)
                this.DeviceRegistrationWindow.Padding = new Thickness(40, 80, 0, 0);
            else if (Device.RuntimePlatform == Device.Android)
                this.DeviceRegistrationWindow.Padding = new Thickness(0, 40, 0, 0);

            // The view model is the page's binding context, and its error and success events are
            // shown to staff as alerts.
            this.BindingContext = ViewModel = new DeviceInfoViewModel();
            ViewModel.ErrorMessageEvent += ErrorMessageEventHandler;
            ViewModel.SuccessMessageEvent += SucessMessageEventHandler;
        }

        /// <summary>
        /// Appear While Showing the UI
        /// </summary>
        ///
        protected override async void OnAppearing()
        {
            // This runs on every appearance, so the plan list is reloaded each time the page is
            // shown, not only on first display.
            bool isLoaded = await LoadProductPlanList();
        }

        /// <summary>
        /// Event Fired on Refreash the <see cref="ProductPlan"/>
        /// </summary>
        /// <param name="sender">object sender</param>
        /// <param name="args">Even Args<see cref="EventArgs"/></param>
        private async void OnRefreshProductPlanList(object sender, EventArgs args)
        {
            bool isLoaded = await LoadProductPlanList();
        }

         /// <summary>
        /// Loding The Product Plan Data
        /// </summary>
        /// <returns></returns>
        /// 
        private async Task<bool> LoadProductPlanList()
        {
            bool isLoaded = await ViewModel.LoadData();

            try
            {
                // The combo box is rebound only when the load reports success, so a failed load
                // leaves the previously shown plans in place.
                if (isLoaded)
                    this.productPlanComboBox.DataSource = ViewModel.ProductPlanData;
            }
            catch (Exception ex)
            {
                string msg = ex.Message;
            }
            return isLoaded;
        }

        /// <summary>
        /// Event Fired on Switching The <see cref="ProductPlan"/>
        /// </summary>
        /// <param name="e">Event Args <see cref="SelectionChangedEventHandler"/></param>
        private void OnProductPlanChangeHandler(object sender, Syncfusion.XForms.ComboBox.SelectionChangedEventArgs e)
        {
            if (e != null && e.Value != null)
            {
                object selectedProductPlan = e.Value;
                // Only a ProductPlan updates the device info, and its id, code and name are copied
                // together so the three fields always describe the same plan.
                if (selectedProductPlan is ProductPlan)
                {
                    ProductPlan updatePlan = (ProductPlan)selectedProductPlan;
                    ViewModel.CurrentDeviceInfo.ProductPlanId = updatePlan.ProductPlanId;
                    ViewModel.CurrentDeviceInfo.ProductPlanCode = updatePlan.ProductPlanCode;
                    ViewModel.CurrentDeviceInfo.ProductPlanName = updatePlan.ProductPlanName;
                }
            }
        }

        /// <summary>
        /// Method Defines the Behavior for Error Message
        /// </summary>
        /// <param name="message"><see cref="string"/></param>
        private void ErrorMessageEventHandler(string message)
        {
            AlertManager.DisplayAlert(AppResources.Error, message, AppResources.Ok);
        }

        /// <summary>
        /// Method Defines the Behavior for Sucess Message
        /// </summary>
        /// <param name="title">Title <see cref="string"/></param>
        /// <param name="message"><see cref="string"/></param>
        ///
        private void SucessMessageEventHandler(string title,string message)
        {
            // The alert title always comes from the Success resource.
            AlertManager.DisplayAlert(AppResources.Success, message, AppResources.Ok);
        }

        /// <summary>
        /// Event Fired on Closing the Application
        /// </summary>
        /// <param name="sender">Control Instance</param>
        /// <param name="e">Event Arguement<see cref="EventArgs"/></param>
        protected void OnCloseClicked(object sender, EventArgs e)
        {
            var closedListner = DependencyService.Get<ICloseApplication>();
            // When no platform implementation is registered, closing does nothing and the page
            // stays open.
            if (closedListner != null)
                closedListner.Close();
        }

        /// <summary>
        /// Event Raised on Disappearing the Page
        /// </summary>
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Each check guards one step: the list may be null, empty, or hold something other
            // than a TapGestureRecognizer at index 0.
            if (deleteAll.GestureRecognizers != null && deleteAll.GestureRecognizers.Count > 0 && deleteAll.GestureRecognizers[0] != null)
            {
                if (deleteAll.GestureRecognizers[0] as TapGestureRecognizer != null)
                {
                    ((TapGestureRecognizer)deleteAll.GestureRecognizers[0]).Tapped -= OnRefreshProductPlanList;
                    // The handler is detached before the list is cleared, and afterwards the
                    // refresh image has no tap recognizer on this page instance.
                    deleteAll.GestureRecognizers.Clear();
                }
            }
        }
    }
}

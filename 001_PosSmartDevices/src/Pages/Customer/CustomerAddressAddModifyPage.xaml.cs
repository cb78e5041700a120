/*
 * Modal page for adding or editing a customer address. The constructor sets the combobox display
 * paths and builds a view model over the customer's address list, passing the optional existing
 * address and the callback. It then binds the view model and relays its connection and error
 * events to the base page's alerts. Cancel closes the modal, and on disappearing the page
 * unsubscribes, disposes the view model and disposes itself.
 */
using System;
using System.Collections.ObjectModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Runtime.InteropServices;
using Syncfusion.SfChart.XForms;
using PosSmartDevices.Pages.Base;
using PosSmartDevices.PageModels.Customers;
using PosSmartDevices.Models.AddressModels;

namespace PosSmartDevices.Pages.Customer
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CustomerAddressAddModifyPage : ContentPageBase
    {
        /// <summary>
        /// Cleared after disposal in OnDisappearing, so it is null once the page has disappeared.
        /// </summary>
        private CustomerAddressAddModifyViewModel ViewModel;

        public CustomerAddressAddModifyPage( 
            [Optional] Guid CustomerGuid, 
            string CustomerLocalizedName,
            ObservableCollection<CustomerAddressModel> addresses, 
            CustomerAddressModel customerAddress = null,
            Action<CustomerAddressModel> LastAddedAddress = null
            )
        {
            InitializeComponent();

			// Must follow InitializeComponent, since it sets properties on combobox controls
			// created there.
			IntializeComboboxes();

			if (customerAddress == null)
            {
                ViewModel = new CustomerAddressAddModifyViewModel(CustomerGuid, CustomerLocalizedName, addresses, LastAddedAddress, null);
                BindingContext = ViewModel;
            }
            else
            {
                ViewModel = new CustomerAddressAddModifyViewModel(CustomerGuid, CustomerLocalizedName, addresses, LastAddedAddress, customerAddress);
                BindingContext = ViewModel;
            }

            // These subscriptions are removed in OnDisappearing, so the view model stops holding
            // references to this page.
            ViewModel.NoInternetConnectionEvent += NoInternetConnectionEventHandler;
            ViewModel.ErrorMessageEvent += ErrorMessageEventHandler;
        }

		private void IntializeComboboxes()
		{
			// On UWP the display member paths are left unset here.
			if (Device.RuntimePlatform != Device.UWP)
			{
				CountryComboBox.DisplayMemberPath = "LocalizedName";
				CityComboBox.DisplayMemberPath = "LocalizedName";
				AreaComboBox.DisplayMemberPath = "LocalizedName";
			}
		}

		private void NoInternetConnectionEventHandler()
        {
            ShowNoInternetConnectionAlert();
        }
        private void ErrorMessageEventHandler(string message)
        {
            ShowErrorMessage(message);
        }

        #region Events
        private void OnCancelButtonClicked(object sender, EventArgs e)
		{
			// The returned task is not awaited, so the handler returns before the pop completes.
			App.Navigator.Navigation.PopModalAsync();
		}
		#endregion

		protected override void OnDisappearing()
		{
			base.OnDisappearing();
			// After the first teardown the field is null, so later OnDisappearing calls skip the
			// unsubscribe and the disposal.
			if (ViewModel != null)
			{
				ViewModel.NoInternetConnectionEvent -= NoInternetConnectionEventHandler;
				ViewModel.ErrorMessageEvent -= ErrorMessageEventHandler;
				ViewModel.Dispose();
				ViewModel = null;
				Dispose();
			}
		}
	}
}

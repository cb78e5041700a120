/*
 * Runs a modal page that adds a new customer or edits an existing one, reloaded from the customers
 * service by GUID. The constructor gives one customer object to every sub-view as its binding
 * context and routes the address view's refresh events into that customer. Saving checks
 * connectivity first, then maps the save result to an error message or, on success, stores the
 * customer and its addresses, raises SaveCustomer and closes the modal. Both save and cancel set
 * Dispose before popping, so OnDisappearing releases the address view only when the page is really
 * closing.
 */
using Acr.UserDialogs;
using static PosSmartDevices.Data.SqlLiteDataRepository;
using PosSmartDevices.Enum;
using PosSmartDevices.Models;
using PosSmartDevices.Models.AddressModels;
using PosSmartDevices.PageModels.Customers;
using PosSmartDevices.Pages.Base;
using PosSmartDevices.Resources;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PosSmartDevices.Pages.Customer
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddCustomerPage : ContentPageBase
    {
        #region Fields
        private AddCustomerPageViewModel ViewModel;
        /// <summary>
        /// Raised once per successful save with the customer's GUID and localized name; the empty
        /// default delegate lets it be invoked without a null check.
        /// </summary>
        public event Action<Guid, string> SaveCustomer = delegate { };
        /// <summary>
        /// Set to true only when the constructor receives a customer; it is passed to the view
        /// model and to Save, and it picks the wording of the success message.
        /// </summary>
        private bool IsEditMode = false;
        //We need this to dispose the view model, when the page has been deleted.
        private bool Dispose = false;
        /// <summary>
        /// Receives the address view's last added address after a save attempt that gets past the
        /// connectivity check, or null on cancel.
        /// </summary>
        public event Action<CustomerAddressModel> _onDone = delegate { };
        #endregion

        #region Constructors

        public AddCustomerPage(CustomerViewModel customer = null)
        {
            InitializeComponent();

            if (customer != null)
            {
                // Edit mode reloads the stored customer by GUID instead of binding the passed-in
                // instance directly.
                var cus = CustomersService.GetCustomer(customer.GUID);
                IsEditMode = true;
                ViewModel = new AddCustomerPageViewModel(new CustomerViewModel(cus, true), IsEditMode);
                this.BindingContext = ViewModel;

            }
            else
            {
                // Add mode wraps a null customer, so the view model starts from an empty record.
                ViewModel = new AddCustomerPageViewModel(new CustomerViewModel(null, true), IsEditMode);
                this.BindingContext = ViewModel;
            }

            //Setting the binding context of the main customer view.
            this.mainCustomerView.BindingContext
                                = this.generalInfoView.BindingContext
                                = this.personalInfoView.BindingContext
                                = this.addressInfoView.BindingContext
                                = this.contactInfoView.BindingContext
                                = ViewModel.Customer;

            // Passes the customer's identity, addresses and default address to the address view,
            // so that view can work on this customer without reading the binding context.
            this.addressInfoView.CustomerGuid = ViewModel.Customer.GUID;
            this.addressInfoView.CustomerLocalizedName = ViewModel.Customer.CustomerNameText;
            this.addressInfoView.CustomerAddresses = ViewModel.Customer.CustomerAddresses;
            this.addressInfoView.DefaultAddressGUID = ViewModel.Customer.DefaultAddressGUID;

            // These four handlers forward address view changes into the customer; OnDisappearing
            // removes them once the page closes.
            this.addressInfoView.RefreshAddressesGridColumn += AddressInfoView_RefreshAddressesGridColumn;
            this.addressInfoView.RefreshCustomerDefaultAddressGuid += AddressInfoView_RefreshCustomerDefaultAddressGuid;
            this.addressInfoView.RefreshSetAsDefaultButton += AddressInfoView_RefreshSetAsDefaultAddressButton;
            this.addressInfoView.RefreshEditButton += AddressInfoView_RefreshEditAddressButton;
        }


        private void AddressInfoView_RefreshAddressesGridColumn(CustomerAddressCustomizeModel customerAddressCustomizeInfo)
        {
            this.ViewModel.Customer.RefreshCustomerAddressesGridColumn(customerAddressCustomizeInfo);
        }
        private void AddressInfoView_RefreshCustomerDefaultAddressGuid(Guid? defaultAddressGUID)
        {
            this.ViewModel.Customer.RefreshDefaultAddressGUID(defaultAddressGUID);
        }
        private void AddressInfoView_RefreshSetAsDefaultAddressButton(bool isEnabled)
        {
            this.ViewModel.Customer.IsSetAsDefaultButtonEnabled(isEnabled);
        }
        private void AddressInfoView_RefreshEditAddressButton(bool isEnabled)
        {
            this.ViewModel.Customer.IsEditAddressButtonEanbled(isEnabled);
        }
        #endregion

        #region Methods
        /// <summary>
        /// This is an async void event handler, so exceptions from the awaited calls are not
        /// returned to any caller.
        /// </summary>
        private async void SaveButton_Clicked(object sender, EventArgs e)
        {
            //Disable save button to prevent multiple clicking.
            this.ViewModel.IsSaveButtonEnabled = false;

            // With no connection the button is re-enabled and the method returns before Save is
            // called, so nothing is persisted.
            if (!await this.ViewModel.IsInternetConnected())
            {
                this.ShowNoInternetConnectionAlert();

                this.ViewModel.IsSaveButtonEnabled = true;
                return;
            }

            // Every result except Success shows a message and leaves the page open, so the user
            // can correct the input and save again.
            var saveResult = await this.ViewModel.Save(this.IsEditMode);

            switch (saveResult)
            {
                case AddCustomerResult.MissingName:
                    ShowErrorMessage(AppResources.EnterCustomerName);
                    break;
                case AddCustomerResult.CustomerDoesNotHaveAnyAddress:
                    ShowErrorMessage(AppResources.CustomerDoesNotHaveAnyAddress);
                    break;
                case AddCustomerResult.AlreadyExists:
                    ShowErrorMessage(AppResources.CustomerNameAlreadyExists);
                    break;
                case AddCustomerResult.Error:
                    ShowErrorMessage(AppResources.Error);
                    break;
                case AddCustomerResult.StationDebitAccIsMain:
                    ShowErrorMessage(AppResources.StationDebitAccIsMain);
                    break;
                case AddCustomerResult.StationDebitAccIsSub:
                    ShowErrorMessage(AppResources.StationDebitAccIsSub);
                    break;
                case AddCustomerResult.Success:
                    // Order on success: the local customer insert, the local address save, the
                    // SaveCustomer event, then the async address save, all before the page is
                    // popped.
                    await ViewModel.InsertNewCustomerInSqlLite();
                    this.ViewModel.SaveCustomerAddressesInSqlLite();
                    SaveCustomer(this.ViewModel.Customer.GUID, this.ViewModel.Customer.LocalizedName);
                    await ViewModel.SaveCustomerAddressesAsync();
                    //We dispose the view model and the page, when we pop the page from the navigation stack.
                    Dispose = true;
                    await App.Navigator.Navigation.PopModalAsync();
                    // Runs after the modal has been popped, so the message appears over the page
                    // underneath.
                    this.HandleSuccessMessage();
                    break;
            }

            //Enable the button back.
            this.ViewModel.IsSaveButtonEnabled = true;
            _onDone(this.addressInfoView.LastAddedCustomerAddress);
            
        }

        private void HandleSuccessMessage()
        {
            // For example, a page opened with an existing customer shows EditCustomerSuccess under
            // the EditCustomer title, and a new customer gets the Add texts.
            var message = IsEditMode ? AppResources.EditCustomerSuccess : AppResources.AddCustomerSuccess;
            var messageTitle = IsEditMode ? AppResources.EditCustomer : AppResources.AddCustomer;

            ShowSuccessMessage(message, messageTitle);
        }

        private void CancelButton_Clicked(object sender, EventArgs e)
        {
            //We dispose the view model and the page, when we pop the page from the navigation stack.
            Dispose = true;
            // The pop is not awaited, so _onDone(null) runs before the page has finished closing.
            App.Navigator.Navigation.PopModalAsync();
            _onDone(null);
        }

        private void DisableGesture()
        {
            // MainPage can be null, and it can be a page other than RootPage; in both cases the
            // gesture is left unchanged.
            if (Xamarin.Forms.Application.Current.MainPage == null)
                return;

            var rootPage = Xamarin.Forms.Application.Current.MainPage as RootPage;

            if (rootPage != null)
                rootPage.IsGestureEnabled = false;
        }

        #endregion
        #region Life Cycle Methods

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Turning off the root page's gesture while this modal is visible stops that gesture
            // from acting on the root page behind it.
            DisableGesture();
        }
        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            //Dispose the address view and detach its handlers once the page has been closed.
            if (this.addressInfoView != null && this.Dispose)
            {
                // Skipped while Dispose is false, so the view survives when the page only
                // disappears temporarily, for example under another pushed page.
                this.addressInfoView.Dispose(this.Dispose);

                this.addressInfoView.RefreshAddressesGridColumn -= AddressInfoView_RefreshAddressesGridColumn;
                this.addressInfoView.RefreshCustomerDefaultAddressGuid -= AddressInfoView_RefreshCustomerDefaultAddressGuid;
                this.addressInfoView.RefreshSetAsDefaultButton -= AddressInfoView_RefreshSetAsDefaultAddressButton;
                this.addressInfoView.RefreshEditButton -= AddressInfoView_RefreshEditAddressButton;
            }
        }
        #endregion Life Cycle Methods
    }
}

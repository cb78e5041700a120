/*
 * Popup that lists customers and reports the chosen customer's GUID and localized name through the
 * callback passed at construction. Initialize wires up the view model, search term and callback,
 * and OnAppearing loads the data before applying the search term. OK runs a GCC tax-location check
 * and, when not choosing for a ticket, a blacklist lookup before it invokes the callback and
 * closes. The New and Edit buttons check connectivity, disable the view model, pop the top popup
 * and push AddCustomerPage modally. That page's save goes to the same callback, and its close
 * re-enables the view model.
 */
using System;
using PosSmartDevices.Controls;
using PosSmartDevices.Data;
using PosSmartDevices.Enum;
using PosSmartDevices.Extenstions;
using PosSmartDevices.Pages.Base;
using PosSmartDevices.Utilities;
using Syncfusion.ListView.XForms;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Services;
using PosSmartDevices.Resources;
using PosSmartDevices.PageModels.Customers;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PosSmartDevices.Pages.Customer
{
    public partial class CustomersPage : PopupPageBase
    {
        public CustomerListPageViewModel ViewModel { get; set; }
        private bool _forTicket;
        private string _CustomerName;

        public CustomersPage(string customerName, Action<System.Guid,string> customerSelected, FirstItemInList firstItem = FirstItemInList.None, bool forTicket = true, int allowedActions = 6)
        {
            InitializeComponent();

            Initialize(customerName, customerSelected, forTicket, firstItem, allowedActions);
        }

        /// <summary>
        /// Starts as an empty delegate so Invoke has a target before Initialize runs. Initialize
        /// assigns the field outright, so only the latest callback is kept.
        /// </summary>
        private event Action<System.Guid,string> CustomerSelected = delegate { };

        private async void NewCustomerButton_Clicked(object sender, EventArgs e)
        {
            if (!await ViewModel.IsConnectionAvailable())
            {
                ShowNoInternetConnectionAlert();
                return;
            }

            // A false result ends the handler without any alert from this page.
            if (!await ViewModel.CanAddNewCustomer())
                return;

            AddCustomerPage addCustomerPage = new AddCustomerPage(null);
            addCustomerPage.SaveCustomer += AddCustomerPage_SaveCustomer;
            addCustomerPage.OnClose += OnAddCustomerPageClosed;
            // The view model stays disabled while the add page is open, and
            // OnAddCustomerPageClosed re-enables it.
            ViewModel.SetEnableMode(false);
            // The top popup is popped before the modal page is pushed.
            await PopupNavigation.Instance.PopAsync();
            await App.Navigator.Navigation.PushModalAsync(addCustomerPage);
        }

        private async void AddressesButton_Clicked(object sender, EventArgs e)
        {
            if (!await ViewModel.IsConnectionAvailable())
            {
                ShowNoInternetConnectionAlert();
                return;
            }
        }

        
        private async void EditCustomerButton_Clicked(object sender, EventArgs e)
        {
            if (!await ViewModel.IsConnectionAvailable())
            {
                ShowNoInternetConnectionAlert();
                return;
            }

            // Same flow as adding, but the page receives the selected customer, and
            // CanAddNewCustomer is not consulted.
            AddCustomerPage addCustomerPage = new AddCustomerPage(ViewModel.SelectedCustomer);
            addCustomerPage.SaveCustomer += AddCustomerPage_SaveCustomer;
            addCustomerPage.OnClose += OnAddCustomerPageClosed;
            ViewModel.SetEnableMode(false);
            await PopupNavigation.Instance.PopAsync();
            await App.Navigator.Navigation.PushModalAsync(addCustomerPage);
        }

        private void AddCustomerPage_SaveCustomer(System.Guid customerGuid, string customerName)
        {
            // A save in the add/edit page reports straight to the caller without the checks that
            // OkButton_Clicked runs.
            CustomerSelected.Invoke(customerGuid,customerName);
        }

        private void OnAddCustomerPageClosed()
        {
            ViewModel.SetEnableMode(true);
        }        
        
        private async void OkButton_Clicked(object sender, EventArgs e)
        {
            if (ViewModel.SelectedCustomer == null)
                return;

            // The synchronous tax check runs before the blacklist check, which calls the customers
            // service. If either fails, the popup stays open.
            if (!CheckGCCTax())
                return;

            if (!await CheckIfCustomerInOrdersBlackList())
                return;

            CustomerSelected.Invoke(ViewModel.SelectedCustomer.GUID, ViewModel.SelectedCustomer.LocalizedName);
            await Navigation.PopPopupAsync();
        }

        /// <summary>
        /// Returns true when the selected row has no GUID, when the current POS card has GCC tax
        /// disabled, or when the customer has a GCC location. Only a tax-enabled customer with no
        /// location gets an error and false.
        /// </summary>
        private bool CheckGCCTax()
        {
            if (ViewModel.SelectedCustomer.GUID.IsNullOrEmpty()) // item isn't selected
                return true;
            else if(!InMemoryDataRepository.GetInMemoryDataRepository().CurrentPosCard.IsGCCTaxSystemEnable) //disable tax
                return true;
            else if(ViewModel.SelectedCustomer.Customer.GCCLocationGUID.IsNullOrEmpty())
            {
                ShowErrorMessage(AppResources.CustomerGCCTaxLocationNotAssigned);
                return false;
            }

            return true;
        }

        private async System.Threading.Tasks.Task<bool> CheckIfCustomerInOrdersBlackList()
        {
            // The blacklist check applies only when forTicket is false. forTicket defaults to
            // true, so callers must pass false to enable it.
            if (_forTicket)
                return true;
            
            // A non-empty reason means the customer is blacklisted. The error then shows the
            // reason on a new line after the Because text.
            string Reason = await DataRepository.CustomersService.IsThereReasonExistInBlacklist(ViewModel.SelectedCustomer.GUID);

            if (!string.IsNullOrEmpty(Reason))
            {
                ShowErrorMessage(AppResources.CustomerInBlacklist +
                    System.Environment.NewLine +
                    AppResources.Because + Reason);
                return false;
            }
            return true;
        }
        
        private void BackButton_Clicked(object sender, EventArgs e)
        {
            Navigation.PopPopupAsync();
        }

        #region ListView

        private void OnItemTapped(object sender, Syncfusion.ListView.XForms.ItemTappedEventArgs e)
        {

            // Every row's highlight is cleared first and only the tapped row is highlighted. If
            // the tapped item is not a CustomerViewModel, all rows stay reset.
            foreach (CustomerViewModel item in ViewModel.Customers)
                item.Reset();

            CustomerViewModel customer = e.ItemData as CustomerViewModel;
            if (customer == null)
                return;
            customer.BackgroundColor = ApplicationResourceDictionary.SelectedListItemBackgroundColor;
            customer.TextColor = customer.SecondaryTextColor = ApplicationResourceDictionary.SelectedListItemTextColor;

        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            await ViewModel.LoadData();
            // The search term is set once LoadData has completed.
            ViewModel.SetSearchTerm(_CustomerName);
            // From this point on iOS, size allocation is skipped (see OnSizeAllocated).
            AllocateSize = true;

        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Clears highlighting so a reopened popup shows no row as selected.
            foreach (CustomerViewModel customerViewModel in ViewModel.Customers)
            {
                customerViewModel.Reset();
            }
        }

        private bool AllocateSize = false;
        protected override void OnSizeAllocated(double width, double height)
        {

            // On iOS, after the page has appeared, the base size allocation is skipped and the
            // current layout is kept. Other platforms always call the base.
            if (Device.RuntimePlatform  == "iOS" && AllocateSize == true)
            {
            }
            else
                base.OnSizeAllocated(width, height);
        }

        #endregion

        internal void Initialize(string customerName, Action<System.Guid,string> customerSelected, bool forTicket, FirstItemInList firstItem = FirstItemInList.None, int allowedActions = 6)
        {
            // A name equal to the Customer resource text is treated as no name, which gives an
            // empty search term.
            if (customerName == AppResources.Customer)
                customerName = string.Empty;

            // The view model is created only when there is no binding context yet. On later calls
            // the existing view model keeps its allowedActions, and only FirstItem is updated.
            if (BindingContext == null)
                BindingContext =
                    ViewModel = new CustomerListPageViewModel(firstItem, allowedActions);

            ViewModel.ErrorMessageEvent += ShowErrorMessage;
            ViewModel.FirstItem = firstItem;
            _CustomerName = customerName;
            // Clears any list selection left from a previous use.
            customerListView.SelectedItem = null;
            CustomerSelected = customerSelected;
            _forTicket = forTicket;
        }
    }
}

/*
 * Shows a customer's addresses in a Syncfusion data grid and drives the add, modify,
 * set-as-default and column-customize actions for them. Tapping a row stores the selected address
 * and its index, then raises events that enable the edit button and enable or disable the
 * set-as-default button. The host must fill CustomerGuid, CustomerLocalizedName, CustomerAddresses
 * and DefaultAddressGUID before these handlers run, because they are passed to pages or compared
 * against. Results leave the view only through the four Action events.
 */
using PosSmartDevices.Models.AddressModels;
using PosSmartDevices.Utilities;
using PosSmartDevices.Utilities.Syncfusion.Styles;
using Rg.Plugins.Popup.Extensions;
using Syncfusion.SfDataGrid.XForms;
using System;
using System.Collections.ObjectModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace PosSmartDevices.Pages.Customer.AddCustomerViews {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddressCustomerInfoView : ContentView {

        #region Prop

        /// <summary>
        /// Each event starts with an empty delegate, so Invoke works even when nothing has
        /// subscribed.
        /// </summary>
        public event Action<CustomerAddressCustomizeModel> RefreshAddressesGridColumn = delegate { };
        public event Action<Guid?> RefreshCustomerDefaultAddressGuid = delegate { };
        public event Action<bool> RefreshSetAsDefaultButton = delegate { };
        public event Action<bool> RefreshEditButton = delegate { };

        public CustomerAddressModel SelectedCustomerAddress;
        public CustomerAddressModel LastAddedCustomerAddress;

        public Guid CustomerGuid;
        public Guid? DefaultAddressGUID;
        public int SelectedCustomerAddressIndex = 0;
        public string CustomerLocalizedName;

        public ObservableCollection<CustomerAddressModel> CustomerAddresses;
        public CustomerAddressCustomizeModel CustomerAddressCustomizeInfo;
        #endregion

        #region Constructor

        public AddressCustomerInfoView() {
            InitializeComponent();
            InitializeGridStyle();
        }
        #endregion

        #region Function

        private void InitializeGridStyle() {
            CustomerAddressInfoGrid.GridStyle = new CustomGridStyle {
                LinesVisibility = GridLinesVisibility.Both,
                HeaderForegroundColor = ApplicationResourceDictionary.DarkBlue,
                HeaderBackgroundColor = ApplicationResourceDictionary.LightGray
            };
        }

        private void CustomerAddressInfoGrid_GridTapped(object sender, GridTappedEventArgs e) {
            SelectedCustomerAddress = (CustomerAddressModel)e.RowData;

            // A tap that yields no row data leaves the index and the buttons unchanged.
            if (SelectedCustomerAddress == null)
                return;


            // Assumes the header is grid row 0, so tapping the first data row (RowIndex 1) gives
            // index 0 into CustomerAddresses.
            SelectedCustomerAddressIndex = e.RowColumnIndex.RowIndex - 1;
            RefreshEditButton.Invoke(true);



            // When DefaultAddressGUID is null the comparison is false, so any tapped row enables
            // set-as-default.
            if (DefaultAddressGUID == SelectedCustomerAddress.Guid) {
                RefreshSetAsDefaultButton.Invoke(false);
            }
            else
                RefreshSetAsDefaultButton.Invoke(true);


        }

        private void NewButton_Clicked(object sender, EventArgs e) {
            // Passing null for the address opens the page with no existing address, and
            // LastAddedAddress is handed over as a callback that stores the address the page
            // reports.
            CustomerAddressAddModifyPage page = new CustomerAddressAddModifyPage(CustomerGuid, CustomerLocalizedName, CustomerAddresses, customerAddress: null, LastAddedAddress);
            App.Navigator.Navigation.PushModalAsync(page);
        }

        private void ModifyButton_Clicked(object sender, EventArgs e) {
            if (SelectedCustomerAddress == null || SelectedCustomerAddressIndex < 0)
                return;

            // The address is read again from CustomerAddresses by the stored index, and the page
            // gets the result of Clone rather than the list entry.
            SelectedCustomerAddress = CustomerAddresses[SelectedCustomerAddressIndex].Clone();
            CustomerAddressAddModifyPage page = new CustomerAddressAddModifyPage(CustomerGuid, CustomerLocalizedName, CustomerAddresses, SelectedCustomerAddress, LastAddedAddress: null);
            App.Navigator.Navigation.PushModalAsync(page);
        }

        private void SetAsDefaultButton_Clicked(object sender, EventArgs e) {
            // Does nothing when no row is selected or the selected row is already the default.
            if (SelectedCustomerAddress == null || DefaultAddressGUID == SelectedCustomerAddress.Guid)
                return;

            DefaultAddressGUID = SelectedCustomerAddress.Guid;
            OnSetAsDefaulClicked(DefaultAddressGUID);
        }

        private void CustomizeButton_Clicked(object sender, EventArgs e) {
            CustomerAddressCustomizePage page = new CustomerAddressCustomizePage(OnSaveCustomerAddressCustomizePage);
            // Keeps the page's customize object so that OnSaveCustomerAddressCustomizePage later
            // raises the event with this same reference.
            CustomerAddressCustomizeInfo = page.ViewModel.CustomerAddressCustomizeInfo;
            Navigation.PushPopupAsync(page);
        }

        private void OnSaveCustomerAddressCustomizePage() {
            RefreshAddressesGridColumn.Invoke(CustomerAddressCustomizeInfo);
        }

        private void OnSetAsDefaulClicked(Guid? defaultAddressGUID) {
            RefreshCustomerDefaultAddressGuid.Invoke(defaultAddressGUID);
            // After a default is set, the button is turned off, matching what a tap on the default
            // row shows.
            RefreshSetAsDefaultButton.Invoke(false);
        }

        private void LastAddedAddress(CustomerAddressModel lastAddedAddress)
        {
            LastAddedCustomerAddress = lastAddedAddress;
        }


        public void Dispose(bool dispose = true) {
            // Passing false skips disposal, so the grid is released only when the flag is true.
            if (!dispose)
                return;

            CustomerAddressInfoGrid.Dispose();
        }
        #endregion
    }
}

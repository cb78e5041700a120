/*
 * Shows delivery trip counts in a styled grid. Tapping a row pops the top popup and opens a modal
 * closing-out orders page for that trip, passing the stored material view model and the trip's and
 * driver's identifiers and names. The view model's no-connection event is subscribed in the
 * constructor and unsubscribed on disappearing, and it raises an alert.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using PosSmartDevices.PageModels.OrdersViewModels;
using PosSmartDevices.Models.Orders;
using PosSmartDevices.PageModels;
using Rg.Plugins.Popup.Services;

namespace PosSmartDevices.Pages.Orders 
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DriversInDeliveryPage
    {
        /// <summary>
        /// Also the binding context, so the grid's bindings resolve against it.
        /// </summary>
        DriversInDeliveryPageViewModel ViewModel;
        private MaterialViewModel materialViewModel;
        private DeliveryTripClosingOutOrdersPage _deliveryTripClosingOutOrdersPage;

        public DriversInDeliveryPage(MaterialViewModel _materialViewModel)
        {
            InitializeComponent();

            dgDeliveryTripsCounts.GridStyle = new Utilities.Syncfusion.Styles.TopProductProfitGridStyle();
            this.materialViewModel = _materialViewModel;
            BindingContext = ViewModel = new DriversInDeliveryPageViewModel();
            ViewModel.NoInternetConnectionEvent += NoInternetConnectionEventHandler;
        }

        private void dgDeliveryTripsCounts_GridTapped(object sender, Syncfusion.SfDataGrid.XForms.GridTappedEventArgs e)
        {
            // A tap that carries no row data opens nothing.
            if (e.RowData == null)
                return;

            var contact = (DeliveryTripCount)e.RowData;

            if (contact != null)
            {
                this.OpenTripClosingOutOrdersPage(contact);
            }
        }

        void OpenTripClosingOutOrdersPage(DeliveryTripCount deliveryTripCount)
        {
            _deliveryTripClosingOutOrdersPage = new DeliveryTripClosingOutOrdersPage(
                   materialViewModel, deliveryTripCount.TripGuid, deliveryTripCount.TripNumber, deliveryTripCount.DriverGuid, deliveryTripCount.DriverName);
            // The top popup is popped with animation before the modal is pushed; neither call is
            // awaited, so the push does not wait for the pop to finish.
            PopupNavigation.Instance.PopAsync(true);
            App.Navigator.Navigation.PushModalAsync(_deliveryTripClosingOutOrdersPage);
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Detaches the handler added in the constructor.
            ViewModel.NoInternetConnectionEvent -= NoInternetConnectionEventHandler;
        }

        private void NoInternetConnectionEventHandler()
        {
            ShowNoInternetConnectionAlert();
        }
    }
}

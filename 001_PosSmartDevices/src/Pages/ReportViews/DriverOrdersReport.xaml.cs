/*
 * Shows a driver's orders report in a Syncfusion grid, filtered by a date held in the view model.
 * A popup picker sets that date, and a clear icon resets it to today. Tapping a row loads the
 * order's ticket and opens it read-only in a popup. Closing pops this modal page and, except on
 * iOS, pushes back the remembered management page. OnDisappearing detaches the clear handler and
 * disposes the grid.
 */
using PosSmartDevices.Controls;
using PosSmartDevices.Enum;
using PosSmartDevices.Models.Reports;
using PosSmartDevices.PageModels;
using PosSmartDevices.PageModels.OrdersViewModels;
using PosSmartDevices.PageModels.Reports;
using PosSmartDevices.Pages.Base;
using PosSmartDevices.Pages.Orders;
using PosSmartDevices.Utilities;
using PosSmartDevices.Utilities.Syncfusion.Styles;
using Xamarin.Forms.Xaml;
using Syncfusion.SfDataGrid.XForms;
using System;
using Xamarin.Forms;
using PosSmartDevices.Resources;

namespace PosSmartDevices.Pages.ReportViews
{
    public partial class DriverOrdersReport : ContentPageBase
    {
        private DriverOrdersReportViewModel ViewModel;
        /// <summary>
        /// Holds the picker opened most recently, so OnDateSelected can detach from it; each click
        /// creates a new picker.
        /// </summary>
        private DatePickerPage datePicker = null;
        /// <summary>
        /// Set only through SetPreviousPage; while it is null, closing does not reopen any page.
        /// </summary>
        private ContentPageBase _previousPage;

        public DriverOrdersReport(DriverTabItemModel driver)
        {
            // The view model becomes the binding context before InitializeComponent, so XAML
            // bindings resolve against it when they are created.
            BindingContext = ViewModel = new DriverOrdersReportViewModel(driver);
            InitializeComponent();
            InitializeGridStyle();
        }

        void InitializeGridStyle()
        {
            // The fully qualified name picks the Utilities.Syncfusion.Styles class, not the
            // same-named class in this namespace.
            DriverOrdersInfoGrid.GridStyle = new PosSmartDevices.Utilities.Syncfusion.Styles.CustomGridStyle()
            {
                LinesVisibility = Syncfusion.SfDataGrid.XForms.GridLinesVisibility.Both,
                HeaderForegroundColor = ApplicationResourceDictionary.DarkBlue,
                HeaderBackgroundColor = ApplicationResourceDictionary.LightGray
            };
        }

        void DatePicker_Clicked(object sender, EventArgs e)
        {
            datePicker = new DatePickerPage(ViewModel.Date);
            datePicker.OkButtonClicked += OnDateSelected;
            ShowPopupPage(datePicker);
        }

        /// <summary>
        /// Shows the clear icon because a date is now set, then detaches from the picker so it
        /// stops calling back into this page.
        /// </summary>
        private void OnDateSelected(DateTime selectedDate)
        {
            deleteDate.IsVisible = true;
            ViewModel.Date = selectedDate;
            if (datePicker != null)
                datePicker.OkButtonClicked -= OnDateSelected;
        }
        private void OnClearDateFilterClicked(object arg1, EventArgs arg2)
        {
            // Clearing means going back to today, not to no date, so the filter always holds a
            // date.
            ViewModel.Date = DateTime.Today.Date;
            deleteDate.IsVisible = false;
        }

        async void DriverOrdersInfoGrid_GridTapped(object sender, GridTappedEventArgs e)
        {
            // A direct cast; a null row returns before anything loads.
            var SelectedOrder = (DriverOrders)e.RowData;
            if (SelectedOrder == null) return;

            var ticket = await ViewModel.PrepareTicketViewModel(SelectedOrder.TicketGuid);
            if (ticket == null) return;

            // Orders containing an unknown material get an error message instead of a review page.
            if (ticket.IsHasItemWithUnKnownMaterial)
            {
                ShowErrorMessage(AppResources.ThereIsUnKnownMaterialsInOrder);
                return;
            }

            // A null second argument and the ReadOnly state open the review without editing.
            var orderReviewPage = new OrderReviewPage(ticket, null, PosSmartDevices.Enum.OrderReviewState.ReadOnly);
            ShowPopupPage(orderReviewPage);
        }

        void CloseButton_Clicked(object sender, EventArgs e)
        {
            // The pop is not awaited, so OpenPreviousPage pushes while the pop is still running;
            // on iOS nothing is reopened.
            App.Navigator.Navigation.PopModalAsync();
            if (Device.RuntimePlatform != Device.iOS)
                OpenPreviousPage();
        }

        public void SetPreviousPage(ContentPageBase previousPage)
        {
            // Pages of any other type are ignored, which leaves any earlier value in place.
            if (previousPage is DeliveryOrdersManagementPage)
                    _previousPage = (DeliveryOrdersManagementPage)previousPage;
        }

        private void OpenPreviousPage()
        {
            if (_previousPage == null)
                return;

            App.Navigator.Navigation.PushModalAsync(_previousPage);
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Only the first recognizer is checked and unhooked; after that every recognizer on
            // the icon is cleared.
            if (deleteDate.GestureRecognizers != null && deleteDate.GestureRecognizers.Count > 0
                && deleteDate.GestureRecognizers[0] != null && deleteDate.GestureRecognizers[0] is TapGestureRecognizer)
            {
                (deleteDate.GestureRecognizers[0] as TapGestureRecognizer).Tapped -= OnClearDateFilterClicked;
                deleteDate.GestureRecognizers.Clear();
            }
            DriverOrdersInfoGrid.Dispose();
        }
    }
}

/*
 * Edits an order filter in a popup whose view model is built from the filter passed in. A customer
 * popup and a date picker popup write the chosen customer or expected delivery date back into that
 * view model. OK sends the view model's resulting model to every Ok subscriber, including the
 * constructor's callback, then closes the popup. Close only pops the popup, so the subscribers
 * never see the edits.
 */
using System;
using PosSmartDevices.PageModels.OrdersViewModels;
using PosSmartDevices.Resources;
using Rg.Plugins.Popup.Services;
using PosSmartDevices.Models.Orders;
using Xamarin.Forms;
using PosSmartDevices.Pages.Base;
using PosSmartDevices.Controls;

namespace PosSmartDevices.Pages.Orders
{
    public partial class OrderFilterPage : PopupPageBase
    {
        /// <summary>
        /// Starts with an empty handler, so Ok(...) can be raised without a null check; the
        /// constructor's callback is added alongside it.
        /// </summary>
        public event Action<OrderFilter> Ok = option => { };
        /// <summary>
        /// Keeps the last opened picker so its OK handler can be detached later; stays null until
        /// the date picker is first opened.
        /// </summary>
        private DatePickerPage datePicker = null;
        private OrderFilterPageViewModel ViewModel;
        public OrderFilterPage(Action<OrderFilter> onOk, OrderFilter filters)
        {
            InitializeComponent();

            BindingContext = ViewModel = new OrderFilterPageViewModel(filters);
            Ok += onOk;
        }

        private void OnSelectCustomerClicked(object sender, EventArgs e)
        {
            try
            {
                var page = new Customer.CustomersPage(ViewModel.CustomerName, CustomerSelected, Enum.FirstItemInList.All);
                ShowPopupPage(page);
            }
            catch (Exception ex)
            {
                ShowErrorMessage(ex.Message);
            }
        }

        private void CustomerSelected(Guid customerGuid, string customerName)
        {
            ViewModel.SetCustomer(customerGuid, customerName);
        }

        private void OnEddDatePicker(object sender, EventArgs e)
        {
            // Seeds the picker with the current EDD, or with today's date when none is set.
            datePicker = new DatePickerPage(((ViewModel.EDD != null) ? (DateTime)ViewModel.EDD : DateTime.Today.Date));
            datePicker.OkButtonClicked += new Action<DateTime>(OnDateSelected);
            datePicker.OnClose += new Action(OnDatePickerPageClosed);
            ShowPopupPage(datePicker);
        }
        private void OnDatePickerPageClosed()
        {
            // A newly created delegate for the same method and target compares equal, so this
            // removes the handler attached when the picker was opened.
            if (datePicker != null)
                datePicker.OkButtonClicked -= new Action<DateTime>(OnDateSelected);
        }
        private void OnDateSelected(DateTime selectedDate)
        {
            ViewModel.SetEDD(selectedDate);
            if (datePicker != null)
                datePicker.OkButtonClicked -= new Action<DateTime>(OnDateSelected);
        }

        private void Ok_Clicked(object sender, EventArgs e)
        {
            // PopAsync is not awaited, so the subscribers run before the popup has finished
            // closing.
            Ok(ViewModel.GetModel());
            PopupNavigation.Instance.PopAsync();
        }

        private void Close_Clicked(object sender, EventArgs e)
        {
            PopupNavigation.Instance.PopAsync();
        }


    }
}

/*
 * Code-behind for a page where the user searches past sale tickets and picks one for return. The
 * view model is built from an optional material and its error, no-internet and accept/cancel
 * events are routed to the page's alerts. Each change of the grouped list's SelectedItem clears
 * every ticket in the expanded groups, restores the previous pick's colors, highlights the new one
 * and asks the view model to validate it. Only a valid ticket becomes SelectedTicket. Date pickers
 * and clear buttons edit the search criteria, and event handlers are re-attached on each
 * appearance and detached on disappearance.
 */
using Syncfusion.ListView.XForms;
using ItemTappedEventArgs = Xamarin.Forms.ItemTappedEventArgs;
using System;
using System.ComponentModel;
using PosSmartDevices.Common;
using PosSmartDevices.Controls;
using PosSmartDevices.Data;
using PosSmartDevices.Enum;
using PosSmartDevices.PageModels;
using PosSmartDevices.PageModels.ExchangeFromSaleViewModels;
using PosSmartDevices.Pages.Base;
using PosSmartDevices.Utilities;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PosSmartDevices.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ExchangeFromSalePage : Base.ContentPageBase
    {
        ExchangeFromSalePageViewModel ViewModel;
        /// <summary>
        /// Ticket chosen last in the grouped list, kept so its colors can be put back when another
        /// ticket is chosen.
        /// </summary>
        TicketViewModel selected;
        /// <summary>
        /// Picker pages are held so their OkButtonClicked handler can be detached once a date is
        /// confirmed.
        /// </summary>
        DatePickerPage startDatePicker;
        DatePickerPage endDatePicker;

        public ExchangeFromSalePage(MaterialViewModel materialViewModel = null)
        {           
            InitializeComponent();
            Initialize(materialViewModel);                  
        }

        void GroupedView_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only SelectedItem changes matter; other property notifications from the list are
            // ignored.
            if (e.PropertyName == "SelectedItem")
            {
                var view = sender as ListView;

                if (view == null)
                    return;

                //reset back ground color
                foreach (SearchResultViewModel searchViewModel in ViewModel.ExpandedGroups)
                {
                    // Every ticket in the expanded groups is reset, and each of its items loses
                    // its chosen serial numbers and return quantity, so nothing picked under an
                    // earlier ticket carries over to the new choice.
                    foreach (var itemViewModel in searchViewModel)
                    {
                        itemViewModel.Reset();
                        foreach (var materialItem in itemViewModel.TicketItems)
                        {
                            ViewModel.ClearSelectedSerialNumbers(materialItem);
                            materialItem.QtyToReturn = 0;
                        }
                    }
                }

                // The old selection gets normal background and secondary colors, but its main text
                // turns gray rather than the resource text color.
                if (selected != null)
                {
                    selected.BackgroundColor = ApplicationResourceDictionary.ListItemBackgroundColor;
                    selected.SecondaryTextColor = ApplicationResourceDictionary.ListItemTextColor;
                    selected.TextColor = Color.Gray;
                }

                selected = view.SelectedItem as TicketViewModel;

                // When the selection was cleared, the method stops after the reset and no ticket
                // is highlighted.
                if (selected == null)
                    return;

                SetSelectedItemStyle();

                var validationState = ViewModel.GetTicketValidationState(selected);

                // An invalid ticket stays highlighted but SelectedTicket is set to null, so the
                // view model holds no ticket while a message explains the rejection.
                if (!ViewModel.ReturnTicketIsValid(validationState))
                {
                    HandleValidationMsg(validationState);
                    ViewModel.SelectedTicket = null;
                }
                else
                    ViewModel.SelectedTicket = selected;
            }

        }

        public void Initialize(MaterialViewModel materialViewModel)
        {
            // The page field and BindingContext refer to the same view model instance.
            BindingContext = ViewModel = new ExchangeFromSalePageViewModel(materialViewModel);
            ViewModel.ErrorMessageAlertEvent += ShowErrorMessage;
            ViewModel.NoInternetConnectionEvent += ShowNoInternetConnectionAlert;
            ViewModel.AcceptCancelMessageEvent += AcceptCancelCallBack;
            GroupedView.PropertyChanged += GroupedView_PropertyChanged;
            InitializeSearchFieldsGrid();
        }

        void InitializeSearchFieldsGrid()
        {
            // Rows 1 to 3 are addressed, so at least four rows must exist. Row 1 follows the
            // customer flag and rows 2 and 3 follow the date flag; for example, with dates hidden,
            // rows 2 and 3 get height 0 and collapse.
            if (SearchFieldsGrid != null && SearchFieldsGrid.RowDefinitions != null && SearchFieldsGrid.RowDefinitions.Count >= 4)
            {
                SearchFieldsGrid.RowDefinitions[1].Height = ViewModel.IsCustomerVisiable ? new GridLength(1, GridUnitType.Star) : 0;
                SearchFieldsGrid.RowDefinitions[2].Height = ViewModel.IsDateVisiable ? new GridLength(1, GridUnitType.Star) : 0;
                SearchFieldsGrid.RowDefinitions[3].Height = ViewModel.IsDateVisiable ? new GridLength(1, GridUnitType.Star) : 0;
            }
        }

        private void TicketListView_ItemTapped(object sender, ItemTappedEventArgs e)
        {
        }

        void SetSelectedItemStyle()
        {
            // set selected item style
            selected.BackgroundColor = ApplicationResourceDictionary.SelectedListItemBackgroundColor;
            // The chained assignment gives the secondary and main text the same selected color.
            selected.SecondaryTextColor = selected.TextColor = ApplicationResourceDictionary.SelectedListItemTextColor;
        }

        /// <summary>
        /// Maps a validation state to an alert: None shows a generic error, and any state not
        /// listed shows nothing.
        /// </summary>
        public void HandleValidationMsg(ReturnTicketValidationState validationState)
        {
            switch (validationState)
            {
                case ReturnTicketValidationState.None:
                    ShowErrorMessage(PosSmartDevices.Resources.AppResources.Error);
                    break;
                case ReturnTicketValidationState.UnKnownMaterial:
                    ShowErrorMessage(PosSmartDevices.Resources.AppResources.ThereIsUnKnownMaterials);
                    break;
                case ReturnTicketValidationState.UnKnownCustomer:
                    ShowErrorMessage(PosSmartDevices.Resources.AppResources.SRCustomerNotFoundErrTitle, PosSmartDevices.Resources.AppResources.SRCustomerNotFoundErrMessage);
                    break;
                case ReturnTicketValidationState.DifferentTaxType:
                    // The tax type message is filled with the tax type of the current sales return
                    // bill type held in the in-memory repository.
                    ShowErrorMessage(string.Format(PosSmartDevices.Resources.AppResources.ThereIsDifferentTaxType, InMemoryDataRepository.GetInMemoryDataRepository().CurrentSalesReturnBillType.TaxType));
                    break;
                case ReturnTicketValidationState.HasOfferWithNotAllowedReturnFromOffers:
                    ShowErrorMessage(PosSmartDevices.Resources.AppResources.Error, PosSmartDevices.Resources.AppResources.MaterialTransactionOfferNotAssigned);
                    break;
                default:
                    break;
            }
        }

        void OnStartDateButtonClicked(object sender, EventArgs e)
        {
            // The picker opens on the current start date, or on today when none is set.
            DateTime date = ViewModel.SearchCriteria.StartDate.HasValue ? ViewModel.SearchCriteria.StartDate.Value : DateTime.Today.Date;
            startDatePicker = new DatePickerPage(date);
            startDatePicker.OkButtonClicked += OnStartDateSelected;
            ShowPopupPage(startDatePicker);

        }

        void OnStartDateSelected(DateTime selectedDate)
        {
            // Only the date part is kept, so any time of day is dropped.
            ViewModel.StartDate = selectedDate.Date;
            if (startDatePicker != null)
                startDatePicker.OkButtonClicked -= OnStartDateSelected;
        }

        void EndDateButtonClicked(object sender, EventArgs e)
        {
            DateTime date = ViewModel.SearchCriteria.EndDate.HasValue ? ViewModel.SearchCriteria.EndDate.Value : DateTime.Today.Date;
            endDatePicker = new DatePickerPage(date);
            endDatePicker.OkButtonClicked += OnEndDateSelected;
            ShowPopupPage(endDatePicker);

        }

        void OnEndDateSelected(DateTime selectedDate)
        {
            ViewModel.EndDate = selectedDate.Date;
            if (endDatePicker != null)
                endDatePicker.OkButtonClicked -= OnEndDateSelected;
        }

        void OnStartDateClear(object sender, EventArgs e)
        {
            ViewModel.StartDate = null;
        }

        void OnEndDateClear(object sender, EventArgs e)
        {
            ViewModel.EndDate = null;
        }

        void OnTicketCodeClear(object sender, EventArgs e)
        {
            // Both the search criterion and the entry text are cleared so the view and the
            // criteria agree.
            ViewModel.SearchCriteria.TicketCode = string.Empty;
            ticketCode.Text = string.Empty;
        }

        void OnCustomerClear(object sender, EventArgs e)
        {
            ViewModel.SearchCriteria.Customer = string.Empty;
            customer.Text = string.Empty;
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();

            if (ViewModel != null)
            {
                // Removing before adding keeps exactly one subscription per event, even though
                // Initialize already subscribed and the page may appear many times.
                ViewModel.ErrorMessageAlertEvent -= ShowErrorMessage;
                ViewModel.NoInternetConnectionEvent -= ShowNoInternetConnectionAlert;
                ViewModel.AcceptCancelMessageEvent -= AcceptCancelCallBack;
                ViewModel.ErrorMessageAlertEvent += ShowErrorMessage;
                ViewModel.NoInternetConnectionEvent += ShowNoInternetConnectionAlert;
                ViewModel.AcceptCancelMessageEvent += AcceptCancelCallBack;
            }

            if (GroupedView != null)
            {
                GroupedView.PropertyChanged -= GroupedView_PropertyChanged;
                GroupedView.PropertyChanged += GroupedView_PropertyChanged;
            }

            if (ticketCode != null)
                ticketCode.Focus();

            // Runs on every appearance, not only the first.
            ViewModel.ProcessOpenTicket();
        }

        protected override void OnDisappearing()
        {
            // Detaching here means a hidden page raises no alerts and ignores list selection
            // changes.
            base.OnDisappearing();
            if (ViewModel != null)
            {
                ViewModel.ErrorMessageAlertEvent -= ShowErrorMessage;
                ViewModel.NoInternetConnectionEvent -= ShowNoInternetConnectionAlert;
                ViewModel.AcceptCancelMessageEvent -= AcceptCancelCallBack;
            }

            if (GroupedView != null)
            {
                GroupedView.PropertyChanged -= GroupedView_PropertyChanged;
            }
        }
    }
}

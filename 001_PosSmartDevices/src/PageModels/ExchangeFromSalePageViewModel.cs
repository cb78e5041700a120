/*
 * Runs a modal screen where the user searches earlier sale tickets, picks one and sets how much of
 * each item to return, then hands that ticket back to the owning MaterialViewModel to build or
 * update an exchange. The constructor stores that view model and wires the commands.
 * ProcessOpenTicket snapshots the current ticket and its original sale when an opened exchange is
 * edited again, and then runs Search. Search asks the tickets service for tickets grouped by month
 * and keeps them in _allGroups, and UpdateListContent rebuilds the bound ExpandedGroups from it
 * whenever a group is expanded or collapsed. Selecting a ticket hooks each item's quantity event
 * so the Done button and the totals follow the entered quantities; Done and Cancel write the
 * result or the snapshots back into the MaterialViewModel and close the modal.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Plugin.Toasts;
using PosSmartDevices.Data;
using PosSmartDevices.Enum;
using PosSmartDevices.Extenstions;
using PosSmartDevices.Interfaces;
using PosSmartDevices.Models;
using PosSmartDevices.PageModels.Base;
using PosSmartDevices.PageModels.ExchangeFromSaleViewModels;
using Xamarin.Forms;
using PosSmartDevices.Resources;
using PosSmartDevices.MarkupExtensions;
using PosSmartDevices.Utilities;

namespace PosSmartDevices.PageModels
{
    /// <summary>
    /// Implements ITapLock so TapLockExtensions can guard the search and done handlers against
    /// repeated taps, using the state held in TapLockVars.
    /// </summary>
    public class ExchangeFromSalePageViewModel : ViewModelBase, ITapLock
    {
        #region Declarations
        /// <summary>
        /// The owning sale screen's view model; the current ticket and the exchange transaction are
        /// read from it and written back into it.
        /// </summary>
        public MaterialViewModel _materialViewModel;
        /// <summary>
        /// Full search result with one group per month, each holding all of its tickets and its own
        /// Expanded flag; ExpandedGroups is rebuilt from this list.
        /// </summary>
        public ObservableCollection<SearchResultViewModel> _allGroups;
        private ObservableCollection<SearchResultViewModel> _expandedGroups;
        private TicketViewModel _selectedTicket;
        private SearchCriteria _searchCriteria;
        private DateTime? _startDate;
        private DateTime? _endDate;
        private bool _isDoneButtonEnabled;
        /// <summary>
        /// Snapshots taken by ProcessOpenTicket and put back by OnCancelButtonClicked when an
        /// opened exchange is cancelled.
        /// </summary>
        TicketViewModel originalTicket = null, originalSaleTicket = null;
        /// <summary>
        /// Item clones are kept apart from the ticket copies and keep their source GUIDs, so the
        /// restored items still match the originals by GUID.
        /// </summary>
        ObservableCollection<TicketItemViewModel> originalItems = null, originalSaleItems = null;
        #endregion
        #region Constructors
        /// <summary>
        /// Search criteria start with an empty code and customer and are limited to the current POS
        /// station.
        /// </summary>
        public ExchangeFromSalePageViewModel(MaterialViewModel materialViewModel)
        {
            SearchCommand = new Command(OnSearchButtonClicked);
            DoneCommand = new Command(OnDoneButtonClicked);
            ResetCommand = new Command(OnResetButtonClicked);
            ReturnAllCommand =new Command(OnReturnAllButtonClicked);
            CancelCommand = new Command(OnCancelButtonClicked);
            SearchExpandImageTappedCommand = new Command(OnSearchExpandImageTapped);
            SearchCriteria = new SearchCriteria()
            {
                TicketCode = string.Empty,
                Customer = string.Empty,
                StationGuid = InMemoryDataRepository.CurrentPosCard.Guid
            };
            _materialViewModel = materialViewModel;

            // Created empty here so ProcessOpenTicket can append clones without null checks.
            originalItems = new ObservableCollection<TicketItemViewModel>();
            originalSaleItems = new ObservableCollection<TicketItemViewModel>();
        }

        /// <summary>
        /// Prepares the page for the current ticket. For an opened ticket reached through the
        /// return-from-sale navigation, it snapshots the ticket, its items and the original sale,
        /// then searches. For a ticket still in the New state, it clears any earlier selection and
        /// results. Any other state, or no ticket, leaves the page as it is.
        /// </summary>
        public void ProcessOpenTicket()
        {
            var openTicket = _materialViewModel.CurrentTicket;
            if (openTicket != null)
            {
                if (_materialViewModel._isNavigationToReturnFromSale && openTicket.IsOpenedTicket)
                {
                    if (_materialViewModel.ExchangeTransaction != null && _materialViewModel.ExchangeTransaction.OriginalSaleTicket != null)
                    {
                        originalSaleTicket = _materialViewModel.ExchangeTransaction.OriginalSaleTicket.Copy(null);
                        foreach (var item in _materialViewModel.ExchangeTransaction.OriginalSaleTicket.TicketItems)
                        {
                            var clonedItem = item.Copy();
                            // The GUID is copied from the source item so the clone keeps the
                            // identity of the item it came from.
                            clonedItem.GUID = item.GUID;
                            originalSaleItems.Add(clonedItem);
                        }
                    }

                    originalTicket = new TicketViewModel(default(IRuntimePlatformChecker), default(IToastNotificator));
                    originalTicket = openTicket.Copy(null);
                    foreach (var item in openTicket.TicketItems)
                    {
                        var clonedItem = item.Copy();
                        clonedItem.GUID = item.GUID;
                        originalItems.Add(clonedItem);
                    }
                    // OnNumberChanged refreshes the Done button state and the returned-value
                    // texts.
                    Search();
                    OnNumberChanged();
                }
                else if (openTicket.State == (int)TicketState.New)
                {
                    Reset();
                }
            }
        }
        #endregion
        #region Properities

        public ObservableCollection<SearchResultViewModel> ExpandedGroups
        {
            get { return _expandedGroups; }
            set
            {
                SetProperty(ref _expandedGroups, value);
            }
        }
        /// <summary>
        /// Setting null still raises the notifications, so the detail controls hide; a non-null
        /// ticket has its item events hooked and its available quantities computed in
        /// OnSelectedTicketChanged.
        /// </summary>
        public TicketViewModel SelectedTicket
        {
            get { return _selectedTicket; }
            set
            {
                SetProperty(ref _selectedTicket, value);
                OnPropertyChanged(nameof(IsControlsVisiable));
                OnSelectedTicketChanged();
            }
        }

        /// <summary>
        /// Total of QtyToReturn over the selected ticket's items, for example 1 and 2.5 give 3.5,
        /// or 0 with no selection. A positive total makes a new search ask for confirmation first.
        /// </summary>
        public double SumReturnedQty
        {
            get
            {
                if (SelectedTicket == null || SelectedTicket.TicketItems == null)
                    return 0;
                else
                    return SelectedTicket.TicketItems.Sum(m => m.QtyToReturn);
            }
        }

        public SearchCriteria SearchCriteria
        {
            get { return _searchCriteria; }
            set { SetProperty(ref _searchCriteria, value); }
        }
        /// <summary>
        /// Also writes into SearchCriteria so the next search filters by it, and refreshes the
        /// text, clear-button visibility and colour that depend on it; null removes the filter and
        /// brings back the placeholder.
        /// </summary>
        public DateTime? StartDate
        {
            get { return _startDate; }
            set
            {
                SetProperty(ref _startDate, value);
                SearchCriteria.StartDate = value;
                OnPropertyChanged(nameof(StartDateText));
                OnPropertyChanged(nameof(IsStartDateClearSearchVisible));
                OnPropertyChanged(nameof(StartDateTextColor));

            }
        }
        public DateTime? EndDate
        {
            get { return _endDate; }
            set
            {
                SetProperty(ref _endDate, value);
                SearchCriteria.EndDate = value;
                OnPropertyChanged(nameof(EndDateText));
                OnPropertyChanged(nameof(IsEndDateClearSearchVisible));
                OnPropertyChanged(nameof(EndDateTextColor));

            }
        }
        /// <summary>
        /// Reads SearchCriteria.StartDate, not _startDate. The "yyy" pattern pads the year to at
        /// least three digits, so four-digit years print in full.
        /// </summary>
        public string StartDateText =>
           SearchCriteria != null && SearchCriteria.StartDate.HasValue ?
           SearchCriteria.StartDate.Value.Date.ToString("dd-MM-yyy")
           : AppResources.StartDate;

        /// <summary>
        /// The clear button shows whenever the text differs from the placeholder, that is when a
        /// start date is set.
        /// </summary>
        public bool IsStartDateClearSearchVisible => StartDateText == AppResources.StartDate ? false : true;
        public Color StartDateTextColor => IsStartDateClearSearchVisible ? Color.Black : Color.Gray;
        public string EndDateText =>
            SearchCriteria != null && SearchCriteria.EndDate.HasValue ?
            $"{SearchCriteria.EndDate.Value.Date.ToString("dd-MM-yyy")}"
            : AppResources.EndDate;

        public bool IsEndDateClearSearchVisible => EndDateText == AppResources.EndDate ? false : true;

        public Color EndDateTextColor => IsEndDateClearSearchVisible ? Color.Black : Color.Gray;


        /// <summary>
        /// The customer and date search fields show only when the returned-sales options turn them
        /// on; both are false when the repository or the options are missing.
        /// </summary>
        public bool IsCustomerVisiable => InMemoryDataRepository != null && InMemoryDataRepository.ReturenedSalesOptions != null && InMemoryDataRepository.ReturenedSalesOptions.bSearchByCutomer;
        public bool IsDateVisiable => InMemoryDataRepository != null && InMemoryDataRepository.ReturenedSalesOptions != null && InMemoryDataRepository.ReturenedSalesOptions.bSearchByDate;

        #endregion
        #region Local Methods
        /// <summary>
        /// Clears the selection; the group lists are null until the first search, so they are
        /// cleared only when both exist.
        /// </summary>
        private void Reset()
        {
            SelectedTicket = null;
            if (ExpandedGroups != null && _allGroups != null)
            {
                ExpandedGroups.Clear();
                _allGroups.Clear();
            }
        }
        /// <summary>
        /// Makes sure the opened exchange's original sale appears in the results even if the
        /// criteria did not return it. It files the ticket under the month and year of its
        /// PaymentDate, adding it to an existing group only when no ticket there has the same Guid.
        /// PaymentDate must have a value, because reading Value on an empty nullable throws
        /// InvalidOperationException.
        /// </summary>
        private void AddCurrentOrginalSaleTicketToSearchResult(TicketModel orginalSaleTicket)
        {
            var orginalSaleTicketMonth = 0;
            var orginalSaleTicketYear = 0;
            if (orginalSaleTicket != null)
            {
                orginalSaleTicketMonth = orginalSaleTicket.PaymentDate.Value.Month;
                orginalSaleTicketYear = orginalSaleTicket.PaymentDate.Value.Year;
                // The service result can be null, so a list is created before the ticket is filed.
                if (PeriodGroupsList == null)
                    PeriodGroupsList = new List<SaleForExchangeTicketGroup>();
                var periodGroup = PeriodGroupsList.FirstOrDefault(d => d.Period.Month == orginalSaleTicketMonth && d.Period.Year == orginalSaleTicketYear);
                if (periodGroup != null)
                {
                    if (periodGroup.DetailsList.FirstOrDefault(d => d.Guid == orginalSaleTicket.Guid) == null)
                        periodGroup.DetailsList.Add(orginalSaleTicket);

                }
                else
                {
                    periodGroup = new SaleForExchangeTicketGroup();
                    periodGroup.Period = new Period();
                    periodGroup.Period.Month = orginalSaleTicketMonth;
                    periodGroup.Period.Year = orginalSaleTicketYear;
                    periodGroup.DetailsList = new List<TicketModel>();
                    periodGroup.DetailsList.Add(orginalSaleTicket);
                    if (periodGroup.DetailsList.FirstOrDefault(d => d.Guid == orginalSaleTicket.Guid) == null)
                        PeriodGroupsList.Add(periodGroup);
                }
                // One new view model becomes both the selection, which runs
                // OnSelectedTicketChanged, and the exchange transaction's original sale.
                _materialViewModel.ExchangeTransaction.OriginalSaleTicket = SelectedTicket = PrepareTicketViewModel(orginalSaleTicket);
            }
        }

        /// <summary>
        /// Raw month groups from the last service call; Search turns them into _allGroups.
        /// </summary>
        public List<SaleForExchangeTicketGroup> PeriodGroupsList
        {
            get; set;
        }
        /// <summary>
        /// Fetches the month groups, and for an opened ticket adds its original sale and copies its
        /// serial numbers before the empty check, so the added ticket counts as a result. Within a
        /// month, tickets are ordered by customer name and then code. Months are ordered by year
        /// and then month, so month 12 of one year comes before month 1 of the next.
        /// </summary>
        private async void Search()
        {
            Reset();
            PeriodGroupsList = await GetSearchResultInfo();
            var CurrentTicket = _materialViewModel.CurrentTicket;
            if (CurrentTicket.IsOpenedTicket)
            {
                AddCurrentOrginalSaleTicketToSearchResult(_materialViewModel.ExchangeTransaction.OriginalSaleTicket.TicketModel);
                UpdateSerialNumbers(CurrentTicket);

            }
            // The earlier results were already cleared by Reset, so the list stays empty after the
            // message.
            if (PeriodGroupsList == null || PeriodGroupsList.Count == 0)
            {
                ErrorMessageRequest(AppResources.Info, AppResources.NoResultFound);
                return;
            }
            _allGroups = new ObservableCollection<SearchResultViewModel>();
            foreach (var item in PeriodGroupsList)
            {
                // Built collapsed; only the earliest month is expanded below.
                var group = new SearchResultViewModel(false) { Period = item.Period };
                var orderedDetailsList = item.DetailsList.OrderBy(d => d.CustomerName).ThenBy(d => d.Code);
                foreach (var ticket in orderedDetailsList)
                    group.Add(PrepareTicketViewModel(ticket));
                _allGroups.Add(group);
            }
            _allGroups = new ObservableCollection<SearchResultViewModel>(_allGroups.OrderBy(a => a.Period.Year).ThenBy(a => a.Period.Month));
            // Only the first group after sorting, the earliest month, starts expanded.
            bool firstPeriod = _allGroups.FirstOrDefault().Expanded = true;
            UpdateListContent();
        }
        /// <summary>
        /// For each item of the selected ticket, takes the first item of the given ticket with the
        /// same MatGuid that has serial numbers, marks all of its serials as chosen and sets
        /// QtyToReturn to their count, so three serials give a quantity of 3. Nothing changes when
        /// no ticket is selected or the given ticket has no serialised items.
        /// </summary>
        public void UpdateSerialNumbers(TicketViewModel CurrentTicket)
        {
            if (SelectedTicket != null && CurrentTicket.TicketItems.Any(ti => ti.HasSerialNumbers))
            {
                foreach (var ticketItem in SelectedTicket.TicketItems)
                {
                    var exchangedInItem = CurrentTicket.TicketItems.Where(t => t.MatGuid == ticketItem.MatGuid).FirstOrDefault();
                    if (exchangedInItem != null && exchangedInItem.SerialNumbers != null && exchangedInItem.HasSerialNumbers)
                    {
                        if (exchangedInItem.SerialNumbers.Count() > 0)
                        {
                            // Replaces any earlier serial selection instead of adding to it.
                            ticketItem.SelectedSerialNumbers = new List<SerialNumberItemViewModel>();
                            foreach (var item in exchangedInItem.SerialNumbers)
                            {
                                ticketItem.SelectedSerialNumbers.Add(new SerialNumberItemViewModel() { Checked = true, SerialNumber = item });
                            }
                            ticketItem.QtyToReturn = ticketItem.SelectedSerialNumbers.Count;
                        }
                    }
                }
            }
        }
       

        #endregion 
        #region behavior methods
        /// <summary>
        /// The tap lock is taken with the value 3. Without a connection it shows an error and
        /// clears the results. When quantities are already entered, the user must confirm because a
        /// search resets the selection; if the user declines, nothing is searched. Search is not
        /// awaited, so the lock is released once the search or the prompt has started.
        /// </summary>
        public async void OnSearchButtonClicked()
        {
            if (TapLockExtensions.AcquireTapLock(this, 3))
            {
                if (await IsConnectionAvailable(false, false) == false)
                {
                    ErrorMessageRequest(AppResources.ConnectionError, AppResources.CannotSearch);
                    Reset();
                    return;
                }
                if (SumReturnedQty > 0)
                {
                    AcceptCancelMessageRequest(AppResources.CancelSelectedQty, () =>
                    {
                        Search();
                    }, AppResources.Ok, AppResources.Cancel, AppResources.Warning);
                }
                else
                    Search();
                TapLockExtensions.ReleaseTapLock(this);
            }
        }

        /// <summary>
        /// Sets every item's quantity to zero and clears its chosen serials; expects a ticket to be
        /// selected.
        /// </summary>
        public void OnResetButtonClicked()
        {
            foreach (var ticketItem in SelectedTicket.TicketItems)
            {
                ClearSelectedSerialNumbers(ticketItem);
                ticketItem.QtyToReturn = 0;
            }
        }
        /// <summary>
        /// A null serial list is left as it is.
        /// </summary>
        public void ClearSelectedSerialNumbers(TicketItemViewModel ticketItem)
        {
            if (ticketItem.SelectedSerialNumbers != null)
                ticketItem.SelectedSerialNumbers.Clear();
        }
        /// <summary>
        /// Adds each item's AvailableQty to its QtyToReturn, so an item with 2 available and
        /// nothing entered ends at 2, then fills in serial numbers.
        /// </summary>
        public void OnReturnAllButtonClicked()
        {
            foreach (var ticketItem in SelectedTicket.TicketItems)
            {
                ticketItem.QtyToReturn += (float)ticketItem.AvailableQty;
            }

            // Passing the selected ticket itself matches each item against the first serialised
            // item of the same material in that same ticket.
            UpdateSerialNumbers(SelectedTicket);
        }
        /// <summary>
        /// The lock is taken with the value 2. A missing connection blocks the step only in online
        /// mode; offline mode goes on. After the tax checks pass, the flag tells the
        /// MaterialViewModel that navigation came from this page, the modal is closed, and then the
        /// selection either reinitialises the sale return of an opened ticket or builds a new
        /// exchange transaction.
        /// </summary>
        public async void OnDoneButtonClicked()
        {
 
            if (TapLockExtensions.AcquireTapLock(this, 2))
            {
                if (await IsConnectionAvailable(false, false) == false && InMemoryDataRepository.CurrentPosCard.IsOnlineMode)
                {
                    ShowNoInternetConnectionAlert();
                    return;
                }
                if (!CheckCanEditTicket())
                    return;
                _materialViewModel._isNavigationFromReturnFromSale = true;
                await App.Navigator.Navigation.PopModalAsync();
                bool isOpened = _materialViewModel.CurrentTicket.IsOpenedTicket;
                if(isOpened)
                    await _materialViewModel.IntializeSaleRteurnForExchangeFromSaleTicket(SelectedTicket);
                else
                    _materialViewModel.GenerateExchangeTransaction(SelectedTicket);
                TapLockExtensions.ReleaseTapLock(this);
            }
        }

        /// <summary>
        /// Maps the two tax-coding results to error messages and blocks the step; any other result
        /// lets it go on.
        /// </summary>
        private bool CheckCanEditTicket()
		{
            CanEditTicketResult result = SelectedTicket.CanEditTicket();

            if (result == CanEditTicketResult.MaterialGCCTaxNotAssigned)
            {
                ErrorMessageRequest(AppResources.Error, AppResources.MaterialHasNoTaxCoding);
                return false;
            }
            else if (result == CanEditTicketResult.CustomerGCCTaxLocationNotAssigned)
            {
                ErrorMessageRequest(AppResources.Error, AppResources.CustomerGCCTaxLocationNotAssigned);
                return false;
            }
            else
                return true;
        }

        /// <summary>
        /// For an opened ticket, puts the snapshots back into the MaterialViewModel and the
        /// selection, reruns the sale-return setup with true as its second argument, then opens a
        /// new ticket. Otherwise a New ticket is marked Canceled with change tracking off, the
        /// exchange transaction loses its ticket links, and a fresh sales ticket is started. The
        /// modal is closed in both cases.
        /// </summary>
        public async void OnCancelButtonClicked()
        {
            if (_materialViewModel.CurrentTicket.IsOpenedTicket)
            {
                _materialViewModel.CurrentTicket = originalTicket;
                _materialViewModel.CurrentTicket.TicketItems = originalItems;
                SelectedTicket = originalSaleTicket;
                SelectedTicket.TicketItems = originalSaleItems;
                _materialViewModel.ExchangeTransaction.SaleReturnTicket = _materialViewModel.CurrentTicket;
                bool result = await _materialViewModel.IntializeSaleRteurnForExchangeFromSaleTicket(SelectedTicket, true);
                _materialViewModel.OpenNewTicket();
            }
            else
            {
                var CurrentTicket = _materialViewModel.CurrentTicket;
                if (CurrentTicket.State == (int)TicketState.New)
                {
                    CurrentTicket.State = (int)(TicketState.Canceled);
                    CurrentTicket.TrackChanges = false;
                }
                var exchangeTransaction = _materialViewModel.ExchangeTransaction;
                if (exchangeTransaction != null)
                {
                    if (exchangeTransaction.OriginalSaleTicket != null)
                        exchangeTransaction.OriginalSaleTicket = null;
                    if (exchangeTransaction.SaleReturnTicket != null)
                        _materialViewModel.ExchangeTransaction.SaleReturnTicket = null;
                }
                await _materialViewModel.InitializeNewTicket(TicketType.Sales);
            }
            await App.Navigator.Navigation.PopModalAsync();
        }

        /// <summary>
        /// Starts true, so the search controls are shown when the page opens.
        /// </summary>
        public bool _isSearchControlsVisiable = true;
        
        /// <summary>
        /// The property setter also swaps the arrow image.
        /// </summary>
        public void OnSearchExpandImageTapped()
        {
            IsSearchControlsVisiable = !IsSearchControlsVisiable;
        }
        #endregion
        #region Back end Methods
        /// <summary>
        /// Sends the current criteria, meaning code, customer, station and any dates, to the
        /// tickets service; virtual so a subclass can replace the lookup.
        /// </summary>
        public virtual async Task<List<SaleForExchangeTicketGroup>> GetSearchResultInfo()
        {
            return await DataRepository.TicketsService.GetSearchResultInfo(SearchCriteria);
        }


        
        /// <summary>
        /// Returns null without asking the service when there is no internet connection.
        /// </summary>
        public virtual async Task<TicketModel> GetOrginalSaleForOpenedReturnTicket(Guid ticketGuid)
        {
            if (await IsInternetConnected(false) == false)
                return null;

            return await DataRepository.TicketsService.GetOrginalSaleForOpenedReturnTicket(ticketGuid);
        }

        #endregion
        /// <summary>
        /// True at the first item with a positive QtyToReturn; false with no selection.
        /// </summary>
        private bool IsSelectedTicketHasQuantities()
        {
            if (SelectedTicket == null)
                return false;
            foreach (var ticketItem in SelectedTicket.TicketItems)
                if (ticketItem.QtyToReturn > 0)
                    return true;
            return false;
        }
        /// <summary>
        /// Builds a bill type from the ticket's tax settings, with prices counted as tax-inclusive
        /// when TaxType is TTC. It then computes the subtotal and item nets, keeps the ticket's
        /// stored Net as ExchangeSaleTicketNet, and resets every item and the ticket itself. Each
        /// call makes a separate view model, one per search row and one for an added original sale.
        /// </summary>
        protected TicketViewModel PrepareTicketViewModel(TicketModel ticket)
        {
            var billType = new BillType()
            {
                TaxType = ticket.TaxType,
                IsTaxCalculationBeforeAddition = ticket.IsTaxCalculationBeforeAddition,
                IsTaxCalculationBeforeDiscount = ticket.IsTaxCalculationBeforeDiscount,
                GCCIsPriceIncludeTax = ticket.TaxType == TaxType.TTC
            };

            var ticketView = new TicketViewModel(ToastNotification.GetToastNotificator(), DependencyService.Get<IRuntimePlatformChecker>(), billType, (TicketType)ticket.Type, ticket);
            ticketView.CalculateSubTotal();
            ticketView.UpdateTicketItemsNet(null);
            ticketView.ExchangeSaleTicketNet = ticket.Net;
            foreach (var item in ticketView.TicketItems)
            {
                item.Reset();
            }
            ticketView.Reset();
            return ticketView;
        }

        /// <summary>
        /// Rebuilds a new bound collection each time: collapsed groups show only their header and
        /// expanded ones show all their tickets. Positions match _allGroups one to one, which
        /// NewGroup_OnHeaderTapped relies on.
        /// </summary>
        private void UpdateListContent()
        {
            ExpandedGroups = new ObservableCollection<SearchResultViewModel>();
            foreach (var group in _allGroups)
            {
                var newGroup = new SearchResultViewModel(group.Expanded) { Period = group.Period };
                newGroup.OnHeaderTapped += NewGroup_OnHeaderTapped;
                if (group.Expanded)
                {
                    foreach (var item in group)
                    {
                        newGroup.Add(item);
                    }
                }
                ExpandedGroups.Add(newGroup);
            }
        }

        /// <summary>
        /// Looks in the visible groups for the ticket whose Guid equals the current ticket's
        /// RelatedFrom; collapsed groups hold no tickets in ExpandedGroups, so their tickets are
        /// not found here.
        /// </summary>
        public void SetSelectedTicket()
        {

            foreach (var group in ExpandedGroups)
            {
                SelectedTicket = group.Where(x => x.Guid == _materialViewModel.CurrentTicket.RelatedFrom).FirstOrDefault();
            }
        }
        /// <summary>
        /// True when the ticket itself has a non-empty offer GUID or any of its items has one.
        /// </summary>
        public bool IsTicketContainSpecialOffer(TicketViewModel selected)
        {
            if (selected.SpecialOfferGUID != null && selected.SpecialOfferGUID != Guid.Empty)
                return true;
            foreach (TicketItemViewModel ticketItem in selected.TicketItems)
            {
				if (ticketItem.SpecialOfferGUID != Guid.Empty)
					return true;
            }

            return false;
        }
        /// <summary>
        /// Set only by OnNumberChanged, so it follows the total quantity to return.
        /// </summary>
        public bool IsDoneButtonEnabled
        {
            get
            {
                return _isDoneButtonEnabled;
            }
            set
            {
                SetProperty(ref _isDoneButtonEnabled, value);
            }
        }
        /// <summary>
        /// The tapped group's position in ExpandedGroups is the same index in _allGroups, whose
        /// flag is flipped before the visible list is rebuilt.
        /// </summary>
        private void NewGroup_OnHeaderTapped(ExpandableGroupHeaderBase<TicketViewModel> obj)
        {
            int groupIndex = ExpandedGroups.IndexOf(obj as SearchResultViewModel);
            _allGroups[groupIndex].Expanded = !_allGroups[groupIndex].Expanded;
            UpdateListContent();
        }

        /// <summary>
        /// Hooks each item's quantity event and sets AvailableQty to Qty minus ReturnedQty with a
        /// floor of 0, so 5 and 2 give 3 while 5 and 6 give 0. It then refreshes all the summary
        /// texts bound to the selection.
        /// </summary>
        public void OnSelectedTicketChanged()
        {
            if (SelectedTicket != null)
            {
                foreach (var item in SelectedTicket.TicketItems)
                {
                    item.NumberChangedEvent += OnNumberChanged;
                    var qty = item.Qty - item.ReturnedQty;
                    item.AvailableQty = qty < 0 ? 0 : qty;
                }
            }
            OnPropertyChanged(nameof(IsControlsVisiable));
            OnPropertyChanged(nameof(SelectedTicketStationName));
            OnPropertyChanged(nameof(SelectedTicketSalesmanName));
            OnPropertyChanged(nameof(SelectedTicketDiscount));
            OnPropertyChanged(nameof(ReturnedTotalDiscountValueText));
            OnPropertyChanged(nameof(ReturnItemsValueText));
            OnPropertyChanged(nameof(ReturnNetValueText));
            OnPropertyChanged(nameof(DebitAmountText));
        }

        /// <summary>
        /// Done is enabled only when the total QtyToReturn is above zero; the three returned-value
        /// texts are refreshed as well.
        /// </summary>
        private void OnNumberChanged()
        {
            if (SelectedTicket != null && SelectedTicket.TicketItems != null && SelectedTicket.TicketItems.Sum(m => m.QtyToReturn) > 0)
                IsDoneButtonEnabled = true;
            else
                IsDoneButtonEnabled = false;
            OnPropertyChanged(nameof(ReturnedTotalDiscountValueText));
            OnPropertyChanged(nameof(ReturnItemsValueText));
            OnPropertyChanged(nameof(ReturnNetValueText));
        }

        public ImageSource SearchExpandStateImage =>
            IsSearchControlsVisiable ? ImageResourceExtension.GetImageSource("DropDownArrow.png")
            : ImageResourceExtension.GetImageSource("collaspeArrow.png");

        public bool IsSearchControlsVisiable
        {
            get { return _isSearchControlsVisiable; }
            set
            {
                SetProperty(ref _isSearchControlsVisiable, value);
                OnPropertyChanged(nameof(SearchExpandStateImage));
            }
        }
        public Command SearchCommand { get; set; }
        public Command ResetCommand { get; set; }
        public Command ReturnAllCommand { get; set; }
        public Command CancelCommand { get; set; }
        public Command SearchExpandImageTappedCommand { get; set; }
        /// <summary>
        /// Summary texts show a zero price when nothing is selected or a value is NaN.
        /// </summary>
        public bool IsControlsVisiable => SelectedTicket != null;
        public FormattedString SelectedTicketDiscount => SelectedTicket == null ? 0d.ToPrice() : SelectedTicket.DiscountText;
        public string SelectedTicketStationName => $"{AppResources.POSName} {(SelectedTicket == null ? string.Empty : SelectedTicket.StationName)}";
        public string SelectedTicketSalesmanName => $"{AppResources.Salesman} {(SelectedTicket == null ? string.Empty : SelectedTicket.SalesmanName)}";
        public string ReturnItemsValueText => $"{AppResources.ReturnItemsValue} {(SelectedTicket == null ? 0d.ToPrice() : SelectedTicket.ReturnedValue.ToPrice())}";
        public string ReturnNetValueText => $"{AppResources.ReturnNetValue} {(SelectedTicket != null && !double.IsNaN(SelectedTicket.ReturnValueNet) ? SelectedTicket.ReturnValueNet.ToPrice() : 0d.ToPrice())}";
        public string ReturnedTotalDiscountValueText => $"{AppResources.ReturnedTotalDiscountText} {(SelectedTicket != null && !double.IsNaN(SelectedTicket.ReturnedTotalDiscount) ? SelectedTicket.ReturnedTotalDiscount.ToPrice() : 0d.ToPrice())}";
        public string DebitAmountText => $"{AppResources.ExchangeDebtAmountText} {(SelectedTicket == null ? 0d.ToPrice() : SelectedTicket.LaterValue.ToPrice())}";
        public TapLockVars TapLockVars { get; set; }

        /// <summary>
        /// Checks run in a fixed order and the first one that fails decides the result: null gives
        /// None, then an unknown material, a different tax type that was not returned, an unknown
        /// customer, and an offer ticket when the options forbid returns from offers. A ticket with
        /// both an unknown material and an unknown customer gives UnKnownMaterial.
        /// </summary>
        public ReturnTicketValidationState GetTicketValidationState(TicketViewModel ticket)
        {
            if (ticket == null)
                return ReturnTicketValidationState.None;
            else if (ticket.IsHasItemWithUnKnownMaterial)
                return ReturnTicketValidationState.UnKnownMaterial;
            else if (ticket.IsHasDifferentTaxType && !ticket.IsTaxReturned)
                return ReturnTicketValidationState.DifferentTaxType;
            else if (!ticket.IsCustomerExist())
                return ReturnTicketValidationState.UnKnownCustomer;
            else if (!ticket.InMemoryDataRepository.ReturenedSalesOptions.bAllowReturnFromOffersTicket && IsTicketContainSpecialOffer(ticket))
                return ReturnTicketValidationState.HasOfferWithNotAllowedReturnFromOffers;
            return ReturnTicketValidationState.Valid;
        }
        /// <summary>
        /// Only the Valid state counts as valid.
        /// </summary>
        public bool ReturnTicketIsValid(ReturnTicketValidationState validationState)
        {
            return validationState == ReturnTicketValidationState.Valid;
        }
    }
}

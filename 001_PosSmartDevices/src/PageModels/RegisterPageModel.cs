/*
 * Drives the register screen: it tracks the current shift held in InMemoryDataRepository, exposes
 * enabled flags and enabled/disabled icon pairs for the open, close, unclose and digest actions,
 * and keeps the list of external operations for the shift. The CurrentShift setter and the shift's
 * own OpenDate and CloseDate change events both re-raise notifications for every derived flag and
 * icon, so bindings refresh whichever way the shift changes. Closing goes through
 * CancelOpenedTicketIfExist, which may ask twice before cancelling tickets and saving an in-edit
 * ticket, and then shows CloseShiftPage as a popup whose Done event swaps in the closed shift.
 * Uncloseing asks for confirmation, checks with ShiftService, syncs station info and clears
 * CloseDate. Most data calls are protected virtual so a subclass can supply its own source or
 * extra steps.
 */
using Acr.UserDialogs;
using Plugin.Toasts;
using PosSmartDevices.Common;
using PosSmartDevices.Data;
using static PosSmartDevices.Data.SqlLiteDataRepository;
using PosSmartDevices.Enum;
using PosSmartDevices.Extenstions;
using PosSmartDevices.Interfaces;
using PosSmartDevices.MarkupExtensions;
using PosSmartDevices.Models;
using PosSmartDevices.PageModels.Base;
using PosSmartDevices.Pages;
using PosSmartDevices.Resources;
using PosSmartDevices.Utilities;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace PosSmartDevices.PageModels
{
    public class RegisterPageModel : ViewModelBase, ITapLock
    {
        /// <summary>
        /// Kept between calls so ShowCloseShiftPage can refuse to open a second popup while
        /// IsPopupOpened is true, and so OnCloseShiftDone can read the closed shift from its view
        /// model.
        /// </summary>
        PosSmartDevices.Pages.CloseShiftPage _closeShiftPage;

        private readonly IToastNotificator _toastNotificator;
        private readonly IRuntimePlatformChecker _runtimePlatformChecker;

        /// <summary>
        /// Icons are loaded once per instance; each *ImageSource property below picks the enabled
        /// or disabled one from the matching Is...Enabled flag.
        /// </summary>
        readonly ImageSource OpenShiftImageSourceEnabled = ImageResourceExtension.GetImageSource("OpenShift64.png");
        readonly ImageSource OpenShiftImageSourceDisabled = ImageResourceExtension.GetImageSource("DisabeledOpenShift64.png");
        readonly ImageSource CloseShiftImageSourceDisabled = ImageResourceExtension.GetImageSource("DisabeledCloseShift64.png");
        readonly ImageSource CloseShiftImageSourceEnabled = ImageResourceExtension.GetImageSource("CloseShift64.png");
       
        readonly ImageSource UnCloseShiftImageSourceDisabled = ImageResourceExtension.GetImageSource("DisabeledUnCloseShift64.png");
        readonly ImageSource UnCloseShiftImageSourceEnabled = ImageResourceExtension.GetImageSource("UnCloseShift64.png");
        
        readonly ImageSource ShiftDiegstImageSourceDisabled = ImageResourceExtension.GetImageSource("DisabeledShiftDiegst64.png");
        readonly ImageSource ShiftDiegstImageSourceEnabled = ImageResourceExtension.GetImageSource("ShiftDiegst64.png");

        /// <summary>
        /// Backing field for CurrentShift; null means no shift exists, which disables the close,
        /// unclose and digest actions and enables open.
        /// </summary>
        Shift _currentShift;

        private IUserDialogs Dialogs { get => UserDialogs.Instance; }

        public bool IsCurrentUserHasClosingShiftPermission { get => CurrentUser.IsHasPermission(EmployeePermissionType.ClosingShift); }

        public bool IsCurrentUserHasUnClosingShiftPermission { get => CurrentUser.IsHasPermission(EmployeePermissionType.UnClosingShift); }

        /// <summary>
        /// Each flag is true while no confirmation dialog for its action is open; it is set false
        /// before the dialog is requested and back to true on every exit path of the dialog's
        /// callbacks.
        /// </summary>
        bool _isClosShiftAcceptCancelMessageCLosed = true;
        bool _isUnClosShiftAcceptCancelMessageCLosed = true;
        
        /// <summary>
        /// Assigning through the CurrentShift property raises all derived notifications at once.
        /// The PropertyChanged subscription is made only when a shift is present; shifts assigned
        /// later are subscribed by OnCloseShiftDone and UnClosShift themselves.
        /// </summary>
        public RegisterPageModel(IToastNotificator toastNotificator, IRuntimePlatformChecker runtimePlatformChecker)
        {
            CurrentShift = InMemoryDataRepository.CurrentShift;

            _toastNotificator = toastNotificator;

            _runtimePlatformChecker = runtimePlatformChecker;

            RefreshCommand = new Command(OnExternalOperationRefresh);

            if (CurrentShift != null)
                CurrentShift.PropertyChanged += CurrentShift_PropertyChanged;
        }

        /// <summary>
        /// Empty here, so the offline paths below simply return without feedback unless a subclass
        /// overrides this.
        /// </summary>
        protected virtual void OnInternetIsNotConnected()
        {
            
        }
        /// <summary>
        /// Opening is allowed only when no shift exists or the current one is closed, and the
        /// device is online. An open shift returns false without checking connectivity; a closed
        /// shift with no connection calls OnInternetIsNotConnected and returns false.
        /// </summary>
        public async Task<bool> CanOpenShift()
        {
            if (!IsShiftExist || CurrentShift.IsClosedShift)
            {
                if (!await IsInternetConnected())
                {
                    OnInternetIsNotConnected();
                    return false;
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Property names are compared as string literals, so renaming the Shift properties would
        /// stop these refreshes without any build error.
        /// </summary>
        public void CurrentShift_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // OpenDate changes can turn the shift into an opened one, so existence, new-operation
            // and open/close flags are re-raised together with their icons.
            if(e.PropertyName == "OpenDate")
            {
                OnPropertyChanged(nameof(IsShiftExist));
                OnPropertyChanged(nameof(NewOperationEnabled));
                OnPropertyChanged(nameof(NewOperationImageSource));
                OnPropertyChanged(nameof(IsOpenShiftEnabled));
                OnPropertyChanged(nameof(OpenShiftImageSource));
                OnPropertyChanged(nameof(IsCloseShiftEnabled));
                OnPropertyChanged(nameof(CloseShiftImageSource));
                OnPropertyChanged(nameof(ShiftDiegstImageSource));
                OnPropertyChanged(nameof(IsShiftDigestEnabled));
            }

            // CloseDate decides closed versus opened, so the unclose flag and icon are added here,
            // while IsShiftExist is left out because it depends only on whether a shift object is
            // assigned.
            if(e.PropertyName == "CloseDate")
            {
                OnPropertyChanged(nameof(NewOperationEnabled));
                OnPropertyChanged(nameof(NewOperationImageSource));
                OnPropertyChanged(nameof(IsOpenShiftEnabled));
                OnPropertyChanged(nameof(OpenShiftImageSource));
                OnPropertyChanged(nameof(IsCloseShiftEnabled));
                OnPropertyChanged(nameof(CloseShiftImageSource));
                OnPropertyChanged(nameof(IsUncloseShiftEnabled));
                OnPropertyChanged(nameof(UnCloseShiftImageSource));
                OnPropertyChanged(nameof(IsShiftDigestEnabled));
                OnPropertyChanged(nameof(ShiftDiegstImageSource));
            }
        }

        /// <summary>
        /// includeNewState is passed straight to the ticket service; CancelOpenedTicketIfExist asks
        /// with false.
        /// </summary>
        protected virtual async Task<int> GetOpenedTicketsCount(bool includeNewState)
        {
            return await DataRepository.TicketsService.GetOpenedTicketsCount(includeNewState);
        }

        protected virtual async Task<List<TicketModel>> GetOpenedTickets()
        {
            return await DataRepository.TicketsService.GetShiftTickets(TicketState.Opened);
        }

        /// <summary>
        /// Counts the service's opened tickets plus the in-memory current ticket when it is not
        /// already among them. Example: 2 opened tickets and a current ticket with 3 items not in
        /// the list give numberOfOpenedTickets 2, isThereTicketInEdit true and 3 in the warning.
        /// Returns true when the warning was shown, in which case the close page opens only after
        /// both confirmations, and false when the close page was shown directly.
        /// </summary>
        protected async Task<bool> CancelOpenedTicketIfExist()
        {
            int numberOfAllTickets = 0;
            var numberOfOpenedTickets = await GetOpenedTicketsCount(false);

            var openedTicketsList = await GetOpenedTickets();

            var inMemoryTicket = InMemoryDataRepository.CurrentTicket;
            bool isOpenForEdit = false;
            // An empty Guid never matches, so an unsaved current ticket is never treated as one of
            // the fetched tickets.
            var foundTicket = openedTicketsList.FirstOrDefault(t => inMemoryTicket != null && t.Guid == inMemoryTicket.Guid && inMemoryTicket.Guid != Guid.Empty);

            bool processResult = false;
            bool isThereTicketInEdit = false;

            // A current ticket already in the fetched list is counted by the service, so it is
            // dropped here to avoid counting it twice.
            if (foundTicket != null)
                inMemoryTicket = null;


            // An item-less ticket with State -1 and PreviousState 1 counts as one more opened
            // ticket and is flagged isOpenForEdit, so after a successful cancel-all it is also
            // marked deleted.
            if (inMemoryTicket != null &&
                inMemoryTicket.State == -1 &&
                inMemoryTicket.PreviousState == 1 &&
                inMemoryTicket.TicketItemsCount == 0)
            {
                isOpenForEdit = true;
                numberOfOpenedTickets += 1;
            }

            numberOfAllTickets = numberOfOpenedTickets;

            // This case and the one above exclude each other by item count. A ticket with items is
            // added only to the total shown to the user, not to numberOfOpenedTickets, so on its
            // own it does not trigger CancelAllOpenedTicket; the inner callback saves it instead.
            if (inMemoryTicket != null && inMemoryTicket.TicketItemsCount != 0)
            {
                isThereTicketInEdit = true;
                numberOfAllTickets = numberOfOpenedTickets + 1;
            }


            if (numberOfOpenedTickets > 0 | isThereTicketInEdit)
            {
                IsClosShiftAcceptCancelMessageCLosed = false;

                // Two nested confirmations: the warning with the count, then the delete
                // confirmation. Cancelling either resets the flag and leaves tickets and shift
                // untouched.
                AcceptCancelMessageRequest(string.Format(AppResources.ThereIsOpenedTicket, numberOfAllTickets), () =>
                {
                    AcceptCancelMessageRequest(AppResources.DeleteConfirmation, async () =>
                    {
                        if (numberOfOpenedTickets > 0)
                        {
                            // When cancelling fails an error is shown, and the steps below still
                            // run and the close page still opens.
                            processResult = await CancelAllOpenedTicket();
                            if (!processResult)
                                ErrorMessageRequest(AppResources.UnableToCancelTicketMsg);
                            else if (isOpenForEdit)
                                inMemoryTicket.TicketModel.MarkTicketAsDeleted();
                        }

                        // The current ticket is saved only when it is neither an order nor closing
                        // out, then cleared together with ExchangeTransaction before the close
                        // page opens.
                        if (isThereTicketInEdit || (InMemoryDataRepository.CurrentTicket != null && InMemoryDataRepository.CurrentTicket.IsClosingOut))
                        {
                            if (!InMemoryDataRepository.CurrentTicket.IsOrder
                                && !InMemoryDataRepository.CurrentTicket.IsClosingOut)
                                await SaveTicket(InMemoryDataRepository.CurrentTicket);

                            InMemoryDataRepository.CurrentTicket = null;
                            InMemoryDataRepository.ExchangeTransaction = null;
                        }

                        ShowCloseShiftPage();

                        IsClosShiftAcceptCancelMessageCLosed = true;
                    },
                    AppResources.Yes,
                    AppResources.No,
                    AppResources.Delete, false, onCancelCallback: () => IsClosShiftAcceptCancelMessageCLosed = true);
                }, AppResources.Ok, AppResources.Cancel, AppResources.Warning, true, onCancelCallback: () => IsClosShiftAcceptCancelMessageCLosed = true);


                // Returns before the user answers; the dialogs run later and the close page is
                // shown from their callback.
                return true;
            }
            ShowCloseShiftPage();

            return false;
        }

        public bool IsClosShiftAcceptCancelMessageCLosed { get => _isClosShiftAcceptCancelMessageCLosed; set => SetProperty(ref _isClosShiftAcceptCancelMessageCLosed, value); }

        /// <summary>
        /// Offline returns false without showing any dialog or page.
        /// </summary>
        public virtual async Task<bool> IsThereOpenedTickets()
        {
            if (!await IsInternetConnected())
                return false;
            return await CancelOpenedTicketIfExist();
        }

        /// <summary>
        /// Rebuilds TicketModel.TicketItems from the view-model items in their current order,
        /// numbering them from 1 and copying each material GUID, and sets State 2 and the current
        /// shift GUID. Example: three items get Numbers 1, 2 and 3. Requires
        /// InMemoryDataRepository.CurrentShift to be non-null.
        /// </summary>
        protected void PrepareTicketModel(TicketViewModel ticket)
        {
            var ticketModel = ticket.TicketModel;
            ticketModel.TicketItems = new ObservableCollection<TicketItemModel>();
            ticketModel.State = 2;
            ticket.ShiftGuid = InMemoryDataRepository.CurrentShift.GUID;

            int itemNumber = 0;

            foreach (TicketItemViewModel ticketItem in ticket.TicketItems)
            {
                ticketItem.Number = ++itemNumber;
                ticketItem.MatGuid = ticketItem.Material.GUID;
                ticketModel.TicketItems.Add(ticketItem.TicketItemModel);
            }
        }

        /// <summary>
        /// Offline returns false before the ticket is touched. Otherwise TrackChanges is turned off
        /// and PaymentDate set whatever the result; a failed save sets State 4, while success
        /// records the ticket's operation permissions, marks it Transferred and stores it locally.
        /// </summary>
        public virtual async Task<bool> SaveTicket(TicketViewModel ticket)
        {
            if (!await IsInternetConnected())
                return false;

            PrepareTicketModel(ticket);

            ReturnCouponResultStatus saveState = await DataRepository.TicketsService.SaveTicket(ticket.TicketModel);

            ticket.TrackChanges = false;
            ticket.PaymentDate = DateTime.Now;

            if (saveState != ReturnCouponResultStatus.Success)
                ticket.State = 4;

            if (saveState == ReturnCouponResultStatus.Success)
            {
                await DataRepository.OperationPermissionsService.SetOperationPermissions(OperationPermissionsService.GetTicketOperationPermissions(ticket));
                ticket.TransferState = TransferTicketState.Transferred;
                ticket.TicketModel.SaveTicketLocally();
            }

            return saveState == ReturnCouponResultStatus.Success ? true : false;
        }

        public virtual async Task<bool> CancelAllOpenedTicket()
        {
            return await DataRepository.TicketsService.CancelAllOpenedTicket();
        }

        /// <summary>
        /// Returns early when the popup is already open or the device is offline. OnCloseShiftDone
        /// is subscribed to the new page's Done event and unsubscribes itself once it finishes.
        /// </summary>
        private async void ShowCloseShiftPage()
        {
            if (_closeShiftPage != null && _closeShiftPage.IsPopupOpened)
                return;

            if (!await IsInternetConnected())
            {
                OnInternetIsNotConnected();
                return;
            }

            _closeShiftPage = new PosSmartDevices.Pages.CloseShiftPage(CurrentShift);

            _closeShiftPage.ViewModel.Done += OnCloseShiftDone;

            await ShowPopupPageAsync(_closeShiftPage);
        }
        /// <summary>
        /// Default hooks that report success without doing anything; OnCloseShiftDone awaits the
        /// first and UnClosShift awaits the second.
        /// </summary>
        protected virtual async Task<bool> DeleteExternalOperations()
        {
            return await Task.FromResult(true);
        }
        protected virtual async Task<bool> DeleteCloseShiftGeneratedExternalOperations()
        {
            return await Task.FromResult(true);
        }
        /// <summary>
        /// Called after a close; reloads the external operations with reload set to true.
        /// </summary>
        public virtual void OnShiftChanged(Shift currentShift)
        {
            LoadExternalOperations(true);
        }

        /// <summary>
        /// The new shift is subscribed before it is assigned so its later date changes refresh the
        /// bindings. It is written to both the repository and the property so other code sees the
        /// closed shift. The close hook, the reload and the popup pop follow, then a toast on
        /// non-Windows platforms or a dialog on Windows. Any exception is shown as an error, and in
        /// that case Done stays subscribed.
        /// </summary>
        private async void OnCloseShiftDone()
        {
            try
            {
                _closeShiftPage.ViewModel.CurrentShift.PropertyChanged += CurrentShift_PropertyChanged;

                InMemoryDataRepository.CurrentShift = CurrentShift = _closeShiftPage.ViewModel.CurrentShift;

                await DeleteExternalOperations();
                OnShiftChanged(CurrentShift);
                await PopupNavigation.Instance.PopAsync();

                if (!_runtimePlatformChecker.IsWindows())
                    await _toastNotificator.Notify(ToastNotificationType.Success, AppResources.CloseShiftMsgTitle, AppResources.CloseShiftMsg, TimeSpan.FromSeconds(3), null);
                else
                    SuccessMessageRequest(AppResources.CloseShiftMsg, AppResources.CloseShiftMsgTitle); 

                _closeShiftPage.ViewModel.Done -= OnCloseShiftDone;
            }
            catch (Exception ex)
            {
                ErrorMessageRequest(ex.Message);
            }
        }

        /// <summary>
        /// Raises notifications for every shift-derived flag and icon after storing the value,
        /// since those properties are computed and raise no change events of their own. It does not
        /// subscribe to the new shift's PropertyChanged; callers do that.
        /// </summary>
        public Shift CurrentShift
        {
            get => _currentShift;
            set
            {
                SetProperty(ref _currentShift, value);

                OnPropertyChanged(nameof(IsShiftExist));
                OnPropertyChanged(nameof(NewOperationEnabled));
                OnPropertyChanged(nameof(NewOperationImageSource));
                OnPropertyChanged(nameof(IsUncloseShiftEnabled));
                OnPropertyChanged(nameof(UnCloseShiftImageSource));
                OnPropertyChanged(nameof(IsCloseShiftEnabled));
                OnPropertyChanged(nameof(CloseShiftImageSource));
                OnPropertyChanged(nameof(IsOpenShiftEnabled));
                OnPropertyChanged(nameof(OpenShiftImageSource));
                OnPropertyChanged(nameof(ShiftDiegstImageSource));
                OnPropertyChanged(nameof(IsShiftDigestEnabled));
            }
        }

        private bool _isRefreshing;
        public bool IsShiftExist { get => CurrentShift != null; }

        /// <summary>
        /// Built on each read from the current POS card's locale name.
        /// </summary>
        public string StationName { get => (AppResources.StationName + ": " + InMemoryDataRepository.CurrentPosCard.POSNameLocale).ToLocalizedString(); }

        /// <summary>
        /// In RTL configuration the Name is shown; otherwise LatinName is used unless it is blank
        /// or whitespace, in which case Name is the fallback.
        /// </summary>
        public string CurrentEmployeeNameText
        {
            get
            {
                string name = InMemoryDataRepository.CurrentUser.Name;
                string latinName = InMemoryDataRepository.CurrentUser.LatinName;
                return AppResources.User + ": " + (Configuration.IsRtl() ? name : (String.IsNullOrWhiteSpace(latinName) ? name : latinName));
            }
        }

        public bool IsRefreshing
        {
            get { return _isRefreshing; }
            set
            {
                SetProperty(ref _isRefreshing, value);
            }
        }

        public Command RefreshCommand { get; set; }

        /// <summary>
        /// Bound through RefreshCommand; reloads the operations with reload set to true.
        /// </summary>
        void OnExternalOperationRefresh()
        {
            IsRefreshing = true;
            LoadExternalOperations(true);
            IsRefreshing = false;
        }

        /// <summary>
        /// Open is enabled when there is no shift or it is not opened; close when a shift exists
        /// and is not closed; unclose only for an existing closed shift; digest needs a shift and
        /// the report permission.
        /// </summary>
        public bool IsOpenShiftEnabled { get => !IsShiftExist || !CurrentShift.IsOpenedShift; }
        public bool IsCloseShiftEnabled { get => IsShiftExist && !CurrentShift.IsClosedShift; }
        public bool IsUncloseShiftEnabled { get => IsShiftExist && CurrentShift.IsClosedShift; }
        public bool IsShiftDigestEnabled { get => IsShiftExist && InMemoryDataRepository.ReportPermissionsOptions.AllowViewShiftDigestReport; }

        public ImageSource OpenShiftImageSource { get => IsOpenShiftEnabled ? OpenShiftImageSourceEnabled : OpenShiftImageSourceDisabled; }
        public ImageSource CloseShiftImageSource { get => IsCloseShiftEnabled ? CloseShiftImageSourceEnabled : CloseShiftImageSourceDisabled; }
        public ImageSource UnCloseShiftImageSource { get => IsUncloseShiftEnabled ? UnCloseShiftImageSourceEnabled : UnCloseShiftImageSourceDisabled; }
        public ImageSource ShiftDiegstImageSource { get => IsShiftDigestEnabled ? ShiftDiegstImageSourceEnabled : ShiftDiegstImageSourceDisabled; }

        /// <summary>
        /// Evaluated on every read, and the icon below loads its resource on every read too.
        /// </summary>
        public bool NewOperationEnabled { get => CanOpenExternalOperationsPage(); }
        public ImageSource NewOperationImageSource { get => NewOperationEnabled ? ImageResourceExtension.GetImageSource("PlusSignAdd.png") : ImageResourceExtension.GetImageSource("disablePlusSignAdd.png"); }

        /// <summary>
        /// Requires an existing opened shift and a POS card with at least one usable account: debit
        /// (set and allowed), credit, expense or income, or else a central account. Example: debit
        /// set but AllowDebitAcc false and all others empty gives false; the same card with a
        /// central account gives true.
        /// </summary>
        public bool CanOpenExternalOperationsPage()
        {
            PosCard posCard = InMemoryDataRepository.CurrentPosCard;
            if (IsShiftExist
                && CurrentShift.IsOpenedShift
                && (!((Extenstions.GuidExtensions.IsNullOrEmpty(posCard.DebitAccGUID) || !posCard.AllowDebitAcc) &&
                    Extenstions.GuidExtensions.IsNullOrEmpty(posCard.CreditAccGUID) &&
                    Extenstions.GuidExtensions.IsNullOrEmpty(posCard.ExpenseAccGUID) &&
                    Extenstions.GuidExtensions.IsNullOrEmpty(posCard.IncomeAccGUID)) ||
                    !Extenstions.GuidExtensions.IsNullOrEmpty(posCard.CentralAccGUID)))
                return true;
            return false;
        }

        /// <summary>
        /// True when the current user holds any one of the eight pay or receive permissions listed.
        /// </summary>
        private bool HasAccessExternalOperationsPage()
        {
            var employee = InMemoryDataRepository.GetInMemoryDataRepository().CurrentUser;
            return
                employee.IsHasPermission(EmployeePermissionType.PayExpense)
                || employee.IsHasPermission(EmployeePermissionType.RecieveExpense)
                || employee.IsHasPermission(EmployeePermissionType.PayIncome)
                  || employee.IsHasPermission(EmployeePermissionType.RecieveIncome)
                  || employee.IsHasPermission(EmployeePermissionType.PayToClient)
                  || employee.IsHasPermission(EmployeePermissionType.RecieveFromClient)
                  || employee.IsHasPermission(EmployeePermissionType.PayToVendor)
                  || employee.IsHasPermission(EmployeePermissionType.RecieveFromVendor);
        }
        

        /// <summary>
        /// Rebuilt on each read, so it reflects the collection at the moment of binding.
        /// </summary>
        public FormattedString ActivitiesNumberText { get => GetExternalOperationsTitleFormattedString(); }

        ObservableCollection<ExternalOperationViewModel> _externalOperationsListItems;
        /// <summary>
        /// Replacing the collection raises ActivitiesNumberText so the count label follows; changes
        /// inside the new collection are hooked in InitializeExternalOperationsCollection.
        /// </summary>
        public ObservableCollection<ExternalOperationViewModel> ExternalOperationsListItems
        {
            get { return _externalOperationsListItems; }
            set
            {
                SetProperty(ref _externalOperationsListItems, value);
                OnPropertyChanged(nameof(ActivitiesNumberText));
            }
        }

        public TapLockVars TapLockVars { get; set; }

        /// <summary>
        /// A null list yields an empty collection. Each item gets CancelOperation subscribed to its
        /// cancel event and is Reset.
        /// </summary>
        protected void InitializeExternalOperationsCollection(List<ExternalOperationModel> externalOperations)
        {
            ExternalOperationsListItems =
                externalOperations == null ? new ObservableCollection<ExternalOperationViewModel>() : new ObservableCollection<ExternalOperationViewModel>(externalOperations.Select(eom => new ExternalOperationViewModel(eom)));

            ExternalOperationsListItems.CollectionChanged += OnExternalOperationChanged;

            foreach (var externalOperationViewModel in ExternalOperationsListItems)
            {
                externalOperationViewModel.OnExternalOperationCanceled += CancelOperation;
                externalOperationViewModel.Reset();
            }
        }

        /// <summary>
        /// When no shift is in memory nothing is loaded and the previous list stays as it is.
        /// </summary>
        public async void LoadExternalOperations(bool reload = false)
        {
            if (InMemoryDataRepository.CurrentShift != null)
            {
                var externalOperations = await GetExternalOperations(reload);
                InitializeExternalOperationsCollection(externalOperations);
            }

        }

        protected virtual async Task<List<ExternalOperationModel>> GetExternalOperations(bool reload)
        {
            return await DataRepository.ExternalOperationService.GetExternalOperations(reload);
        }

        /// <summary>
        /// Keeps the count label in step with adds and removes inside the current collection.
        /// </summary>
        void OnExternalOperationChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            OnPropertyChanged(nameof(ActivitiesNumberText));
        }


        protected virtual void OnUnCloseShiftSuccessed()
        {
            LoadExternalOperations(true);
        }
        public bool IsUnClosShiftAcceptCancelMessageCLosed { get => _isUnClosShiftAcceptCancelMessageCLosed; set => SetProperty(ref _isUnClosShiftAcceptCancelMessageCLosed, value); }

        /// <summary>
        /// Offline shows no dialog. After confirmation a NotLastShiftInStation result or a failed
        /// unclose shows an error, while a failed sync stops silently. On success the shift is
        /// subscribed before CloseDate is cleared, so CurrentShift_PropertyChanged can refresh the
        /// flags if Shift raises that change, then the receipt-number list is cleared, the hook
        /// runs, the operations reload and a success message is shown.
        /// </summary>
        public async Task UnClosShift()
        {
            try
            {
                if (!await IsInternetConnected())
                {
                    OnInternetIsNotConnected();
                    return;
                }

                IsUnClosShiftAcceptCancelMessageCLosed = false;
                AcceptCancelMessageRequest(AppResources.UnCloseShiftMsg, async () =>
                {
                    if (await DataRepository.ShiftService.CanUncloseShift(CurrentShift.GUID) == UnCloseShiftStatus.NotLastShiftInStation)
                    {
                        ErrorMessageRequest(AppResources.UnableToUnCloseShiftMsg);
                        IsUnClosShiftAcceptCancelMessageCLosed = true;
                        return;
                    };

                    if (!await SyncStationInfo())
                    {
                        IsUnClosShiftAcceptCancelMessageCLosed = true;
                        return;
                    }

                    if (!await DataRepository.ShiftService.UnCloseShiftAsync(CurrentShift.GUID))
                    {
                        ErrorMessageRequest(AppResources.UnableToUnCloseShiftMsg);
                        IsUnClosShiftAcceptCancelMessageCLosed = true;
                        return;
                    };

                    CurrentShift.PropertyChanged += CurrentShift_PropertyChanged;

                    CurrentShift.CloseDate = null;
                    CurrentShift.CentralBoxReceipNumberList = null;

                    await DeleteCloseShiftGeneratedExternalOperations();

                    OnUnCloseShiftSuccessed();

                    if (!_runtimePlatformChecker.IsWindows())
                        await _toastNotificator.Notify(ToastNotificationType.Success, AppResources.UnCloseShiftTitle, AppResources.UnCloseShiftSuccessMsg, TimeSpan.FromSeconds(3), null);
                    else
                        SuccessMessageRequest(AppResources.UnCloseShiftSuccessMsg, AppResources.UnCloseShiftTitle);

                    IsUnClosShiftAcceptCancelMessageCLosed = true;


                }, AppResources.Ok, AppResources.Cancel, AppResources.UnCloseShiftTitle, onCancelCallback: () =>
                {
                    IsUnClosShiftAcceptCancelMessageCLosed = true;
                });
            }
            catch (Exception)
            {
                IsUnClosShiftAcceptCancelMessageCLosed = true;
            }
        }

        /// <summary>
        /// Unknown ids are ignored. isDeleteCalled is set true on every platform except Android,
        /// and it is set before the connectivity check, so it stays set when offline.
        /// </summary>
        public virtual async void CancelOperation(Guid operationId)
        {
            var operationToCancel = ExternalOperationsListItems.FirstOrDefault(t => t.Guid == operationId);
            if (operationToCancel == null)
                return;

            operationToCancel.isDeleteCalled = Device.RuntimePlatform != "Android" ? true : false;

            if (!await IsInternetConnected())
                return;

            await OnCancelOperation(operationId);
        }
        /// <summary>
        /// Acts only while the shift is open, that is with CloseDate null. A non-payment operation
        /// whose removal would make the shift cash negative is refused: cash 50 and amount 80 give
        /// 50 - 80 = -30, so an error is shown. Only operations with GenerateState None reach the
        /// delete confirmation; others are ignored silently.
        /// </summary>
        protected async Task OnCancelOperation(Guid operationId)
        {
            if (CurrentShift.CloseDate == null)
            {
                var operationToCancel = ExternalOperationsListItems.FirstOrDefault(t => t.Guid == operationId);

                double shiftCash = await FetchShiftCash(operationToCancel.Currency.CurGUID);
                double expectedCash = shiftCash;

                if (!operationToCancel.IsPayment && expectedCash - operationToCancel.Amount < 0 && operationToCancel.GenerateState == ExternalOperationGenerateState.None)
                {
                    ErrorMessageRequest(AppResources.DeletingMakeCurrencyBalanceNegative);
                    return;
                }
                if (operationToCancel.GenerateState == ExternalOperationGenerateState.None)
                    AcceptCancelMessageRequest(AppResources.DeleteMsg, async () =>
                    {
                        if (operationToCancel != null)
                        {
                            var previousState = operationToCancel.State;

                            // The state is set before saving so the saved model carries Canceled;
                            // when the save fails the previous state is restored and the item
                            // stays in the list.
                            operationToCancel.State = ExternalOperationState.Canceled;

                            if (!await SaveExternalOperation(operationToCancel.ExternalOperationModel))
                            {
                                operationToCancel.State = previousState;
                                ErrorMessageRequest(AppResources.UnableToCancelOperationMsg);
                                return;
                            }

                            operationToCancel.OnExternalOperationCanceled -= CancelOperation;
                            ExternalOperationsListItems.Remove(operationToCancel);
                        }

                    }, AppResources.Delete, AppResources.Cancel, AppResources.Delete, onCancelCallback: null);
            }
        }

        /// <summary>
        /// Reads the cash of the given currency for the shift currently held in memory.
        /// </summary>
        protected virtual async Task<double> FetchShiftCash(Guid currencyGuid)
        {
            return await DataRepository.ShiftService.GetShiftCashAsync(InMemoryDataRepository.CurrentShift.GUID, currencyGuid);
        }

        protected virtual async Task<bool> SaveExternalOperation(ExternalOperationModel externalOperation)
        {
            return await DataRepository.ExternalOperationService.SaveExternalOperation(externalOperation, true);
        }
        /// <summary>
        /// An existing entry is replaced at its own index so the list order is kept; the Remove and
        /// Insert each raise CollectionChanged and so refresh the count label. New entries get
        /// CancelOperation subscribed and are appended.
        /// </summary>
        public void AddOrUpdateExternalOperation(ExternalOperationViewModel externalOperation)
        {
            var foundOperation = ExternalOperationsListItems.FirstOrDefault(e => e.Guid == externalOperation.Guid);

            if (foundOperation != null)
            {
                var foundOperationIndex = ExternalOperationsListItems.IndexOf(foundOperation);
                ExternalOperationsListItems.Remove(foundOperation);
                ExternalOperationsListItems.Insert(foundOperationIndex, externalOperation);
            }
            else
            {
                externalOperation.OnExternalOperationCanceled += CancelOperation;
                ExternalOperationsListItems.Add(externalOperation);
            }

        }

        /// <summary>
        /// A null collection counts as 0. The title span is always black; a dark-blue count span is
        /// added only when the count is above 0, so 4 operations show the title followed by " 4" in
        /// localized form.
        /// </summary>
        FormattedString GetExternalOperationsTitleFormattedString()
        {
            int externalOperationsCount = ExternalOperationsListItems?.Count ?? 0;

            FormattedString formattedString = new FormattedString();
            formattedString.Spans.Add(new Span { Text = String.Format("{0}", AppResources.TransactionsCount), ForegroundColor = Color.Black, FontSize = ApplicationResourceDictionary.LargeFontSize });
            if (externalOperationsCount > 0)
                formattedString.Spans.Add(new Span { Text = $" { externalOperationsCount}".ToLocalizedString(), ForegroundColor = ApplicationResourceDictionary.DarkBlue, FontSize = ApplicationResourceDictionary.LargeFontSize });

            return formattedString;
        }

        /// <summary>
        /// All synchronization options are disabled before the station info sync; UnClosShift stops
        /// when this returns false.
        /// </summary>
        private async Task<bool> SyncStationInfo()
        {
            var synchronizationOptions = new SynchronizationOptions();
            synchronizationOptions.DisableAllOptions();
            return await Synchronizer.SyncStationInfo(synchronizationOptions);
        }
    }
}

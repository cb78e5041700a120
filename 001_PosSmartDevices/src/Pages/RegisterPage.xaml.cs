/*
 * Drives the register screen, which manages the shift (open, close, unclose, digest) and the list
 * of external operations for that shift. Each shift tap runs inside RunIsBusyTaskAsync and first
 * asks the view model whether it may go ahead. A user without the needed permission is sent to a
 * supervisor request, whose answer comes back through a callback. A shift opened in the popup is
 * copied into both the view model and the in-memory repository. View model message events are
 * wired in OnAppearing and unwired in OnDisappearing, so their alerts reach this page only while
 * it is shown.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using PosSmartDevices.Common;
using PosSmartDevices.Extenstions;
using PosSmartDevices.Pages.Base;
using PosSmartDevices.PageModels;
using Xamarin.Forms;
using PosSmartDevices.Enum;
using PosSmartDevices.Utilities;
using PosSmartDevices.Resources;
using PosSmartDevices.Pages.ExternalOperations;
using PosSmartDevices.PageModels.SqlLiteViewModels;
using PosSmartDevices.Data;
using PosSmartDevices.PageModels.Printing;
using Rg.Plugins.Popup.Extensions;

namespace PosSmartDevices.Pages
{
    public partial class RegisterPage : ContentPageBase
    {
        /// <summary>
        /// The same instance is also the page's BindingContext, so XAML bindings and this
        /// code-behind work on one shared model.
        /// </summary>
        public RegisterPageModel ViewModel { get; set; }

        /// <summary>
        /// The list item that is highlighted now, kept so its colours and delete icon can be
        /// restored when a different item is tapped.
        /// </summary>
        ExternalOperationViewModel selected;

        /// <summary>
        /// Popup for adding or editing an external operation; OnExternalOperationDone reads it and
        /// then sets it back to null, and returns early when it is already null.
        /// </summary>
        ExternalOperationPage2 externalOperationPage2;
        /// <summary>
        /// Kept after the popup is shown so OnOpenShiftDone can read the new shift and
        /// OnDisappearing can detach the Done handler.
        /// </summary>
        OpenShiftPage openShiftPage;
        ShiftDigestPage shiftDigestPage;

        /// <summary>
        /// Repository shared with the rest of the app; this page reads CurrentPosCard from it and
        /// writes CurrentShift to it when a shift is opened.
        /// </summary>
        InMemoryDataRepository _inMemoryRepository;
        public RegisterPage()
        {
            _inMemoryRepository = InMemoryDataRepository.GetInMemoryDataRepository();
            InitializeComponent();
            // The factory chooses among the three model types given as type arguments, and the
            // array holds that model's constructor arguments; the result is stored in both
            // ViewModel and BindingContext.
            BindingContext = ViewModel = Common.Factory.CreateViewModel<RegisterPageModel, SqlLiteRegisterPageModel, MixModeRegisterPageModel>(new object[] { ToastNotification.GetToastNotificator(), DependencyService.Get<Interfaces.IRuntimePlatformChecker>() });
        }
      
        #region MVVM EventHandlers

        private void SuccessMessageEventHandler(string title, string message)
        {
            Common.AlertManager.DisplayAlert(title, message, AppResources.Ok);
        }
        private void NoInternetConnectionEventHandler()
        {
            ShowNoInternetConnectionAlert();
        }

        private void AcceptCancelMessageEventHandler(MessagingCenterArgs messageArgs)
        {
            AcceptCancelCallBack(messageArgs);
        }
        private void ErrorMessageEventHandler(string message)
        {
            ShowErrorMessage(message);
        }

        private void ErrorMessageAlertEventHandler(string title, string message)
        {
            ShowErrorMessage(title, message);
        }
        #endregion

        #region UIEventHandlers

        private async void OnClick_OpenShift(object sender, EventArgs e)
        {
            // A new OpenShiftPage is built on each tap, and its Done handler is attached before
            // the popup is shown, so OnOpenShiftDone runs when the popup's model raises Done; when
            // CanOpenShift returns false nothing opens.
            await RunIsBusyTaskAsync(async () =>
                {
                    if (!await ViewModel.CanOpenShift())
                        return;

                    openShiftPage = new OpenShiftPage();
                    openShiftPage.ViewModel.Done += OnOpenShiftDone;
                    await ShowPopupPageAsync(openShiftPage);
                }, false);
        }

        /// <summary>
        /// Callback from Supervisor.GetPermission in OnClick_CloseShift; a null or empty
        /// dictionary, or a false ClosingShift entry, counts as a refusal and ends with an error
        /// message.
        /// </summary>
        private async void OnCloseShiftSupervisorApprovalDone(System.Collections.Generic.Dictionary<EmployeePermissionType, bool> supervisorHasPermissions)
        {
            // 1 - supervisorHasPermissions is null -> Supervisor didn't permitted.
            // 2 - supervisorHasPermissions is not null AND a closing shift permission not set -> Supervisor didn't permitted.
            if (supervisorHasPermissions == null || supervisorHasPermissions.Count == 0 || !supervisorHasPermissions[EmployeePermissionType.ClosingShift])
            {
                ShowErrorMessage(AppResources.ClosingShiftMissingAuthority);
                return;
            }
            // If the tap lock cannot be taken the check is skipped; when it is taken, it is
            // released only after the awaited call returns.
            if (this.AcquireTapLock(3))
            {
                if (ViewModel.CurrentShift != null && ViewModel.CurrentShift.IsOpenedShift)
                    await ViewModel.IsThereOpenedTickets();

                this.ReleaseTapLock();
            }
        }

        private async void OnClick_CloseShift(object sender, EventArgs e)
        {
            await RunIsBusyTaskAsync(async () =>
                {
                    // A user without the closing permission never reaches the close logic here: if
                    // the station has supervisors, a permission request is sent and the answer
                    // comes back later in OnCloseShiftSupervisorApprovalDone; otherwise an error
                    // is shown.
                    if (!ViewModel.IsCurrentUserHasClosingShiftPermission)
                    {
                        if (Supervisor.IsStationContainsSupervisors())
                            Supervisor.GetPermission(Guid.Empty, 0, OnCloseShiftSupervisorApprovalDone, EmployeePermissionType.ClosingShift);
                        else
                            ShowErrorMessage(AppResources.ClosingShiftMissingAuthority);
                        return;
                    }

                    if (this.AcquireTapLock(3))
                    {
                        // Only an open shift goes on to IsThereOpenedTickets; a missing or already
                        // closed shift makes the tap do nothing.
                        if (ViewModel.CurrentShift != null && ViewModel.CurrentShift.IsOpenedShift)
                            await ViewModel.IsThereOpenedTickets();

                        this.ReleaseTapLock();
                    }
                }, !ViewModel.IsClosShiftAcceptCancelMessageCLosed); // when run the accept cancel message we shouldn't display the busy indicator as it closes with animation
        }

        /// <summary>
        /// Approval path for unclosing: unlike closing, it takes no tap lock, and it calls
        /// UnClosShift only when the current shift is closed.
        /// </summary>
        private void OnUnCloseShiftSupervisorApprovalDone(System.Collections.Generic.Dictionary<EmployeePermissionType, bool> supervisorHasPermissions)
        {
            // 1 - supervisorHasPermissions is null -> Supervisor didn't permitted.
            // 2 - supervisorHasPermissions is not null AND an unclosing shift permission not set -> Supervisor didn't permitted.
            if (supervisorHasPermissions == null || supervisorHasPermissions.Count == 0 || !supervisorHasPermissions[EmployeePermissionType.UnClosingShift])
            {
                ShowErrorMessage(AppResources.UnClosingShiftMissingAuthority);
            }
            else if (ViewModel.CurrentShift != null && ViewModel.CurrentShift.IsClosedShift)
                ViewModel.UnClosShift();
        }

        private async void OnClick_UnCloseShift(object sender, EventArgs e)
        {
            await RunIsBusyTaskAsync(async () =>
                {
                    // Mirrors the close flow: a missing permission leads to a supervisor request
                    // answered in OnUnCloseShiftSupervisorApprovalDone, or to an error when the
                    // station has no supervisors.
                    if (!ViewModel.IsCurrentUserHasUnClosingShiftPermission)
                    {
                        if (Supervisor.IsStationContainsSupervisors())
                            Supervisor.GetPermission(Guid.Empty, 0, OnUnCloseShiftSupervisorApprovalDone, EmployeePermissionType.UnClosingShift);
                        else
                            ShowErrorMessage(AppResources.UnClosingShiftMissingAuthority);
                        return;
                    }

                    if (ViewModel.CurrentShift != null && ViewModel.CurrentShift.IsClosedShift)
                    {
                        await ViewModel.UnClosShift();
                    }
                }, !ViewModel.IsUnClosShiftAcceptCancelMessageCLosed);
        }

        private async void OnClick_ShiftDigest(object sender, EventArgs e)
        {
            await RunIsBusyTaskAsync(async () =>
            {
                if (ViewModel.CurrentShift != null)
                {
                    // Connectivity is checked only in mix mode; for example, IsMixMode true and
                    // IsInternetConnected false leave isOffline true and show the error, while
                    // IsMixMode false keeps isOffline false and skips the check.
                    var isOffline = _inMemoryRepository.CurrentPosCard.IsMixMode;
                    if (isOffline)
                        isOffline = ! await ViewModel.IsInternetConnected(false);
                    if (isOffline)
                    {
                        ShowErrorMessage(AppResources.ConnectionError, AppResources.NoInternetConnectionMsg);
                        return;
                    }
                    shiftDigestPage = new ShiftDigestPage();
                    // The digest page loads its own data through its view model; when LoadInfo
                    // returns false, an info message is shown and the page is never pushed.
                    var shiftDigestviewModel = (shiftDigestPage.BindingContext as ShiftDigestPageViewModel);
                    if (!await shiftDigestviewModel.LoadInfo())
                    {
                        ShowInfoMessage(AppResources.NoShiftDigestResult);
                        return;
                    }
                    await ShowPageAsync(shiftDigestPage);
                }
            }, false);
        }

        private async void OnOpenShiftDone()
        {
            // Detached first so that one popup delivers this callback only once.
            openShiftPage.ViewModel.Done -= OnOpenShiftDone;
            // The register model listens to property changes on the new shift object before that
            // object becomes the current shift.
            openShiftPage.ViewModel.CurrentShift.PropertyChanged += ViewModel.CurrentShift_PropertyChanged;
            // The view model and the repository end up holding the same shift instance.
            _inMemoryRepository.CurrentShift = ViewModel.CurrentShift = openShiftPage.ViewModel.CurrentShift;
            ViewModel.OnShiftChanged(ViewModel.CurrentShift);
            // A non-null OpenDate is taken as the sign that opening succeeded; otherwise an error
            // alert is shown and the popup is left in place.
            if (ViewModel.CurrentShift != null && ViewModel.CurrentShift.OpenDate != null)
            {
                // On UWP an alert is shown instead of a three-second toast.
                if (Device.RuntimePlatform== "UWP")
                    Common.AlertManager.DisplayAlert(AppResources.CreateShiftMsgTitle, AppResources.CreateShiftMsg, AppResources.Ok);
                else
                    ToastNotification.ShowToast(Plugin.Toasts.ToastNotificationType.Success, AppResources.CreateShiftMsgTitle, AppResources.CreateShiftMsg, TimeSpan.FromSeconds(3));
                // The popup stack is walked from the top, and only the first OpenShiftPage found
                // is removed, without animation; any other popups stay open.
                foreach (var item in Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopupStack.Reverse())
                {
                    if (item != null && item is OpenShiftPage)
                    {
                        await Rg.Plugins.Popup.Services.PopupNavigation.Instance.RemovePageAsync(item, false);
                        break;
                    }
                }
            }
            else
                Common.AlertManager.DisplayAlert(AppResources.Error, AppResources.ErrorInOpeningShift, AppResources.Ok);
        }

        private void NewOperationClicked(object sender, EventArgs args)
        {
            // A new operation may be added only when the view model allows it and a shift exists
            // that has no CloseDate; passing null to the popup means there is no existing
            // operation to edit.
            if (ViewModel.CanOpenExternalOperationsPage() && ViewModel.CurrentShift != null && !ViewModel.CurrentShift.CloseDate.HasValue)
            {
                externalOperationPage2 = new ExternalOperationPage2(null, OnDataTransferSuccess, OnExternalOperationDone);
                ShowPopupPage(externalOperationPage2);
            }
        }

        void OnDataTransferSuccess()
        {
            // Passed to each ExternalOperationPage2 as its data-transfer success callback, so the
            // list is reloaded with true after a transfer.
            ViewModel.LoadExternalOperations(true);
        }

        /// <summary>
        /// On external operations list item selected.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="args">Arguments.</param>
        private void OnExternalOperationEdit(object sender, ItemTappedEventArgs args)
        {
            if (ExternalOperationListView == null)
                return;
            var item = ExternalOperationListView.SelectedItem as ExternalOperationViewModel;
            // A tap caused by the delete icon sets isDeleteCalled; that tap is swallowed once and
            // the flag is cleared, so no edit popup opens.
            if (item != null && item.isDeleteCalled)
            {
                item.isDeleteCalled = false;
                return;
            }
            // Every item is reset before the highlight moves to the tapped item.
            foreach (var eoItem in ViewModel.ExternalOperationsListItems)
                eoItem.Reset();
            if (selected != null)
            {
                selected.BackgroundColor = ApplicationResourceDictionary.ListItemBackgroundColor;
                selected.AccountTextColor = ApplicationResourceDictionary.ListItemTextColor;
                selected.TextColor = Color.Gray;
                selected.DeleteItemImageSource = MarkupExtensions.ImageResourceExtension.GetImageSource("Minus.png");
            }
            selected = item;
            if (selected != null)
            {
                selected.BackgroundColor = ApplicationResourceDictionary.SelectedListItemBackgroundColor;
                selected.AccountTextColor = selected.TextColor = ApplicationResourceDictionary.SelectedListItemTextColor;
                selected.DeleteItemImageSource = MarkupExtensions.ImageResourceExtension.GetImageSource("MinusWhite.png");
            }
            // Editing is offered only while the shift has no CloseDate and the item's
            // GenerateState is None; the popup receives selected.Copy() rather than the list item
            // itself.
            if (!ViewModel.CurrentShift.CloseDate.HasValue)
            {
                if (selected.GenerateState == ExternalOperationGenerateState.None)
                {
                    selected.IsEditMode = true;
                    externalOperationPage2 = new ExternalOperationPage2(selected.Copy(), OnDataTransferSuccess, OnExternalOperationDone);
                    ShowPopupPage(externalOperationPage2);
                }
            }
        }

        async void OnExternalOperationDone()
        {
            if (externalOperationPage2 == null)
                return;
            externalOperationPage2.ViewModel.Done -= OnExternalOperationDone;
            // The order matters: popups are closed first, then the popup's
            // CurrentExternalOperation is merged into the list and the cash drawer is opened, and
            // only then is the field cleared, because the earlier steps still read it.
            await this.Navigation.PopAllPopupAsync();
            ViewModel.AddOrUpdateExternalOperation(externalOperationPage2.ViewModel.CurrentExternalOperation);
            await HandelOpenCashDrawer();
            externalOperationPage2 = null;
        }
        #endregion

        #region OVERRIDES

        /// <summary>
        /// Each += here has a matching -= in OnDisappearing, so handlers do not pile up when the
        /// page appears more than once.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
            if (null == ViewModel)
                return;

            ViewModel.LoadExternalOperations(false);
            ViewModel.AcceptCancelMessageEvent += AcceptCancelMessageEventHandler;
            ViewModel.NoInternetConnectionEvent += NoInternetConnectionEventHandler;
            ViewModel.ErrorMessageEvent += ErrorMessageEventHandler;
            ViewModel.ErrorMessageAlertEvent += ErrorMessageAlertEventHandler;
            ViewModel.SuccessMessageEvent += ShowSuccessMessage;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            // openShiftPage is null until the first open-shift tap, hence the null check.
            if (openShiftPage != null)
                openShiftPage.ViewModel.Done -= OnOpenShiftDone;
            ViewModel.AcceptCancelMessageEvent -= AcceptCancelMessageEventHandler;
            ViewModel.NoInternetConnectionEvent -= NoInternetConnectionEventHandler;
            ViewModel.ErrorMessageEvent -= ErrorMessageEventHandler;
            ViewModel.ErrorMessageAlertEvent -= ErrorMessageAlertEventHandler;
            ViewModel.SuccessMessageEvent -= ShowSuccessMessage;
        }

        /// <summary>
        /// For each tappable image, only the first gesture recognizer is checked; if it is a
        /// TapGestureRecognizer, its handler is detached and every recognizer on that view is
        /// cleared.
        /// </summary>
        private void CleanImagesEvents()
        {
            if (openShiftButton.GestureRecognizers != null && openShiftButton.GestureRecognizers.Count > 0 && openShiftButton.GestureRecognizers[0] != null && openShiftButton.GestureRecognizers[0] is TapGestureRecognizer)
            {
                (openShiftButton.GestureRecognizers[0] as TapGestureRecognizer).Tapped -= OnClick_OpenShift;
                openShiftButton.GestureRecognizers.Clear();
            }

            if (closeShiftButton.GestureRecognizers != null && closeShiftButton.GestureRecognizers.Count > 0 && closeShiftButton.GestureRecognizers[0] != null && closeShiftButton.GestureRecognizers[0] is TapGestureRecognizer)
            {
                (closeShiftButton.GestureRecognizers[0] as TapGestureRecognizer).Tapped -= OnClick_CloseShift;
                closeShiftButton.GestureRecognizers.Clear();
            }

            if (UnCloseShiftImage.GestureRecognizers != null && UnCloseShiftImage.GestureRecognizers.Count > 0 && UnCloseShiftImage.GestureRecognizers[0] != null && UnCloseShiftImage.GestureRecognizers[0] is TapGestureRecognizer)
            {
                (UnCloseShiftImage.GestureRecognizers[0] as TapGestureRecognizer).Tapped -= OnClick_UnCloseShift;
                UnCloseShiftImage.GestureRecognizers.Clear();
            }

            if (ShiftDigestImage.GestureRecognizers != null && ShiftDigestImage.GestureRecognizers.Count > 0 && ShiftDigestImage.GestureRecognizers[0] != null && ShiftDigestImage.GestureRecognizers[0] is TapGestureRecognizer)
            {
                (ShiftDigestImage.GestureRecognizers[0] as TapGestureRecognizer).Tapped -= OnClick_ShiftDigest;
                ShiftDigestImage.GestureRecognizers.Clear();
            }

            if (NewOperationImage.GestureRecognizers != null && NewOperationImage.GestureRecognizers.Count > 0 && NewOperationImage.GestureRecognizers[0] != null && NewOperationImage.GestureRecognizers[0] is TapGestureRecognizer)
            {
                (NewOperationImage.GestureRecognizers[0] as TapGestureRecognizer).Tapped -= NewOperationClicked;
                NewOperationImage.GestureRecognizers.Clear();
            }
        }
        #endregion

        public async Task HandelOpenCashDrawer()
        {
            // A new PrintManager is built over the view model's repository on each call, and the
            // method awaits the drawer opening.
            PrintManager printMgr = new PrintManager(ViewModel.InMemoryDataRepository);
            await printMgr.OpenCashDrawer();
        }
    }
}

/*
 * Shows a ticket in a popup for review and lets the user edit, cancel, finish or close it. The
 * constructor builds the view model and sets the layout from the review state and the ticket
 * state. OnAppearing subscribes to view model events, and OnDisappearing unsubscribes, closes the
 * view model and disposes the items list. The cancel, edit and done actions each compare the
 * ticket with its server version and stop with an error message if they differ. Edit and done then
 * copy the reviewed ticket into the shared material view model before asking the view model to
 * process the order.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using PosSmartDevices.Pages.Base;
using PosSmartDevices.PageModels;
using PosSmartDevices.Resources;
using PosSmartDevices.Enum;
using PosSmartDevices.PageModels.OrdersViewModels;
using Rg.Plugins.Popup.Services;
using PosSmartDevices.Common;
using Rg.Plugins.Popup.Extensions;
using PosSmartDevices.Data;
using PosSmartDevices.Models.Orders;
using PosSmartDevices.Round;

namespace PosSmartDevices.Pages.Orders
{
    public partial class OrderReviewPage : PopupPageBase
    {
        /// <summary>
        /// This is also the BindingContext, and the view model events that the page subscribes to
        /// are attached to this instance.
        /// </summary>
        public OrderReviewPageViewModel ViewModel { get; set; }

        #region WidthRequest
        MaterialViewModel _materialViewModel = null;

        /// <summary>
        /// Created on the first cancel request and reused afterwards, with Initialize supplying the
        /// current reason and callback again.
        /// </summary>
        CancelOrderReasonPage CancelOrderReasonPage = null;

        /// <summary>
        /// Set to false while the cancel-reason popup is open, so OnSizeAllocated ignores size
        /// changes until OnDoneCancelReason sets it back to true.
        /// </summary>
        bool AllocateSize = true;

        /// <summary>
        /// Holds the last allocated size, so the grid size is recomputed only when the size
        /// actually changes.
        /// </summary>
        double _width = 0, _height = 0;
        #endregion

        public OrderReviewPage(TicketViewModel ticketViewModel, MaterialViewModel materialViewModel, OrderReviewState state = OrderReviewState.ReadOnly)
        {
            InitializeComponent();

            // The view model must exist before Initialize runs, because InitializeUI reads
            // ViewModel.Ticket.State.
            BindingContext = ViewModel = new OrderReviewPageViewModel(ticketViewModel, materialViewModel, state);

            Initialize(ticketViewModel, materialViewModel, state);

            lblState.IsVisible = state != OrderReviewState.PickupClosingOut;

            // Trip times are hidden for tickets that are Paid or New.
            lblTripTimesText.IsVisible = ViewModel.Ticket.State != (int)TicketState.Paid && ViewModel.Ticket.State != (int)TicketState.New;

            // In both closing-out states the close button is moved to the first grid column.
            if (state == OrderReviewState.PickupClosingOut || state == OrderReviewState.TripClosingOut)
            {
                btnClose.SetValue(Grid.ColumnProperty, 0);
            }
        }

        void CheckCanCancelOrderEventHandler()
        {
            if (CancelOrderReasonPage == null)
                CancelOrderReasonPage = new CancelOrderReasonPage(ViewModel.CancelReason, OnDoneCancelReason);
            else
                CancelOrderReasonPage.Initialize(ViewModel.CancelReason, OnDoneCancelReason);

            // Size handling is paused before the child popup is shown.
            AllocateSize = false;
            ShowPopupPage(CancelOrderReasonPage);
        }

        void Initialize(TicketViewModel ticketViewModel, MaterialViewModel materialViewModel, OrderReviewState state = OrderReviewState.ReadOnly)
        {
            _materialViewModel = materialViewModel;

            InitializeUI();
        }

        void InitializeUI()
        {
            OrderNoteTitleLabel.HorizontalOptions = Common.Configuration.IsRtl() ? LayoutOptions.EndAndExpand : LayoutOptions.StartAndExpand;
            // The second state column takes the remaining width only for Waiting or EnRoute
            // tickets; otherwise it collapses to zero width.
            stateGrid.ColumnDefinitions[1].Width = ViewModel.Ticket.State == (int)TicketState.Waiting || ViewModel.Ticket.State == (int)TicketState.EnRoute
                ? new GridLength(1, GridUnitType.Star)
                : new GridLength(0);
            lblState.HorizontalOptions = ViewModel.Ticket.State == (int)TicketState.Waiting || ViewModel.Ticket.State == (int)TicketState.EnRoute
                ? LayoutOptions.CenterAndExpand
                : LayoutOptions.StartAndExpand;
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            // This returns before base.OnSizeAllocated, so the base layout pass is skipped as well
            // while the flag is false.
            if (!AllocateSize) return;

            base.OnSizeAllocated(width, height);

            if (_width != width || _height != height)
            {
                _width = width;
                _height = height;

                CalculatePageSize();
            }
        }

        private void CalculatePageSize()
        {
            // The grid takes 70% of the width and 85% of the height, truncated to whole units; for
            // example, 1000 x 600 gives 700 x 510.
            MainGrid.WidthRequest = (int)((_width * 70) / 100);

            MainGrid.HeightRequest = (int)((_height * 85) / 100);
        }

        async void CancelOrderButton_Clicked(object sender, EventArgs e)
        {
            // An order can only be cancelled while the local ticket matches the server version.
            if (!await CompareWithServerVersion())
                return;

            ViewModel.CheckCancelOrderPermission();
        }

        private async void OnDoneCancelReason(string reason)
        {
            // Removes this handler from the page's Done event; Initialize passes it in again on
            // the next cancel request.
            if (CancelOrderReasonPage != null)
                CancelOrderReasonPage.Done -= OnDoneCancelReason;

            AllocateSize = true;

            ViewModel.CancelReason = reason;

            // Awaited so that OrderCancellation runs only after CancelOrder completes.
            await ViewModel.CancelOrder();

            ViewModel.OrderCancellation();
        }

        private void AcceptCancelMessageEventHandler(MessagingCenterArgs messageArgs)
        {
            AcceptCancelCallBack(messageArgs);
        }

        private void ErrorMessageEventHandler(string message)
        {
            ShowErrorMessage(message);
        }

        void EditOrderButton_Clicked(object sender, EventArgs e)
        {
            // If another transaction is being edited, the view model handles cancelling it, and
            // EditOrder then runs when the view model raises OnCancelCurrentTicket.
            if (ViewModel.ThereIsEditingTransaction())
                ViewModel.HandleCancelCurrentTransaction();
            else
                EditOrder();
        }

        async void EditOrder()
        {
            if (!await CheckCanEditTicket())
                return;

            // The review popup closes before the ticket is copied into the material view model.
            await Navigation.PopPopupAsync(true);

            UpdateCurrentTicket();

            // Editing reopens the ticket, so its closing-out flag is cleared.
            _materialViewModel.CurrentTicket.IsClosingOut = false;

            ViewModel.ProcessOrder();
        }

        private async Task<bool> CheckCanEditTicket()
        {
            var canEditTicket = ViewModel.Ticket.CanEditTicket();

            // The two tax checks run before the server comparison, so a missing tax assignment is
            // reported without a server call.
            if (canEditTicket == CanEditTicketResult.MaterialGCCTaxNotAssigned)
            {
                ShowErrorMessage(AppResources.MaterialHasNoTaxCoding);

                return false;
            }

            if (canEditTicket == CanEditTicketResult.CustomerGCCTaxLocationNotAssigned)
            {
                ShowErrorMessage(AppResources.CustomerGCCTaxLocationNotAssigned);

                return false;
            }

            if (!await CompareWithServerVersion())
                return false;

            return true;
        }

        private async Task<bool> CompareWithServerVersion()
        {
            OrderHelper orderHelper = new OrderHelper();

            var compareResult = await orderHelper.CompareWithServerVersion(ViewModel.Ticket);

            // Any result other than TheSame blocks the action and shows the message that matches
            // that result.
            if (compareResult != OrderCompareWithServerVersionResult.TheSame)
            {
                ShowErrorMessage(orderHelper.GetCompareWithServerVersionResulMsg(compareResult));

                return false;
            }

            return true;
        }

        void CloseOrderButton_Clicked(object sender, EventArgs e)
        {
            PopupNavigation.Instance.PopAsync();
        }

        async void DoneButton_Clicked(object sender, EventArgs e)
        {
            // Without a connection the alert is shown and the review popup stays open.
            if (!await ViewModel.IsConnected())
            {
                ShowNoInternetConnectionAlert();
                return;
            }

            // The popup is closed before the server comparison, so if the comparison fails the
            // error appears after the review has already closed.
            await Navigation.PopPopupAsync(true);

            if (!await CompareWithServerVersion())
                return;

            // A new number for the ticket's type is fetched before the note is generated, so the
            // note is built after the number changes.
            ViewModel.Ticket.Number = await DataRepository.TicketsService.GetNextNewTicketNumber(ViewModel.Ticket.Type);

            ViewModel.Ticket.Note = ViewModel.Ticket.GenerateOrderNote();

            UpdateCurrentTicket();

            ViewModel.ProcessOrder();
        }

        void UpdateCurrentTicket()
        {
            // After this line CurrentTicket and ViewModel.Ticket are the same object, so the
            // writes that follow change both.
            _materialViewModel.CurrentTicket = ViewModel.Ticket;

            _materialViewModel.CurrentTicket.OrderInfo = ViewModel.Ticket.OrderInfo.Copy();

            _materialViewModel.CurrentTicket.CustomerGuid = ViewModel.Ticket.CustomerGuid;

            _materialViewModel.CurrentTicket.CustomerName = ViewModel.CustomerName;

            _materialViewModel.CurrentTicket.IsCustomerChangeable = false;

            // Delivery and pickup handling runs first, and rounding is cancelled on the updated
            // ticket only after it.
            _materialViewModel.HandleDeliveryPickupOrder();

            RoundingFactory.CancelRounding(_materialViewModel.CurrentTicket);
        }

        void SubscribeUIEvent()
        {
            // Handlers are attached only when a view model exists.
            if (ViewModel != null)
            {
                ViewModel.OnCancelCurrentTicket += EditOrder;

                ViewModel.AcceptCancelMessageEvent += AcceptCancelMessageEventHandler;

                ViewModel.CheckCanCancelOrder += CheckCanCancelOrderEventHandler;

                ViewModel.ErrorMessageEvent += ErrorMessageEventHandler;
            }
        }

        void UnSubscribeUIEvent()
        {
            if (ViewModel != null)
            {
                ViewModel.OnCancelCurrentTicket -= EditOrder;

                ViewModel.AcceptCancelMessageEvent -= AcceptCancelMessageEventHandler;

                ViewModel.CheckCanCancelOrder -= CheckCanCancelOrderEventHandler;

                ViewModel.ErrorMessageEvent -= ErrorMessageEventHandler;
            }

            // Besides the view model events, this also detaches the four button click handlers.
            btnClose.Clicked -= CloseOrderButton_Clicked;

            CancelOrderButton.Clicked -= CancelOrderButton_Clicked;

            EditOrderButton.Clicked -= EditOrderButton_Clicked;

            DoneButton.Clicked -= DoneButton_Clicked;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            // The view model is closed before the event handlers are removed.
            ViewModel.ClosePage();

            UnSubscribeUIEvent();

            OrderItems.Dispose();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            SubscribeUIEvent();

            // In offline data transfer mode sales orders are unavailable, so an error is shown and
            // the popup is closed right after the event subscription.
            if (InMemoryDataRepository.GetInMemoryDataRepository().CurrentPosCard.DataTransferMode == DataTransferMode.Offline)
            {
                ShowErrorMessage(AppResources.CannotUserSalesOrders);

                Navigation.PopPopupAsync();
            }
        }
    }
}

/*
 * Drives a popup that asks for a reason before an order is cancelled or sent back to waiting. The
 * target event comes from the parent page and decides the title and which options flag may require
 * a non-blank reason. On OK it updates the parent's order and order event, calls the parent's
 * FinishReason and removes the popup. Cancel only removes the popup.
 */
using static PosSmartDevices.Data.SqlLiteDataRepository;
using PosSmartDevices.Enum;
using PosSmartDevices.PageModels.Base;
using PosSmartDevices.Resources;
using Rg.Plugins.Popup.Services;
using System;
using Xamarin.Forms;

namespace PosSmartDevices.PageModels.OrdersViewModels
{
    public class DeliveryOptionReasonPageViewModel : ViewModelBase
    {
        private OrderEventType eventType;
        private PosSmartDevices.Pages.Orders.DeliveryOptionReasonPage Parent;
        private string _title;
        private string _reason;
        /// <summary>
        /// Only the two handled event types get a title; any other event leaves Title null. Reason
        /// starts empty so the Trim in OnOk has a string to work on.
        /// </summary>
        public DeliveryOptionReasonPageViewModel(Pages.Orders.DeliveryOptionReasonPage parent)
        {
            eventType = parent.TargetEventType;
            Parent = parent;
            if (eventType == OrderEventType.CancelOrder)
                Title = AppResources.CancelReason;
            if (eventType == OrderEventType.ToWaiting)
                Title = AppResources.ToWaitingReason;

            OkCommand = new Command(OnOk);
            CancelCommand = new Command(OnCancel);
            Reason = string.Empty;
        }
        /// <summary>
        /// A blank reason when the option requires one shows an error and returns early, leaving
        /// the popup open and the order untouched. Event types other than the two handled ones skip
        /// the state change but still run the common steps below.
        /// </summary>
        private void OnOk(object obj)
        {
            switch (eventType)
            {
                case OrderEventType.CancelOrder:
                    if (OptionsService.GetOrdersOptions().ForceCancelReason && Reason.Trim() == string.Empty)
                    {
                        ErrorMessageRequest(AppResources.ForceCancelReasonError);
                        return;
                    }
                    Parent.Ordr.State = (int)TicketState.Canceled;
                    break;
                case OrderEventType.ToWaiting:
                    if (OptionsService.GetOrdersOptions().ForceBackToWaitingReason && Reason.Trim() == string.Empty)
                    {
                        ErrorMessageRequest(AppResources.ForceToWaitingReasonError);
                        return;
                    }
                    Parent.Ordr.State = (int)TicketState.Waiting;
                    // An order going back to waiting is unassigned from its driver.
                    Parent.Ordr.OrderInfo.DriverGUID = Guid.Empty;
                    break;
                default:
                    break;
            }
            // These values are zeroed for every event type before the event and reason are
            // recorded on the parent.
            Parent.Ordr.LaterValue = 0;
            Parent.Ordr.CollectionValue = 0;
            Parent.OrderEvent.Event = eventType;
            Parent.OrderEvent.Reason = Reason;
            Parent.FinishReason();
            // The removal task is not awaited, so OnOk returns before the popup is gone.
            PopupNavigation.Instance.RemovePageAsync(Parent, true);
        }
        private void OnCancel(object obj)
        {
            PopupNavigation.Instance.RemovePageAsync(Parent, true);
        }
        public Command OkCommand { get; set; }
        public Command CancelCommand { get; set; }
        public string Title
        {
            get => _title;
            set { SetProperty(ref _title, value); }
        }
        public string Reason
        {
            get => _reason;
            set { SetProperty(ref _reason, value); }
        }
    }
}

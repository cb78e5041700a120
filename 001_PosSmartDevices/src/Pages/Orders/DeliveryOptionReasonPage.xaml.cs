/*
 * A popup page that collects a reason for an order event and holds the ticket, the event and the
 * target event type as public properties. The constructor passes the page itself to its view
 * model. FinishReason raises OnFinishingReason for subscribers, and error messages from the view
 * model appear as alerts.
 */
using System;
using PosSmartDevices.Common;
using PosSmartDevices.Enum;
using PosSmartDevices.Models.Orders;
using PosSmartDevices.PageModels;
using PosSmartDevices.PageModels.OrdersViewModels;
using PosSmartDevices.Pages.Base;
using PosSmartDevices.Resources;
using PosSmartDevices.Services;
using Rg.Plugins.Popup.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PosSmartDevices.Pages.Orders
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DeliveryOptionReasonPage : PopupPageBase
    {
        private DeliveryOptionReasonPageViewModel ViewModel;
        public TicketViewModel Ordr { get; set; }
        public OrderEvent OrderEvent { get; set; }
        public OrderEventType TargetEventType { get; set; }

        /// <summary>
        /// Starts with an empty handler, so FinishReason can raise it without a null check even
        /// when nobody has subscribed.
        /// </summary>
        public event Action OnFinishingReason = () => { };

        public DeliveryOptionReasonPage(TicketViewModel _order, OrderEvent _orderEvent, OrderEventType _eventType)
        {
            InitializeComponent();

            Ordr = _order;
            OrderEvent = _orderEvent;
            TargetEventType = _eventType;

            // Puts the cursor in the reason field as soon as the page is built.
            txtReason.Focus();

            BindingContext = ViewModel = new DeliveryOptionReasonPageViewModel(this);
            // Sends view-model error messages to an alert with localized title and button text.
            ViewModel.ErrorMessageEvent += ErrorMessageEventHandler;
        }
        

        public void FinishReason()
        {
            OnFinishingReason();
        }

        private void ErrorMessageEventHandler(string message)
        {
            AlertManager.DisplayAlert(AppResources.Error, message, AppResources.Ok);
        }
    }
}

/*
 * Backs a page that collects an order's cancel reason. Whether a reason is required comes from the
 * orders options, and EnableDone tells the page when the confirm action is allowed.
 */
using static PosSmartDevices.Data.SqlLiteDataRepository;
using PosSmartDevices.PageModels.Base;


namespace PosSmartDevices.PageModels.OrdersViewModels
{
    public class CancelOrderReasonPageViewModel : ViewModelBase
    {
        private string _reason;
        /// <summary>
        /// EnableDone is computed from Reason, so its change is raised here as well to keep the
        /// confirm state current.
        /// </summary>
        public string Reason { get => _reason; set { SetProperty(ref _reason, value); OnPropertyChanged(nameof(EnableDone)); } }

        private bool _forceCancelReason;

        public bool ForceCancelReason
        {
            get => _forceCancelReason;
            set
            {
                SetProperty(ref _forceCancelReason, value);
            }
        }

        /// <summary>
        /// Done is allowed when no reason is forced, or when the reason has non-whitespace text.
        /// For example, a forced reason of "   " gives false.
        /// </summary>
        public bool EnableDone => (!ForceCancelReason || (!string.IsNullOrWhiteSpace(Reason)));
        public CancelOrderReasonPageViewModel(string reason)
        {
            Initialize(reason);
        }

        public void Initialize(string reason)
        {
            Reason = reason;
            ForceCancelReason = OptionsService.GetOrdersOptions().ForceCancelReason;
        }
    }
}

/*
 * A popup collects a cancellation reason and passes it to a callback supplied by the caller when
 * Done is clicked. The constructor builds the view model from the reason. Initialize then
 * subscribes the callback to the Done event and shows or collapses the second grid row according
 * to ForceCancelReason. OnDisappearing removes that subscription.
 */
using System;
using PosSmartDevices.PageModels.OrdersViewModels;
using PosSmartDevices.Pages.Base;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PosSmartDevices.Pages.Orders
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CancelOrderReasonPage : PopupPageBase
    {
        private double _width;
        private double _height;
        public CancelOrderReasonPageViewModel ViewModel { get; set; }

        public event Action<string> Done = delegate { };
        public event Action<string> OnDone = delegate { };

        public CancelOrderReasonPage(string reason ,Action<string> onDone)
        {
            
            InitializeComponent();
            // The view model must be assigned before Initialize runs, because Initialize reads
            // ViewModel.
            BindingContext = ViewModel = new CancelOrderReasonPageViewModel(reason);
            Initialize(reason,onDone);
        }

        public void Initialize(string reason, Action<string> onDone)
        {
            ViewModel.Initialize(reason);
            OnDone = onDone;
            Done += OnDone;
            // When ForceCancelReason is true, row 1 takes all remaining space. Otherwise a height
            // of 0 collapses the row.
            MainGrid.RowDefinitions[1].Height=ViewModel.ForceCancelReason ? new GridLength(1, GridUnitType.Star) :0;
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            // The page is resized only when the allocated size really changes, so repeated calls
            // with the same values do no extra work.
            if (_width != width || _height != height)
            {
                _width = width;
                _height = height;
                CalculatePageSize();
            }

        }

        private void CalculatePageSize()
        {
            // For example, a 1000 x 800 allocation gives a 300 x 280 grid (30% and 35%).
            MainGrid.WidthRequest = (int)((_width * 30) / 100);
            MainGrid.HeightRequest = (int)((_height * 35) / 100);
        }

        private void DoneButton_Clicked(object sender, EventArgs e)
        {
           // The popup does not close itself here. Whatever happens next depends on the callback
           // that Initialize subscribed.
           Done(ViewModel.Reason);
        }

        protected override void OnDisappearing()
        {
            // This undoes the subscription made in Initialize, so the callback is not left
            // attached to this page once it is gone.
            Done -= OnDone;
            base.OnDisappearing();
        }
    }
}

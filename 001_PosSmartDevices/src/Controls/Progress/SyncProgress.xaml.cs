/*
 * Popup page that lists sync steps from a SyncProgressViewModel, which is also its binding
 * context. Its public methods forward to the view model, and StartSync also scrolls the list to
 * the new step. The grid is sized from the page size, and the page stays open until its done
 * button pops it or the view model closes it.
 */
using PosSmartDevices.Enum;
using PosSmartDevices.Utilities;
using Rg.Plugins.Popup.Services;
using System.Threading.Tasks;
using Xamarin.Forms;
namespace PosSmartDevices.Controls.Progress
{
    public partial class SyncProgress : Pages.Base.PopupPageBase
    {
        double _width;
        double _height;

        SyncProgressViewModel _viewModel;

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            // Resizing happens only when the size actually changed, so repeated allocations of the
            // same size do no work.
            if (_width != width || _height != height)
            {
                _width = width;
                _height = height;

                CalculatePageSize();
            }
        }
        private void CalculatePageSize()
        {
            // Width is 50% of the page on iOS and 35% elsewhere, and height is 70%: a 1000 by 800
            // page on Android gives 350 by 560.
            MainGrid.WidthRequest = (int)(_width * (Device.RuntimePlatform == Device.iOS ? 50 : 35) / 100);
            MainGrid.HeightRequest = (int)(_height * 70 / 100);
        }
        public SyncProgress()
        {
            InitializeComponent();
            BindingContext = _viewModel = new SyncProgressViewModel();
        }
        protected override bool OnBackgroundClicked()
        {
            // Returning false keeps a tap on the background from dismissing the popup.
            return false;
        }

        #region Public Access Method
        public async Task StartSync(SynchronizationOptionType syncOptionType)
        {
            var syncItem = _viewModel.StartSync(syncOptionType);
            listView.ScrollTo(syncItem, Syncfusion.ListView.XForms.ScrollToPosition.MakeVisible, true);
            // Callers that await this resume only 500 ms after the scroll is requested.
            await Task.Delay(500);
        }
        public void ErrorSync(string errorMsg)
        {
            _viewModel.ErrorSync(errorMsg);
        }
        public async Task Completed(bool closeSyncProgressOnSyncComplete)
        {
            await _viewModel.Completed(closeSyncProgressOnSyncComplete);
        }
        #endregion
        private async void OnDoneButtonClicked(object sender, System.EventArgs e)
        {
            await PopupNavigation.Instance.PopAsync(true);
        }
    }
}

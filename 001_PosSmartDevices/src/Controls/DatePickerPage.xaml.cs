/*
 * Shows a popup date picker seeded with a start date and keeps the view model's SelectedDate in
 * step with the picker's SelectedItemChanged event. OK raises OkButtonClicked with that date and
 * closes the popup, while Cancel only closes it, and a shared flag lets only the first of the two
 * act.
 */
using PosSmartDevices.PageModels.PickerPageViewModels;
using PosSmartDevices.Pages.Base;
using Rg.Plugins.Popup.Extensions;
using Syncfusion.SfPicker.XForms;
using SelectionChangedEventArgs = Syncfusion.SfPicker.XForms.SelectionChangedEventArgs;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PosSmartDevices.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DatePickerPage : PopupPageBase
    {
        public event Action<DateTime> OkButtonClicked;

        public DatePickerPageViewModel ViewModel;
        private bool OkCancelClicked;
        
        public DatePickerPage(DateTime startDate)
        {
            // An empty handler means raising the event never meets a null delegate when nobody
            // subscribed.
            OkButtonClicked += (a) => { };
            OkCancelClicked = false;

            InitializeComponent();

            // The view model is built after InitializeComponent because datePicker exists only
            // from then on.
            BindingContext = ViewModel = new DatePickerPageViewModel (startDate, datePicker.Date);

            this.datePicker.SelectedItemChanged += selectedItemChanged;
        }

        private void selectedItemChanged(DateTime dateTime)
        {
            ViewModel.SelectedDate = dateTime;
        }

        private async void datePicker_DateSelected(object sender, SelectionChangedEventArgs e)
        {
            // Once OK or Cancel has run, later taps on this page do nothing, even while the close
            // is still under way, so the caller gets at most one date and one page is closed.
            if (!OkCancelClicked)
            {
                OkCancelClicked = true;
                if (ViewModel != null)
                    OkButtonClicked(ViewModel.SelectedDate);

                await Navigation.PopPopupAsync();
            }
        }

        /// <summary>
        /// Cancel sets the same flag, so a later OK raises no date.
        /// </summary>
        private async void datePicker_CancelButtonClicked(object sender, SelectionChangedEventArgs e)
        {
            if (!OkCancelClicked)
            {
                OkCancelClicked = true;
                await Navigation.PopPopupAsync();
            }
        }
    }
}

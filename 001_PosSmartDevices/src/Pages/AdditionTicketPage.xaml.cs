/*
 * Shows a popup for setting an addition on a ticket, as either a fixed amount ("$") or a
 * percentage ("%"). The constructor first builds the segment control in code and puts it in the
 * layout. Initialize then creates the view model from the ticket and callback, matches the segment
 * to the view model, and makes the page its own binding source. After that, segment changes set
 * IsAdditionPercentage, and finishing the entry rewrites its text from the parsed value.
 */
using PosSmartDevices.Controls;
using PosSmartDevices.Controls.CustomControls;
using PosSmartDevices.Extenstions;
using PosSmartDevices.PageModels;
using PosSmartDevices.Pages.Base;
using System;
using System.Collections.Generic;
using System.Linq;
using Syncfusion.XForms.Buttons;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PosSmartDevices.Pages
{
    public partial class AdditionTicketPage : PopupPageBase
    {

        public TicketViewModel Ticket { get; set; }

        public AdditionTicketViewModel AdditionTicketViewModel { get; set; }

        CustomSfSegmentControl _segment;

        public AdditionTicketPage(TicketViewModel ticket , Action onAdditinalSet)
        {
            InitializeComponent();
            // This must run before Initialize, because Initialize reads and binds _segment.
            InitializeSegmentControl();
            Initialize(ticket,onAdditinalSet);
        }

        public void Initialize(TicketViewModel ticket, Action onAdditinalSet)
        {
            this.Ticket = ticket;
            AdditionTicketViewModel = new AdditionTicketViewModel(ticket , onAdditinalSet);

            // Indexes follow ItemsSource order, so a percentage addition selects index 1 ("%") and
            // a fixed one index 0 ("$").
            _segment.SelectedIndex = AdditionTicketViewModel.IsAdditionPercentage ? 1 : 0;
            // The page is its own BindingContext: its XAML binds Ticket and AdditionTicketViewModel.
            _segment.SetBinding(VisualElement.IsEnabledProperty, "AdditionTicketViewModel.IsAdditionEntryEnabled");
            BindingContext = this;
            SetFocus();
        }

        private void InitializeSegmentControl()
        {
            _segment = new CustomSfSegmentControl()
            {
                Margin = new Thickness(8,0),
                VisibleSegmentsCount = 2,
                DisplayMode = Syncfusion.XForms.Buttons.SegmentDisplayMode.Text,
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center,
                ItemsSource = new List<string>() { "$", "%" }
            };
            _segment.SelectionChanged += Segment_SelectedSegmentChanged;
            // additionTypeStackLayout comes from the XAML, so InitializeComponent must run first.
            additionTypeStackLayout.Children.Add(_segment);
        }

        private void SetFocus()
        {
            // Each call to SetFocus adds another Appearing handler; focusing is skipped while
            // entry is disabled.
            Appearing += (object sender, EventArgs e) =>
            {
                if (AdditionTicketViewModel.IsAdditionEntryEnabled)
                    additionEntry.Focus();
            };
        }


        void Segment_SelectedSegmentChanged(object sender, Syncfusion.XForms.Buttons.SelectionChangedEventArgs e)
        {
            if (e == null)
                return;

            // Any index other than 0 or 1 leaves the flag unchanged.
            switch (e.Index)
            {
                case 0:
                    this.AdditionTicketViewModel.IsAdditionPercentage = false;
                    break;
                case 1:
                    this.AdditionTicketViewModel.IsAdditionPercentage = true;
                    break;
            }
        }

        void OnAddedValueEntryCompleted(object sender, EventArgs e)
        {
            var entry = sender as Entry;
            if (entry == null)
                return;

            // The text is rebuilt from AddedValue with ToPrice instead of keeping what was typed,
            // so the entry shows the value the view model holds.
            AdditionTicketViewModel.AddedValueText = AdditionTicketViewModel.AddedValue.ToPrice();
          
        }
    }
}

/*
 * Popup that sets a discount on a ticket, either as an amount or a percentage. The constructor
 * builds the view, adds a two-item segment control in code, then Initialize creates the
 * DiscountTicketViewModel with the ticket and callback, sets the segment from its percentage flag
 * and binds the page to it. Segment changes write the flag back, and completing the entry
 * reformats the value text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using PosSmartDevices.Extenstions;
using PosSmartDevices.Pages.Base;
using PosSmartDevices.PageModels;
using PosSmartDevices.Controls.CustomControls;
using Syncfusion.XForms.Buttons;

namespace PosSmartDevices.Pages
{
	public partial class DiscountTicketPage : PopupPageBase
	{
        /// <summary>
        /// Created in code rather than XAML; it must exist before Initialize sets its index, hence
        /// the call order in the constructor.
        /// </summary>
        private CustomSfSegmentControl _segment;

        public TicketViewModel Ticket { get; set; }
        public DiscountTicketViewModel DiscountTicketViewModel { get; set; }

        public DiscountTicketPage (TicketViewModel ticket, Action onDiscountSet)
		{
			InitializeComponent ();
		    InitializeSegmentControl();
            Initialize(ticket, onDiscountSet);
        }

        public void Initialize(TicketViewModel ticket, Action onDiscountSet)
        {
            Ticket = ticket;
            DiscountTicketViewModel = new DiscountTicketViewModel(ticket, onDiscountSet);            

            // Index 1 is the "%" item and 0 the "$" item, the same mapping the selection handler
            // uses.
            _segment.SelectedIndex = DiscountTicketViewModel.IsDiscountPercentage ? 1 : 0;

            // The path resolves against the BindingContext assigned on the next line, so the
            // segment is enabled only when discount entry is.
            _segment.SetBinding(IsEnabledProperty, nameof(DiscountTicketViewModel.IsDiscountEntryEnabled));
            BindingContext = DiscountTicketViewModel;

            SetFocus();
        }

	    private void InitializeSegmentControl()
	    {
	        _segment = new CustomSfSegmentControl()
	        {
	            Margin = new Thickness(8, 0),
	            VisibleSegmentsCount = 2,
	            DisplayMode = SegmentDisplayMode.Image,
	            HorizontalOptions = LayoutOptions.End,
	            VerticalOptions = LayoutOptions.Center,
	            ItemsSource = new List<string> { "$", "%" },
	        };

	        _segment.SelectionChanged += Segment_SelectedSegmentChanged;
            discountTypeStackLayout.Children.Add(_segment);
	    }

	    private void SetFocus()
	    {
            // Each call adds another Appearing handler; the entry gets focus only while discount
            // entry is enabled.
            Appearing += (sender, e) =>
            {
                if (DiscountTicketViewModel.IsDiscountEntryEnabled)
                    discountEntry.Focus();
            };
           
        }

	    private void Segment_SelectedSegmentChanged(object sender, Syncfusion.XForms.Buttons.SelectionChangedEventArgs e)
	    {
            if (e == null) return;

            // Any index other than 0 or 1 leaves the percentage flag as it was.
            switch (e.Index)
            {
                case 0:
                    DiscountTicketViewModel.IsDiscountPercentage = false;
                    break;
                case 1:
                    DiscountTicketViewModel.IsDiscountPercentage = true;
                    break;
            }
        }

	    public void OnDiscValueEntryCompleted(object sender,EventArgs e)
	    {
	        var entry = sender as Entry;

	        if (entry == null)
	            return;

	        // Replaces whatever the user typed with the numeric DiscValue formatted by ToPrice;
	        // nothing happens unless the sender is an Entry.
	        DiscountTicketViewModel.DiscValueText = DiscountTicketViewModel.DiscValue.ToPrice();
	    }
	}
}

/*
 * Shows a ticket's special-offer discount as a popup bound to a view model built from the ticket.
 * Initialize lets the same page be reused for another ticket, and the back button closes the
 * popup.
 */
using PosSmartDevices.PageModels;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PosSmartDevices.Pages
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class SpecialOfferDiscountTicketPage : Base.PopupPageBase
	{
		public TicketViewModel _ticket { get; set; }

		public SpecialOfferDiscountTicketViewModel ViewModel { get; set; }

		public SpecialOfferDiscountTicketPage(TicketViewModel ticket)
		{
			InitializeComponent();
			_ticket = ticket;
			BindingContext = ViewModel = new SpecialOfferDiscountTicketViewModel(ticket);
			// The details section starts collapsed.
			specialOfferDetails.Expand = false;	
		}

		public void Initialize(TicketViewModel ticket)
		{
			// When a binding context exists, the current view model is refreshed in place rather
			// than replaced.
			if (BindingContext == null)
				BindingContext = ViewModel = new SpecialOfferDiscountTicketViewModel(ticket);
			else
				ViewModel.Initialize(ticket);
		}

		private async void OnBackButtonPress(object sender, EventArgs e)
		{
			// Removes this page itself from the popup stack, not just the topmost popup.
			await PopupNavigation.Instance.RemovePageAsync(this);
		}
	}
}

/*
 * Shows the special offer discount of one ticket item in a popup, bound to a view model built from
 * that item. The details section starts collapsed. Grid rows are sized according to the item's
 * discount type. The back button removes the popup and pushes the ticket item operations popup
 * back.
 */
namespace PosSmartDevices.Pages.TicketItemsOperations
{
	using System;
	using System.Runtime.CompilerServices;
	using PosSmartDevices.PageModels;
	using Rg.Plugins.Popup.Services;
	using Xamarin.Forms;
	using Xamarin.Forms.Xaml;
	
	
	public partial class SpecialOfferDiscountPage : global::PosSmartDevices.Pages.Base.PopupPageBase
	{
		private readonly TicketItemOperations _ticketItemOperations;

		public TicketItemViewModel TicketItem { get; set; }

		public global::PosSmartDevices.PageModels.TicketItemOperationViewModel.SpecialOfferDiscountPageViewModel ViewModel { get; }

		public SpecialOfferDiscountPage(TicketItemViewModel item, TicketItemOperations ticketItemOperations)
		{
			InitializeComponent();
			TicketItem = item;
			_ticketItemOperations = ticketItemOperations;
			BindingContext = ViewModel = new global::PosSmartDevices.PageModels.TicketItemOperationViewModel.SpecialOfferDiscountPageViewModel(TicketItem);
			specialOfferDetails.Expand = false;
			SetPageItemsVisiability();
		}

		private void SetPageItemsVisiability()
		{
			// Row indexes refer to the XAML grid. For a value discount, row 3 is collapsed to zero
			// height; otherwise row 4 is given a height of 60.
			if (TicketItem.DiscountType == global::PosSmartDevices.Enum.DiscountType.Value)
				specialOfferDiscountGrid.RowDefinitions[3].Height = 0;
			else
				specialOfferDiscountGrid.RowDefinitions[4].Height = 60;
		}

		private async void OnBackButtonPress(object sender, EventArgs e)
		{
			// The popup is removed first so the operations popup is shown alone.
			await PopupNavigation.Instance.RemovePageAsync(this, true);
			await PopupNavigation.Instance.PushAsync(_ticketItemOperations, true);
		}
	}
}

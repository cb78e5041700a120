/*
 * A popup for setting a discount and present quantity on one ticket item. A "$"/"%" segment sets
 * the discount type and warns when percent is chosen. The view model raises SetTicketItemDiscount
 * with a permission flag. With permission, the page checks the present quantity and discount
 * against the item, copies them onto the item, and closes. Without permission, it closes without
 * changing the item. Closing always pushes the ticket item operations popup back.
 */
namespace PosSmartDevices.Pages.TicketItemsOperations
{
	using System;
	using System.Collections.Generic;
	using System.Runtime.CompilerServices;
	using System.Threading.Tasks;
	using PosSmartDevices.Common;
	using PosSmartDevices.Controls.CustomControls;
	using PosSmartDevices.Extenstions;
	using PosSmartDevices.PageModels;
	using PosSmartDevices.Resources;
	using Rg.Plugins.Popup.Services;
	using Xamarin.Forms;
	using Xamarin.Forms.Xaml;
	
	
	public partial class DiscountPage : global::PosSmartDevices.Pages.Base.PopupPageBase
	{
		private readonly TicketItemOperations _ticketItemOperations;

		public TicketItemViewModel TicketItem { get; set; }

		public DiscountPageViewModel ViewModel { get; }

		public DiscountPage(TicketItemViewModel item, TicketItemOperations ticketItemOperations)
		{
			InitializeComponent();
			_ticketItemOperations = ticketItemOperations;
			TicketItem = item;
			BindingContext = ViewModel = new DiscountPageViewModel(item);
			// Editing is allowed only for items that are both not read-only and not switched; the
			// segment shares this flag.
			ViewModel.IsDiscountEntryEnabled = TicketItem.IsNotReadOnly && !TicketItem.IsSwitchedItem;
			var segment = new CustomSfSegmentControl
			{
				IsEnabled = ViewModel.IsDiscountEntryEnabled,
				Margin = 8,
				SelectedIndex = (int)ViewModel.DiscountType,
				VisibleSegmentsCount = 2,
				DisplayMode = global::Syncfusion.XForms.Buttons.SegmentDisplayMode.Text,
				HorizontalOptions = LayoutOptions.End,
				VerticalOptions = LayoutOptions.Center,
				ItemsSource = new List<string> { "$", "%" }
			};
			segment.SelectionChanged += Segment_SelectedSegmentChangedAsync;
			discountTypeStackLayout.Children.Add(segment);
			// On iOS the separator height is raised to 2.
			if (Device.RuntimePlatform == Device.iOS)
				horizontalSeprator.HeightRequest = 2;
		}

		private void Segment_SelectedSegmentChangedAsync(object sender, global::Syncfusion.XForms.Buttons.SelectionChangedEventArgs e)
		{
			if (e == null)
				return;

			switch (e.Index)
			{
				case 0:
					ViewModel.DiscountType = global::PosSmartDevices.Enum.DiscountType.Value;
					break;
				// Choosing percent shows a warning: a six-second error toast on every platform
				// except UWP, where a modal alert is used instead.
				case 1:
					ViewModel.DiscountType = global::PosSmartDevices.Enum.DiscountType.Percentage;
					if (Device.RuntimePlatform != Device.UWP)
						global::PosSmartDevices.Utilities.ToastNotification.ShowToast(global::Plugin.Toasts.ToastNotificationType.Error, AppResources.DiscountPercent, AppResources.DiscountPresentPercentWarning, TimeSpan.FromSeconds(6));
					else
						AlertManager.DisplayAlert(AppResources.DiscountPercent, AppResources.DiscountPresentPercentWarning, AppResources.Ok);
					break;
			}
		}

		protected override void OnAppearing()
		{
			base.OnAppearing();
			if (ViewModel != null)
				ViewModel.SetTicketItemDiscount += SetTicketItemDiscountValue;
			// The entry is focused even when it is disabled.
			discountEntry.Focus();
		}

		/// <summary>
		/// The checks run in order, and the first failure shows its message and returns. That
		/// leaves the item unchanged and the popup open.
		/// </summary>
		private async void SetTicketItemDiscountValue(bool isSupervisorHasPermission)
		{
			if (isSupervisorHasPermission)
			{
				// A present quantity larger than the item quantity is rejected; equal is allowed
				// and checked next.
				if (ViewModel.PresentQty > TicketItem.Qty)
				{
					ShowErrorMessage(AppResources.PresentQtyGreaterThanItemQtyNotAllowed);
					return;
				}

				// Making the whole quantity a present while also giving a nonzero discount is
				// rejected.
				if (ViewModel.PresentQty.IsEqual(TicketItem.Qty) && ViewModel.DiscountValue.IsNotEqual(0))
				{
					ShowErrorMessage(AppResources.PresentWithDiscountNotAllowed);
					return;
				}

				// The value left after the present, for example price 10 × qty 3 − present 10 =
				// 20.
				double itemValueAfterPresent = TicketItem.PriceWithoutTax * TicketItem.Qty - ViewModel.PresentValue;
				// Percent discounts above 100 are rejected. Value discounts are compared with the
				// remaining value after both pass through ToRoundedPrice. With a remaining value
				// of 20, a discount of 25 fails and 20 passes.
				if ((ViewModel.DiscountType == global::PosSmartDevices.Enum.DiscountType.Percentage && ViewModel.DiscountValue > 100)
					|| (ViewModel.DiscountType == global::PosSmartDevices.Enum.DiscountType.Value && ViewModel.DiscountValue.ToRoundedPrice() > itemValueAfterPresent.ToRoundedPrice()))
				{
					ShowErrorMessage(AppResources.DiscountCantExceedItemValue);
					return;
				}

				// The item is changed only here, after every check has passed.
				TicketItem.DiscountType = ViewModel.DiscountType;
				TicketItem.PresentQty = ViewModel.PresentQty;
				TicketItem.DiscountValue = ViewModel.DiscountValue;
			}

			// Also reached when permission is false, which closes the popup without applying
			// anything.
			await RemovePagesAsync();
		}

		private async Task RemovePagesAsync()
		{
			await PopupNavigation.Instance.RemovePageAsync(this, true);
			await PopupNavigation.Instance.PushAsync(_ticketItemOperations, true);
		}

		private async void OnBackButtonPress(object sender, EventArgs e)
		{
			await RemovePagesAsync();
		}

		protected override void OnDisappearing()
		{
			base.OnDisappearing();
			if (ViewModel != null)
				ViewModel.SetTicketItemDiscount -= SetTicketItemDiscountValue;
			// Only the first recognizer is checked; if it is a tap, its handler is detached and
			// all recognizers are cleared.
			if (BackButton.GestureRecognizers != null && BackButton.GestureRecognizers.Count > 0 && BackButton.GestureRecognizers[0] is TapGestureRecognizer tapGesture)
			{
				tapGesture.Tapped -= OnBackButtonPress;
				BackButton.GestureRecognizers.Clear();
			}
		}
	}
}

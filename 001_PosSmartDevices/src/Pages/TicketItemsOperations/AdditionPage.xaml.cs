/*
 * A popup for editing an addition on one ticket item. The constructor builds an
 * AdditionPageViewModel from the item and adds a "$"/"%" segment control whose selection sets the
 * view model's AdditionType. Closing happens when the back button is tapped or the view model
 * raises ReturnToTioketOperationsPage. Either way the page removes itself and pushes the ticket
 * item operations popup back. The view-model event is attached in OnAppearing and detached in
 * OnDisappearing, so it is live only while the page is shown.
 */
namespace PosSmartDevices.Pages.TicketItemsOperations
{
	using System;
	using System.Collections.Generic;
	using System.Runtime.CompilerServices;
	using PosSmartDevices.Controls.CustomControls;
	using PosSmartDevices.Extenstions;
	using PosSmartDevices.PageModels;
	using Rg.Plugins.Popup.Services;
	using Xamarin.Forms;
	using Xamarin.Forms.Xaml;
	
	
	public partial class AdditionPage : global::PosSmartDevices.Pages.Base.PopupPageBase
	{
		/// <summary>
		/// The operations popup instance that is pushed again when this page closes, so the
		/// caller's page comes back rather than a new one.
		/// </summary>
		private readonly TicketItemOperations _ticketItemOperations;

		public TicketItemViewModel TicketItem { get; set; }

		public AdditionPageViewModel ViewModel { get; }

		/// <summary>
		/// The removal is awaited before the push so the operations popup is shown only after this
		/// popup is gone. Being async void, it can be used directly as the view-model event
		/// handler.
		/// </summary>
		private async void RemovePagesAsync()
		{
			await PopupNavigation.Instance.RemovePageAsync(this, true);
			await PopupNavigation.Instance.PushAsync(_ticketItemOperations, true);
		}

		public AdditionPage(TicketItemViewModel item, TicketItemOperations ticketItemOperations)
		{
			InitializeComponent();
			_ticketItemOperations = ticketItemOperations;
			TicketItem = item;
			BindingContext = ViewModel = new AdditionPageViewModel(item);
			// Switched items get a disabled entry and segment. OnAppearing also skips focusing the
			// entry when this flag is false.
			ViewModel.IsAdditionEntryEnabled = !TicketItem.IsSwitchedItem;
			// The initial SelectedIndex is the enum cast to int, so it matches the handler's
			// mapping only while Value is 0 and Percentage is 1.
			var segment = new CustomSfSegmentControl
			{
				IsEnabled = ViewModel.IsAdditionEntryEnabled,
				SelectedIndex = (int)ViewModel.AdditionType,
				VisibleSegmentsCount = 2,
				DisplayMode = global::Syncfusion.XForms.Buttons.SegmentDisplayMode.Text,
				HorizontalOptions = LayoutOptions.End,
				VerticalOptions = LayoutOptions.Center,
				ItemsSource = new List<string> { "$", "%" }
			};
			segment.SelectionChanged += Segment_SelectedSegmentChanged;
			additionTypeStackLayout.Children.Add(segment);
		}

		private void Segment_SelectedSegmentChanged(object sender, global::Syncfusion.XForms.Buttons.SelectionChangedEventArgs e)
		{
			if (e == null)
				return;

			// Any index other than 0 or 1 leaves AdditionType unchanged.
			switch (e.Index)
			{
				case 0:
					ViewModel.AdditionType = global::PosSmartDevices.Enum.DiscountType.Value;
					break;
				case 1:
					ViewModel.AdditionType = global::PosSmartDevices.Enum.DiscountType.Percentage;
					break;
			}
		}

		public void OnAddtionValueEntryCompleted(object sender, EventArgs e)
		{
			var entry = sender as Entry;
			if (entry == null)
				return;

			// When editing finishes, the entry text is rewritten from the numeric AdditionValue
			// using ToPrice formatting.
			ViewModel.AdditionValueText = ViewModel.AdditionValue.ToPrice();
		}

		private void OnBackButtonPress(object sender, EventArgs e)
		{
			RemovePagesAsync();
		}

		protected override void OnAppearing()
		{
			base.OnAppearing();
			if (ViewModel == null)
				return;

			ViewModel.ReturnToTioketOperationsPage += RemovePagesAsync;
			if (ViewModel.IsAdditionEntryEnabled)
				additionEntry.Focus();
		}

		protected override void OnDisappearing()
		{
			base.OnDisappearing();
			if (ViewModel == null)
				return;

			ViewModel.ReturnToTioketOperationsPage -= RemovePagesAsync;
			// Only the first recognizer is checked; if it is a tap, its handler is detached and
			// every recognizer is cleared.
			if (BackButton.GestureRecognizers != null && BackButton.GestureRecognizers.Count > 0 && BackButton.GestureRecognizers[0] is TapGestureRecognizer tapGesture)
			{
				tapGesture.Tapped -= OnBackButtonPress;
				BackButton.GestureRecognizers.Clear();
			}
		}
	}
}

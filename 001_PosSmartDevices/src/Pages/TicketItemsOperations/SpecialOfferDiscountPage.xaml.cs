namespace PosSmartDevices.Pages.TicketItemsOperations
{
	using System;
	using System.Runtime.CompilerServices;
	using PosSmartDevices.PageModels;
	using Rg.Plugins.Popup.Services;
	using Xamarin.Forms;
	using Xamarin.Forms.Xaml;
	
	
	[global::Xamarin.Forms.Xaml.XamlFilePathAttribute("Pages\\TicketItemsOperations\\SpecialOfferDiscountPage.xaml")]
	public class SpecialOfferDiscountPage : global::PosSmartDevices.Pages.Base.PopupPageBase
	{
		private readonly TicketItemOperations _ticketItemOperations;
		
		[global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
		private Grid specialOfferDiscountGrid;
		
		[global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
		private global::Xamarin.Forms.Image BackButton;
		
		[global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
		private global::PosSmartDevices.Controls.ExpandableContentView.ExpandableHeaderGrid specialOfferDetails;
		
		[global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
		private StackLayout QtyUnderOfferStackLayout;
		
		[global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
		private StackLayout PriceUnderOfferStackLayout;
		
		[global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
		private StackLayout DiscountStackLayout;
		
		[global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
		private StackLayout TotalDiscountStackLayout;

		public TicketItemViewModel TicketItem { get; set; }

		public global::PosSmartDevices.PageModels.TicketItemOperationViewModel.SpecialOfferDiscountPageViewModel ViewModel { get; }

		/// <summary>
		/// The view model is built from the ticket line, and the details section starts collapsed.
		/// </summary>
		public SpecialOfferDiscountPage(TicketItemViewModel item, TicketItemOperations ticketItemOperations)
		{
			InitializeComponent();
			TicketItem = item;
			_ticketItemOperations = ticketItemOperations;
			BindingContext = ViewModel = new global::PosSmartDevices.PageModels.TicketItemOperationViewModel.SpecialOfferDiscountPageViewModel(TicketItem);
			specialOfferDetails.Expand = false;
			SetPageItemsVisiability();
		}

		/// <summary>
		/// Row indexes 3 and 4 refer to rows in the XAML grid and must change whenever its rows are
		/// reordered.
		/// </summary>
		private void SetPageItemsVisiability()
		{
			// A fixed-value discount hides row 3; any other type sets row 4 to 60 instead.
			if (TicketItem.DiscountType == global::PosSmartDevices.Enum.DiscountType.Value)
				specialOfferDiscountGrid.RowDefinitions[3].Height = 0;
			else
				specialOfferDiscountGrid.RowDefinitions[4].Height = 60;
		}

		/// <summary>
		/// Removes this page before reopening the operations menu so only one pop-up is on the
		/// stack.
		/// </summary>
		private async void OnBackButtonPress(object sender, EventArgs e)
		{
			await PopupNavigation.Instance.RemovePageAsync(this, true);
			await PopupNavigation.Instance.PushAsync(_ticketItemOperations, true);
		}

		[global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
		private void InitializeComponent()
		{
			global::Xamarin.Forms.Xaml.Extensions.LoadFromXaml(this, typeof(SpecialOfferDiscountPage));
			specialOfferDiscountGrid = this.FindByName<Grid>("specialOfferDiscountGrid");
			BackButton = this.FindByName<global::Xamarin.Forms.Image>("BackButton");
			specialOfferDetails = this.FindByName<global::PosSmartDevices.Controls.ExpandableContentView.ExpandableHeaderGrid>("specialOfferDetails");
			QtyUnderOfferStackLayout = this.FindByName<StackLayout>("QtyUnderOfferStackLayout");
			PriceUnderOfferStackLayout = this.FindByName<StackLayout>("PriceUnderOfferStackLayout");
			DiscountStackLayout = this.FindByName<StackLayout>("DiscountStackLayout");
			TotalDiscountStackLayout = this.FindByName<StackLayout>("TotalDiscountStackLayout");
		}
	}
}

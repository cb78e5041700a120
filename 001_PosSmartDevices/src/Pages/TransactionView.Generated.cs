/*
 * Loads the view's XAML and then assigns each named element to its field. FindByName can resolve
 * elements only after LoadFromXaml has built the tree, so the load must come first.
 */
namespace PosSmartDevices.Pages
{
	using System.Runtime.CompilerServices;
	using Xamarin.Forms;
	using Xamarin.Forms.Xaml;
	
	
	public partial class TransactionView : global::PosSmartDevices.Pages.Base.ContentViewBase
	{
		private void __InitComponentRuntime()
		{
			global::Xamarin.Forms.Xaml.Extensions.LoadFromXaml(this, typeof(TransactionView));
			// Each string must equal an x:Name in the XAML, and the generic type must match that
			// element's type.
			mainGrid = this.FindByName<Grid>("mainGrid");
			backbuttonImg = this.FindByName<global::FFImageLoading.Forms.CachedImage>("backbuttonImg");
			ticketDigestImg = this.FindByName<global::FFImageLoading.Forms.CachedImage>("ticketDigestImg");
			addNoteImg = this.FindByName<global::FFImageLoading.Forms.CachedImage>("addNoteImg");
			Customerlayout = this.FindByName<Grid>("Customerlayout");
			addCustomerImg = this.FindByName<global::FFImageLoading.Forms.CachedImage>("addCustomerImg");
			ticketDiscountContainer = this.FindByName<StackLayout>("ticketDiscountContainer");
			specialOfferImage = this.FindByName<global::FFImageLoading.Forms.CachedImage>("specialOfferImage");
		}
	}
}

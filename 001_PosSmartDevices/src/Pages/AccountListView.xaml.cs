/*
 * Shows an account list bound to its own view model and reports a tapped account through
 * AccountSelected; callers can also clear the selection or the search term.
 */
using PosSmartDevices.PageModels;
using Syncfusion.ListView.XForms;
using Xamarin.Forms;

namespace PosSmartDevices.Pages
{
	public partial class AccountListView : ContentView
	{
		public AccountListViewModel ViewModel { get; set; }
        /// <summary>
        /// Starts with an empty handler, so it can be raised without a null check even when nobody
        /// subscribed.
        /// </summary>
        public event System.Action<System.Guid, string, System.Guid, bool> AccountSelected = (a, c, d, e) => { };

        public AccountListView ()
        {
			InitializeComponent ();

            BindingContext = ViewModel = new AccountListViewModel();
        }
       

        void OnItemSelected(object sender, Syncfusion.ListView.XForms.ItemTappedEventArgs e)
        {
            AccountViewModel v = e.ItemData as AccountViewModel;
            if (v == null)
                return;

            // An account with no customer reports Guid.Empty, so handlers always get a
            // non-nullable id.
            System.Guid g = !v.CustomerGuid.HasValue ? System.Guid.Empty : v.CustomerGuid.Value;

            AccountSelected(v.AccountGuid, v.LocalizedName, g, true);
        }

        public void DeselectAccount()
        {
            list.SelectedItem = null;
        }

        public void EmptySearhedAccount()
        {
            ViewModel.SearchTerm = string.Empty;
        }
    }
}

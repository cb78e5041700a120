/*
 * A popup wrapping SalesmanListView. It prefills the list's search with a given name and forwards
 * the chosen salesman's GUID and name to a caller-supplied callback before closing. The handler
 * for the embedded view's event is attached in Initialize and detached on disappearing, when each
 * salesman's highlight is also reset.
 */
using PosSmartDevices.Pages.Base;
using Rg.Plugins.Popup.Extensions;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PosSmartDevices.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SalesmanListPage : PopupPageBase
    {
        public Action<Guid, string> ItemSelected = delegate { };
        public SalesmanListPage(string salesmaneName, Action<Guid, string> SalesmanSelected)
        {
            InitializeComponent();
            // Initialize uses the XAML-created salesmanListView, so it must run after
            // InitializeComponent.
            Initialize(salesmaneName, SalesmanSelected);
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            if (salesmanListView != null && salesmanListView.ViewModel != null)
            {
                // Restores every salesman's default look so the next opening starts with no
                // highlighted row.
                foreach (var salesman in salesmanListView.ViewModel.Salesmen)
                {
                    salesman.Reset();
                }
            }
            // Detaches the handler that Initialize attached.
            if (salesmanListView != null) salesmanListView.SalesmanSelected -= OnSalesmanSelected;
        }

        internal void Initialize(string salesmanName, Action<Guid, string> SalesmanSelected)
        {
            if (salesmanListView != null && salesmanListView.ViewModel != null) salesmanListView.ViewModel.SetSearchTerm(salesmanName);
            if (salesmanListView != null) salesmanListView.SalesmanSelected += OnSalesmanSelected;
            // The callback replaces the no-op default rather than adding to it. OnSalesmanSelected
            // invokes it directly, so callers must pass a non-null delegate.
            ItemSelected = SalesmanSelected;
        }

        private void OnSalesmanSelected(Guid salesmanGuid, string salesmanName)
        {
            ItemSelected(salesmanGuid, salesmanName);
            // The callback runs first, and then the popup is closed without awaiting.
            Navigation.PopPopupAsync();
        }
    }
}

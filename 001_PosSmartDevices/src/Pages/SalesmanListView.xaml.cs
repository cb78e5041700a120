/*
 * A salesman list that highlights the tapped salesman and raises SalesmanSelected with that
 * salesman's GUID and localized name. It creates its own SalesmanListPageViewModel and exposes it
 * through ViewModel so hosting pages can set the search term and reset rows.
 */
using System;
using PosSmartDevices.PageModels;
using PosSmartDevices.Utilities;
using Syncfusion.ListView.XForms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PosSmartDevices.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SalesmanListView : ContentView
    {
        public event Action<Guid, string> SalesmanSelected = delegate { };
        public SalesmanListPageViewModel ViewModel { get; set; }
        public SalesmanListView()
        {
            InitializeComponent();
            BindingContext = ViewModel = new SalesmanListPageViewModel();
        }

        /// <summary>
        /// Occurs when the ItemSelected event occurs.
        /// </summary>
        private void OnItemSelected(object sender, Syncfusion.ListView.XForms.ItemTappedEventArgs e)
        {
            // Every salesman is reset before the type check, so only the newly tapped row stays
            // highlighted. A tap on a non-salesman item therefore leaves nothing highlighted.
            foreach (var salesman in ViewModel.Salesmen)
                salesman.Reset();

            SalesmanViewModel selectedSalesman = e.ItemData as SalesmanViewModel;
            if (selectedSalesman == null) return;

            selectedSalesman.BackgroundColor = ApplicationResourceDictionary.SelectedListItemBackgroundColor;
            // The primary and secondary text share the selected text color.
            selectedSalesman.TextColor = selectedSalesman.SecondaryTextColor = ApplicationResourceDictionary.SelectedListItemTextColor;

            SalesmanSelected(selectedSalesman.GUID, selectedSalesman.LocalizedName);
        }
    }
}

/*
 * Shows a shift digest page that adds one header column per in-memory currency to a grid after the
 * XAML loads, then binds to a view model from the factory. Tapped list rows are deselected
 * straight away.
 */
using System;
using PosSmartDevices.Common;
using PosSmartDevices.Data;
using PosSmartDevices.Models;
using PosSmartDevices.PageModels;
using PosSmartDevices.PageModels.MixModeViewModels;
using PosSmartDevices.PageModels.SqlLiteViewModels;
using PosSmartDevices.Pages.Base;
using PosSmartDevices.Utilities;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PosSmartDevices.Pages
{
    public partial class ShiftDigestPage : ContentPageBase
    {
        public ShiftDigestPageViewModel viewModel;

        public ShiftDigestPage()
        {
            InitializeComponent();

            // Starts at 3 and is pre-incremented, so the first currency label lands in column 4
            // and later ones follow. With two currencies, for example, the labels go to columns 4
            // and 5 of row 0.
            var i = 3;
            foreach (var cur in InMemoryDataRepository.GetInMemoryDataRepository().Currencies)
            {
                // Each currency gets an equal 1.6-star share of the width left after any fixed
                // columns.
                var columnDef = new ColumnDefinition() { Width = new GridLength(1.6, GridUnitType.Star) };
                var label = new Label
                {
                    Style = (Style)Application.Current.Resources["largeLabelStyle"],
                    TextColor = ApplicationResourceDictionary.DarkBlue,
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalTextAlignment = TextAlignment.Center,
                    LineBreakMode = LineBreakMode.NoWrap,
                    Text = cur.Code
                };
                currenciesGrid.ColumnDefinitions.Add(columnDef);
                currenciesGrid.Children.Add(label, ++i, 0);
            }
            
            // The factory picks among the base, SqlLite and MixMode view model types, and the same
            // instance is kept in the field and used as the binding context.
            BindingContext = viewModel = Factory.CreateViewModel<ShiftDigestPageViewModel,
                SqlLiteShiftDigestPageViewModel,
                MixModeShiftDigestPageViewModel>();
        }


        protected async void OnCancel(object sender, EventArgs e)
        {
            await App.Navigator.Navigation.PopModalAsync();
        }

        /// <summary>
        /// Called when ItemTapped ListView event is fired
        /// </summary>
        /// <param name="sender">ListView</param>
        /// <param name="e">Event Arguments for ItemTapped</param>
        private void ListView_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            // Clearing SelectedItem leaves no row highlighted and lets the same row be tapped
            // again.
            if (e == null) return;
            ((ListView) sender).SelectedItem = null;
        }
    }
}

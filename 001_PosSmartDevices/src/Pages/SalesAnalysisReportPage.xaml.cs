/*
 * Code-behind for the sales analysis report: it binds a new SalesAnalysisReportPageModel and
 * styles a profit grid and a chart. Grid cells whose text equals the model's formatted maximum
 * profit or maximum profit percentage are highlighted. Numeric chart axis labels are reformatted
 * as prices. When the page disappears, the back button's tap handler is detached.
 */
using System;
using PosSmartDevices.Common;
using PosSmartDevices.Extenstions;
using PosSmartDevices.PageModels.Reports;
using PosSmartDevices.Pages.Base;
using PosSmartDevices.Utilities;
using PosSmartDevices.Utilities.Syncfusion.Styles;
using Syncfusion.SfChart.XForms;
using Syncfusion.SfDataGrid.XForms;
using Xamarin.Forms;

namespace PosSmartDevices.Pages
{
    public partial class SalesAnalysisReportPage : ContentPageBase
    {
        public SalesAnalysisReportPageModel ViewModel { get; set; }

        public SalesAnalysisReportPage()
        {
            InitializeComponent();
            BindingContext = ViewModel = new SalesAnalysisReportPageModel();
            // Set after InitializeComponent because profitGrid exists only from then on.
            profitGrid.GridStyle = new TopProductProfitGridStyle();
            profitGrid.QueryCellStyle += DataGrid_QueryCellStyle;
        }

        private void DataGrid_QueryCellStyle(object sender, QueryCellStyleEventArgs e)
        {
            // Cells are matched on their formatted text, not on numbers, so every cell whose text
            // equals MaxProfitLocale becomes blue and bold; when that string is empty, nothing is
            // highlighted.
            if (e.Column.MappingName == "LocalizedProfit" && e.CellValue != null && !string.IsNullOrEmpty(ViewModel.MaxProfitLocale))
            {
                var cellValue = e.CellValue.ToString();

                if (cellValue == ViewModel.MaxProfitLocale)
                {
                    e.Style.ForegroundColor = Color.FromRgb(68, 164, 236);
                    e.Style.FontAttribute = Xamarin.Forms.FontAttributes.Bold;
                }
            }
            else if (e.Column.MappingName == "LocalizedProfitPercentage" && e.CellValue != null && !string.IsNullOrEmpty(ViewModel.MaxProfitPercentLocale))
            {
                var cellValue = e.CellValue.ToString();

                if (cellValue == ViewModel.MaxProfitPercentLocale)
                {
                    e.Style.ForegroundColor = Color.FromRgb(239, 139, 72);
                    e.Style.FontAttribute = Xamarin.Forms.FontAttributes.Bold;
                }
            }
            // Every cell, highlighted or not, gets this font setting, and Handled is set so the
            // grid applies the style set here.
            e.Style.Font = "12";
            e.Handled = true;
        }

        void ChartTopProfitMatNumericAxisLabelCreated(object sender, ChartAxisLabelEventArgs e)
        {
            double result = 0;
            bool success = false;
            // For example, a label "1500" parses and is replaced by 1500's ToPrice text, while a
            // label that does not parse keeps its original content.
            success = double.TryParse(e.LabelContent, out result);
            if (success)
                e.LabelContent = result.ToPrice();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            // Only the first recognizer is checked; if it is a TapGestureRecognizer, OnBackClicked
            // is detached and all recognizers are removed.
            if (BackButton.GestureRecognizers != null && BackButton.GestureRecognizers.Count > 0 && BackButton.GestureRecognizers[0] != null && BackButton.GestureRecognizers[0] is TapGestureRecognizer)
            {
                (BackButton.GestureRecognizers[0] as TapGestureRecognizer).Tapped -= OnBackClicked;
                BackButton.GestureRecognizers.Clear();
            }
        }

        private void OnBackClicked(object sender, EventArgs e)
        {
            // Returns by popping the modal stack of the app-wide navigator, not this page's own
            // Navigation.
            App.Navigator.Navigation.PopModalAsync();
        }
    }
}

/*
 * Drives the sales analysis report page. The constructor wires BackCommand, fills the pie colors
 * and starts LoadData without awaiting it, so bound properties fill in as each request completes.
 * LoadData fetches the sales summary for the current POS card and shift over the current month,
 * and turns its first row into text, colors and arrows for the shift and month tiles. It then
 * loads top products by quantity and by value, and last month's best-profit materials. Every
 * property raises change notification through SetProperty, and any load failure is caught and
 * dropped. TopProductSaleViewModel repeats only the top-product loading.
 */
using System;
using Xamarin.Forms;
using System.Linq;
using System.Threading.Tasks;
using System.Collections.Generic;

using PosSmartDevices.Enum;
using PosSmartDevices.Data;
using PosSmartDevices.Models;
using PosSmartDevices.Resources;
using PosSmartDevices.Extenstions;
using PosSmartDevices.MarkupExtensions;
using PosSmartDevices.Models.Reports;

namespace PosSmartDevices.PageModels.Reports
{
    public class SalesAnalysisReportPageModel : PageModels.Base.ViewModelBase
    {
        /// <summary>
        /// Current-month top product rows, one list ranked by quantity and one by value.
        /// GetRptTopProductSaleList fills in TopSaleText on each row.
        /// </summary>
        private List<TopProductSaleModel> _topProductSaleByQtyList;
        private List<TopProductSaleModel> _topProductSaleByValueList;
        private List<POSSalesAnalysisModel> _posSalesAnalysisSummaryList;

        /// <summary>
        /// Shift sales-value tile: description, currency-prefixed amount, green or red color,
        /// variance line and arrow image. The next three groups repeat this shape for shift
        /// quantity, month value and month quantity.
        /// </summary>
        private string _currentShiftSalesDescription;
        private string _currentShiftSalesValue;
        private Color _currentShiftSalesColor;
        private string _previousShiftSalesValue;
        private ImageSource _currentShiftVarianceImage;

        private string _currentShiftSalesQtyDescription;
        private string _currentShiftSalesQty;
        private Color _currentShiftSalesQtyColor;
        private string _previousShiftSalesQty;
        private ImageSource _currentShiftQtyVarianceImage;

        private string _currentMonthSalesDescription;
        private string _currentMonthSalesValue;
        private Color _currentMonthSalesColor;
        private string _previousMonthSalesValue;
        private ImageSource _currentMonthVarianceImage;

        private string _currentMonthSalesQtyDescription;
        private string _currentMonthSalesQty;
        private Color _currentMonthSalesQtyColor;
        private string _previousMonthSalesQty;
        private ImageSource _currentMonthQtyVarianceImage;

        /// <summary>
        /// Last month's best-profit materials; the two locale strings hold the highest profit and
        /// the highest profit percentage among them as formatted text.
        /// </summary>
        private List<SalesAnalysisTopProfitMaterial> _bestProfitMaterials;
        private List<Color> _pieSeriesColors;
        private string _maxProfitLocale;
        private string _maxProfitPercentLocale;

        public Command BackCommand { get; set; }

        public List<TopProductSaleModel> TopProductSaleByQtyList
        {
            get { return _topProductSaleByQtyList; }
            set { SetProperty(ref _topProductSaleByQtyList, value); }
        }
        public List<TopProductSaleModel> TopProductSaleByValueList
        {
            get { return _topProductSaleByValueList; }
            set { SetProperty(ref _topProductSaleByValueList, value); }
        }

        public List<POSSalesAnalysisModel> POSSalesAnalysisSummaryList
        {
            get { return _posSalesAnalysisSummaryList; }
            set { SetProperty(ref _posSalesAnalysisSummaryList, value); }
        }
        public string CurrentShiftSalesDescription
        {
            get { return _currentShiftSalesDescription; }
            set { SetProperty(ref _currentShiftSalesDescription, value); }
        }
        public string CurrentShiftSalesValue
        {
            get { return _currentShiftSalesValue; }
            set { SetProperty(ref _currentShiftSalesValue, value); }
        }
        public Color CurrentShiftSalesColor
        {
            get { return _currentShiftSalesColor; }
            set { SetProperty(ref _currentShiftSalesColor, value); }
        }
        public string PreviousShiftSalesValue
        {
            get { return _previousShiftSalesValue; }
            set { SetProperty(ref _previousShiftSalesValue, value); }
        }
        public ImageSource CurrentShiftVarianceImage
        {
            get { return _currentShiftVarianceImage; }
            set { SetProperty(ref _currentShiftVarianceImage, value); }
        }

        public string CurrentShiftSalesQtyDescription
        {
            get { return _currentShiftSalesQtyDescription; }
            set { SetProperty(ref _currentShiftSalesQtyDescription, value); }
        }
        public string CurrentShiftSalesQty
        {
            get { return _currentShiftSalesQty; }
            set { SetProperty(ref _currentShiftSalesQty, value); }
        }
        public Color CurrentShiftSalesQtyColor
        {
            get { return _currentShiftSalesQtyColor; }
            set { SetProperty(ref _currentShiftSalesQtyColor, value); }
        }
        public string PreviousShiftSalesQty
        {
            get { return _previousShiftSalesQty; }
            set { SetProperty(ref _previousShiftSalesQty, value); }
        }
        public ImageSource CurrentShiftQtyVarianceImage
        {
            get { return _currentShiftQtyVarianceImage; }
            set { SetProperty(ref _currentShiftQtyVarianceImage, value); }
        }

        public string CurrentMonthSalesDescription
        {
            get { return _currentMonthSalesDescription; }
            set { SetProperty(ref _currentMonthSalesDescription, value); }
        }
        public string CurrentMonthSalesValue
        {
            get { return _currentMonthSalesValue; }
            set { SetProperty(ref _currentMonthSalesValue, value); }
        }
        public Color CurrentMonthSalesColor
        {
            get { return _currentMonthSalesColor; }
            set { SetProperty(ref _currentMonthSalesColor, value); }
        }
        public string PreviousMonthSalesValue
        {
            get { return _previousMonthSalesValue; }
            set { SetProperty(ref _previousMonthSalesValue, value); }
        }
        public ImageSource CurrentMonthVarianceImage
        {
            get { return _currentMonthVarianceImage; }
            set { SetProperty(ref _currentMonthVarianceImage, value); }
        }

        public string CurrentMonthSalesQtyDescription
        {
            get { return _currentMonthSalesQtyDescription; }
            set { SetProperty(ref _currentMonthSalesQtyDescription, value); }
        }
        public string CurrentMonthSalesQty
        {
            get { return _currentMonthSalesQty; }
            set { SetProperty(ref _currentMonthSalesQty, value); }
        }
        public Color CurrentMonthSalesQtyColor
        {
            get { return _currentMonthSalesQtyColor; }
            set { SetProperty(ref _currentMonthSalesQtyColor, value); }
        }
        public string PreviousMonthSalesQty
        {
            get { return _previousMonthSalesQty; }
            set { SetProperty(ref _previousMonthSalesQty, value); }
        }
        public ImageSource CurrentMonthQtyVarianceImage
        {
            get { return _currentMonthQtyVarianceImage; }
            set { SetProperty(ref _currentMonthQtyVarianceImage, value); }
        }

        public List<SalesAnalysisTopProfitMaterial> BestProfitMaterials
        {
            get { return _bestProfitMaterials; }
            set { SetProperty(ref _bestProfitMaterials, value); }
        }
        public List<Color> PieSeriesColors
        {
            get { return _pieSeriesColors; }
            set { SetProperty(ref _pieSeriesColors, value); }
        }

        public string MaxProfitLocale
        {
            get { return _maxProfitLocale; }
            set { SetProperty(ref _maxProfitLocale, value); }
        }
        public string MaxProfitPercentLocale
        {
            get { return _maxProfitPercentLocale; }
            set { SetProperty(ref _maxProfitPercentLocale, value); }
        }
        /// <summary>
        /// GenerateColors runs before LoadData, so the chart colors exist before any data arrives.
        /// LoadData is async void, so the constructor returns before any request finishes and its
        /// exceptions never reach the caller.
        /// </summary>
        public SalesAnalysisReportPageModel()
        {
            BackCommand = new Command(OnBackButton);
            GenerateColors();
            LoadData();
        }

        /// <summary>
        /// Five fixed RGB colors for the pie series, kept in this order.
        /// </summary>
        public void GenerateColors()
        {
            PieSeriesColors = new List<Color>();
            PieSeriesColors.Add(Color.FromRgb(68, 114, 196));
            PieSeriesColors.Add(Color.FromRgb(99, 99, 99));
            PieSeriesColors.Add(Color.FromRgb(38, 68, 120));
            PieSeriesColors.Add(Color.FromRgb(91, 155, 213));
            PieSeriesColors.Add(Color.FromRgb(165, 165, 165));
        }
        /// <summary>
        /// All steps share one try block, so a failure stops everything after it. If the summary
        /// request throws, neither top-product list nor the profit materials load, and the
        /// exception is discarded.
        /// </summary>
        public async void LoadData()
        {
            try
            {
                // The summary must be assigned before InitPOSSalesAnalysis runs, because that
                // method reads POSSalesAnalysisSummaryList.
                POSSalesAnalysisSummaryList = await GetRepPOSSalesAnalysis();
                InitPOSSalesAnalysis();

                // The enum value picks both the mode string sent to the service and how
                // TopSaleText is formatted.
                TopSalesReportSaleBy saleBy = TopSalesReportSaleBy.Qty;
                TopProductSaleByQtyList = await GetRptTopProductSaleList(saleBy);
                saleBy = TopSalesReportSaleBy.Value;
                TopProductSaleByValueList = await GetRptTopProductSaleList(saleBy);

                BestProfitMaterials = await DataRepository.ReportsService.GetLastMonthBestProfitMaterials(InMemoryDataRepository.CurrentPosCard.Guid);
                // Max throws on an empty sequence, so the maxima are computed only when at least
                // one material exists. Otherwise the two locale properties keep whatever they
                // held.
                if (BestProfitMaterials != null && BestProfitMaterials.Count > 0)
                {
                    MaxProfitLocale = BestProfitMaterials.Max(mat => mat.Profit).ToPrice();
                    MaxProfitPercentLocale = BestProfitMaterials.Max(mat => mat.ProfitPercentage).ToPercent();
                }
            }
            catch (Exception ex)
            {

            }           
        }

        /// <summary>
        /// Queries from midnight on the first day of the current month up to now, for the current
        /// POS card.
        /// </summary>
        public virtual async Task<List<TopProductSaleModel>> GetRptTopProductSaleList(TopSalesReportSaleBy saleBy)
        {
            var posGuid = InMemoryDataRepository.CurrentPosCard.Guid;
            int currentMonth = DateTime.Now.Month;
            int currentYear = DateTime.Now.Year;
   
            DateTime startDate = new DateTime(currentYear, currentMonth, 1);
            DateTime endDate = DateTime.Now;
       
            // The mode is the enum name in upper case: Qty gives "QTY" and Value gives "VALUE",
            // the same strings TopProductSaleViewModel passes.
            var data = await DataRepository.ReportsService.GetRepTopProductSale(posGuid, startDate, endDate, saleBy.ToString().ToUpper());
            foreach (var item in data)
            {
                // TopSale is cast to double and shown with ToQty in quantity mode, or with ToPrice
                // in value mode.
                item.TopSaleText = saleBy == TopSalesReportSaleBy.Qty ? ((double)item.TopSale).ToQty() : ((double)item.TopSale).ToPrice();
            }
            return data;
        }

        /// <summary>
        /// Uses the same current-month range as the top-product query, narrowed also by the current
        /// shift's GUID. CurrentPosCard and CurrentShift must both be set, or the call throws and
        /// LoadData swallows the error.
        /// </summary>
        public virtual async Task<List<POSSalesAnalysisModel>> GetRepPOSSalesAnalysis()
        {
            var posGuid = InMemoryDataRepository.CurrentPosCard.Guid;
            var currentShift = InMemoryDataRepository.CurrentShift.GUID;
            int currentMonth = DateTime.Now.Month;
            int currentYear = DateTime.Now.Year;

            DateTime startDate = new DateTime(currentYear, currentMonth, 1);
            DateTime endDate = DateTime.Now;

            return await DataRepository.ReportsService.GetRepPOSSalesAnalysis(posGuid, currentShift, startDate, endDate);
        }

        void InitPOSSalesAnalysis()
        {
            // Only the first summary row is used. With a null or empty list, a new default model
            // stands in, so the tiles show its default values instead of failing.
            POSSalesAnalysisModel data = POSSalesAnalysisSummaryList != null && POSSalesAnalysisSummaryList.Count > 0 ? POSSalesAnalysisSummaryList[0] : new POSSalesAnalysisModel();

            // Value tiles join the currency's localized name and the formatted price with a space.
            // Variance lines fill the localized templates with the variance percent and the
            // previous period's figure.
            var valueFormat = "{0} {1}";
            var varianceText = AppResources.SalesAnalysisRptCurrentShiftSalesValueVarianceDescription;
            var varianceText2 = AppResources.SalesAnalysisRptCurrentMonthSalesValueVarianceDescription;

            ImageSource upArrowImage = ImageResourceExtension.GetImageSource("UpArrowGreen.png");
            Color upArrowColor = Color.Green;
            ImageSource downArrowImage = ImageResourceExtension.GetImageSource("DownArrowRed.png");
            Color downArrowColor = Color.Red;

            CurrentShiftSalesDescription = AppResources.SalesAnalysisRptCurrentShiftSalesValueDescription;
            CurrentShiftSalesValue = string.Format(valueFormat, InMemoryDataRepository.DefaultCurrencyItem.LocalizedName, data.CurrentShiftSalesValue.ToPrice());

            // Shift tiles use a strict > 0, so a zero variance shows red like a decrease. The
            // month tiles below use >= 0, so a zero variance shows green there.
            if (data.CurrentShiftSalesValueVariancePercent > 0)
            {
                // The arrow is assigned only when HasOpenShift is positive. Otherwise the image
                // property keeps its earlier value, while the color is still set.
                if (data.HasOpenShift > 0)
                    CurrentShiftVarianceImage = upArrowImage;
                CurrentShiftSalesColor = upArrowColor;
            }
            else
            {
                if (data.HasOpenShift > 0)
                    CurrentShiftVarianceImage = downArrowImage;
                CurrentShiftSalesColor = downArrowColor;
            }

            PreviousShiftSalesValue = string.Format(varianceText, data.CurrentShiftSalesValueVariancePercent.ToPrice(), data.PreviousShiftSalesValue.ToPrice());

            CurrentShiftSalesQtyDescription = AppResources.SalesAnalysisRptCurrentShiftSalesQtyDescription;
            CurrentShiftSalesQty = data.CurrentShiftSalesQty.ToQty();

            if (data.CurrentShiftSalesQtyVariancePercent > 0)
            {
                if (data.HasOpenShift > 0)
                    CurrentShiftQtyVarianceImage = upArrowImage;
                CurrentShiftSalesQtyColor = upArrowColor;
            }
            else
            {
                if (data.HasOpenShift > 0)
                    CurrentShiftQtyVarianceImage = downArrowImage;
                CurrentShiftSalesQtyColor = downArrowColor;
            }

            PreviousShiftSalesQty = string.Format(varianceText, data.CurrentShiftSalesQtyVariancePercent.ToPrice(), data.PreviousShiftSalesQty.ToPrice());

            CurrentMonthSalesDescription = AppResources.SalesAnalysisRptCurrentMonthSalesValueDescription;
            CurrentMonthSalesValue = string.Format(valueFormat, InMemoryDataRepository.DefaultCurrencyItem.LocalizedName, data.CurrentMonthSalesValue.ToPrice());

            // A month variance of exactly zero gets the green color and, with an open shift, the
            // up arrow.
            if (data.CurrentMonthSalesValueVariancePercent >= 0)
            {
                if (data.HasOpenShift > 0)
                    CurrentMonthVarianceImage = upArrowImage;
                CurrentMonthSalesColor = upArrowColor;
            }
            else
            {
                if (data.HasOpenShift > 0)
                    CurrentMonthVarianceImage = downArrowImage;
                CurrentMonthSalesColor = downArrowColor;
            }

            PreviousMonthSalesValue = string.Format(varianceText2, data.CurrentMonthSalesValueVariancePercent.ToPrice(), data.PreviousMonthSalesValue.ToPrice());

            CurrentMonthSalesQtyDescription = AppResources.SalesAnalysisRptCurrentMonthSalesQtyDescription;
            CurrentMonthSalesQty = data.CurrentMonthSalesQty.ToQty();

            // Same zero-counts-as-up rule as the month value tile, applied to quantity.
            if (data.CurrentMonthSalesQtyVariancePercent >= 0)
            {
                if (data.HasOpenShift > 0)
                    CurrentMonthQtyVarianceImage = upArrowImage;
                CurrentMonthSalesQtyColor = upArrowColor;
            }
            else
            {
                if (data.HasOpenShift > 0)
                    CurrentMonthQtyVarianceImage = downArrowImage;
                CurrentMonthSalesQtyColor = downArrowColor;
            }

            PreviousMonthSalesQty = string.Format(varianceText2, data.CurrentMonthSalesQtyVariancePercent.ToPrice(), data.PreviousMonthSalesQty.ToPrice());

        }
        /// <summary>
        /// Closes the modal page that hosts this report. As an async void handler, any navigation
        /// exception is not observed by the Command.
        /// </summary>
        protected virtual async void OnBackButton()
        {
            await App.Navigator.Navigation.PopModalAsync();
        }
    }

    /// <summary>
    /// Loads only the two current-month top-product lists. It passes the mode strings directly
    /// instead of the enum and leaves TopSaleText unformatted.
    /// </summary>
    public class TopProductSaleViewModel : PageModels.Base.ViewModelBase
    {
        private List<TopProductSaleModel> _topProductSaleByQtyList;
        private List<TopProductSaleModel> _topProductSaleByValueList;

        public List<TopProductSaleModel> TopProductSaleByQtyList
        {
            get { return _topProductSaleByQtyList; }
            set { SetProperty(ref _topProductSaleByQtyList, value); }
        }
        public List<TopProductSaleModel> TopProductSaleByValueList
        {
            get { return _topProductSaleByValueList; }
            set { SetProperty(ref _topProductSaleByValueList, value); }
        }

        /// <summary>
        /// The returned Task is discarded, so the constructor finishes before the lists load and
        /// the status result is not seen here.
        /// </summary>
        public TopProductSaleViewModel()
        {
            LoadData();
        }

        /// <summary>
        /// Returns true only when both requests finish. Any exception is swallowed and yields
        /// false, and the quantity list may already be set by then.
        /// </summary>
        public async Task<bool> LoadData()
        {
            bool Status = false;
            try
            {
                var saleBy = "QTY";
                 TopProductSaleByQtyList = await GetRptTopProductSaleList(saleBy);
                saleBy = "VALUE";
                 TopProductSaleByValueList = await GetRptTopProductSaleList(saleBy);
                Status = true;
            }
            catch (Exception ex)
            {

            }
            return Status;
        }
 

        /// <summary>
        /// Uses the same range as the page model's version: the first of the current month up to
        /// now, for the current POS card.
        /// </summary>
        public virtual async Task<List<TopProductSaleModel>> GetRptTopProductSaleList(string saleBy)
        {
            var posGuid = InMemoryDataRepository.CurrentPosCard.Guid;
            int currentMonth = DateTime.Now.Month;
            int currentYear = DateTime.Now.Year;
            DateTime startDate = new DateTime(currentYear, currentMonth, 1);
            DateTime endDate = DateTime.Now;

            return await DataRepository.ReportsService.GetRepTopProductSale(posGuid, startDate, endDate, saleBy);
        }
    }
}

/*
 * Holds current and previous shift and month sales quantities and values, plus variance
 * percentages, for a sales analysis view cell; it derives nothing itself.
 */
using PosSmartDevices.Controls;

namespace PosSmartDevices.Models.Reports
{
    public class POSSalesAnalysisModel: ViewCellViewModel
    {
        public double CurrentShiftSalesQty { get; set; }
        public double CurrentShiftSalesValue { get; set; }
        public double CurrentMonthSalesQty { get; set; }
        public double CurrentMonthSalesValue { get; set; }
        public double PreviousMonthSalesQty { get; set; }
        public double PreviousMonthSalesValue { get; set; }
        public double PreviousShiftSalesQty { get; set; }
        public double PreviousShiftSalesValue { get; set; }
        /// <summary>
        /// Variance percentages are stored as given, not computed from the fields above.
        /// </summary>
        public double CurrentShiftSalesQtyVariancePercent { get; set; }
        public double CurrentShiftSalesValueVariancePercent { get; set; }
        public double CurrentMonthSalesQtyVariancePercent { get; set; }
        public double CurrentMonthSalesValueVariancePercent { get; set; }
        public int HasOpenShift { get; set; }
    }
}

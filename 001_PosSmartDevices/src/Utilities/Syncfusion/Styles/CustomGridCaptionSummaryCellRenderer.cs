/*
 * Styles the caption summary cells of a Syncfusion data grid.
 */
using Syncfusion.DataSource;
using Syncfusion.GridCommon.ScrollAxis;
using Syncfusion.SfDataGrid.XForms;
using Xamarin.Forms;

namespace PosSmartDevices.Utilities.Syncfusion.Styles
{
    public class CustomGridCaptionSummaryCellRenderer : GridCaptionSummaryCellRenderer
    {
        public CustomGridCaptionSummaryCellRenderer()
        {

        }

        public override void OnInitializeDisplayView(DataColumnBase dataColumn, SfLabel view)
        {
            // The base call runs first so that the start alignment and the bold, size 20, white
            // text set below override its defaults.
            base.OnInitializeDisplayView(dataColumn, view);
            view.HorizontalTextAlignment = TextAlignment.Start;
            view.FontAttributes = FontAttributes.Bold;
            view.FontSize = 20;
            view.TextColor = Color.White;
        }
    }
}

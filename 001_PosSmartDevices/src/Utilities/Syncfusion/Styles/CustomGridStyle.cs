/*
 * Defines two Syncfusion data grid styles. CustomGridStyle takes its selection, border and caption
 * summary colors from ApplicationResourceDictionary and uses fixed image files for the group
 * icons. It also exposes public fields for grid lines and header colors that each instance can
 * change before the grid reads them.
 */
using Syncfusion.DataSource.Extensions;
using Syncfusion.SfDataGrid.XForms;
using Xamarin.Forms;
using PosSmartDevices.MarkupExtensions;

namespace PosSmartDevices.Utilities.Syncfusion.Styles
{
    public class CustomGridStyle : DataGridStyle
    {
        /// <summary>
        /// The defaults are horizontal lines and black header text on a white header; the getters
        /// below return whatever these fields hold at the time they are called.
        /// </summary>
        public GridLinesVisibility LinesVisibility = GridLinesVisibility.Horizontal;
        public Color HeaderForegroundColor = Color.Black;
        public Color HeaderBackgroundColor = Color.White;

        public CustomGridStyle()
        {

        }

        public override Color GetSelectionBackgroundColor()
        {
            return ApplicationResourceDictionary.SelectedListItemBackgroundColor;
        }

        public override Color GetBorderColor()
        {
            return ApplicationResourceDictionary.ListViewSeparatorColor;
        }

        public override Color GetHeaderBorderColor()
        {
            return Color.Transparent;
        }

        public override GridLinesVisibility GetGridLinesVisibility()
        {
            return LinesVisibility;
        }

        public override Color GetHeaderBackgroundColor()
        {
            return HeaderBackgroundColor;
        }

        public override Color GetCaptionSummaryRowBackgroundColor()
        {
            return ApplicationResourceDictionary.DarkBlue;
        }

        /// <summary>
        /// Icons are looked up by file name through ImageResourceExtension, so renaming an image
        /// file breaks them.
        /// </summary>
        public override ImageSource GetGroupCollapseIcon()
        {
            return ImageResourceExtension.GetImageSource("collaspeArrow.png");
        }

        public override ImageSource GetGroupExpanderIcon()
        {
            return ImageResourceExtension.GetImageSource("DropDownArrow.png");
        }

        public override Color GetHeaderForegroundColor()
        {
            return HeaderForegroundColor;
        }
    }

    /// <summary>
    /// Only makes the header background and border transparent and shows horizontal grid lines;
    /// everything else keeps the DataGridStyle defaults.
    /// </summary>
    public class TopProductProfitGridStyle : DataGridStyle
    {
        public TopProductProfitGridStyle()
        {

        }

        public override Color GetHeaderBorderColor()
        {
            return Color.Transparent;
        }

        public override Color GetHeaderBackgroundColor()
        {
            return Color.Transparent;
        }

        public override GridLinesVisibility GetGridLinesVisibility()
        {
            return GridLinesVisibility.Horizontal;
        }
    }

}

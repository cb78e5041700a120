// Stand-in for the vendor's data grid styling (Syncfusion.SfDataGrid.XForms): the colours and
// icons a grid asks its style for, and the caption cell renderer the app replaces.
using Xamarin.Forms;

namespace Syncfusion.SfDataGrid.XForms
{
    public enum GridLinesVisibility
    {
        Horizontal,
        Both
    }

    public class DataGridStyle
    {
        public virtual Color GetSelectionBackgroundColor() => Color.LightGray;

        public virtual Color GetBorderColor() => Color.LightGray;

        public virtual Color GetHeaderBorderColor() => Color.LightGray;

        public virtual GridLinesVisibility GetGridLinesVisibility() => GridLinesVisibility.Horizontal;

        public virtual Color GetHeaderBackgroundColor() => Color.White;

        public virtual Color GetHeaderForegroundColor() => Color.Black;

        public virtual Color GetCaptionSummaryRowBackgroundColor() => Color.LightGray;

        public virtual ImageSource GetGroupCollapseIcon() => null;

        public virtual ImageSource GetGroupExpanderIcon() => null;
    }

    /// <summary>The label a grid cell shows its text in.</summary>
    public class SfLabel : Label
    {
    }

    /// <summary>Sets up the label of a group caption row; the grid calls it for each caption it builds.</summary>
    public class GridCaptionSummaryCellRenderer
    {
        public virtual void OnInitializeDisplayView(DataColumnBase dataColumn, SfLabel view)
        {
            view.Text = dataColumn.DisplayText;
        }
    }
}

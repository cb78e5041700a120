// Stand-in for the vendor's data grid columns, group descriptions and summary rows
// (Syncfusion.SfDataGrid.XForms): what a grid shows, keyed by mapping name.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Syncfusion.Data;
using Xamarin.Forms;

namespace Syncfusion.SfDataGrid.XForms
{
    public enum Position
    {
        Top,
        Bottom
    }

    /// <summary>
    /// A column shows the value at its MappingName: a property, a dotted path or an indexer such as
    /// Values[DefQty].
    /// </summary>
    public class GridColumn : BindableObject
    {
        public static readonly BindableProperty MappingNameProperty = BindableProperty.Create(nameof(MappingName), typeof(string), typeof(GridColumn));

        public static readonly BindableProperty HeaderTextProperty = BindableProperty.Create(nameof(HeaderText), typeof(string), typeof(GridColumn));

        public static readonly BindableProperty IsHiddenProperty = BindableProperty.Create(nameof(IsHidden), typeof(bool), typeof(GridColumn), false);

        public string MappingName
        {
            get { return (string)GetValue(MappingNameProperty); }
            set { SetValue(MappingNameProperty, value); }
        }

        public string HeaderText
        {
            get { return (string)GetValue(HeaderTextProperty); }
            set { SetValue(HeaderTextProperty, value); }
        }

        public bool IsHidden
        {
            get { return (bool)GetValue(IsHiddenProperty); }
            set { SetValue(IsHiddenProperty, value); }
        }

        public DataTemplate HeaderTemplate { get; set; }

        public TextAlignment TextAlignment { get; set; }

        /// <summary>The width the grid gave the column at its last layout.</summary>
        public double ActualWidth { get; internal set; }
    }

    public class GridTextColumn : GridColumn
    {
        public static readonly BindableProperty HeaderCellTextSizeProperty = BindableProperty.Create(nameof(HeaderCellTextSize), typeof(double), typeof(GridTextColumn), 14d);

        public static readonly BindableProperty CellTextSizeProperty = BindableProperty.Create(nameof(CellTextSize), typeof(double), typeof(GridTextColumn), 14d);

        public double HeaderCellTextSize
        {
            get { return (double)GetValue(HeaderCellTextSizeProperty); }
            set { SetValue(HeaderCellTextSizeProperty, value); }
        }

        public double CellTextSize
        {
            get { return (double)GetValue(CellTextSizeProperty); }
            set { SetValue(CellTextSizeProperty, value); }
        }

        public FontAttributes HeaderFontAttribute { get; set; }

        public TextAlignment HeaderTextAlignment { get; set; }

        public FontAttributes FontAttribute { get; set; }

        public bool LoadUIView { get; set; }
    }

    public class GridColumnCollection : ObservableCollection<GridColumn>
    {
        /// <summary>The column with the given mapping name, or null.</summary>
        public GridColumn this[string mappingName] => this.FirstOrDefault(c => c.MappingName == mappingName);
    }

    /// <summary>
    /// A grouping level: records are grouped by the converter's value for the whole record, or else
    /// by the value at ColumnName.
    /// </summary>
    public class GroupColumnDescription
    {
        public string ColumnName { get; set; }

        public IValueConverter Converter { get; set; }
    }

    public class GridSummaryColumn : ISummaryColumn
    {
        public string Name { get; set; }

        public string MappingName { get; set; }

        /// <summary>The shown text; each {Property} is replaced by that property of the aggregate.</summary>
        public string Format { get; set; }

        public SummaryType SummaryType { get; set; }

        public ISummaryAggregate CustomAggregate { get; set; }
    }

    public abstract class GridSummaryRow : ISummaryRow
    {
        public bool ShowSummaryInRow { get; set; }

        public ObservableCollection<GridSummaryColumn> SummaryColumns { get; } = new ObservableCollection<GridSummaryColumn>();

        IEnumerable<ISummaryColumn> ISummaryRow.SummaryColumns => SummaryColumns;
    }

    /// <summary>Summaries over all shown records.</summary>
    public class GridTableSummaryRow : GridSummaryRow
    {
        public Position Position { get; set; } = Position.Bottom;
    }

    /// <summary>Summaries over the records of each group.</summary>
    public class GridGroupSummaryRow : GridSummaryRow
    {
    }
}

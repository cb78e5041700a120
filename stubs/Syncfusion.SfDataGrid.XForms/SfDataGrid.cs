// Stand-in for the vendor's data grid (Syncfusion.SfDataGrid.XForms.SfDataGrid). It reads its rows
// through a data view (filtered, sorted, grouped, with summaries), lays them out as the rows a
// screen would show (header, summaries, group captions, records), raises QueryCellStyle for each
// cell and GridTapped for taps, and keeps the selected item. Nothing is drawn.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows.Input;
using Syncfusion.Data;
using Syncfusion.GridCommon.ScrollAxis;
using Xamarin.Forms;

namespace Syncfusion.SfDataGrid.XForms
{
    /// <summary>
    /// Columns, column properties, group descriptions, summary rows and ItemsSource all feed one
    /// rebuild, which swaps in a whole new row list. That list holds the header, then top table
    /// summaries, then either each group or each plain record, then bottom summaries. Each group
    /// adds its caption, then its inner groups or its records, then its group summaries. UpdateView
    /// copies the grouping keys and summary rows into the view and refreshes it, and the view's
    /// Changed event then rebuilds the rows. UpdateView also forgets which groups taps have
    /// toggled, so a group shows its rows when AutoExpandGroups is true, flipped for each group
    /// tapped since then.
    /// </summary>
    public enum SelectionMode
    {
        None,
        /// <summary>
        /// This stub has only None and Single; the library's SelectionMode also has Multiple and
        /// SingleDeselect.
        /// </summary>
        Single
    }

    public enum ColumnSizer
    {
        None,
        /// <summary>
        /// This stub has only None and Star; the library's ColumnSizer also has Auto,
        /// LastColumnFill, SizeToCells and SizeToHeader.
        /// </summary>
        Star
    }

    public enum RowType
    {
        HeaderRow,
        TableSummaryRow,
        CaptionRow,
        DefaultRow,
        GroupSummaryRow
    }

    public class CellStyle
    {
        public Color ForegroundColor { get; set; } = Color.Default;

        public FontAttributes FontAttribute { get; set; }

        public string Font { get; set; }
    }

    /// <summary>One cell of a shown row.</summary>
    public class DataColumnBase
    {
        internal DataColumnBase(GridColumn column, object cellValue, string displayText)
        {
            GridColumn = column;
            CellValue = cellValue;
            DisplayText = displayText;
        }

        public GridColumn GridColumn { get; }

        public object CellValue { get; }

        public string DisplayText { get; }

        public CellStyle Style { get; internal set; }

        /// <summary>The label of a caption cell, as the caption renderer set it up.</summary>
        public SfLabel View { get; internal set; }
    }

    /// <summary>One row as the grid shows it.</summary>
    public class DataRowBase
    {
        internal DataRowBase(int rowIndex, RowType rowType, object rowData)
        {
            RowIndex = rowIndex;
            RowType = rowType;
            RowData = rowData;
            Cells = new List<DataColumnBase>();
        }

        public int RowIndex { get; }

        public RowType RowType { get; }

        /// <summary>The record, the Group of a caption row, or null for header and summary rows.</summary>
        public object RowData { get; }

        public IList<DataColumnBase> Cells { get; }
    }

    public class GridTappedEventArgs : EventArgs
    {
        public GridTappedEventArgs(RowColumnIndex rowColumnIndex, object rowData, GridColumn column)
        {
            RowColumnIndex = rowColumnIndex;
            RowData = rowData;
            Column = column;
        }

        public RowColumnIndex RowColumnIndex { get; }

        public object RowData { get; }

        public GridColumn Column { get; }
    }

    public class QueryCellStyleEventArgs : EventArgs
    {
        public QueryCellStyleEventArgs(GridColumn column, object cellValue, object rowData)
        {
            Column = column;
            CellValue = cellValue;
            RowData = rowData;
            Style = new CellStyle();
        }

        public GridColumn Column { get; }

        public object CellValue { get; }

        public object RowData { get; }

        public CellStyle Style { get; }

        /// <summary>Set by the handler for its Style to be used.</summary>
        public bool Handled { get; set; }
    }

    public class SfDataGrid : View, IDisposable
    {
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource), typeof(object), typeof(SfDataGrid),
            propertyChanged: (bindable, oldValue, newValue) => ((SfDataGrid)bindable).OnItemsSourceChanged());

        public static readonly BindableProperty SelectedItemProperty = BindableProperty.Create(nameof(SelectedItem), typeof(object), typeof(SfDataGrid), null, BindingMode.TwoWay);

        public static readonly BindableProperty IsBusyProperty = BindableProperty.Create(nameof(IsBusy), typeof(bool), typeof(SfDataGrid), false);

        private readonly HashSet<Group> toggledGroups = new HashSet<Group>();
        private IReadOnlyList<DataRowBase> rows = new List<DataRowBase>();
        private bool disposed;

        public SfDataGrid()
        {
            Columns = new GridColumnCollection();
            Columns.CollectionChanged += OnColumnsChanged;
            GroupColumnDescriptions = new ObservableCollection<GroupColumnDescription>();
            GroupColumnDescriptions.CollectionChanged += (sender, e) => UpdateView();
            TableSummaryRows = new ObservableCollection<GridSummaryRow>();
            TableSummaryRows.CollectionChanged += (sender, e) => UpdateView();
            GroupSummaryRows = new ObservableCollection<GridSummaryRow>();
            GroupSummaryRows.CollectionChanged += (sender, e) => UpdateView();
            CellRenderers = new Dictionary<string, GridCaptionSummaryCellRenderer> { { "CaptionSummary", new GridCaptionSummaryCellRenderer() } };
            BuildRows();
        }

        public event EventHandler<GridTappedEventArgs> GridTapped;

        public event EventHandler<QueryCellStyleEventArgs> QueryCellStyle;

        public object ItemsSource
        {
            get { return GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        public object SelectedItem
        {
            get { return GetValue(SelectedItemProperty); }
            set { SetValue(SelectedItemProperty, value); }
        }

        public bool IsBusy
        {
            get { return (bool)GetValue(IsBusyProperty); }
            set { SetValue(IsBusyProperty, value); }
        }

        public GridColumnCollection Columns { get; }

        public ObservableCollection<GroupColumnDescription> GroupColumnDescriptions { get; }

        public ObservableCollection<GridSummaryRow> TableSummaryRows { get; }

        public ObservableCollection<GridSummaryRow> GroupSummaryRows { get; }

        public IDictionary<string, GridCaptionSummaryCellRenderer> CellRenderers { get; }

        /// <summary>The view the rows are read through; null until ItemsSource is set.</summary>
        public CollectionViewAdv View { get; private set; }

        /// <summary>The rows as a screen would show them; row 0 is the header.</summary>
        public IReadOnlyList<DataRowBase> Rows => rows;

        public DataGridStyle GridStyle { get; set; } = new DataGridStyle();

        public ColumnSizer ColumnSizer { get; set; }

        public SelectionMode SelectionMode { get; set; } = SelectionMode.Single;

        public bool AutoGenerateColumns { get; set; }

        public bool AllowSorting { get; set; }

        public bool AllowGroupExpandCollapse { get; set; }

        public bool AllowPullToRefresh { get; set; }

        public bool AutoExpandGroups { get; set; } = true;

        public bool AllowDraggingColumn { get; set; }

        public bool AllowResizingColumn { get; set; }

        public double RowHeight { get; set; } = 50;

        public double HeaderRowHeight { get; set; } = 50;

        /// <summary>The caption text of a group; {Key}, {ColumnName} and {ItemsCount} are filled in.</summary>
        public string GroupCaptionTextFormat { get; set; } = "{ColumnName} : {Key} - {ItemsCount} Items";

        public ICommand PullToRefreshCommand { get; set; }

        /// <summary>Builds the rows again from the current data.</summary>
        public void Refresh()
        {
            if (View != null)
                View.Refresh();
            else
                BuildRows();
        }

        public void Dispose()
        {
            if (disposed)
                return;
            disposed = true;
            DetachView();
        }

        /// <summary>
        /// What a user's tap on a row does. A header tap sorts by the column when sorting is allowed;
        /// a caption tap expands or collapses the group when that is allowed; a record tap selects
        /// the record unless selection is off. GridTapped is raised for every row.
        /// </summary>
        public void Tap(int rowIndex, int columnIndex = 0)
        {
            if (rowIndex < 0 || rowIndex >= rows.Count)
                return;
            var row = rows[rowIndex];
            var visible = VisibleColumns();
            var column = columnIndex >= 0 && columnIndex < visible.Count ? visible[columnIndex] : null;

            if (row.RowType == RowType.HeaderRow && AllowSorting && column != null && View != null)
            {
                View.SortDescending = View.SortPath == column.MappingName && !View.SortDescending;
                View.SortPath = column.MappingName;
                View.Refresh();
            }
            else if (row.RowType == RowType.CaptionRow && AllowGroupExpandCollapse)
            {
                var group = (Group)row.RowData;
                if (!toggledGroups.Remove(group))
                    toggledGroups.Add(group);
                BuildRows();
            }
            else if (row.RowType == RowType.DefaultRow && SelectionMode != SelectionMode.None)
            {
                SelectedItem = row.RowData;
            }

            GridTapped?.Invoke(this, new GridTappedEventArgs(new RowColumnIndex(rowIndex, columnIndex), row.RowData, column));
        }

        /// <summary>What a user's pull does: it runs PullToRefreshCommand when pulling is allowed.</summary>
        public void PullToRefresh()
        {
            if (AllowPullToRefresh && PullToRefreshCommand != null && PullToRefreshCommand.CanExecute(null))
                PullToRefreshCommand.Execute(null);
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            foreach (var column in Columns)
                SetInheritedBindingContext(column, BindingContext);
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            SizeColumns(width);
        }

        private void SizeColumns(double width)
        {
            var visible = VisibleColumns();
            if (ColumnSizer != ColumnSizer.Star || visible.Count == 0 || width <= 0)
                return;
            foreach (var column in visible)
                column.ActualWidth = width / visible.Count;
        }

        private List<GridColumn> VisibleColumns()
        {
            return Columns.Where(c => !c.IsHidden).ToList();
        }

        private void OnColumnsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null)
            {
                foreach (GridColumn column in e.OldItems)
                    column.PropertyChanged -= OnColumnPropertyChanged;
            }
            foreach (var column in Columns)
            {
                column.PropertyChanged -= OnColumnPropertyChanged;
                column.PropertyChanged += OnColumnPropertyChanged;
                SetInheritedBindingContext(column, BindingContext);
            }
            SizeColumns(Width);
            BuildRows();
        }

        private void OnColumnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            SizeColumns(Width);
            BuildRows();
        }

        private void OnItemsSourceChanged()
        {
            DetachView();
            var source = ItemsSource;
            View = source as CollectionViewAdv ?? (source is IEnumerable items ? new CollectionViewAdv(items) : null);
            if (View != null)
                View.Changed += OnViewChanged;
            UpdateView();
        }

        private void DetachView()
        {
            if (View == null)
                return;
            View.Changed -= OnViewChanged;
            View.Detach();
            View = null;
        }

        private void OnViewChanged(object sender, EventArgs e)
        {
            BuildRows();
        }

        /// <summary>Hands the grouping and summary settings to the view and has it work them out.</summary>
        private void UpdateView()
        {
            toggledGroups.Clear();
            if (View == null)
            {
                BuildRows();
                return;
            }
            var view = View;
            view.GroupKeys.Clear();
            foreach (var description in GroupColumnDescriptions)
            {
                var converter = description.Converter;
                var columnName = description.ColumnName;
                view.GroupKeys.Add(record => converter != null
                    ? converter.Convert(record, typeof(object), null, CultureInfo.CurrentCulture)
                    : view.GetValue(record, columnName));
            }
            view.TableSummaryRows.Clear();
            view.TableSummaryRows.AddRange(TableSummaryRows);
            view.GroupSummaryRows.Clear();
            view.GroupSummaryRows.AddRange(GroupSummaryRows);
            view.Refresh();
        }

        private void BuildRows()
        {
            var built = new List<DataRowBase>();
            var visible = VisibleColumns();

            var header = new DataRowBase(0, RowType.HeaderRow, null);
            foreach (var column in visible)
                header.Cells.Add(new DataColumnBase(column, column.HeaderText, column.HeaderText));
            built.Add(header);

            if (View != null)
            {
                AddTableSummaries(built, visible, Position.Top);
                if (View.Groups.Count > 0)
                {
                    foreach (var group in View.Groups)
                        AddGroup(built, visible, group);
                }
                else
                {
                    foreach (var record in View.Records)
                        AddRecord(built, visible, record);
                }
                AddTableSummaries(built, visible, Position.Bottom);
            }
            rows = built;
        }

        private void AddTableSummaries(List<DataRowBase> built, List<GridColumn> visible, Position position)
        {
            foreach (var summary in View.TableSummaries)
            {
                var summaryRow = summary.SummaryRow as GridTableSummaryRow;
                if (summaryRow != null && summaryRow.Position == position)
                    built.Add(SummaryRow(built.Count, RowType.TableSummaryRow, visible, summary));
            }
        }

        private void AddGroup(List<DataRowBase> built, List<GridColumn> visible, Group group)
        {
            var caption = new DataRowBase(built.Count, RowType.CaptionRow, group);
            var description = GroupColumnDescriptions.ElementAtOrDefault(group.Level - 1);
            var text = (GroupCaptionTextFormat ?? string.Empty)
                .Replace("{Key}", Convert.ToString(group.Key, CultureInfo.CurrentCulture))
                .Replace("{ColumnName}", description?.ColumnName)
                .Replace("{ItemsCount}", group.Records.Count.ToString(CultureInfo.CurrentCulture));
            var cell = new DataColumnBase(visible.FirstOrDefault(), group.Key, text);
            var label = new SfLabel { BackgroundColor = GridStyle?.GetCaptionSummaryRowBackgroundColor() ?? Color.Default };
            if (CellRenderers.TryGetValue("CaptionSummary", out var renderer) && renderer != null)
                renderer.OnInitializeDisplayView(cell, label);
            cell.View = label;
            caption.Cells.Add(cell);
            built.Add(caption);

            // A group shows its rows when AutoExpandGroups says so, unless a tap toggled it.
            if (toggledGroups.Contains(group) == AutoExpandGroups)
                return;

            if (group.Groups.Count > 0)
            {
                foreach (var inner in group.Groups)
                    AddGroup(built, visible, inner);
            }
            else
            {
                foreach (var record in group.Records)
                    AddRecord(built, visible, record);
            }
            foreach (var summary in group.GroupSummaries)
                built.Add(SummaryRow(built.Count, RowType.GroupSummaryRow, visible, summary));
        }

        private void AddRecord(List<DataRowBase> built, List<GridColumn> visible, object record)
        {
            var row = new DataRowBase(built.Count, RowType.DefaultRow, record);
            foreach (var column in visible)
            {
                var value = View.GetValue(record, column.MappingName);
                var cell = new DataColumnBase(column, value, Convert.ToString(value, CultureInfo.CurrentCulture));
                var e = new QueryCellStyleEventArgs(column, value, record);
                QueryCellStyle?.Invoke(this, e);
                cell.Style = e.Handled ? e.Style : new CellStyle();
                row.Cells.Add(cell);
            }
            built.Add(row);
        }

        private static DataRowBase SummaryRow(int index, RowType type, List<GridColumn> visible, SummaryRecordEntry summary)
        {
            var row = new DataRowBase(index, type, null);
            if (summary.SummaryRow.ShowSummaryInRow)
            {
                var text = SummaryCreator.GetSummaryDisplayTextForRow(summary, null);
                row.Cells.Add(new DataColumnBase(visible.FirstOrDefault(), text, text));
                return row;
            }
            foreach (var column in visible)
            {
                var text = SummaryCreator.GetSummaryDisplayTextForRow(summary, null, column.MappingName);
                row.Cells.Add(new DataColumnBase(column, text, text));
            }
            return row;
        }
    }
}

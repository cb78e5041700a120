using static PosSmartDevices.Data.SqlLiteDataRepository;
using Syncfusion.SfDataGrid.XForms;
using Syncfusion.XForms.ComboBox;
using System.ComponentModel;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PosSmartDevices.Pages.ReportViews
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MaterialsInventoryReport : Base.ContentPageBase
    {
        SfDataGrid _dataGrid;
        SfComboBox _options;

        public MaterialsInventoryReport()
        {
            InitializeComponent();
            _dataGrid = new SfDataGrid();
            _dataGrid.ColumnSizer = ColumnSizer.Star;
            _dataGrid.SelectionMode = SelectionMode.None;
            _dataGrid.VerticalOptions = LayoutOptions.FillAndExpand;
            // Columns are created from the bound items' properties. OnAutoGeneratingColumn then
            // adjusts each one as it appears.
            _dataGrid.AutoGenerateColumns = true;
            // This places the grid in row 1 of the Grid that contains it.
            _dataGrid.SetValue(Grid.RowProperty, 1);

            // The grid's BindingContext is the only reference kept to the view model. The other
            // methods cast it back from there.
            _dataGrid.BindingContext = new MaterialsInventoryReportViewModel();
            _dataGrid.AutoGeneratingColumn += OnAutoGeneratingColumn;
            ((MaterialsInventoryReportViewModel)_dataGrid.BindingContext).PropertyChanged += OnMaterialInventoryReportViewModelPropertyChanged;

            Content.Children.Add(_dataGrid);
            _options = new SfComboBox();
            // Clearing first leaves the combo as the only child of Options.
            Options.Children.Clear();
            Options.Children.Add(_options);
            // Reads the grid's own view model so the combo offers the same grouping items as the
            // grid.
            _options.DataSource = ((MaterialsInventoryReportViewModel)_dataGrid.BindingContext).GrouppingItems;
            // The first item is selected before the handler is attached, so this initial choice is
            // not pushed to the view model.
            _options.SelectedIndex = 0;
            _options.SelectionChanged += options_SelectionChanged;
        }

        /// <summary>
        /// InValue wins when it has a value; SerialNumberState is checked only when it does not.
        /// For example, InValue true and state 2 selects the first item whose InValue is true,
        /// whatever its state. If neither has a value, or nothing matches, the index stays -1.
        /// </summary>
        void SelectGroupping(bool? appInValueGroupVal, int? serialNumberState)
        {
            int selIndx = -1;

            if (appInValueGroupVal.HasValue)
            {
                selIndx = _options.Items.IndexOf(_options.Items.Where(gi => ((GrouppingItem)gi).InValue == appInValueGroupVal.Value).FirstOrDefault());
            }
            else if (serialNumberState.HasValue)
            {
                selIndx = _options.Items.IndexOf(_options.Items.Where(gi => ((GrouppingItem)gi).SerialNumberState == serialNumberState.Value).FirstOrDefault());
            }

            _options.SelectedIndex = selIndx;
        }

        void options_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            GrouppingItem selItm = e.Value as GrouppingItem;

            // The view model is set only when the item differs from the current SelectedGroupping,
            // so reselecting the same item does not set it again.
            if (selItm != null && ((MaterialsInventoryReportViewModel)_dataGrid.BindingContext).SelectedGroupping != e.Value)
            {
                ((MaterialsInventoryReportViewModel)_dataGrid.BindingContext).SelectedGroupping = selItm;
            }
        }

        private void OnMaterialInventoryReportViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            MaterialsInventoryReportViewModel vm = sender as MaterialsInventoryReportViewModel;

            if (vm != null)
            {
                switch (e.PropertyName)
                {
                    case nameof(MaterialsInventoryReportViewModel.GrouppingItems):
                        _options.DataSource = vm.GrouppingItems;
                        break;
                    case nameof(MaterialsInventoryReportViewModel.SelectedGroupping):
                        // The combo is kept in step when the view model changes the grouping
                        // itself.
                        SelectGroupping(vm.SelectedGroupping.InValue, vm.SelectedGroupping.SerialNumberState);
                        break;
                }
            }
        }

        private void OnAutoGeneratingColumn(object sender, AutoGeneratingColumnEventArgs e)
        {
            // Every column except the two hidden helper columns gets the blue header. The Value
            // column then replaces it with the custom header below.
            if (e.Column.MappingName != nameof(ReportGood.IsInFridge) && e.Column.MappingName != nameof(ReportGood.GoodSerialNumbersData))
            {
                e.Column.HeaderTemplate = (DataTemplate)Application.Current.Resources["BlueHeaderGridTemplate"];
            }

            switch (e.Column.MappingName)
            {
                case nameof(ReportGood.FridgeTemperature):
                    e.Column.TextAlignment = Xamarin.Forms.TextAlignment.Start;
                    e.Column.MaximumWidth = 200;
                    break;
                case nameof(ReportGood.IsInFridge):
                    e.Column.IsHiddenInColumnChooser = true;
                    e.Column.Visible = false;
                    break;
                case nameof(ReportGood.GoodSerialNumbersData):
                    e.Column.IsHiddenInColumnChooser = true;
                    e.Column.Visible = false;
                    break;
                case nameof(ReportGood.Value):
                    e.Column.HeaderTemplate = (DataTemplate)Application.Current.Resources["CustomHeaderGridTemplate"];
                    break;
                case nameof(ReportGood.MaterialName):
                    e.Column.MaximumWidth = ApplicationResourceDictionary.GridColumnSize*2;
                    break;
                case nameof(ReportGood.StockValueDecimal):
                    e.Column.TextAlignment = Xamarin.Forms.TextAlignment.Center;
                    // The column still maps to StockValueDecimal, but its cells show the text from
                    // StockValueViewModel.
                    e.Column.DisplayBinding = new Binding { Path = nameof(ReportGood.StockValueViewModel), Mode = BindingMode.OneWay };
                    break;
                // These fields are kept out of both the grid and the column chooser.
                case nameof(ReportGood.IsWeight):
                case nameof(ReportGood.RequiredSerialNumbers):
                case nameof(ReportGood.ExpirationTime):
                case nameof(ReportGood.SerialNumberState):
                case nameof(ReportGood.FridgeTemperatureBackground):
                    e.Column.IsHiddenInColumnChooser = true;
                    e.Column.Visible = false;
                    break;
                // Any column not listed above is centred.
                default:
                    e.Column.TextAlignment = Xamarin.Forms.TextAlignment.Center;
                    break;
            }
        }
    }
}

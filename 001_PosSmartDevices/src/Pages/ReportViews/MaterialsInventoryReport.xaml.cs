/*
 * Code-behind for a modal report page that shows materials inventory in a Syncfusion data grid and
 * lets the user filter, group and switch quantity units. The constructor builds the view model and
 * a filter helper and starts initialization, which loads data and then builds the grid's columns,
 * item source, option panel and summary row. Text entries and option checkboxes all lead to
 * SetGridFilter, which applies the helper's predicate and updates segment column visibility. Unit
 * radio buttons, the grouping combo box and the in-waiting/in-delivery checkbox each rebuild parts
 * of the grid from state kept in the view model and the helper.
 */
using Syncfusion.XForms.Buttons;
using Syncfusion.XForms.ComboBox;
using Syncfusion.SfDataGrid.XForms;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Threading.Tasks;
using PosSmartDevices.PageModels.Reports;
using System.Collections.Generic;
using PosSmartDevices.PageModels.Reports.MaterialsInventory;

namespace PosSmartDevices.Pages.ReportViews
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MaterialsInventoryReport : PosSmartDevices.Pages.Base.ContentPageBase
    {
        //Properties
        MaterialsInventoryViewModel viewModel { get; set; }
        /// <summary>
        /// Shared filter state (text filters, segment and unit options, chosen grouping) that every
        /// handler reads or changes, so it lives for the page's whole lifetime.
        /// </summary>
        MaterialInventoryGridFilters materialInventoryGridFilters{ get; set; }

        //Constructors
        public MaterialsInventoryReport(bool isClosingOut=false)
        {
            InitializeComponent();

            // The same instance is the binding context, so flags the handlers set
            // (EnableGroupSearch, SideFilterTitle) reach the XAML bindings.
            BindingContext = viewModel = new MaterialsInventoryViewModel();

            materialInventoryGridFilters = new MaterialInventoryGridFilters();

            // The returned task is not awaited, so the constructor returns before data has loaded
            // and the grid fills in later.
            Initialization();
                    }

        //Methodss
        private async Task Initialization()
        {
            // The filter bar tap recognizers are attached only after the grid has been set up.
            await InitializDataGrid();

            var hideFilterTap = new TapGestureRecognizer();
            hideFilterTap.Tapped += HideFilterTap_Tapped;
            HideFilterBar.GestureRecognizers.Add(hideFilterTap);

            var showFilterTap = new TapGestureRecognizer();
            showFilterTap.Tapped += ShowFilterTap_Tapped;
            ShowFilterBar.GestureRecognizers.Add(showFilterTap);
        }

        private async Task InitializDataGrid()
        {
            await viewModel.LoadData();
            // With no materials loaded, no columns, item source or options are created;
            // GetInWaitingInDeliveryData tests the column count for this case.
            if(viewModel.Materials != null)
            {
                InitializeColumns();
                InitializeActions();
                // The grid receives a queryable view over DynamicCollection, built with a
                // reference to the grid itself.
                MaterialsInventoryDataGrid.ItemsSource = new QueryableViewExt(viewModel.DynamicCollection, MaterialsInventoryDataGrid);
                MaterialsInventoryDataGrid.GridStyle = new CustomGridStyle() { };
                InitializeOptions();
                InitializeSummary();
            }
        }

        void HideFilterTap_Tapped(object sender, EventArgs e)
        {
            // Both bars call the same toggle, so whichever bar is visible flips the filter panel's
            // visibility.
            viewModel.ChangeFilterVisiblty();
        }

        void ShowFilterTap_Tapped(object sender, EventArgs e)
        {
            viewModel.ChangeFilterVisiblty();
        }

        private void InitializeOptions()
        {
            // Store filters are enabled only when neither in-waiting nor in-delivery quantities
            // are shown; for example, InWaitingQty true disables them.
            materialInventoryGridFilters.SetStoresFiltersIsEnabled(!viewModel.InWaitingQty && !viewModel.InDeliveryQty);

            Options.Children.Add(materialInventoryGridFilters.CreateOptions(viewModel.Materials, viewModel.SegmentElemnetsList, viewModel.Stores));
        }

        private void InitializeColumns()
        {
            foreach (var gridColumn in viewModel.GridColumns)
                    MaterialsInventoryDataGrid.Columns.Add(gridColumn);
        }

        private void InitializeSummary()
        {
            // The first summary uses the fixed DefQty column with both flags false; unit changes
            // and reloads later replace it with newPaidUnitQtyColumn.
            MaterialsInventoryDataGrid.TableSummaryRows.Add(materialInventoryGridFilters.GetGridSummary("DefQty", false, false));
        }

        private void InitializeActions()
        {
            materialInventoryGridFilters.CheckAction += MaterialsInventoryViewModel_OnCheckBoxStateChanged;
        }

        void MaterialsInventoryViewModel_OnCheckBoxStateChanged()
        {
            SetGridFilter();
        }

        void MaterialSearchEntryTextChanged(object sender, TextChangedEventArgs e)
        {
            // The second argument marks this as the material text filter (true), while the group
            // search passes false. Typing in one search disables the other until its text is empty
            // again.
            materialInventoryGridFilters.AddTextFilter(e.NewTextValue, true);

            if (!string.IsNullOrEmpty(e.NewTextValue))
                viewModel.EnableGroupSearch = false;
            else
                viewModel.EnableGroupSearch = true;

            viewModel.SideFilterTitle = e.NewTextValue;

            SetGridFilter();
        }

        void GroupSearchEntryTextChanged(object sender, TextChangedEventArgs e)
        {
            // Mirror of the material search: a non-empty group filter disables material search.
            materialInventoryGridFilters.AddTextFilter(e.NewTextValue, false);

            if (!string.IsNullOrEmpty(e.NewTextValue))
                viewModel.EnableMaterialSearch = false;
            else
                viewModel.EnableMaterialSearch = true;

            viewModel.SideFilterTitle = e.NewTextValue;

            SetGridFilter();
        }

        private void SetGridFilter()
        {
            // Nothing happens until the grid has a view. The predicate is assigned and segment
            // columns are shown or hidden before RefreshFilter runs, so the refreshed grid already
            // has its final columns.
            if (MaterialsInventoryDataGrid.View != null)
            {
                MaterialsInventoryDataGrid.View.Filter = materialInventoryGridFilters.FilterCollection;
                HideColumnNonSelectedFilter();
                MaterialsInventoryDataGrid.View.RefreshFilter(false);
            }
        }

        private void HideColumnNonSelectedFilter()
        {
            foreach(var segmetOption in materialInventoryGridFilters.SegmentsOptions)
            {
                // A segment whose FilterCheckbox collection is empty has its grid column hidden;
                // any entry shows it again.
                if (segmetOption.Value.FilterCheckbox.Count == 0)
                    MaterialsInventoryDataGrid.Columns[materialInventoryGridFilters.GetDynamicFromat(segmetOption.Key)].IsHidden = true;
                else
                    MaterialsInventoryDataGrid.Columns[materialInventoryGridFilters.GetDynamicFromat(segmetOption.Key)].IsHidden = false;
            }
        }

        void SfRadioButton_StateChanged(object sender, StateChangedEventArgs e)
        {
            // StateChanged also fires for the button being unchecked; only the newly checked
            // button is handled.
            if (!e.IsChecked.Value)
                return;

            var rButton = sender as SfRadioButton;
            // The radio button's text picks which unit's columns become visible.
            materialInventoryGridFilters.ShowUnitColumns(rButton.Text);

            ShowUnitRelatedColumn();
            // Table and group summaries are rebuilt so totals follow the quantity column for the
            // selected unit.
            MaterialsInventoryDataGrid.TableSummaryRows.Clear();
            MaterialsInventoryDataGrid.TableSummaryRows.Add(materialInventoryGridFilters.GetGridSummary(materialInventoryGridFilters.newPaidUnitQtyColumn, viewModel.InWaitingQty , viewModel.InDeliveryQty));
            MaterialsInventoryDataGrid.GroupSummaryRows.Clear();
            MaterialsInventoryDataGrid.GroupSummaryRows.Add(materialInventoryGridFilters.GetGridGroupSummary(materialInventoryGridFilters.newPaidUnitQtyColumn, viewModel.InWaitingQty, viewModel.InDeliveryQty));
        }

        void GrouppingComboBox_DropDownOpen(object sender, EventArgs e)
        {
            var comboBox = sender as SfComboBox;
            List<MaterialInventoryGroupping> columns = new List<MaterialInventoryGroupping>();

            // The list is rebuilt on each open, so it reflects CanGroup flags changed by unit
            // switches and the in-waiting/in-delivery toggles.
            foreach (var column in viewModel.GrouppingColumns)
            {
                if (column.CanGroup)
                    columns.Add(column);
            }
                

            comboBox.DataSource = columns;
        }      

        void GrouppingComboBox_SelectionChanged(object sender, Syncfusion.XForms.ComboBox.SelectionChangedEventArgs e)
        {
            var comboBox = sender as SfComboBox;
            // The selected item is read as a collection (multi-selection); anything else gives
            // null, which clears all grouping.
            var t = comboBox.SelectedItem as ObservableCollection<object>;

            materialInventoryGridFilters.selectedGroupingDescriptionColumn = t;
            AddGroupingColumnDescription();
        }

        private void CloseButton_Clicked(object sender, EventArgs e)
        {
            Navigation.PopModalAsync();
        }

        private void RefreshButton_Clicked(object sender, EventArgs e)
        {
            // Refresh pops this modal page and pushes a new one, so the report reloads from
            // scratch with default filters.
            Navigation.PopModalAsync();

            // The new page is pushed through the app-wide navigator rather than this page's
            // Navigation; neither call is awaited.
            App.Navigator.Navigation.PushModalAsync(new MaterialsInventoryReport());
        }

        private void ShowUnitRelatedColumn()
        {
            // Each related column of a unit gets IsHidden from the unit's Visability, and its
            // grouping entry gets the opposite, so hidden columns cannot be grouped. Only the
            // first related column (i == 0) also toggles its in-waiting and in-delivery
            // counterparts.
            foreach (var unit in materialInventoryGridFilters.Units)
            {
                for (int i = 0; i < unit.Value.RelatedColumns.Count; i++)
                {
                    var relatedColumns = unit.Value.RelatedColumns[i];
                    MaterialsInventoryDataGrid.Columns[materialInventoryGridFilters.GetDynamicFromat(relatedColumns)].IsHidden = unit.Value.Visability;
                    viewModel.GrouppingColumns.Where(w => w.ColumnMapping == relatedColumns).ToList()
                        .ForEach(s => s.CanGroup = !unit.Value.Visability);

                    if (viewModel.InWaitingQty && i == 0)
                    {
                        var col_name = materialInventoryGridFilters.GetInWaitingColumnName(relatedColumns);
                        MaterialsInventoryDataGrid.Columns[materialInventoryGridFilters.GetDynamicFromat(col_name)].IsHidden = unit.Value.Visability;
                        viewModel.GrouppingColumns.Where(w => w.ColumnMapping == col_name).ToList()
                                .ForEach(s => s.CanGroup = !unit.Value.Visability);
                    }

                    if (viewModel.InDeliveryQty && i == 0)
                    {
                        var col_name = materialInventoryGridFilters.GetInDeliveryColumnName(relatedColumns);
                        MaterialsInventoryDataGrid.Columns[materialInventoryGridFilters.GetDynamicFromat(col_name)].IsHidden = unit.Value.Visability;
                        viewModel.GrouppingColumns.Where(w => w.ColumnMapping == col_name).ToList()
                            .ForEach(s => s.CanGroup = !unit.Value.Visability);
                    }
                }
            }
        }

        private void AddGroupingColumnDescription()
        {
            // Both collections are cleared before the null check, so an empty selection removes
            // any existing grouping and group summary.
            MaterialsInventoryDataGrid.GroupColumnDescriptions.Clear();
            MaterialsInventoryDataGrid.GroupSummaryRows.Clear();

            if (materialInventoryGridFilters.selectedGroupingDescriptionColumn == null)
                return;

            foreach (var item in materialInventoryGridFilters.selectedGroupingDescriptionColumn)
            {
                var c = item as MaterialInventoryGroupping;

                // The grid column name comes from GetDynamicFromat, while the converter gets the
                // raw ColumnMapping.
                MaterialsInventoryDataGrid.GroupColumnDescriptions.Add(new GroupColumnDescription()
                {
                    ColumnName = materialInventoryGridFilters.GetDynamicFromat(c.ColumnMapping),
                    Converter = new GridGroupConverter(c.ColumnMapping)
                });
            }

            // The group summary is added only after at least one selection has been processed,
            // using the current flags.
            MaterialsInventoryDataGrid.GroupSummaryRows.Add(materialInventoryGridFilters.GetGridGroupSummary(materialInventoryGridFilters.newPaidUnitQtyColumn, viewModel.InWaitingQty, viewModel.InDeliveryQty));
        }

        private void SfCheckBox_ReloadInWaitingOrInDelivery(object sender, StateChangedEventArgs e)
        {
            // Existing data, columns and options are cleared before reloading; the reload task is
            // not awaited.
            ClearMaterialsInventoryData();

            GetInWaitingInDeliveryData();            
        }

        private async Task GetInWaitingInDeliveryData()
        {
            await InitializDataGrid();

            // A zero count means InitializDataGrid found no materials and built no columns, so the
            // column-specific steps are skipped.
            if (MaterialsInventoryDataGrid.Columns.Count() != 0)
            {
                // In-waiting and in-delivery columns are set first, then ShowUnitRelatedColumn
                // applies the selected unit, then the grouping still held in the helper is
                // reapplied to the rebuilt columns.
                HideColumnInWaiting();
                HideColumnInDelivery();

                MaterialsInventoryDataGrid.TableSummaryRows.Clear();
                MaterialsInventoryDataGrid.TableSummaryRows.Add(materialInventoryGridFilters.GetGridSummary(materialInventoryGridFilters.newPaidUnitQtyColumn, viewModel.InWaitingQty, viewModel.InDeliveryQty));

                ShowUnitRelatedColumn();

                AddGroupingColumnDescription();

                MaterialsInventoryDataGrid.Refresh();
            
               // Store options are reset whenever either extra quantity is shown, matching the
               // store filters being disabled in InitializeOptions.
               if(viewModel.InDeliveryQty || viewModel.InWaitingQty)
                    materialInventoryGridFilters.ResetStoreOptinons();
            }
        }

        private void ClearMaterialsInventoryData()
        {
            // View model data, grid columns and source, segment lists and the option panel are all
            // emptied so InitializDataGrid can rebuild them without duplicates.
            viewModel.ClearMaterialsInventoryViewModel();
            MaterialsInventoryDataGrid.ItemsSource = null;
            MaterialsInventoryDataGrid.Columns.Clear();
            viewModel.DynamicCollection.Clear();
            viewModel.SegmentElemnetsList.Clear();
            materialInventoryGridFilters.ClearOptions(Options);
        }


        private void HideColumnInWaiting()
        {
            // The in-waiting column is visible, and groupable, exactly when InWaitingQty is set.
            MaterialsInventoryDataGrid.Columns[materialInventoryGridFilters.GetInWaitingColumn()].IsHidden = !viewModel.InWaitingQty;

            // Takes the first grouping entry whose mapping equals the in-waiting name built from
            // an empty string; with no match, indexing [0] throws.
            var t = viewModel.GrouppingColumns.Where(x => x.ColumnMapping == materialInventoryGridFilters.GetInWaitingColumnName("")).ToList()[0];
            t.CanGroup = viewModel.InWaitingQty;
        }

        private void HideColumnInDelivery()
        {
            // Same rule as HideColumnInWaiting, driven by InDeliveryQty.
            MaterialsInventoryDataGrid.Columns[materialInventoryGridFilters.GetInDeliveryColumn()].IsHidden = !viewModel.InDeliveryQty;
            var k = viewModel.GrouppingColumns.Where(x => x.ColumnMapping == materialInventoryGridFilters.GetInDeliveryColumnName("")).ToList()[0];
            k.CanGroup = viewModel.InDeliveryQty;            
        }

    }
}

/*
 * Drives a materials inventory grid with a collapsible side filter panel. LoadData marks the view
 * as loading, clears the hidden-column list and awaits Reload. Reload fetches the current POS
 * card's materials using the waiting and delivery flags, passes them to SegmentHelper with the
 * shared SegmentElemnetsList, rebuilds DynamicCollection from them and fetches the card's stores.
 * LoadData then re-enables filtering, records which column to hide and lets GridColumnHelper build
 * GridColumns from the segments and grouping columns. ShowFilters switches the widths of the
 * filter bar and its collapsed strip, and ClearMaterialsInventoryViewModel empties the page's data
 * when it goes away.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using PosSmartDevices.Data;
using PosSmartDevices.Models.Reports;
using PosSmartDevices.PageModels.Base;
using Syncfusion.SfDataGrid.XForms;
using Xamarin.Forms;
using System.Collections.Generic;
using PosSmartDevices.PageModels.Reports.MaterialsInventory;

namespace PosSmartDevices.PageModels.Reports
{
    public class MaterialsInventoryViewModel : ViewModelBase
    {

        public Command ShowFilterCommand { get; set; }
        public Command HideFilterCommand { get; set; }

        //--------GrouppingHelper
        SegmentHelper _segmentHelper;

        // ------GridColumnsHelper

        private GridColumnHelper GridColumnHelper;

        //------Datasources of the grid
        public List<SegmentElements> SegmentElemnetsList;
        ObservableCollection<MaterialsInventoryModel> _materials;
        ObservableCollection<GridTextColumn> _gridColumns;
        ObservableCollection<DynamicModel> _dynamicCollection;
        List<MaterialInventoryGroupping> _grouppingColumns;

        //------Filters
        bool _inWaitingQty, _inDeliveryQty;

        //------Controlls
        bool _showFilters, _enableMaterialSearch, _enableGroupSearch;
        string _sideFilterTitle;
        bool _filterIsEnabled;
        string _materialSearchKey, _groupSearchKey;

        public ObservableCollection<MaterialsInventoryModel> Materials
        {
            get
            {
                return this._materials;
            }
            set
            {
                this.SetProperty(ref _materials, value);
            }
        }
        public ObservableCollection<GridTextColumn> GridColumns
        {
            get
            {
                return this._gridColumns;
            }
            set
            {
                this.SetProperty(ref _gridColumns, value);
                OnPropertyChanged(nameof(GridColumns));
            }
        }
        public ObservableCollection<DynamicModel> DynamicCollection
        {
            get
            {
                return this._dynamicCollection;
            }
            set
            {
                this.SetProperty(ref _dynamicCollection, value);
                OnPropertyChanged(nameof(DynamicCollection));
            }
        }
        public List<MaterialInventoryGroupping> GrouppingColumns
        {
            get
            {
                return this._grouppingColumns;
            }
            set
            {
                this.SetProperty(ref _grouppingColumns, value);
                OnPropertyChanged(nameof(GrouppingColumns));
            }
        }

        /// <summary>
        /// Sent as a query flag to GetInventory and checked by DeleteColumns; changing it does not
        /// reload by itself, so it takes effect on the next LoadData.
        /// </summary>
        public bool InWaitingQty
        {
            get
            {
                return this._inWaitingQty;
            }
            set
            {
                this.SetProperty(ref _inWaitingQty, value);
            }
        }
        public bool InDeliveryQty
        {
            get
            {
                return this._inDeliveryQty;
            }
            set
            {
                this.SetProperty(ref _inDeliveryQty, value);
            }
        }

        public bool ShowFilters
        {
            get
            {
                return this._showFilters;
            }
            set
            {
                this.SetProperty(ref _showFilters, value);
                // Announces the two widths and HideFilters too, since all three are computed from
                // ShowFilters.
                OnPropertyChanged(nameof(ShowFilters));
                OnPropertyChanged(nameof(HideFilterBarWidth));
                OnPropertyChanged(nameof(FilterBarWidth));
                OnPropertyChanged(nameof(HideFilters));

            }
        }
        public bool EnableMaterialSearch
        {
            get
            {
                return this._enableMaterialSearch;
            }
            set
            {
                this.SetProperty(ref _enableMaterialSearch, value);
                OnPropertyChanged(nameof(EnableMaterialSearch));
            }
        }
        public bool EnableGroupSearch
        {
            get
            {
                return this._enableGroupSearch;
            }
            set
            {
                this.SetProperty(ref _enableGroupSearch, value);
                OnPropertyChanged(nameof(EnableGroupSearch));
            }
        }
        public string SideFilterTitle
        {
            get
            {
                return this._sideFilterTitle;
            }
            set
            {
                this.SetProperty(ref _sideFilterTitle, value);
                OnPropertyChanged(nameof(SideFilterTitle));
            }
        }

        public string MaterialSearchKey
        {
            get
            {
                return this._materialSearchKey;
            }
            set
            {
                this.SetProperty(ref _materialSearchKey, value);
            }
        }
        public string GroupSearchKey
        {
            get
            {
                return this._groupSearchKey;
            }
            set
            {
                this.SetProperty(ref _groupSearchKey, value);
            }
        }
        //*****UI BINDINGS
        public GridLength HideFilterBarWidth
        {
            get
            {
                // With filters hidden, the collapsed strip takes a 0.1 star share and the filter
                // bar 0; with filters shown, the strip is 0 and the bar takes 1 star.
                return this.ShowFilters ? new GridLength(0) : new GridLength(0.1, GridUnitType.Star);
            }
        }
        public GridLength FilterBarWidth
        {
            get
            {
                return this.ShowFilters ? new GridLength(1, GridUnitType.Star) : new GridLength(0);
            }
        }
        public bool HideFilters
        {
            get
            {
                return !this.ShowFilters;
            }
        }
        //---loading UI
        public bool FilterIsEnabled
        {
            get
            {
                return this._filterIsEnabled;
            }
            set
            {
                this.SetProperty(ref _filterIsEnabled, value);
                OnPropertyChanged(nameof(FilterIsEnabled));
                OnPropertyChanged(nameof(IsLoading));
            }
        }
        public bool IsLoading
        {
            get
            {
                // Always the inverse of FilterIsEnabled, whose setter announces this property;
                // LoadData drives both.
                return !this.FilterIsEnabled;
            }
        }

        //------Stores
        public List<MaterialsInventoryStoreModel> Stores { get; set; }

        public MaterialsInventoryViewModel()
        {
            ShowFilters = false;
            EnableMaterialSearch = true;
            EnableGroupSearch = true;

            // Assigned to the field directly, so no change notification is raised and IsLoading
            // starts false.
            _filterIsEnabled = true;

            _segmentHelper = new SegmentHelper();
            GridColumnHelper = new GridColumnHelper();

            // Also set through the field, unlike DynamicCollection and GrouppingColumns below,
            // which go through their setters.
            _gridColumns = new ObservableCollection<GridTextColumn>();
            SegmentElemnetsList = new List<SegmentElements>();
            DynamicCollection = new ObservableCollection<DynamicModel>();

            // Both commands call the same toggle, so either one flips the panel from whatever
            // state it is in.
            ShowFilterCommand = new Command(ChangeFilterVisiblty);
            HideFilterCommand = new Command(ChangeFilterVisiblty);
            Stores = new List<MaterialsInventoryStoreModel>();
            GrouppingColumns = new List<MaterialInventoryGroupping>();
        }

        public void ChangeFilterVisiblty()
        {
            ShowFilters = !ShowFilters;
        }



        public async Task LoadData()
        {
            // Disabling the filter first turns IsLoading on for the duration of the fetch; if
            // Reload throws, the exception leaves LoadData here and IsLoading stays true.
            FilterIsEnabled = false;
            // Cleared before DeleteColumns runs, so repeated loads do not pile up the same hidden
            // index.
            GridColumnHelper.HiddenColumn.Clear();
            await Reload();
            // Reload always assigns new collections, so once it completes this check passes and
            // filtering is re-enabled.
            if (Materials != null && Stores != null)
                FilterIsEnabled = true;
            DeleteColumns();
            // Runs after DeleteColumns so HiddenColumn already holds this load's entry when the
            // columns are prepared.
            GridColumnHelper.PreparGridColumns(GridColumns, SegmentElemnetsList, GrouppingColumns);

        }

        public async Task Reload()
        {

            // Materials is assigned first because the segment helper and DynamicModel.PopulateData
            // below both take it as input.
            Materials = new ObservableCollection<MaterialsInventoryModel>(await DataRepository.MaterialsInventoryService.GetInventory(InMemoryDataRepository.GetInMemoryDataRepository().CurrentPosCard.Guid, InWaitingQty, InDeliveryQty));
            _segmentHelper.SetRelatedSegments(Materials, SegmentElemnetsList);

            DynamicCollection = DynamicModel.PopulateData(Materials);
            // Stores come from a second service call keyed by the same POS card Guid; the result
            // is wrapped and turned into a List for the Stores property.
            Stores = (new ObservableCollection<MaterialsInventoryStoreModel>(await DataRepository.MaterialsInventoryService.GetInventoryStores(InMemoryDataRepository.GetInMemoryDataRepository().CurrentPosCard.Guid))).ToList();

        }

        public void DeleteColumns()
        {
            // Column index 3 is added when either quantity flag is on; with both off nothing is
            // added, so no column is recorded as hidden.
            if (InDeliveryQty || InWaitingQty)
                GridColumnHelper.HiddenColumn.Add(3);
        }

        // On dissapear for memory managment -----------------------
        public void ClearMaterialsInventoryViewModel()
        {

            // Materials is only assigned by Reload, so this expects a load to have run first.
            // Search keys are reset through their setters, while SegmentElemnetsList and
            // DynamicCollection are left as they are.
            Materials.Clear();
            Stores.Clear();
            GridColumns.Clear();
            GrouppingColumns.Clear();
            MaterialSearchKey = string.Empty;
            GroupSearchKey = string.Empty;
        }


    }
}

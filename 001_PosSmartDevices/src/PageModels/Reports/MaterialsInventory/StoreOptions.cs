/*
 * Pairs a store model with a column mapping name and a checked flag. As a struct it is copied on
 * assignment, so setting IsChecked on a copy leaves the original unchanged.
 */
using PosSmartDevices.Models.Reports;

namespace PosSmartDevices.PageModels.Reports.MaterialsInventory
{
    public struct StoreOptions
    {
        public MaterialsInventoryStoreModel Store;
        public string MappingColumn;
        public bool IsChecked;

        public StoreOptions(MaterialsInventoryStoreModel _store, string _mappingColumn, bool _isChecked)
        {
            this.Store = _store;
            this.MappingColumn = _mappingColumn;
            this.IsChecked = _isChecked;
        }
    }
}

using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
namespace PosSmartDevices.PageModels.Reports.MaterialsInventory
{
    /// <summary>
    /// Summary that counts the rows in a group; the column mapping is stored but the count ignores
    /// it.
    /// </summary>
    class MaterialInventoryCountSummary : Syncfusion.Data.ISummaryAggregate
    {
        string ColumnMapping;
        public MaterialInventoryCountSummary(string _columnMapping)
        {
            ColumnMapping = _columnMapping;
        }

        //we have to rename prop cause we have a aggregat column on the first level too so we have conflict on naming our prop
        public double DynmaicValue { get; set; }

        //this func will be call on each item when it's in a group
        public Action<IEnumerable, string, PropertyInfo> CalculateAggregateFunc()
        {
            // Resetting before each pass stops a count from an earlier group being carried over
            // when the aggregate object is reused.
            DynmaicValue = 0;
            return (items, property, pd) =>
            {
                var tmp = (items as IEnumerable<DynamicModel>);
                // Only the DynmaicValue property is computed; any other summary property requested
                // leaves the value at 0.
                if(pd.Name== nameof(DynmaicValue))
                {
                    DynmaicValue = tmp.Count();

                }
            };
        }
        /// <summary>
        /// The explicit interface version is what the grid calls through ISummaryAggregate and must
        /// stay in step with the public method above.
        /// </summary>
        Action<IEnumerable, string, System.ComponentModel.PropertyDescriptor> Syncfusion.Data.ISummaryAggregate.CalculateAggregateFunc()
        {
            DynmaicValue = 0;
            return (items, property, pd) =>
            {
                var tmp = (items as IEnumerable<DynamicModel>);
                if (pd.Name == nameof(DynmaicValue))
                {
                    DynmaicValue = tmp.Count();
                }
            };
        }
    }
}

using PosSmartDevices.Common;
using PosSmartDevices.Enum;
using PosSmartDevices.Extenstions;
using PosSmartDevices.Models.MatSegmentation;
using System;
using System.Collections.Generic;

namespace PosSmartDevices.Models.Reports
{
    /// <summary>
    /// Stock row for one material in one store, with quantities in the default unit and in up to
    /// three units.
    /// </summary>
    public class MaterialsInventoryModel
    {
        

        public Guid MatGUID { get; set; }
        public Guid MatParent { get; set; }
        public Guid StoreGUID { get; set; }

        public string MatName { get; set; }
        public string MatLatinName { get; set; }

        public Guid GroupGUID { get; set; }
        public string GroupName { get; set; }
        public string GroupLatinName { get; set; }

        public string Unit1 { get; set; }
        public string Unit2 { get; set; }
        public string Unit3 { get; set; }
        public string StoreName { get; set; }
        public string StoreLatinName { get; set; }

        public string DefUnit { get; set; }
        public double DefQty { get; set; }
        public double QtyUnit1 { get; set; }
        public double QtyUnit2 { get; set; }
        public double QtyUnit3 { get; set; }

        /// <summary>
        /// Quantities still waiting, split the same way as the on-hand quantities.
        /// </summary>
        public double InWaitingQtyDef { get; set; }
        public double InWaitingQtyUnit1 { get; set; }
        public double InWaitingQtyUnit2 { get; set; }
        public double InWaitingQtyUnit3 { get; set; }

        /// <summary>
        /// Quantities out for delivery, split the same way as the on-hand quantities.
        /// </summary>
        public double InDeliveryQtyDef { get; set; }
        public double InDeliveryQtyUnit1 { get; set; }
        public double InDeliveryQtyUnit2 { get; set; }
        public double InDeliveryQtyUnit3 { get; set; }

        /// <summary>
        /// All locale names follow one rule: RTL uses the native name, otherwise the Latin name
        /// unless it is blank.
        /// </summary>
        public string MatNameLocale => Configuration.IsRtl() ? MatName : (string.IsNullOrWhiteSpace(MatLatinName) ? MatName : MatLatinName);
        public string GroupNameLocale => Configuration.IsRtl() ? GroupName : (string.IsNullOrWhiteSpace(GroupLatinName) ? GroupName : GroupLatinName);
        public string StoreNameLocale => Configuration.IsRtl() ? StoreName : (string.IsNullOrWhiteSpace(StoreLatinName) ? StoreName : StoreLatinName);

        /// <summary>
        /// Segment values keyed by name, held as untyped objects.
        /// </summary>
        public Dictionary<string, object> Segments { get; set; }
    }

    /// <summary>
    /// A store offered as a choice in the inventory report, linked to its POS store and its main
    /// store.
    /// </summary>
    public class MaterialsInventoryStoreModel
    {
        /// <summary>
        /// The GUID of the inventory store shown in the report
        /// </summary>
        public Guid Guid { get; set; }

        /// <summary>
        /// The number of the inventory store shown in the report
        /// </summary>
        public int Number { get; set; }

        /// <summary>
        /// The GUID of the original store record in POS 
        /// </summary>
        public Guid StoreGUID { get; set; }

        /// <summary>
        /// The code of the inventory store shown in the report
        /// </summary>
        public string Code { get; set; }

        /// <summary>
        /// The name of the inventory store shown in the report
        /// </summary>
        public string StoreName { get; set; }

        /// <summary>
        /// The latin name of the inventory store shown in the report
        /// </summary>
        public string StoreLatinName { get; set; }

        /// <summary>
        /// The loclized name of the inventory store shown in the report
        /// </summary>
        public string StoreNameLocale => Configuration.IsRtl() ? StoreName : (string.IsNullOrWhiteSpace(StoreLatinName) ? StoreName : StoreLatinName);

        /// <summary>
        /// The GUID of the main store that associated with the inventory store
        /// </summary>
        public Guid MainStoreGUID { get; set; }

        /// <summary>
        /// Flag to distingush whether the inventory store is within the next number of this store or not
        /// </summary>
        public bool InPOSSInvStores { get; set; }
    }

    /// <summary>
    /// A segment, the report column it maps to, and its chosen elements.
    /// </summary>
    public struct SegmentElements{
        public Segment Segment;
        public string SegmentMappingColumn;
        public HashSet<SegmentElement> Elements;

        /// <summary>
        /// Elements may be left null when no elements are given.
        /// </summary>
        public SegmentElements(Segment _segment, string _segmentMappingColumn, HashSet<SegmentElement> _elements=null)
        {
            Segment = _segment;
            Elements = _elements;
            SegmentMappingColumn = _segmentMappingColumn;
        }
    }

    



}

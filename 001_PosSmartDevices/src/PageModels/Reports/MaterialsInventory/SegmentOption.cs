/*
 * Wraps a string set for a segment filter. Copies of the struct share the same HashSet, which
 * keeps each string once.
 */
using System.Collections.Generic;

namespace PosSmartDevices.PageModels.Reports.MaterialsInventory
{
    public struct SegmentOption
    {
        public HashSet<string> FilterCheckbox;
        public SegmentOption(HashSet<string> _filterCheckbox)
        {
            this.FilterCheckbox = _filterCheckbox;
        }
    }
}

/*
 * Pairs a list of related column names with a visibility flag. Copies of the struct share one
 * list, so edits to the list show through every copy.
 */
using Syncfusion.SfDataGrid.XForms;
using System.Collections.Generic;

namespace PosSmartDevices.PageModels.Reports.MaterialsInventory
{
    public struct RadioButtonOptions
    {
        public List<string> RelatedColumns;
        public bool Visability;
        public RadioButtonOptions(List<string> _relatedColumns, bool _visability)
        {
            RelatedColumns = _relatedColumns;
            Visability = _visability;
        }
    }
}

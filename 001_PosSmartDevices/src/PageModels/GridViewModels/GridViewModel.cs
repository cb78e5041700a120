using System.Collections.Generic;

namespace PosSmartDevices.PageModels.GridViewModels
{
    public class GridViewModel
    {
        /// <summary>
        /// Holds a copy of the list passed in, so later adds or removes on the caller's list do not
        /// change Cells.
        /// </summary>
        public List<CellViewModel> Cells { get; set; }
        public GridViewModel(List<CellViewModel> page)
        {
            Cells = new List<CellViewModel>(page);
        }
    }
}

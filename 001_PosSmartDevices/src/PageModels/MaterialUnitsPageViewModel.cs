using System.Collections.Generic;
using System.Linq;
using PosSmartDevices.Common;
using PosSmartDevices.Enum;

namespace PosSmartDevices.PageModels
{
    /// <summary>
    /// Represents a view model for the material units page.
    /// </summary>
    public class MaterialUnitsPageViewModel : BindableBase
    {
        /// <summary>
        /// This is an index into UnitList.Keys, not a MaterialUnit value.
        /// </summary>
        int _selectedUnit;

        /// <summary>
        /// Initializes a new instance of the <see cref="MaterialUnitsPageViewModel"/> class.
        /// </summary>
        /// <param name="unitList">The unit list.</param>
        public MaterialUnitsPageViewModel(Dictionary<MaterialUnit, string> unitList)
        {
            UnitList = unitList;
        }
        public Dictionary<MaterialUnit, string> UnitList { get; set; }

        /// <summary>
        /// Gets the selected unit.
        /// </summary>
        /// <param name="unitIndex">The unit index.</param>
        /// <returns>The selected unit.</returns>
        public MaterialUnit GetSelectedUnit(int unitIndex)
        {
            // The index follows the dictionary's key enumeration order. An index below 0 or at
            // least Count throws ArgumentOutOfRangeException.
            return UnitList.Keys.ElementAt(unitIndex);
        }

        /// <summary>
        /// Gets or sets the index of the selected unit.
        /// </summary>
        public int SelectedUnit
        {
            get { return _selectedUnit; }
            set { SetProperty(ref _selectedUnit, value); }
        }
    }
}

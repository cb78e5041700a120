/*
 * Extends the grid cell for a material. A tap sends the material's actual default unit to the
 * selection callback instead of its name. A long press may offer other units, or raise
 * OnCompondMatLongPress for a material with segments. When no Material is supplied, it is loaded
 * from SQLite by GUID. The unit choice needs the ChagneUnit permission, except for a segmented
 * material with one unit or fewer. Without that permission, supervisor approval is requested if
 * the station has supervisors, and approval opens the same choice.
 */
using MR.Gestures;
using PosSmartDevices.Common;
using PosSmartDevices.Data;
using PosSmartDevices.Enum;
using PosSmartDevices.Extenstions;
using PosSmartDevices.Models;
using PosSmartDevices.Pages;
using PosSmartDevices.Resources;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace PosSmartDevices.PageModels.GridViewModels
{
    public class MaterialCellViewModel : CellViewModel
    {
        public delegate void CellSelectedHandler(Guid compoundItemGuid, object item);

        public delegate Task<bool> CompoundMatLongPressHandler(
            Guid compoundItemGuid,
            bool showUnitList, bool hasMaterialUnit,
            MaterialUnit selectedMatUnit,
            bool hasInitQty,
            double qty);

        /// <summary>
        /// Both events start with no-op handlers, so raising them never fails for lack of
        /// subscribers. With only the default handler, OnCompondMatLongPress completes with true.
        /// </summary>
        public event CompoundMatLongPressHandler OnCompondMatLongPress = EmptyDelegate;

        public event CellSelectedHandler OnMaterialCellSelected = CellSelectedEmptyDelegate;

        private static Task<bool> EmptyDelegate(Guid mat, bool unit,
                                                bool hasMaterialUnit,
                                                MaterialUnit selectedMatUnit,
                                                bool hasInitQty,
                                                double qty)
        {
            return Task.FromResult(true);
        }
        private static void CellSelectedEmptyDelegate(Guid compoundItemGuid, object item)
        {

        }

        public Material Material { get; set; }
        /// <summary>
        /// Leaves the selection callback unset, so a tap does nothing until OnCellSelectedAction is
        /// assigned.
        /// </summary>
        public MaterialCellViewModel() : base()
        {
            OnCellLongPressingCommand = new Xamarin.Forms.Command(OnCellLongPressing);
        }
        /// <summary>
        /// A null material is looked up by GUID here. The lookup is retried on every tap and long
        /// press, so a miss at this point is not final.
        /// </summary>
        public MaterialCellViewModel(Action<Guid, object> onCellSelected, Material material) : base(onCellSelected)
        {
            if (material != null)
                Material = material;
            else
                SetMaterial();
            OnCellLongPressingCommand = new Xamarin.Forms.Command(OnCellLongPressing);
        }

        /// <summary>
        /// Runs only when a callback exists, and sends nothing if the material still cannot be
        /// found.
        /// </summary>
        protected override void OnCellSelected()
        {
            if (m_onCellSelected != null)
            {
                if (Material == null)
                    SetMaterial();
                if (Material != null)
                    m_onCellSelected?.Invoke(ItemGuid, Material.GetActualDefaultUnit());
            }

        }
        /// <summary>
        /// Given to the units popup. The chosen unit is forwarded with this cell's Guid, and the
        /// popup's matGuid argument is not used.
        /// </summary>
        protected void OnSelectedUnitChanged(Guid matGuid, object selectedUnit)
        {
            m_onCellSelected.Invoke(ItemGuid, selectedUnit);
        }
        public void OnMaterialCellSelect()
        {
            OnCellSelected();
        }
        public Command OnCellLongPressingCommand { get; set; }
        public async void OnCellLongPressing()
        {
            if (Material == null)
                SetMaterial();

            await HandleMaterialUnits();
        }

        private async Task HandleMaterialUnits()
        {
            if (Material == null) return;
            var unitList = Material.GetUnitList().Count();
            // Stops for a material with one unit or fewer and no segments, so a single-unit plain
            // item ignores the long press.
            if (unitList <= 1 && !Material.HasSegments) return;

            // A segmented material with one unit or fewer skips the permission check. With more
            // units it follows the same permission path as a plain material.
            if (InMemoryDataRepository.GetInMemoryDataRepository().CurrentUser.IsHasPermission(EmployeePermissionType.ChagneUnit) || (Material.HasSegments && unitList <= 1))
                await OpenMaterialUnitPage();

            else if (PosSmartDevices.Common.Supervisor.IsStationContainsSupervisors())
                Common.Supervisor.GetPermission(Guid.Empty, 0.0d,
                                                 OnSupervisorChangeUnitApprovalDone, EmployeePermissionType.ChagneUnit);
        }

        /// <summary>
        /// Indexes the result directly, so the supervisor result must contain a ChagneUnit entry.
        /// </summary>
        private async void OnSupervisorChangeUnitApprovalDone(
            Dictionary<EmployeePermissionType, bool> supervisorHasPermissions)
        {
            if (supervisorHasPermissions[EmployeePermissionType.ChagneUnit])
            {
                await OpenMaterialUnitPage();
            }
        }
   
        public async Task OpenMaterialUnitPage()
        {
            // Lists every unit except the actual default, each paired with its display text.
            var unitList = Material.GetUnitList().Where(m => m.Key != Material.GetActualDefaultUnit()).ToDictionary(pair => pair.Key, pair => Material.GetUnitText(pair.Key));
            // A segmented material raises the event with showUnitList true, no material unit,
            // Unit1, no initial quantity and quantity 1. The units popup opens only for a
            // non-segmented material that has at least one non-default unit and an SNFlag of
            // exactly false. A null SNFlag also skips the popup.
            if (Material != null && Material.HasSegments)
            {
                await OnCompondMatLongPress.Invoke(Material.GUID, true, false, MaterialUnit.Unit1, false, 1);
            }
            else if (unitList.Count() > 0 && Material.SNFlag?.Equals(false) == true)
                await PopupNavigation.Instance.PushAsync(new MaterialUnitsPage(OnSelectedUnitChanged, unitList, Material), true);

        }

        /// <summary>
        /// Leaves Material unchanged when GUID is null or empty; otherwise it takes whatever the
        /// lookup returns.
        /// </summary>
        private void SetMaterial()
        {
            if (!GUID.IsNullOrEmpty())
                Material = Data.SqlLiteDataRepository.MaterialsService.GetMaterialByGuid(GUID);
        }
    }
}

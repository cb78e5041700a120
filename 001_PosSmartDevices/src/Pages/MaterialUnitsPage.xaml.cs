/*
 * A popup for picking a unit for a material from a radio group filled with the view model's unit
 * list; it closes itself and reports the material's GUID and the chosen unit through the
 * constructor's callback. For a material with segments or a non-empty Parent, a pick only records
 * the index and the Done button commits it. Otherwise any pick commits at once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using PosSmartDevices.PageModels;
using Rg.Plugins.Popup.Services;
using PosSmartDevices.Models;
using PosSmartDevices.Pages.Base;
using PosSmartDevices.Controls.CustomControls.CustomRadioButton;

namespace PosSmartDevices.Pages
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class MaterialUnitsPage : PopupPageBase
    {
        /// <summary>
        /// Invoked after the popup is popped, with the material's GUID and the unit the view model
        /// returns for the chosen index.
        /// </summary>
        private Action<Guid, object> _onSelectedUnitChanged;
        private MaterialUnitsPageViewModel ViewModel;
        private Material Material = null;
        /// <summary>
        /// Position in the unit list's key order of the pending choice, or -1 until one is set.
        /// </summary>
        private int newSelectedIndex = -1;
        public MaterialUnitsPage(Action<Guid, object> onSelectedUnitChanged, Dictionary<PosSmartDevices.Enum.MaterialUnit, string> unitList, Material _material)
        {
            InitializeComponent();
            BindingContext = ViewModel = new MaterialUnitsPageViewModel(unitList);
            _onSelectedUnitChanged = onSelectedUnitChanged;

            Material = _material;
            if (Material != null && (Material.HasSegments || Material.Parent != Guid.Empty)) {
                doneBtn.IsVisible = true;
                titleHeader.IsVisible = false;
                // The default unit's enum value, cast to int, seeds both the radio selection and
                // the pending index, so pressing Done without a change reports that value.
                this.newSelectedIndex = ViewModel.SelectedUnit = (int)Material.GetActualDefaultUnit();
            }
            else {
                ViewModel.SelectedUnit = -1;
            }
        }

        private void InitItemUnitList(Dictionary<PosSmartDevices.Enum.MaterialUnit, string> unitList) {
            List<RadioGroupItemSource> itemRadioList = new List<RadioGroupItemSource>();
            bool isFirstElement = true;

            foreach (var item in ViewModel.UnitList)
            {
                var radioGroupItemSource = new RadioGroupItemSource
                {
                    Value = item.Key,
                    Text1 = Material.GetUnitText(item.Key),
                    IsEnabled = isFirstElement,
                };

                itemRadioList.Add(radioGroupItemSource);
            }

            unitRadioGroup.ItemSource = itemRadioList;
            // Preselects the radio item with the view model's SelectedUnit.
            unitRadioGroup.InitializeControl(ViewModel.SelectedUnit);
            unitRadioGroup.OnStateChagne += new SFBindableRadioGroup.StateChangedHandler(ItemUnitStateChangedHandler);
        }

        private async void ItemUnitStateChangedHandler(object value)
        {
            var dictionary = ViewModel.UnitList;
            if (ViewModel.UnitList.ContainsKey((PosSmartDevices.Enum.MaterialUnit)value))
            {
                var selectedUnit = dictionary
                        .FirstOrDefault(x => x.Key == (PosSmartDevices.Enum.MaterialUnit)value);
                // The position in key order, not the enum value, is kept: with keys A, B and C and
                // value B, this gives 1.
                newSelectedIndex = dictionary.Keys.ToList().IndexOf(selectedUnit.Key);
                // Materials with segments or a parent wait for Done instead of closing here.
                if (Material != null && (Material.HasSegments || Material.Parent != Guid.Empty))
                    return;
                await OnSelectedUnitChanged(newSelectedIndex);
            }
      
        }

        private async void OnDoneClicked(object sender, EventArgs e)
        {
            await OnSelectedUnitChanged(newSelectedIndex);
        }

        async Task OnSelectedUnitChanged(int newSelectedUnitIndex)
        {
            await PopupNavigation.Instance.PopAsync(true);            
            _onSelectedUnitChanged.Invoke(Material.GUID, ViewModel.GetSelectedUnit(newSelectedUnitIndex));
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // The radio group is built and its handler attached each time the page appears, not in
            // the constructor.
            InitItemUnitList(ViewModel.UnitList);
        }
	}
}

/*
 * Lists materials with editable quantities in a popup so the user can confirm a selection or
 * replace one material. When the binding context becomes a MaterialsListViewModel, it gives each
 * material commands that call back into this view. OnNumberChanged then enables the done button
 * according to quantities and compound items. OnDone raises Replace or Done depending on the view
 * model's IsReplace flag.
 */
using PosSmartDevices.Enum;
using PosSmartDevices.Models;
using PosSmartDevices.MarkupExtensions;
using PosSmartDevices.PageModels;
using PosSmartDevices.Resources;
using PosSmartDevices.Utilities;
using Rg.Plugins.Popup.Extensions;
using Syncfusion.ListView.XForms;
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Linq;

namespace PosSmartDevices.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MaterialsListView : ContentView
    {
        public MaterialsListViewModel ViewModel { get; set; }
        /// <summary>
        /// Empty default handlers let these events be raised without a null check.
        /// </summary>
        public event Action<List<MaterialCellViewItem>> Done = (a) => { };
        public event Action<List<MaterialCellViewItem>, Guid, MaterialUnit> Replace = (a, c, d) => { };
        public event Action<MaterialCellViewItem, List<PageModels.SerialNumberItemViewModel>> OnSerialNumber = (a, c) => { };
        public MaterialsListView()
        {
            InitializeComponent();

            // OnBindingContextChanged reassigns this whenever the context changes.
            ViewModel = BindingContext as MaterialsListViewModel;

            layout.WidthRequest = App.ScreenWidth / 3 * 2;
            layout.HeightRequest = App.ScreenHeight / 5 * 4;
        }

        protected override void OnBindingContextChanged()
        {
            ViewModel = BindingContext as MaterialsListViewModel;

            if (ViewModel != null && ViewModel.Materials != null)
            {
                var materialIDs = ViewModel.Materials.Select(model => model.GUID).ToList();
                // Any compound item among all listed materials, counted regardless of quantity,
                // sets the error message.
                int compundItemCount = ViewModel.GetCompoundItemCount(materialIDs);
                if (compundItemCount > 0)
                    ViewModel.CompoundMatErrorMessage = AppResources.BarcodeHasMultiCompoundItems;

                foreach (var item in ViewModel.Materials)
                {
                    item.OnNumberChanged = new Command(OnNumberChanged);
                    item.OnSerialNumberClicked = new Command(() => OnSerialNumberClicked(item, item.SerialNumbers));
                }
            }

            // Runs even when ViewModel is null, because OnNumberChanged checks for that itself.
            OnNumberChanged();

            base.OnBindingContextChanged();
        }

        private void OnSerialNumberClicked(MaterialCellViewItem material, List<PageModels.SerialNumberItemViewModel> serialNumbers)
        {
            OnSerialNumber(material, serialNumbers);
        }

        /// <summary>
        /// Only materials with quantity above zero are checked: exactly one compound item enables
        /// Done, two or more disable it and set HasCompoundItems, and with none Done is enabled
        /// only if the quantities sum above zero.
        /// </summary>
        private void OnNumberChanged()
        {
            if (ViewModel != null && ViewModel.Materials != null)
            {
                int itemIdCount = ViewModel.Materials.Count(m => m.Quantity > 0);
                var materialIDs = ViewModel.Materials.Where(m => m.Quantity > 0).ToList();
                var materialIDs1 = materialIDs.Select(model => model.GUID).ToList();
                int compundItemCount = ViewModel.GetCompoundItemCount(materialIDs1);
                if (compundItemCount > 0)
                {
                    if (compundItemCount == 1)
                    {
                        doneButton.IsEnabled = true;
                        ViewModel.HasCompoundItems = false;
                    }
                    else
                    {
                        doneButton.IsEnabled = false;
                        ViewModel.HasCompoundItems = true;
                    }
                }
                else
                {
                    ViewModel.HasCompoundItems = false;
                    if (ViewModel.Materials.Sum(m => m.Quantity) > 0)
                        doneButton.IsEnabled = true;
                    else
                        doneButton.IsEnabled = false;
                }
            }
        }

        private void OnDone(object sender, EventArgs e)
        {
            // In replace mode, the handler also gets the material and unit being replaced.
            if (ViewModel.IsReplace)
                Replace(ViewModel.Materials, ViewModel.MatToReplaced, ViewModel.MatUnitToReplaced);
            else
                Done(ViewModel.Materials);
        }

        private async void OnClose(object sender, EventArgs e)
        {
            await this.Navigation.PopPopupAsync(true);
        }
    }
}

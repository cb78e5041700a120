/*
 * View models for a cross-sale prompt. The page model pairs a question text with an observable
 * list of items. Each item ties a Material to a parent Guid and a quantity whose changes are
 * announced to bindings.
 */
using PosSmartDevices.Common;
using PosSmartDevices.Models;
using PosSmartDevices.PageModels.Base;
using System;
using System.Collections.ObjectModel;
using PosSmartDevices.Enum;

namespace PosSmartDevices.PageModels
{
    public class CrossSaleMaterialPageViewModel : ViewModelBase
    {
        ObservableCollection<CrossSaleMaterialViewModel> _crossSaleMaterials;

        public string Question { get; set; }

        public ObservableCollection<CrossSaleMaterialViewModel> CrossSaleMaterials
        {
            get { return _crossSaleMaterials; }
            set { SetProperty(ref _crossSaleMaterials, value); }
        }

        /// <summary>
        /// Stores the caller's collection reference rather than a copy, so later changes the caller
        /// makes to it show up on the page.
        /// </summary>
        public CrossSaleMaterialPageViewModel(ObservableCollection<CrossSaleMaterialViewModel> crossSaleMaterials, string question)
        {
            CrossSaleMaterials = crossSaleMaterials;
            Question = question;
        }

        public CrossSaleMaterialPageViewModel()
        {
        }
    }
    public class CrossSaleMaterialViewModel : BindableBase
    {
        public Guid ParentGuid { get; set; }

        public Material Material { get; set; }

        int _qty;
        public int Qty
        {
            get { return _qty; }
            set { SetProperty(ref _qty, value); }
        }

        public CrossSaleMaterialViewModel()
        {
        }
    }
}

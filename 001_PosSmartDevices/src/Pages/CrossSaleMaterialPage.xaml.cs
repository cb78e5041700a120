/*
 * Shows cross-sale materials under a question title, binding the page to a MaterialsListViewModel
 * that holds them. The list control's Done goes straight to the caller's callback with the
 * resulting material list.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using PosSmartDevices.Pages.RelatedSale;
using PosSmartDevices.PageModels;
using PosSmartDevices.Resources;
using PosSmartDevices.Models;

namespace PosSmartDevices.Pages
{
    public partial class CrossSaleMaterialPage : RelatedSalePageBase
    {
        public MaterialsListViewModel ViewModel { get; set; }
        public CrossSaleMaterialPage(List<MaterialCellViewItem> crossSaleMaterials, string question, Action<List<MaterialCellViewItem>> onDone)
        {
            InitializeComponent();
            var model = new MaterialsListViewModel()
            {
                Title = question,
                Materials = crossSaleMaterials,
            };
            ViewModel = model;
            BindingContext = model;
            // The callback is attached directly, so it receives the list control's
            // List<MaterialCellViewItem> without passing through this page.
            materialsList.Done += onDone;
            materialsList.OnSerialNumber += MaterialsList_OnSerialNumber;
        }

        /// <summary>
        /// Only builds the view; ViewModel stays null and no binding context is set.
        /// </summary>
        public CrossSaleMaterialPage()
        {
            InitializeComponent();
        }
    }
}

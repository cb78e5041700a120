/*
 * Shows a titled list of the materials passed in and hands the list control's Done event straight
 * to the caller's callback.
 */
using PosSmartDevices.Common;
using PosSmartDevices.Models;
using PosSmartDevices.PageModels;
using PosSmartDevices.Pages.RelatedSale;
using PosSmartDevices.Resources;
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PosSmartDevices.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CommonBarcodeMaterialsPage : RelatedSalePageBase
    {
        public MaterialsListViewModel ViewModel { get; set; }
        public CommonBarcodeMaterialsPage(List<MaterialCellViewItem> materials, Action<List<MaterialCellViewItem>> OnDone)
        {
            InitializeComponent();
            ViewModel = new MaterialsListViewModel()
            {
                Title = AppResources.CommonBarcodeMaterialsTitle,
                Materials = materials
            };
            BindingContext = ViewModel;
            // OnDone is attached directly to the list control, so the caller gets whatever list of
            // materials the control raises with Done. Serial number requests go to
            // MaterialsList_OnSerialNumber.
            materialsList.Done += OnDone;
            materialsList.OnSerialNumber += MaterialsList_OnSerialNumber;
        }
    }
}

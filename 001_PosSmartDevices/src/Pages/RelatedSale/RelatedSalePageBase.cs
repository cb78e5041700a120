/*
 * A base popup for related-sale pages. It opens the serial-numbers popup for a chosen material and
 * stores the serial numbers entered there back on that material. _material carries the material
 * between the two calls, so OnDoneSerialNumbers relies on MaterialsList_OnSerialNumber having run
 * first.
 */
using System.Collections.Generic;
using PosSmartDevices.Data;
using static PosSmartDevices.Data.SqlLiteDataRepository;
using PosSmartDevices.Enum;
using PosSmartDevices.Models;
using PosSmartDevices.PageModels;
using PosSmartDevices.Pages.Base;
using PosSmartDevices.Utilities;
using Rg.Plugins.Popup.Services;

namespace PosSmartDevices.Pages.RelatedSale
{
    public class RelatedSalePageBase:PopupPageBase
    {
        MaterialCellViewItem _material;
        public async void MaterialsList_OnSerialNumber(MaterialCellViewItem material, List<SerialNumberItemViewModel> serialNumbers)
        {
            _material = material;
            Material selectedMaterial = SqlLiteDataRepository.MaterialsService.GetMaterialByGuid(material.GUID);
            // If the local repository has no material with this GUID, no popup is shown.
            if (selectedMaterial == null) return;

            // OnDoneSerialNumbers is passed as the page's completion callback, which closes the
            // loop back to this class.
            var _serialNumbersPage = new SerialNumbersPage(selectedMaterial, serialNumbers, OnDoneSerialNumbers, TicketType.Sales, SerialNumbersPageCalledFrom.RelatedSale);
            await ShowPopupPageAsync(_serialNumbersPage);
        }
        public async void OnDoneSerialNumbers(List<SerialNumberItemViewModel> addedSerialNumbers, Material mat, TicketItemViewModel ticketItem)
        {
            // The mat and ticketItem arguments are ignored. Only the list is written to the
            // material saved earlier.
            _material.SerialNumbers = addedSerialNumbers;
            await PopupNavigation.Instance.PopAsync();
        }
    }
}

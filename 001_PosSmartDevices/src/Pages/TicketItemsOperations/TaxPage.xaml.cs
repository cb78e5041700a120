/*
 * Shows one ticket item's tax breakdown in a popup. The constructor titles the page from the
 * item's tax coding and bill type, binds the view to the item's TaxState, and then collapses grid
 * rows for values that are zero or do not apply. Tapping back closes this popup and opens the
 * item's operations popup. When the page disappears, the back handler is detached.
 */
using PosSmartDevices.Enum;
using PosSmartDevices.Models;
using PosSmartDevices.PageModels;
using PosSmartDevices.Pages.Base;
using PosSmartDevices.Tax;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using static PosSmartDevices.Extenstions.NumberFormatExtensions;

namespace PosSmartDevices.Pages.TicketItemsOperations
{
    public partial class TaxPage : PopupPageBase
    {
        public TaxState taxState { get; set; }
        TicketItemViewModel ticketItem;

        public TaxPage(TicketItemViewModel item)
        {
            InitializeComponent();
            ticketItem = item;
            // The title is the label from GetTitleText, then the item's tax ratio formatted by
            // ToPrice, then a percent sign.
            title.Text = $"{GetTitleText()} {item.Material.TaxRatio.ToPrice()} %";
            // taxState must be set before SetGridRows, which reads its values.
            BindingContext = taxState = item.TaxState;
            SetGridRows();
        }

        string GetTitleText()
        {
            // Non-SR codings choose the label from whether prices include tax. SR coding chooses
            // it from the bill's TaxType.
            if (ticketItem.Material.TaxCoding != (int)GCCTaxCoding.SR)
                return ticketItem.Ticket.BillTypeData.GCCIsPriceIncludeTax ? "VAT Included" : "VAT";
            return ticketItem.Ticket.BillTypeData.TaxType == TaxType.VAT ? "VAT" : "TTC";
        }

        void SetGridRows()
        {
            BillType billType = ticketItem.Ticket.BillTypeData;
            // Row indexes follow the XAML grid, and a height of 0 hides a row. Row 1 is hidden for
            // SR coding.
            if (ticketItem.Material.TaxCoding == (int)GCCTaxCoding.SR) TaxValues.RowDefinitions[1].Height = 0;
            if (taxState.ItemValue == 0) TaxValues.RowDefinitions[3].Height = 0;
            if (taxState.ItemValueWithoutTax == 0) TaxValues.RowDefinitions[4].Height = 0;
            // Discount rows also hide when the bill calculates tax before discount, even if the
            // discount is nonzero.
            if (taxState.ItemDiscount == 0 || billType.IsTaxCalculationBeforeDiscount) TaxValues.RowDefinitions[5].Height = 0;
            if (taxState.ItemShareOfTotalDiscount == 0 || billType.IsTaxCalculationBeforeDiscount) TaxValues.RowDefinitions[6].Height = 0;
            if (taxState.ItemAddition == 0 || billType.IsTaxCalculationBeforeAddition) TaxValues.RowDefinitions[7].Height = 0;
            if (taxState.ItemShareOfTotalAddition == 0 || billType.IsTaxCalculationBeforeAddition) TaxValues.RowDefinitions[8].Height = 0;
            if (taxState.TaxableValue == 0) TaxValues.RowDefinitions[10].Height = 0;
            if (taxState.TaxValue == 0) TaxValues.RowDefinitions[15].Height = 0;
        }

        void OnBackButtonPress(object sender, System.EventArgs e)
        {
            // The two popups swap, and the same item is passed on.
            PopupNavigation.RemovePageAsync(this);
            PopupNavigation.PushAsync(new TicketItemOperations(ticketItem));
        }
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // The handler is removed only when the first recognizer is a TapGestureRecognizer. In
            // that case, every recognizer is then cleared.
            if (BackButton.GestureRecognizers != null && BackButton.GestureRecognizers.Count > 0
                && BackButton.GestureRecognizers[0] != null
                && BackButton.GestureRecognizers[0] is TapGestureRecognizer)
            {
                (BackButton.GestureRecognizers[0] as TapGestureRecognizer).Tapped -= OnBackButtonPress;
                BackButton.GestureRecognizers.Clear();
            }
        }
    }
}

/*
 * Maps one ticket line item and a print field key to the value printed for that field, mostly as
 * localized strings, and picks Latin or native names from the right-to-left flag. GetValue
 * switches on the key and reads the item view model; the tax code, POS and composite fields also
 * need the item's repository and its current POS card, and call database services. Keys with no
 * case, or whose data is absent, give null. The private helpers turn ticket type codes, order
 * flags and payment type codes into bilingual labels, and give an empty string when nothing
 * matches.
 */
using PosSmartDevices.Data;
using static PosSmartDevices.Data.SqlLiteDataRepository;
using PosSmartDevices.Models;
using PosSmartDevices.Models.MatSegmentation;
using PosSmartDevices.PageModels;
using System;
using System.Linq;

namespace PosSmartDevices.Models.PrintDesigns
{
    using System.Text;
    using PosSmartDevices.Enum;
    using PosSmartDevices.Extenstions;
    using Xamarin.Forms;

    public static partial class PrintItemMapping
    {
        public static object GetValue(PrintSectionItemKey FieldName, TicketItemViewModel DataModel, bool IsRTL, bool hasExchangeReturnNet)
        {
            if (DataModel == null)
                throw new ArgumentNullException(nameof(DataModel));

            object ChangedType = null;

            // Builds the format "{0,-5:N}": the number is formatted with N under the current
            // culture and left-aligned, padded on the right to at least five characters; in a
            // culture with two decimals, 3 becomes "3.00 " and 1234.5 becomes "1,234.50".
            string stringformat = "{0,-" + 5 + ":N}";

            switch (FieldName)
            {
                case PrintSectionItemKey.ItemName:
                    // The Latin name is used only for left-to-right output and only when it is not
                    // blank; otherwise the native name is printed.
                    ChangedType = !IsRTL && !string.IsNullOrWhiteSpace(DataModel.Material.LatinName) ? DataModel.Material.LatinName : DataModel.Material.Name;
                    break;

                case PrintSectionItemKey.ItemNet:
                    ChangedType = string.Format(stringformat, DataModel.NetPriceWithTax).ToLocalizedString();
                    break;

                case PrintSectionItemKey.ItemUnit:
                    ChangedType = DataModel.UnitText.ToLocalizedString();
                    break;

                case PrintSectionItemKey.ItemPrice:
                    ChangedType = DataModel.PriceText.ToLocalizedString();
                    break;

                case PrintSectionItemKey.ItemQty:
                    ChangedType = DataModel.QtyText.ToLocalizedString();
                    break;

                case PrintSectionItemKey.ItemValue:
                    ChangedType = string.Format(stringformat, DataModel.Total).ToLocalizedString();
                    break;

                case PrintSectionItemKey.ItemDiscount:
                    ChangedType = string.Format(stringformat, DataModel.ValueToDiscount).ToLocalizedString();
                    break;

                case PrintSectionItemKey.ItemAddition:
                    ChangedType = string.Format(stringformat, DataModel.ValueToAdd).ToLocalizedString();
                    break;

                case PrintSectionItemKey.ItemTax:
                    ChangedType = DataModel.TaxText.ToLocalizedString();
                    break;

                case PrintSectionItemKey.ItemCode:
                    ChangedType = DataModel.Material.Code.ToLocalizedString();
                    break;

                case PrintSectionItemKey.ItemSerialNumbers:
                    // A null or empty list leaves the result null rather than an empty string.
                    if (DataModel.SerialNumbers != null && DataModel.SerialNumbers.Count > 0)
                    {
                        StringBuilder stringBuilder = new StringBuilder();
                        foreach (var item in DataModel.SerialNumbers)
                        {
                            stringBuilder.AppendFormat("{0}-", item.SN);
                        }
                        // Each number is written with a trailing dash and the last dash is
                        // trimmed, so serials A1 and B2 print as "A1-B2".
                        ChangedType = stringBuilder.ToString().TrimEnd('-');
                    }
                    break;

                case PrintSectionItemKey.ItemTaxCode:
                    // The tax code is printed only when the current POS card has the GCC tax
                    // system enabled; otherwise the field is null.
                    if (DataModel.InMemoryDataRepository != null && DataModel.InMemoryDataRepository.CurrentPosCard != null && DataModel.InMemoryDataRepository.CurrentPosCard.IsGCCTaxSystemEnable)
                    {
                        var GCCTaxCode = GCCTaxCodeDbService.GetGCCTaxCode(DataModel.TicketItemModel.TaxCode);
                        ChangedType = GCCTaxCode.Code;
                    }
                    break;

                case PrintSectionItemKey.POS_Num:
                    if (DataModel.InMemoryDataRepository != null && DataModel.InMemoryDataRepository.CurrentPosCard != null)
                        ChangedType = InMemoryDataRepository.GetInMemoryDataRepository().CurrentPosCard.Number;
                    break;

                case PrintSectionItemKey.POS_Name:
                    if (DataModel.InMemoryDataRepository != null && DataModel.InMemoryDataRepository.CurrentPosCard != null)
                        ChangedType = !IsRTL && !string.IsNullOrWhiteSpace(InMemoryDataRepository.GetInMemoryDataRepository().CurrentPosCard.LatinName) ?
                            InMemoryDataRepository.GetInMemoryDataRepository().CurrentPosCard.LatinName :
                            InMemoryDataRepository.GetInMemoryDataRepository().CurrentPosCard.Name;
                    break;

                case PrintSectionItemKey.ItemComposite:
                    if (DataModel.InMemoryDataRepository != null && DataModel.InMemoryDataRepository.CurrentPosCard != null)
                    {
                        // The material GUID is wrapped in single quotes before it is passed to the
                        // segment lookup.
                        var Elements = SegmentService.GetCompundMaterialSegmentElements("'" + DataModel.TicketItemModel.MatGUID.ToString() + "'");
                        if (Elements != null)
                            ChangedType = string.Join("-", Elements.Select(x => !IsRTL && !string.IsNullOrWhiteSpace(x.LatinName) ? x.LatinName : x.Name));
                    }
                    break;

                // This key returns null, as it carries no item value of its own.
                case PrintSectionItemKey.LineBreakForMaterialInfo:
                    break;
            }

            return ChangedType;
        }

        /// <summary>
        /// Any code outside 0 to 3 returns an empty string.
        /// </summary>
        private static string GetTicketTypeText(int Tickettype, bool IsRTL)
        {
            var ttypeStr = string.Empty;

            //SaleInvoice = 0,PurInvoice = 1,SaleRetrunInvoice = 2,PurRetrunInvoice = 3
            switch (Tickettype)
            {
                case 0:
                    ttypeStr = IsRTL ? "مبيعات" : "Sales";
                    break;
                case 1:
                    ttypeStr = IsRTL ? "مشتريات" : "Purchases";
                    break;
                case 2:
                    ttypeStr = IsRTL ? "مرتجع مبيعات" : "Sales Return";

                    break;
                case 3:
                    ttypeStr = IsRTL ? "مرتجع مشتريات" : "Purchases Return";
                    break;
            }

            return ttypeStr;
        }

        private static string GetOrderTypeText(TicketViewModel DataModel, bool IsRTL)
        {
            var OrderTypeStr = string.Empty;

            // Delivery is checked first, so a ticket flagged as both delivery and pickup prints as
            // delivery; with neither flag the result is empty.
            if (DataModel.IsDelivery)
            {
                return IsRTL ? "توصيل" : "Delivery";
            }
            else if (DataModel.IsPickup)
            {
                return IsRTL ? "تسليم" : "Pickup";
            }

            return OrderTypeStr;
        }

        /// <summary>
        /// Only payment codes 1 and 2 have labels; every other value returns an empty string.
        /// </summary>
        private static string GetOrderPaymentTypeText(int orderPaymentType, bool isRTL)
        {
            var OrderPaymentTypeStr = string.Empty;

            switch (orderPaymentType)
            {
                case 1:
                    OrderPaymentTypeStr = isRTL ? "نقداً" : "Cash";
                    break;
                case 2:
                    OrderPaymentTypeStr = isRTL ? "آجل" : "Credit";
                    break;
            }

            return OrderPaymentTypeStr;
        }
    }
}

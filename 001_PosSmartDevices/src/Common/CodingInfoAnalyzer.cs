/*
 * Decodes a coded barcode into a material, quantity, price and total, using the layout held in the
 * in-memory CodingInfo settings. The constructor first checks that the barcode starts with the
 * configured prefix. Only then does it slice out the material code and the enabled numeric fields,
 * look the material up in the SQLite materials service, and work out which combination of fields
 * is in use. It hands all of this to a CodingValidation exposed as Validation. Callers read
 * Validation and MaterialGuid, then call HandelAddedItem to copy the decoded quantity and price
 * onto a ticket item.
 */
using PosSmartDevices.Data;
using PosSmartDevices.Enum;
using PosSmartDevices.Extenstions;
using PosSmartDevices.Models;
using System;
using PosSmartDevices.PageModels;

namespace PosSmartDevices.Common
{
    public class CodingInfoAnalyzer
    {
        /// <summary>
        /// Stays Guid.Empty when the prefix did not match or when no material has the decoded code.
        /// </summary>
        public Guid MaterialGuid;

        private string _fullBarcode;
        private CodingType _codingType;
        private ItemCodingInfo _itemCodingInfo;
        /// <summary>
        /// Re-read from the repository on every access, so each use sees the current settings; a
        /// null value makes CheckContent reject every barcode.
        /// </summary>
        private CodingInfoModel _codingInfo => InMemoryDataRepository.GetInMemoryDataRepository().CodingInfo;
        public CodingValidation Validation;

        public CodingInfoAnalyzer(string fullBarcode)
        {
            _fullBarcode = fullBarcode;

            // A prefix mismatch skips all decoding and gives a default validation whose state is
            // IsBarCode.
            if (CheckContent())
            {
                CollectItemInfo();
                _codingType = GetCodingType();
                Validation = new CodingValidation(_itemCodingInfo, _codingType, _codingInfo, _fullBarcode);
            }
            else
                Validation = new CodingValidation();
        }

        public void HandelAddedItem(TicketItemViewModel ticketItem)
        {
            // Recomputes the type from the stored flags, which gives the same result as
            // _codingType; with no decoded info the item gets quantity 1.
            switch (_itemCodingInfo == null ? CodingType.None : GetCodingType())
            {
                case CodingType.None:
                    ticketItem.Qty = 1;
                    break;

                case CodingType.Qty:
                    ticketItem.Qty = _itemCodingInfo.Qty;
                    break;

                case CodingType.Price:
                    ticketItem.Qty = 1;
                    ticketItem.IsManualPrice = 1;
                    ticketItem.Price = _itemCodingInfo.Price;
                    break;

                case CodingType.Value:
                    // Only a total is coded, so quantity comes from the item's existing Price: a
                    // total of 10 at price 4 gives 2.5. A Price of 0 makes the double division
                    // infinite or NaN.
                    double qty1 = _itemCodingInfo.Value / ticketItem.Price;
                    ticketItem.Qty = (float)qty1;
                    break;

                case CodingType.QtyAndPrice:
                    ticketItem.Qty = _itemCodingInfo.Qty;
                    ticketItem.IsManualPrice = 1;
                    ticketItem.Price = _itemCodingInfo.Price;
                    break;

                case CodingType.QtyAndValue:
                    // The unit price is derived from the total: a total of 12.5 over quantity 2.5
                    // gives price 5.
                    double PriceQty = _itemCodingInfo.Value / _itemCodingInfo.Qty;
                    ticketItem.Qty = _itemCodingInfo.Qty;
                    ticketItem.IsManualPrice = 1;
                    ticketItem.Price = PriceQty;
                    break;

                case CodingType.PriceAndValue:
                    // Quantity is total over price: a total of 9 at price 3 gives 3.
                    double qty2 = _itemCodingInfo.Value / _itemCodingInfo.Price;
                    ticketItem.Qty = (float)qty2;
                    ticketItem.IsManualPrice = 1;
                    ticketItem.Price = _itemCodingInfo.Price;
                    break;

                case CodingType.QtyAndPriceAndValue:
                    // Uses exact floating equality. Price 4, quantity 2.5 and total 10 keep the
                    // coded quantity. A total of 10.2 fails the test, and quantity becomes 10.2 /
                    // 4 = 2.55, rounded by ToRoundedPrice.
                    if (_itemCodingInfo.Value == _itemCodingInfo.Price * _itemCodingInfo.Qty)
                    {
                        ticketItem.Qty = _itemCodingInfo.Qty;
                        ticketItem.IsManualPrice = 1;
                        ticketItem.Price = _itemCodingInfo.Price;
                    }
                    else
                    {
                        double qty3 = _itemCodingInfo.Value / _itemCodingInfo.Price;
                        ticketItem.Qty = (float)qty3.ToRoundedPrice();
                        ticketItem.IsManualPrice = 1;
                        ticketItem.Price = _itemCodingInfo.Price;
                    }
                    break;
            }
        }

        private bool CheckContent()
        {
            if (_codingInfo == null)
                return false;

            // The prefix is BarcodeStart as text. A start of 21 needs a barcode of at least two
            // characters whose first two must equal "21".
            if (!StringExtension.CanSplitIntoSubString(0, _codingInfo.BarcodeStart.ToString().Length, _fullBarcode.Length))
                return false;

            string barcode = _fullBarcode.Substring(0, _codingInfo.BarcodeStart.ToString().Length);

            if (barcode != _codingInfo.BarcodeStart.ToString())
                return false;

            return true;
        }

        private void CollectItemInfo()
        {
            // The flags are copied first because GetQty, GetPrice and GetValue return 0 for any
            // field whose flag is off.
            _itemCodingInfo = new ItemCodingInfo();

            _itemCodingInfo.IsUseQty = _codingInfo.UseQtyCoding;
            _itemCodingInfo.IsUsePrice = _codingInfo.UsePriceCoding;
            _itemCodingInfo.IsUseValue = _codingInfo.UseTotalCoding;

            // Stores only the prefix, not the full scanned text.
            _itemCodingInfo.Barcode = GetBarcode();

            //Material Info
            CollectMaterialInfo();

            _itemCodingInfo.Qty = GetQty();
            _itemCodingInfo.Price = GetPrice();
            _itemCodingInfo.Value = GetValue();

            MaterialGuid = _itemCodingInfo.MaterialGuid;
        }

        private void CollectMaterialInfo()
        {
            _itemCodingInfo.MaterialCode = GetMaterialCode();
            // A code that cannot be sliced is looked up as an empty string. A null result leaves
            // the Guid empty, the name empty and the serial flag false.
            var material = Data.SqlLiteDataRepository.MaterialsService.GetMaterialByCode(_itemCodingInfo.MaterialCode);
            _itemCodingInfo.MaterialGuid = GetMaterialGuid(material);
            _itemCodingInfo.MaterialName = GetMaterialName(material);
            _itemCodingInfo.IsSerialNumberMaterial = IsSerialNumberMaterial(material);
        }

        private Guid GetMaterialGuid(Material material)
        {
            if (material == null)
                return Guid.Empty;

            return material.GUID;
        }

        private string GetMaterialName(Material material)
        {
            if (material == null)
                return string.Empty;

            return material.LocalizedName;
        }

        private bool IsSerialNumberMaterial(Material material)
        {
            if (material == null)
                return false;

            return material.SNFlag.Value;
        }

        private string GetBarcode()
        {
            return _codingInfo.BarcodeStart.ToString();
        }

        private string GetMaterialCode()
        {
            // Start positions in the settings are 1-based, hence the minus one. An out-of-range
            // slice yields an empty code instead of throwing.
            if (!StringExtension.CanSplitIntoSubString(_codingInfo.MatcodeStart - 1, _codingInfo.MatcodeLength, _fullBarcode.Length))
                return string.Empty;

            return _fullBarcode.Substring(_codingInfo.MatcodeStart - 1, _codingInfo.MatcodeLength);
        }

        private float GetQty()
        {
            if (!_itemCodingInfo.IsUseQty)
                return 0;

            if (!StringExtension.CanSplitIntoSubString(_codingInfo.QtyStart - 1, _codingInfo.QtyLength, _fullBarcode.Length))
                return 0;

            var qtyString = _fullBarcode.Substring(_codingInfo.QtyStart - 1, _codingInfo.QtyLength);

            if (!qtyString.CanConvertToDouble())
                return 0;

            // QtyComma is the number of implied decimal places: digits 01250 with QtyComma 3 give
            // 1250 / 1000 = 1.25. Non-numeric or out-of-range digits give 0, which
            // CodingValidation reports as QtyZero when only quantity is coded.
            double pow = Math.Pow(10, _codingInfo.QtyComma);
            double qty = Convert.ToDouble(qtyString) / pow;
            return (float)qty;
        }

        private double GetPrice()
        {
            if (!_itemCodingInfo.IsUsePrice)
                return 0;

            if (!StringExtension.CanSplitIntoSubString(_codingInfo.PriceStart - 1, _codingInfo.PriceLength, _fullBarcode.Length))
                return 0;

            var priceString = _fullBarcode.Substring(_codingInfo.PriceStart - 1, _codingInfo.PriceLength);

            if (!priceString.CanConvertToDouble())
                return 0;

            // Uses the same scaling as quantity, with PriceComma: 0450 with two places gives 4.5.
            double pow = Math.Pow(10, _codingInfo.PriceComma);
            return Convert.ToDouble(priceString) / pow;
        }

        private double GetValue()
        {
            if (!_itemCodingInfo.IsUseValue)
                return 0;

            if (!StringExtension.CanSplitIntoSubString(_codingInfo.TotalStart - 1, _codingInfo.TotalLength, _fullBarcode.Length))
                return 0;

            var valueString = _fullBarcode.Substring(_codingInfo.TotalStart - 1, _codingInfo.TotalLength);

            if (!valueString.CanConvertToDouble())
                return 0;

            // TotalComma sets the decimal places for the total in the same way.
            double pow = Math.Pow(10, _codingInfo.TotalComma);
            return Convert.ToDouble(valueString) / pow;
        }

        private CodingType GetCodingType()
        {
            // The three flags form eight combinations. Each test matches exactly one of them, and
            // all flags off falls through to None.
            if (!_itemCodingInfo.IsUseQty && _itemCodingInfo.IsUsePrice && _itemCodingInfo.IsUseValue)
                return CodingType.PriceAndValue;

            if (_itemCodingInfo.IsUseQty && !_itemCodingInfo.IsUsePrice && !_itemCodingInfo.IsUseValue)
                return CodingType.Qty;

            if (!_itemCodingInfo.IsUseQty && _itemCodingInfo.IsUsePrice && !_itemCodingInfo.IsUseValue)
                return CodingType.Price;

            if (!_itemCodingInfo.IsUseQty && !_itemCodingInfo.IsUsePrice && _itemCodingInfo.IsUseValue)
                return CodingType.Value;

            if (_itemCodingInfo.IsUseQty && _itemCodingInfo.IsUsePrice && !_itemCodingInfo.IsUseValue)
                return CodingType.QtyAndPrice;

            if (_itemCodingInfo.IsUseQty && !_itemCodingInfo.IsUsePrice && _itemCodingInfo.IsUseValue)
                return CodingType.QtyAndValue;

            if (_itemCodingInfo.IsUseQty && _itemCodingInfo.IsUsePrice && _itemCodingInfo.IsUseValue)
                return CodingType.QtyAndPriceAndValue;

            return CodingType.None;
        }
    }
}

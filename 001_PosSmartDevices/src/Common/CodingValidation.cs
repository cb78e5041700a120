/*
 * Turns the outcome of decoding a coded barcode into a single state and a user-facing message.
 * GetValidationState checks conditions in a fixed order and returns the first that applies. So a
 * barcode of the wrong length is reported as such even when its material is also missing.
 * GetValidationMessage re-runs that check on each call and maps the state to an AppResources
 * string.
 */
using PosSmartDevices.Enum;
using PosSmartDevices.Models;
using PosSmartDevices.Resources;
using System;

namespace PosSmartDevices.Common
{
    public class CodingValidation
    {
        private readonly CodingType _codingType;
        private readonly ItemCodingInfo _itemCodingInfo;
        private CodingInfoModel _codingInfo;
        private string _fullBarcode;

        public CodingValidation(ItemCodingInfo itemCodingInfo, CodingType codingType, CodingInfoModel codingInfo, string fullBarcode)
        {
            _itemCodingInfo = itemCodingInfo;
            _codingType = codingType;
            _codingInfo = codingInfo;
            _fullBarcode = fullBarcode;
        }

        /// <summary>
        /// Used when the barcode prefix did not match. The other fields stay null, which
        /// GetValidationState never reads because it returns on the None type first.
        /// </summary>
        public CodingValidation()
        {
            _codingType = CodingType.None;
        }

        public CodingValidationState GetValidationState()
        {
            // This state is also reached when the prefix matched but none of the quantity, price
            // or total flags is set.
            if (_codingType == CodingType.None)
                return CodingValidationState.IsBarCode;

            if (_itemCodingInfo == null)
                return CodingValidationState.Invalid;

            // The prefix matched, but the scanned text is longer or shorter than the configured
            // BarcodeLength.
            if (_fullBarcode.Length != _codingInfo.BarcodeLength)
                return CodingValidationState.JustValidKey;

            if (_itemCodingInfo.MaterialGuid == Guid.Empty)
                return CodingValidationState.NoResultFound;

            if (_itemCodingInfo.IsSerialNumberMaterial)
                return CodingValidationState.IsSerialNumberMaterial;

            // The zero checks cover only the single-field types and the all-three type. The
            // two-field combinations go on to Valid whatever their values.
            if (_codingType == CodingType.Qty && _itemCodingInfo.Qty == 0)
                return CodingValidationState.QtyZero;

            if (_codingType == CodingType.Price && _itemCodingInfo.Price == 0)
                return CodingValidationState.PriceZero;

            if (_codingType == CodingType.Value && _itemCodingInfo.Value == 0)
                return CodingValidationState.ValueZero;

            if (_codingType == CodingType.QtyAndPriceAndValue && (_itemCodingInfo.Qty == 0 || _itemCodingInfo.Price == 0 || _itemCodingInfo.Value == 0))
                return CodingValidationState.ExistZero;

            return CodingValidationState.Valid;
        }

        public string GetValidationMessage()
        {
            switch (GetValidationState())
            {
                case CodingValidationState.Invalid:
                    return AppResources.NoResultFound;

                case CodingValidationState.JustValidKey:
                    return _fullBarcode + " " + AppResources.ValidBalanceCodeInvalidLength;

                case CodingValidationState.IsSerialNumberMaterial:
                    return AppResources.ItemCannotHasSNAndBalanceCode;

                case CodingValidationState.QtyZero:
                    return AppResources.CodingMaterialIs + _itemCodingInfo.MaterialName + AppResources.CodingZeroQtyMsg;

                case CodingValidationState.PriceZero:
                    return AppResources.CodingMaterialIs + _itemCodingInfo.MaterialName + AppResources.CodingZeroPriceMsg;

                case CodingValidationState.ValueZero:
                    return AppResources.CodingMaterialIs + _itemCodingInfo.MaterialName + AppResources.CodingZeroValueMsg;

                case CodingValidationState.ExistZero:
                    return AppResources.CodingMaterialIs + _itemCodingInfo.MaterialName + AppResources.CodingZeroMsg;

                case CodingValidationState.NoResultFound:
                    return AppResources.NoResultFound;
            }

            // Valid and IsBarCode have no message, so callers get an empty string for both.
            return string.Empty;
        }
    }
}

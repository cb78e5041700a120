/*
 * Holds the parts read from one item code: the barcode and matched material, plus quantity, price
 * and value, each paired with a flag telling whether that part is used.
 */
using System;

namespace PosSmartDevices.Models
{
    public class ItemCodingInfo
    {
        #region Properties
        //Barcode
        public string Barcode { get; set; }
        //matcode
        public string MaterialCode { get; set; }
        public Guid MaterialGuid { get; set; }
        public string MaterialName { get; set; }
        //qty
        public bool IsUseQty { get; set; }
        /// <summary>
        /// Qty is a float while Price and Value are doubles, so quantities keep fewer significant
        /// digits.
        /// </summary>
        public float Qty { get; set; }
        //price
        public bool IsUsePrice { get; set; }
        public double Price { get; set; }
        //Value
        public bool IsUseValue { get; set; }
        public double Value { get; set; }

        #region Serial number
        public bool IsSerialNumberMaterial { get; set; }
        #endregion
        #endregion
    }
}

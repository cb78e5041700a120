/*
 * Describes, per station, how a code string is split into parts. Each Start and Length pair marks
 * one segment: barcode, material code, quantity, price or total. The last three are switched on
 * separately by their Use flags, and each also carries its own Comma value.
 */
using System;
namespace PosSmartDevices.Models
{
    public class CodingInfoModel
    {
        #region  Properties
        public Guid Guid { get; set; }
        public Guid StationGuid { get; set; }
        public int BarcodeStart { get; set; }
        public int BarcodeLength { get; set; }
        public int MatcodeStart { get; set; }
        public int MatcodeLength { get; set; }
        public bool UseQtyCoding { get; set; }
        public int QtyStart { get; set; }
        public int QtyLength { get; set; }
        public int QtyComma { get; set; }
        public bool UsePriceCoding { get; set; }
        public int PriceStart { get; set; }
        public int PriceLength { get; set; }
        public int PriceComma { get; set; }
        public bool UseTotalCoding { get; set; }
        public int TotalStart { get; set; }
        public int TotalLength { get; set; }
        public int TotalComma { get; set; }
        #endregion
        #region Construction
        public CodingInfoModel()
        {
        }
        #endregion
    }
}

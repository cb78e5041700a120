/*
 * Plain data holder for the outcome of closing a shift: an integer result, the close time and a
 * difference amount.
 */
using System;
namespace PosSmartDevices.Models
{
    public class CloseShiftResult
    {
        #region Properties
        public int Result { get;set; }
        public DateTime CloseDate {get;set;}
        public double CloseDifferenceAmount { get;set;}
        #endregion
        #region  Constructors
        public CloseShiftResult()
        {
        }
        #endregion
    }
}

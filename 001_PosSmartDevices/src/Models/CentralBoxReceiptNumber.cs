/*
 * Plain data holder pairing a central box receipt identifier with the Guid and display name of its
 * currency.
 */
using System;
namespace PosSmartDevices.Models
{
    public class CentralBoxReceiptNumber
    {
        #region Properties
        public string CentralBoxReceiptID { get; set; }
        public Guid CurrencyGuid { get; set; }
        public string CurrencyName { get; set; }
        #endregion
        #region Construction
        public CentralBoxReceiptNumber()
        {
        }
        #endregion
    }
}

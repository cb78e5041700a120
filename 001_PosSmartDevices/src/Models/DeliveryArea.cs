/*
 * Plain data holder giving a delivery fee for an area, with its own Guid and number and a link to
 * the area by AreaGUID.
 */
using System;
namespace PosSmartDevices.Models
{
    public class DeliveryArea
    {
        #region Properties
        public Guid GUID { get; set; }
        public int Number { get; set; }
        public double DeliveryFee { get; set; }
        public Guid AreaGUID { get; set; }
        #endregion
        #region  Constructors
        public DeliveryArea()
        {
        }
        #endregion
    }
}

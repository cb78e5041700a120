/*
 * Pairs a delivery area GUID with its delivery fee.
 */
using System;

namespace PosSmartDevices.Models.ShopModels
{
    public class ShopRelatedDeliveryArea
    {
        public Guid AreaGUID { get; set; }
        public double DeliveryFee { get; set; }
    }
}

/*
 * Base for return coupon and return card payment methods. ReturnCoupon maps to CouponType 0 and
 * every other type to 1. Expiry defaults come from the station's in-memory settings for that type.
 */
using PosSmartDevices.Enum;
using System.Linq;
using static PosSmartDevices.Data.DataRepository;
using System;

namespace PosSmartDevices.PageModels.PaymentMethodsViewModels
{
    public class ReturnCouponPaymentMethod : PaymentMethod
    {
        public ReturnCouponPaymentMethod(PaymentMethods paymentMethodType)
        {
            CouponType = (CouponType)(paymentMethodType == PaymentMethods.ReturnCoupon ? 0 : 1);
            PaymentMethodType = paymentMethodType;
            var settings = InMemoryDataRepository.StationReturnCouponSettings.Where(r => r.Type == CouponType).FirstOrDefault();
            // Read-only methods, or types with no matching settings, keep their expiry unset.
            // Otherwise ExpiryDays of 30 gives an ExpireDate 30 days after construction.
            if (settings != null && PaymentMethodType != PaymentMethods.ReadOnlyReturnCoupon)
            {
                ExpireDaysCount = settings.ExpiryDays.Value;
                ExpireDate = DateTime.Now.AddDays(ExpireDaysCount);
            }
        }
    }
}

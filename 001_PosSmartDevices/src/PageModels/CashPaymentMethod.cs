/*
 * Defines the cash payment option: a PaymentMethod whose label comes from the Cash resource and
 * whose type is PaymentMethods.Cash.
 */
using Xamarin.Forms;
using PosSmartDevices.Enum;
using PosSmartDevices.Models;
using PosSmartDevices.Data;
using PosSmartDevices.Extenstions;
using PosSmartDevices.Resources;
using PosSmartDevices.Utilities;

namespace PosSmartDevices.PageModels
{
    public class CashPaymentMethod : PaymentMethod
    {

        public CashPaymentMethod()
        {
            PaymentMethodName = AppResources.Cash;
            PaymentMethodType = PaymentMethods.Cash;
        }

    }
}

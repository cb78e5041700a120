/*
 * Defines the foreign-currency payment option: it uses the Cash resource label but the Currencies
 * type, which lets PaymentValue go negative when the user has the return-by-currency permission.
 */
using Xamarin.Forms;
using PosSmartDevices.Enum;
using PosSmartDevices.Models;
using PosSmartDevices.Resources;

namespace PosSmartDevices.PageModels
{
    public class CurrenciesPaymentMethod : PaymentMethod
    {
        public CurrenciesPaymentMethod()
        {
            PaymentMethodName = AppResources.Cash;
            PaymentMethodType = PaymentMethods.Currencies;
        }
    }
}

/*
 * Represents paying from a customer's store credit. The background image tracks the currently
 * selected customer.
 */
using System;

using static PosSmartDevices.Data.SqlLiteDataRepository;
using PosSmartDevices.Enum;
using PosSmartDevices.Resources;

namespace PosSmartDevices.PageModels.PaymentMethodsViewModels
{
    public class StoreCreditPaymentMethod : PaymentMethod
    {
        public Guid? _customerGuid;

        /// <summary>
        /// Each assignment re-reads the customer and recomputes the image path, then raises its
        /// change so the view refreshes.
        /// </summary>
        public Guid? CustomerGuid
        {
            get => _customerGuid;

            set
            {
                SetProperty(ref _customerGuid, value);
                BackgroundImageUrl = GetCustomerImagePath();
                OnPropertyChanged(nameof(BackgroundImageUrl));
            }
        }
        public StoreCreditPaymentMethod()
        {
            PaymentMethodName = AppResources.StoreCredit;
            PaymentMethodType = PaymentMethods.StoreCredit;
            BackgroundImageUrl = GetCustomerImagePath();
        }

        /// <summary>
        /// Returns empty for a null or empty Guid, or when no customer is found; otherwise it
        /// returns the customer's BackgroundImage. The constructor's call returns empty, since no
        /// customer is set yet.
        /// </summary>
        public string GetCustomerImagePath()
        {
            if (CustomerGuid == null || CustomerGuid == Guid.Empty)
                return string.Empty;
            var currentCustomer = CustomersService.GetCustomer(CustomerGuid);
            return currentCustomer != null ? currentCustomer.BackgroundImage : string.Empty;


        }
    }
}

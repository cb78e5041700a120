/*
 * Loads the stored address-customization settings, or a fresh model when none exist, and lets the
 * page save them back. After a save it invokes the callback given at construction.
 */
using static PosSmartDevices.Data.SqlLiteDataRepository;
using PosSmartDevices.Models.AddressModels;
using PosSmartDevices.PageModels.Base;
using System;

namespace PosSmartDevices.PageModels.Customers
{
    public class CustomerAddressCustomizeViewModel : ViewModelBase
    {
        public CustomerAddressCustomizeModel _customerAddressCustomizeInfo;

        /// <summary>
        /// Holds the constructor's callback, which is invoked without a null check, so onSave must
        /// be non-null.
        /// </summary>
        private event Action OnSave;

        public CustomerAddressCustomizeViewModel(Action onSave)
        {
            CustomerAddressCustomizeInfo = CustomerAddressService.GetCustomerAddressCustomizeInfo();
            if (CustomerAddressCustomizeInfo == null)
                CustomerAddressCustomizeInfo = new CustomerAddressCustomizeModel();
            OnSave = onSave;
        }

        public CustomerAddressCustomizeModel CustomerAddressCustomizeInfo
        {
            get { return _customerAddressCustomizeInfo; }
            set { _customerAddressCustomizeInfo = value; }
        }

        public void SaveCustomizeInfo()
        {
            CustomerAddressService.AddOrUpdateCustomerAddressCustomizeInfo(CustomerAddressCustomizeInfo);
            // The callback runs only after the settings are written through the service.
            OnSave();
        }
    }
}

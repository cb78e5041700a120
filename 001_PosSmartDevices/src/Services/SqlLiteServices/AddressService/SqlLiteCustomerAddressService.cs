/*
 * Keeps customer addresses in the local CustomerAddressModel table, which also holds supplier
 * addresses. Customer rows are the ones with IsSupplier false, and every read here filters on that
 * flag. Bulk loads and per-customer replacement run inside a transaction that is rolled back on
 * failure, so a failed write leaves the earlier rows in place. The same service stores one
 * CustomerAddressCustomizeModel row, kept as a single row by deleting before each insert.
 */
using PosSmartDevices.Data;
using PosSmartDevices.Models.AddressModels;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using PosSmartDevices.Extenstions;

[assembly: Xamarin.Forms.Dependency(typeof(PosSmartDevices.Services.SqlLiteServices.AddressService.SqlLiteCustomerAddressService))]
namespace PosSmartDevices.Services.SqlLiteServices.AddressService
{
    public class SqlLiteCustomerAddressService : SqlLiteDataService<CustomerAddressModel>
    {
        /// <summary>
        /// Marks each address as a customer row before the insert, so the reads below can tell it
        /// apart from supplier rows.
        /// </summary>
        public async Task<bool> AddAllCustomerAddessess(List<CustomerAddressModel> customers)
        {
            bool result = false;
            try
            {
                Connection.BeginTransaction();

                foreach (var customer in customers)
                    customer.IsSupplier = false;

                await AddAll(customers);
                Connection.Commit();
                // True only after the commit succeeds; any exception rolls the transaction back
                // and returns false.
                result = true;
            }
            catch (Exception ex)
            {
                Connection.Rollback();
            }
            return result;
        }
        public async Task<List<CustomerAddressModel>> GetAllCustomerAddessess()
        {
            // Wraps a synchronous query in a completed Task; supplier rows are excluded.
            return await Task.FromResult(Connection.Table<CustomerAddressModel>().Where(c => !c.IsSupplier).ToList());
        }
        public List<CustomerAddressModel> GetCustomerAddesses(Guid customerGuid)
        {
            return Connection.Table<CustomerAddressModel>().Where(c => !c.IsSupplier && c.CustomerGUID == customerGuid).ToList();
        }

        /// <summary>
        /// The nullable overload lets GetDefaultCustomerAddress pass its Guid? straight through; a
        /// null GUID matches no row.
        /// </summary>
        public CustomerAddressModel GetCustomerAddress(Guid? customerAddressGuid)
        {
            return Connection.Table<CustomerAddressModel>().Where(c => !c.IsSupplier && c.Guid == customerAddressGuid).FirstOrDefault();
        }
        public CustomerAddressModel GetCustomerAddress(Guid customerAddressGuid)
        {
            return Connection.Table<CustomerAddressModel>().Where(c => !c.IsSupplier && c.Guid == customerAddressGuid).FirstOrDefault();
        }
        /// <summary>
        /// Returns the default address when it exists and has an area, otherwise the customer's
        /// first stored address. For example, with a default GUID that finds no row and a customer
        /// that has two addresses, the first of those two is returned. With no usable GUIDs at all,
        /// the blank model built first is returned, and if the default lookup fails while the
        /// customer GUID is empty, the result is null.
        /// </summary>
        public CustomerAddressModel GetDefaultCustomerAddress(Guid customerGuid, Guid? defaultAddressGuid)
        {
            CustomerAddressModel customerAddress = new CustomerAddressModel();
            if (!defaultAddressGuid.IsNullOrEmpty())
            {
                customerAddress = GetCustomerAddress(defaultAddressGuid);
                if (customerAddress != null)
                    customerAddress.IsDefaultAddress = true;
            }
            //اگر آدرس پیش فرض مشتری دریافت نشده بود باید اولین آدرس مشتری دریافت شود
            if (!customerGuid.IsNullOrEmpty() && (customerAddress == null || customerAddress.AreaGUID.IsNullOrEmpty()))
            {
                var customerAddresses = GetCustomerAddesses(customerGuid);
                if (customerAddresses != null && customerAddresses.Count > 0)
                    customerAddress = customerAddresses[0];
            }
            return customerAddress;
        }

        public void AddOrUpdateCustomerAddress(ObservableCollection<CustomerAddressModel> customerAddress)
        {
            // An empty or null collection changes nothing, and this check also keeps
            // DeleteCustomerAddresses from indexing an empty list.
            if (customerAddress == null || customerAddress.Count < 1)
                return;
            try
            {
                Connection.BeginTransaction();
                // Deleting first makes this a full replacement: every address of that customer not
                // in the new collection is removed.
                DeleteCustomerAddresses(customerAddress);
                Connection.InsertAll(customerAddress, true);
                Connection.Commit();
            }
            catch (Exception)
            {
                // On failure the delete is undone too, so the old addresses survive; the caller is
                // not told.
                Connection.Rollback();
            }
        }

        /// <summary>
        /// Deletes by the first item's CustomerGUID alone, without filtering on IsSupplier, and
        /// needs a non-empty collection.
        /// </summary>
        public void DeleteCustomerAddresses(ObservableCollection<CustomerAddressModel> customerAddress)
        {
            string commandText = "DELETE FROM CustomerAddressModel WHERE CustomerGUID = ?";
            Connection.Execute(commandText, customerAddress[0].CustomerGUID.ToString());
        }
        public void AddOrUpdateCustomerAddressCustomizeInfo(CustomerAddressCustomizeModel customerAddressCustomizeInfo)
        {
            if (customerAddressCustomizeInfo == null)
                return;
            try
            {
                Connection.BeginTransaction();
                // Clearing the table first keeps at most one customize row, which
                // GetCustomerAddressCustomizeInfo then reads.
                DeleteCustomerAddressesCustomizeIfo();
                Connection.Insert(customerAddressCustomizeInfo);
                Connection.Commit();
            }
            catch (Exception)
            {
                Connection.Rollback();
            }

        }

        public CustomerAddressCustomizeModel GetCustomerAddressCustomizeInfo()
        {
            // Returns null when nothing has been saved yet.
            return Connection.Table<CustomerAddressCustomizeModel>().FirstOrDefault();
        }

        public void DeleteCustomerAddressesCustomizeIfo()
        {
            string commandText = "DELETE FROM CustomerAddressCustomizeModel";
            Connection.Execute(commandText);
        }
    }
}

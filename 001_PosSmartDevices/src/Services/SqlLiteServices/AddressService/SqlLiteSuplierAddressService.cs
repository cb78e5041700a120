/*
 * Stores and reads supplier addresses in the same CustomerAddressModel table used for customer
 * addresses, telling them apart by IsSupplier set to true.
 */
using PosSmartDevices.Data;
using PosSmartDevices.Models.AddressModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

[assembly: Xamarin.Forms.Dependency(typeof(PosSmartDevices.Services.SqlLiteServices.AddressService.SqlLiteSuplierAddressService))]
namespace PosSmartDevices.Services.SqlLiteServices.AddressService
{
    public class SqlLiteSuplierAddressService : SqlLiteDataService<CustomerAddressModel>
    {
        /// <summary>
        /// Sets IsSupplier on each item before inserting, inside a transaction, and returns true
        /// only after the commit; any exception rolls back and returns false.
        /// </summary>
        public async Task<bool> AddAllSupplierAddessess(List<CustomerAddressModel> suppliers)
        {
            bool result = false;
            try
            {
                Connection.BeginTransaction();

                // This flag is the only thing that keeps these rows out of the customer queries in
                // SqlLiteCustomerAddressService.
                foreach (var supplier in suppliers)
                    supplier.IsSupplier = true;

                await AddAll(suppliers);
                Connection.Commit();
                result = true;
            }
            catch (Exception ex)
            {
                Connection.Rollback();
            }
            return result;
        }
        public async Task<List<CustomerAddressModel>> GetAllSupplierAddessess()
        {
            // Returns only supplier rows, wrapped in a completed Task around a synchronous query.
            return await Task.FromResult(Connection.Table<CustomerAddressModel>().Where(c => c.IsSupplier).ToList());
        }
    }
}

/*
 * Resolves GCC tax locations from the local SQLite table, either directly by location GUID or
 * through the GCCLocationGUID of a customer fetched from the customers service. The name methods
 * return the location's NameLocale. They fall back to an empty string when the GUID is null or
 * empty or when nothing is found.
 */
using PosSmartDevices.Data;
using PosSmartDevices.Extenstions;
using PosSmartDevices.Models;
using System;
using System.Linq;

[assembly: Xamarin.Forms.Dependency(typeof(PosSmartDevices.Services.SqlLiteServices.SqliteGCCTaxLocationService))]
namespace PosSmartDevices.Services.SqlLiteServices
{
    public class SqliteGCCTaxLocationService : SqlLiteDataService<GCCTaxLocation>
    {
        public GCCTaxLocation GetGCCTaxLocation(Guid? gccLoccationGuid)
        {
           GCCTaxLocation gccTaxLocation = null;
            // A null or empty GUID returns null without querying the table.
            if (gccLoccationGuid.HasValue && !gccLoccationGuid.IsNullOrEmpty() && gccLoccationGuid != null)
                gccTaxLocation = Connection.Table<GCCTaxLocation>().FirstOrDefault(m => m.GUID == gccLoccationGuid);
            return gccTaxLocation;
        }

        public string GetGCCTaxLocationName(Guid? gccLoccationGuid)
        {
            if (gccLoccationGuid.IsNullOrEmpty())
                return string.Empty;

            GCCTaxLocation gccTaxLocation = GetGCCTaxLocation(gccLoccationGuid);
            return (gccTaxLocation == null) ? string.Empty : gccTaxLocation.NameLocale;
        }

        public GCCTaxLocation GetCustomerGCCTaxLocation(Guid? customerGuid)
        {
            // An unknown customer yields null. A known customer is resolved through its
            // GCCLocationGUID, so a customer without a location also gives null.
            Customer customer = SqlLiteDataRepository.CustomersService.GetCustomer(customerGuid);
            if (customer == null)
                return null;

            return GetGCCTaxLocation(customer.GCCLocationGUID);
        }

        public string GetCustomerGCCTaxLocationName(Guid? customerGuid)
        {
            if (customerGuid.IsNullOrEmpty())
                return string.Empty;

            GCCTaxLocation gccTaxLocation = GetCustomerGCCTaxLocation(customerGuid);
            return (gccTaxLocation == null) ? string.Empty : gccTaxLocation.NameLocale;
        }
    }
}

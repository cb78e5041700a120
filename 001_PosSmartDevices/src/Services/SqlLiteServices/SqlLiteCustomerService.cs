/*
 * Reads and writes Customer rows in the local SQLite database, where one table holds both
 * customers and suppliers, told apart by the IsSupplier flag. GUID lookups all go through one
 * GetCustomer overload, which builds a SQL string with an optional supplier condition. The name,
 * email, phone, area and address helpers call it and return an empty string when no row matches.
 * Bulk and single writes open a transaction on the shared Connection, set IsSupplier, insert, and
 * roll back on any exception. Display addresses are built by joining area, street, address and
 * notes into one line.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PosSmartDevices.Common;
using PosSmartDevices.Data;
using PosSmartDevices.Extenstions;
using PosSmartDevices.Models;
using System.Threading.Tasks;

[assembly: Xamarin.Forms.Dependency(typeof(PosSmartDevices.Services.SqlLiteServices.SqlLiteCustomerService))]
namespace PosSmartDevices.Services.SqlLiteServices
{
	/// <summary>
	/// Registered through the Xamarin.Forms Dependency attribute above, so DependencyService can
	/// resolve it.
	/// </summary>
	public class SqlLiteCustomerService : SqlLiteDataService<Customer>
    {
        #region Get

        /// <summary>
        /// Returns only rows that are not suppliers. With withNameSort, right-to-left
        /// configurations sort by CustomerName and the others by LatinName; without it rows come in
        /// table order. The query runs synchronously and Task.FromResult only wraps the result.
        /// </summary>
        public async Task<List<Customer>> GetLocalCustomersAsync(bool withNameSort = false)
        {
            if (!withNameSort)
                return await Task.FromResult(Connection.Table<Customer>().Where(c => !c.IsSupplier).ToList());

            if (Configuration.IsRtl())
                return await Task.FromResult(Connection.Table<Customer>().Where(c => !c.IsSupplier)
                    .OrderBy(c => c.CustomerName).ToList());

            return await Task.FromResult(Connection.Table<Customer>().Where(c => !c.IsSupplier).OrderBy(c => c.LatinName).ToList());
        }

        /// <summary>
        /// Passes includeSupplierFilter = true with isSupplier left false, so this overload finds
        /// customers only. GetCustomerName, the email, phone, area and address helpers, and IsExist
        /// all depend on this.
        /// </summary>
        public Customer GetCustomer(Guid? customerGuid)
        {
            return GetCustomer(customerGuid, true);
        }

        /// <summary>
        /// A null or empty GUID returns null without a query. Without includeSupplierFilter, any
        /// row with the GUID matches. Only the first matching row is returned.
        /// </summary>
        public Customer GetCustomer(Guid? cuGuid, bool includeSupplierFilter = false, bool isSupplier = false)
        {
            if (cuGuid.IsNullOrEmpty()) { return null; }
            List<Customer> customerList = null;
            Customer returnedItem = null;

            string query;
            string whereQuery = string.Empty;
            string isSupplierWhereQuery = string.Empty;
            try
            {
                if(includeSupplierFilter)
                    isSupplierWhereQuery = string.Format(" AND cu.IsSupplier = {0}", isSupplier ? 1 : 0);
                whereQuery = string.Format(" cu.GUID= '{0}' {1} ", cuGuid, isSupplierWhereQuery);
                query = string.Format("select cu.* from  Customer as  cu where {0}  ", whereQuery);
                customerList = Connection.Query<Customer>(query).ToList();

                if (customerList != null && customerList.Count > 0)
                    returnedItem = customerList[0];
            }
            catch (Exception exp)
            {
                throw exp;
            }
            return returnedItem;
        }

        /// <summary>
        /// The left join keeps the customer even when its TaxCode has no GCCTaxCode row, and
        /// TaxCodeCode is then null. No supplier filter applies here.
        /// </summary>
        public Customer GetCustomerWithTaxCode(Guid customerGuid)
        {
            Customer returnedItem = null;
            string query = null;
            try
            {
                query = string.Format("select c.* , gcctc.Code AS TaxCodeCode from Customer as c left join GCCTaxCode as gcctc on (gcctc.TaxCode = c.TaxCode) where c.GUID = '{0}' ", customerGuid);
                var customerList = Connection.Query<Customer>(query).ToList();

                if (customerList != null && customerList.Count > 0)
                    returnedItem = customerList[0];
            }
            catch (Exception exp)
            {
                throw exp;
            }
            return returnedItem;
        }

        public Customer GetSupplier(Guid? customerGuid)
        {
            return GetCustomer(customerGuid, true, true);
        }
        #endregion
        #region Post

        /// <summary>
        /// Every item is forced to IsSupplier = false before the insert, so the whole list is
        /// stored as customers. Exceptions are not rethrown; after rollback the caller gets only
        /// the flag, which is false if AddAll itself threw.
        /// </summary>
        public async Task<bool> AddAllCustomers(List<Customer> customers)
        {
            var allInserted = false;
            try
            {
                Connection.BeginTransaction();
                foreach (var customer in customers)
                    customer.IsSupplier = false;

                allInserted = await AddAll(customers);
                Connection.Commit();
            }
            catch (Exception)
            {
                Connection.Rollback();
            }
            return allInserted;
        }

        /// <summary>
        /// The replace is a delete followed by an insert inside one transaction, so a failed insert
        /// also rolls back the delete. The existence check uses the customer-only lookup.
        /// </summary>
        public void AddOrUpdateCustomer(Customer customer)
        {
            try
            {
                Connection.BeginTransaction();
                customer.IsSupplier = false;

                if (IsExist(customer))
                    DeleteCustomer(customer);
                Connection.Insert(customer);
                Connection.Commit();
            }
            catch (Exception)
            {
                Connection.Rollback();
            }
        }
        #endregion
        #region Delete

        /// <summary>
        /// Deletes by GUID whatever the IsSupplier value is. When called from AddOrUpdateCustomer,
        /// it runs inside that method's transaction.
        /// </summary>
        public void DeleteCustomer(Customer customer)
        {
            string deleteQuery = string.Format("DELETE FROM Customer WHERE GUID = '{0}'", customer.GUID);
            Connection.Execute(deleteQuery);
        }
        #endregion

        #region [Suppliers]
        /// <summary>
        /// Mirrors AddAllCustomers, but stamps every item as a supplier before the insert.
        /// </summary>
        public async Task<bool> AddAllSuppliers(List<Customer> suppliers)
        {
            var allInserted = false;
            try
            {
                Connection.BeginTransaction();
                foreach (var supplier in suppliers)
                    supplier.IsSupplier = true;

                allInserted = await AddAll(suppliers);
                Connection.Commit();
            }
            catch (Exception)
            {
                Connection.Rollback();
            }
            return allInserted;
        }
        #endregion

        public string GetCustomerName(Guid? customerGuid)
        {
            if (customerGuid.IsNullOrEmpty()) { return string.Empty; }
            var customer = GetCustomer(customerGuid);
            // The display text comes from Customer.ToString.
            if (customer != null) { return customer.ToString(); }
            else { return string.Empty; }
        }

        public string GetCustomerEmail(Guid? customerGuid)
        {
            if (!customerGuid.HasValue || customerGuid == Guid.Empty) { return string.Empty; }
            var customer = GetCustomer(customerGuid);
            if (customer == null) { return string.Empty; }
            else { return customer.NSEMail1; }
        }

        public string GetCustomerPhone(Guid? customerGuid)
        {
            if (!customerGuid.HasValue || customerGuid == Guid.Empty) { return string.Empty; }
            var customer = GetCustomer(customerGuid);
            if (customer == null) { return string.Empty; }
            else { return !string.IsNullOrEmpty(customer.NSMobile1) ? customer.NSMobile1.ToLocalizedString() ?? "" : string.Empty; }
        }

        public string GetCustomerArea(Guid? customerGuid)
        {
            if (!customerGuid.HasValue) { return string.Empty; }
            var customer = GetCustomer(customerGuid);
            if (customer == null) { return string.Empty; }
            else { return customer.Area; }
        }

        public string GetCustomerAddress(Guid? customerGuid)
        {
            if (!customerGuid.HasValue) { return string.Empty; }
            var customer = GetCustomer(customerGuid);
            if (customer == null) { return string.Empty; }
            else { return GetCustomerAddress(customer); }
        }

        /// <summary>
        /// On the returned instance, the stored Address is replaced by the combined display string;
        /// nothing is written back to the database.
        /// </summary>
        public Customer GetCustomerWithAddress(Guid? cutomerGuid)
        {
            Customer customer = GetCustomer(cutomerGuid);
            if (customer != null)
            {
                customer.Address = GetCustomerAddress(customer);
            }
            return customer;
        }

        /// <summary>
        /// Each part carries its own separator: ", " when the field just before it is non-empty,
        /// otherwise a space. The parts are then joined with spaces and trimmed. For example, Area
        /// "North", Street "Main", empty Address and Notes "Gate 2" give "North", ", Main", "" and
        /// " Gate 2", which becomes "North , Main   Gate 2".
        /// </summary>
        string GetCustomerAddress(Customer customer)
        {
            var phone = !string.IsNullOrEmpty(customer.NSMobile1) ? customer.NSMobile1.ToLocalizedString() ?? "" : string.Empty;
            var area = !string.IsNullOrEmpty(customer.Area) ? customer.Area ?? "" : string.Empty;
            var street = string.IsNullOrEmpty(customer.Street) ? string.Empty : string.IsNullOrEmpty(customer.Area) ? " " + customer.Street : ", " + customer.Street;
            // Newlines are removed from the stored address so the result stays on one line.
            var address = string.IsNullOrEmpty(customer.Address) ? string.Empty : string.IsNullOrEmpty(customer.Street) ? " " + customer.Address.Replace(Environment.NewLine, string.Empty) : ", " + customer.Address.Replace(Environment.NewLine, string.Empty);
            var notes = string.IsNullOrEmpty(customer.Notes) ? string.Empty : string.IsNullOrEmpty(customer.Address) ? " " + customer.Notes : ", " + customer.Notes;

            var resultAddress = area + " " + street + " " + address + " " + notes;
            return resultAddress.Trim();
        }

        /// <summary>
        /// Existence means a full lookup through the customer-only GetCustomer, so a row flagged as
        /// a supplier counts as absent.
        /// </summary>
        public bool IsExist(Customer customer)
        {
            var foundCustomer = GetCustomer(customer.GUID);
            var isExist = false;
            if (foundCustomer != null)
                isExist = true;
            return isExist;
        }
    }
}

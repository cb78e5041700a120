/*
 * Reads Salesman rows synchronously from the shared connection: the whole table, one row by GUID,
 * that row's text, or whether any row exists. The async variant wraps the same synchronous read in
 * a completed task, so the work still runs on the calling thread.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using PosSmartDevices.Data;
using PosSmartDevices.Extenstions;
using PosSmartDevices.Models;

[assembly: Xamarin.Forms.Dependency(typeof(PosSmartDevices.Services.SqlLiteServices.SqlLiteSalesmanService))]
namespace PosSmartDevices.Services.SqlLiteServices
{
    public class SqlLiteSalesmanService : SqlLiteDataService<Salesman>
    {
        public List<Salesman> GetPOSSalesmen()
        {
            return Connection.Table<Salesman>().ToList();
        }

        /// <summary>
        /// Compares the nullable GUID with each row's GUID. A GUID that matches no row gives null.
        /// </summary>
        public Salesman GetSalesman(Guid? salesmanGuid)
        {
            return Connection.Table<Salesman>().FirstOrDefault(s => s.GUID == salesmanGuid);
        }

        public string GetSalesmanName(Guid? salesmanGuid)
        {
            // A null or empty GUID gives an empty string; a GUID with no stored salesman also
            // gives an empty string.
            return salesmanGuid.IsNullOrEmpty() ? "" : GetSalesman(salesmanGuid)?.ToString() ?? "";
        }

        public async Task<List<Salesman>> GetLocalSalesmenAsync()
        {
            return await Task.FromResult(Connection.Table<Salesman>().ToList());
        }

        /// <summary>
        /// Any() stops at the first row, so it answers without loading the table.
        /// </summary>
        public bool StationHasSalesmen()
        {
            return Connection.Table<Salesman>().Any();
        }
    }
}

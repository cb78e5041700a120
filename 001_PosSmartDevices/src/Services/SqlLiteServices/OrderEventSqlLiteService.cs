/*
 * Serves the OrderEvent table from a lazy cache: the first GetOrderEvents call loads every row,
 * later calls return the same list, and Initialize clears it so the next call reloads.
 */
using System.Collections.Generic;
using System.Linq;
using PosSmartDevices.Data;
using PosSmartDevices.Models.Orders;
[assembly: Xamarin.Forms.Dependency(typeof(PosSmartDevices.Services.SqlLiteServices.OrderEventSqlLiteService))]
namespace PosSmartDevices.Services.SqlLiteServices
{
    public class OrderEventSqlLiteService : SqlLiteDataService<OrderEvent>
    {
        private IList<OrderEvent> _localOrderEventList;
        public override void Initialize()
        {
            _localOrderEventList = null;
        }

        public IList<OrderEvent> GetOrderEvents()
        {
             return _localOrderEventList ?? (_localOrderEventList = Connection.Table<OrderEvent>().ToList());
        }

    }
}

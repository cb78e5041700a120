/*
 * Reads Options rows through a lazy cache that Initialize clears, and reads or writes
 * OrdersOptions directly. AddOrdersOptions reports true only when the insert affects exactly one
 * row, and GetOrdersOptions returns the first row or null.
 */
using PosSmartDevices.Data;
using PosSmartDevices.Models;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;


[assembly: Xamarin.Forms.Dependency(typeof(PosSmartDevices.Services.SqlLiteServices.SqliteOptionsService))]
namespace PosSmartDevices.Services.SqlLiteServices
{
    public class SqliteOptionsService : SqlLiteDataService<Options>
    {
        private IList<Options> _options;
        public override void Initialize()
        {
            _options = null;
        }

        public IList<Options> GetRelatedOptions()
        {
            return _options ?? (_options = Connection.Table<Options>().ToList());
        }

        public async  Task<bool> AddOrdersOptions(OrdersOptions option)
        {
           return await AsyncConnection.InsertAsync(option) ==1;
        }

        public OrdersOptions GetOrdersOptions()
        {
            return Connection.Table<OrdersOptions>().FirstOrDefault();
        }

    }
}

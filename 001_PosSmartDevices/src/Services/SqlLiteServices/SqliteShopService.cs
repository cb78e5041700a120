/*
 * Reads the single stored shop record, and saves or lists the shops associated with orders, in
 * local SQLite tables.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using PosSmartDevices.Data;
using PosSmartDevices.Extenstions;
using PosSmartDevices.Models.ShopModels;

[assembly: Xamarin.Forms.Dependency(typeof(PosSmartDevices.Services.SqlLiteServices.SqliteShopService))]
namespace PosSmartDevices.Services.SqlLiteServices
{
    /// <summary>
    /// SqliteShopService class
    /// </summary>
    public class SqliteShopService : SqlLiteDataService<ShopInfo>
    {
        /// <summary>
        /// GetShopInfo
        /// </summary>
        /// <returns>ShopInfo</returns>
        public ShopInfo GetShopInfo()
        {
            // Only the first row is used; with an empty table the result is null.
            return Connection.Table<ShopInfo>().FirstOrDefault();

        }

        /// <summary>
        /// AddAllOrderAssociatedShops
        /// </summary>
        /// <param name="orderAssociatedShops">OrderAssociatedShop</param>
        /// <returns>If Added => true</returns>
        public async Task<bool> AddAllOrderAssociatedShops(List<OrderAssociatedShop> orderAssociatedShops)
        {
            var result = false;
            try
            {
                Connection.BeginTransaction();
                // Insert-or-replace overwrites any stored row with the same primary key, so
                // repeating the call with the same shops does not duplicate them.
                var rowsAffected = await AsyncConnection.InsertOrReplaceAllAsync(orderAssociatedShops, true);
                Connection.Commit();
                // True only when at least one row was written; an empty list gives false, and so
                // does an exception, which also rolls back.
                result = rowsAffected != 0;
            }
            catch (Exception)
            {
                Connection.Rollback();
            }
            return result;
        }


        /// <summary>
        /// GetOrderAssociatedShops
        /// </summary>
        /// <returns>List of OrderAssociatedShop</returns>
        public List<OrderAssociatedShop> GetOrderAssociatedShops()
        {
            return Connection.Table<OrderAssociatedShop>().ToList();
        }
    }
}

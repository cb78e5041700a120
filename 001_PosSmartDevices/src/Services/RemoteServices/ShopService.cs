/*
 * Reads shop data for the POS: the shop linked to a station, the shops associated with a shop for
 * orders, and that shop's delivery areas. Each method sends one GET through a new ApiClient and
 * returns null on any exception, so a null result can come from a failed request.
 */
using PosSmartDevices.Models.ShopModels;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using RestClient.Client;

[assembly: Xamarin.Forms.Dependency(typeof(PosSmartDevices.Services.RemoteServices.ShopService))]
namespace PosSmartDevices.Services.RemoteServices
{
    public class ShopService
    {
        public async Task<ShopInfo> GetShopInfo(Guid stationGUID)
        {
            try
            {
                // The client is created inside the try, so an error while creating it also ends in
                // null.
                var restClient = new ApiClient<Guid,ShopInfo>();
                var controller = $"api/Shop/GetShopInfo?stationGUID={stationGUID}";
                var shop = await restClient.GetAsync(controller, true, false);
                return shop;
            }
            catch (Exception ex)
            {
                return null;
            }
        }

        public async Task<List<OrderAssociatedShop>> GetOrderAssociatedShops(Guid shopGUID)
        {
            try
            {
                var restClient = new ApiClient<Guid, List<OrderAssociatedShop>>();
                var controller = $"api/Shop/GetOrderAssociatedShops?shopGUID={shopGUID}";
                var shop = await restClient.GetAsync(controller, true, false);
                return shop;
            }
            catch (Exception ex)
            {
                return null;
            }
        }
        public async Task<List<ShopRelatedDeliveryArea>> GetShopRelatedDeliveryAreas(Guid shopGUID)
        {
            try
            {
                var restClient = new ApiClient<Guid, List<ShopRelatedDeliveryArea>>();
                var controller = $"api/Shop/GetShopRelatedDeliveryAreas?shopGUID={shopGUID}";
                // This call passes true as the last GetAsync flag, while GetShopInfo and
                // GetOrderAssociatedShops pass false.
                var shop = await restClient.GetAsync(controller, true, true);
                return shop;
            }
            catch (Exception ex)
            {
                return null;
            }
        }
    }
}

/*
 * Stores and reads order events on the server and asks it to change an order's state. The single
 * and batched saves post the event data via SaveAsync and return the server's bool reply. The
 * reads fetch one event by order and event type, all events of an order, or the next event number.
 * Only GetOrderEvent swallows failures, returning null, while the other methods let exceptions
 * reach the caller.
 */
using PosSmartDevices.Data;
using PosSmartDevices.Enum;
using PosSmartDevices.Models.Orders;
using PosSmartDevices.PageModels.OrdersViewModels;
using RestClient.Client;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

[assembly: Xamarin.Forms.Dependency(typeof(PosSmartDevices.Services.RemoteServices.OrderEventService))]
namespace PosSmartDevices.Services.RemoteServices
{
    public class OrderEventService : DataService<OrderEvent>
    {
        public async Task<bool> SaveOrderEvent(OrderEvent orderEvent)
        {
            var restClient = new ApiClient<OrderEvent, bool>();
            var result = await restClient.SaveAsync(orderEvent, "api/OrderEvent/SaveOrderEvent", true, false);
            return result;
        }

        public async Task<bool> SaveOrderEvents(List<OrderEvent> orderEvents)
        {
            // The whole list is posted as one SaveAsync body, not through SaveAllAsync.
            var restClient = new ApiClient<List<OrderEvent>, bool>();
            var result = await restClient.SaveAsync(orderEvents, "api/OrderEvent/SaveOrderEvents", true, false);
            return result;
        }

        public async Task<OrderEvent> GetOrderEvent(Guid orderGuid, OrderEventType eventType)
        { 
            OrderEvent OrderEvent = null;
            try
            {
                var restClient = new ApiClient<Guid, OrderEvent>();
                // The eventType enum is formatted by its member name when the value is defined, so
                // the query carries that name rather than a number.
                var uri = string.Format("api/OrderEvent/GetOrderEvent/?orderGuid={0}&eventType={1}", orderGuid, eventType);
                OrderEvent = await restClient.GetAsync(uri, true, true);
            }
            catch (Exception)
            {

            }
            return OrderEvent;
           
        }

        public async Task<List<OrderEvent>> GetOrderEvents(Guid OrderGuid)
        {
           
                var restClient = new ApiClient<Guid, OrderEvent>();
                return await restClient.GetAllAsync("api/OrderEvent/GetOrderEvents/?OrderGuid=" + OrderGuid, true, true);
           
        }

        public async Task<int> GetNextOrderEventNumber(Guid OrderGuid)
        {

            var restClient = new ApiClient<Guid, int>();
            return await restClient.GetAsync("api/OrderEvent/GetNextOrderEventNumber/?OrderGuid=" + OrderGuid, true, false);

        }


        /// <summary>
        /// Posts the parameters object and returns the server's OrderChangeStateResult unchanged.
        /// </summary>
        public async Task<OrderChangeStateResult> ChangeState(OrderChangeStateParameters Params)
        {
            var restClient = new ApiClient<OrderChangeStateParameters, OrderChangeStateResult>();
            return await restClient.SaveAsync(Params, "api/OrderEvent/ChangeState", true, false);
        }
    }
}

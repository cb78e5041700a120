/*
 * Retrieves POS option sets from api/POSOptions for a station. The general option list comes
 * through the inherited RestClient. The returned-sales options and order options each use a
 * dedicated typed ApiClient. Each call is a single GET keyed by a Guid, and no state is kept
 * between calls.
 */
[assembly: Xamarin.Forms.Dependency(typeof(PosSmartDevices.Services.RemoteServices.OptionsService))]
namespace PosSmartDevices.Services.RemoteServices
{
    #region                                   --- USING ---

    using Acr.UserDialogs;
    using Common;
    using Data;
    using Models;
    using RestClient.Client;
    using System;
    using System.Collections.Generic;
    using System.Threading.Tasks;

    #endregion

    public class OptionsService : DataService<Options>
    {
        public async Task<List<Options>> GetOptions(Guid posGuid)
        {
           
            return await RestClient.GetAllAsync("api/POSOptions/GetAllPOSOptions/?id=" + posGuid, true, false);
        }

        public async Task<ReturenedSalesOptions> GetPosReturnedSalesOptions(Guid posCardGuid)
        {
            // The variable is assigned only inside the try block and any failure is rethrown, so
            // the return below is reached only after a successful call.
            ReturenedSalesOptions _PosReturnedSalesOptions;
            var restClient = new ApiClient<Guid, ReturenedSalesOptions>();
            try
            {
                var uri = string.Format("api/POSOptions/GetReturnedSalesOptions/?posGuid={0}", posCardGuid);
                _PosReturnedSalesOptions = await restClient.GetAsync(uri, true, false);
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return _PosReturnedSalesOptions;
        }

        /// <summary>
        /// Follows the same pattern as GetPosReturnedSalesOptions, passing posGuid and
        /// deserializing the reply as OrdersOptions.
        /// </summary>
        public async Task<OrdersOptions> GetOrdersOptions(Guid posGuid)
        {
            var restClient = new ApiClient<Guid, OrdersOptions>();
            OrdersOptions OrdersOptions;
            try
            {
                var uri = string.Format("api/POSOptions/GetOrdersOptions/?posGuid={0}", posGuid);
                OrdersOptions = await restClient.GetAsync(uri, true, false);
            }
            catch (Exception e)
            {
                throw e;
            }

            return OrdersOptions;

        }

    }
}

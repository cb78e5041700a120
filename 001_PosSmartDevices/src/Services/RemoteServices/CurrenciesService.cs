/*
 * Fetches the currencies related to a POS through the inherited DataService<CurrencyItem> client,
 * returning the server's list unchanged.
 */
using PosSmartDevices.Data;
using PosSmartDevices.Models;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

[assembly: Xamarin.Forms.Dependency(typeof(PosSmartDevices.Services.RemoteServices.CurrenciesService))]
namespace PosSmartDevices.Services.RemoteServices
{
    public class CurrenciesService : DataService<CurrencyItem>
    {
        public async Task<List<CurrencyItem>> GetRelatedCurrencies(Guid posGuid)
        {
            // No try block, so network or parse errors reach the caller.
            return await this.RestClient.GetAllAsync($@"api/Currencies/GetRelatedCurrencies/?posGuid={posGuid}", true, false);
        }
    }
}

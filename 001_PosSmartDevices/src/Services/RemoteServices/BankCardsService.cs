/*
 * Fetches the bank cards linked to a POS through the inherited DataService<BankCard> client, which
 * returns BankCard objects directly.
 */
using PosSmartDevices.Data;
using PosSmartDevices.Models;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

[assembly: Xamarin.Forms.Dependency(typeof(PosSmartDevices.Services.RemoteServices.BankCardsService))]
namespace PosSmartDevices.Services.RemoteServices
{
    public class BankCardsService : DataService<BankCard>
    {
        public async Task<List<BankCard>> GetRelatedBankCards(Guid posGuid)
        {
            // The posGuid is passed as a query parameter after a trailing slash on the route.
            return await this.RestClient.GetAllAsync($@"api/BankCards/GetRelatedBankCards/?posGuid={posGuid}", true, false);
        }
    }
}

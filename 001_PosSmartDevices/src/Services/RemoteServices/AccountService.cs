/*
 * Fetches account lists, and one account, for a POS or station from the server's api/Accounts
 * endpoints. Each method puts its GUIDs into the query string in the default hyphenated form and
 * awaits a fresh ApiClient instead of the client inherited from DataService<Account>. Because of
 * that, results come back as AccountViewModel rather than Account.
 */
using PosSmartDevices.Data;
using PosSmartDevices.Models;
using PosSmartDevices.PageModels;
using RestClient.Client;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

[assembly: Xamarin.Forms.Dependency(typeof(PosSmartDevices.Services.RemoteServices.AccountService))]
namespace PosSmartDevices.Services.RemoteServices
{
    /// <summary>
    /// The assembly-level Xamarin.Forms Dependency attribute registers this class, so
    /// DependencyService can resolve it.
    /// </summary>
    public class AccountService : DataService<Account>
    {
        public async Task<List<AccountViewModel>> GetPosChildrenAccounts(Guid parentAccount)
        {
            return await new ApiClient<AccountViewModel, AccountViewModel>().GetAllAsync($@"api/Accounts/GetPosChildrenAccounts?parentAccount={parentAccount}", true, false);
        }
        public async Task<List<AccountViewModel>> GetPosCreditOrDebitAccountsChildren(Guid parentAccount,Guid stationGuid)
        {
            // Both GUIDs go into one query string joined by &, so a call needs the account parent
            // and the station together.
            return await new ApiClient<AccountViewModel, AccountViewModel>().GetAllAsync($@"api/Accounts/GetPosCreditOrDebitAccountsChildren?parentAccount={parentAccount}&stationGuid={stationGuid}", true, false);
        }
        public async Task<List<AccountViewModel>> GetPosAccounts(Guid posGuid)
        {
            return await new ApiClient<AccountViewModel, AccountViewModel>().GetAllAsync($@"api/Accounts/GetPosAccounts?posGuid={posGuid}", true, false);
        }
        public async Task<List<AccountViewModel>> GetCurrencyAccounts(Guid posGuid)
        {
            // Only the second type argument, AccountViewModel, shapes the result list; the Guid
            // first argument differs from the sibling calls but is not used to build the URI.
            return await new ApiClient<Guid, AccountViewModel>().GetAllAsync($@"api/Accounts/GetCurrencyAccounts?posGuid={posGuid}", true, false);
        }
        public async Task<AccountViewModel> GetCloseShiftDifferencesAccount(Guid stationGUID)
        {
            try
            {
                var restClient = new ApiClient<Guid, AccountViewModel>();
                string uri = $"api/Accounts/GetCloseShiftDifferencesAccount?stationGUID={stationGUID}";
                return await restClient.GetAsync(uri, true, false);
            }
            catch (Exception ex)
            {
                // Any exception becomes null, so a caller sees the same null whether the server
                // had no such account or the call failed.
                return null;
            }
        }
    }
}

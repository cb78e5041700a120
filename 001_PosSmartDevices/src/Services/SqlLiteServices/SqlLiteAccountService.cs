/*
 * Looks up rows of the local SQLite AccountViewModel table, either the children of a parent
 * account or a single account's name, code or main-account flag, and inserts account rows. The
 * assembly attribute registers the service with Xamarin.Forms DependencyService. Reads use
 * Connection directly, while inserts take the shared Locker first and report failure as false
 * instead of throwing.
 */
[assembly: Xamarin.Forms.Dependency(typeof(PosSmartDevices.Services.SqlLiteServices.SqlLiteAccountService))]
namespace PosSmartDevices.Services.SqlLiteServices
{
    using Common;
    using Data;
    using Models;
    using PageModels;
    using SQLite;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;

    public class SqlLiteAccountService : SqlLiteDataService<Account>
    {
        /// <summary>
        /// The query runs synchronously and its result is wrapped in a completed task. The parent
        /// GUID is bound in its string form.
        /// </summary>
        public async Task<List<AccountViewModel>> GetChildrenAccounts(Guid parentAccount) =>
            await Task.FromResult(Connection.Query<AccountViewModel>("select * from AccountViewModel where ParentGuid = ?", parentAccount.ToString()).ToList());

        /// <summary>
        /// Grouping by AccountGuid returns each child account once, even when it appears in several
        /// rows, one per customer. CustomerGuid is forced to NULL, and the other customer columns
        /// come from one row of each group, which SQLite does not choose predictably.
        /// </summary>
        public async Task<List<AccountViewModel>> GetActualChildrenAccounts(Guid parentAccount) =>
        await Task.FromResult(Connection.Query<AccountViewModel>("select AccountGuid, Null as CustomerGuid, ParentGuid, AccountName, AccountLatinName, CustomerNumber, CustomerName, CustomerLatinName, Email,Phone1,Phone2  FROM AccountViewModel where ParentGuid = ? Group by AccountGuid ", parentAccount.ToString()).ToList());

        public string GetAccountName(Guid accountGuid)
        {
            AccountViewModel account = Connection.Table<AccountViewModel>().FirstOrDefault(s => s.AccountGuid == accountGuid);
            // In an RTL configuration this returns AccountName. Otherwise it returns
            // AccountLatinName, falling back to AccountName when the Latin name is blank. An
            // unknown GUID gives an empty string.
            if (account != null)
                return (Configuration.IsRtl() ? account.AccountName : (string.IsNullOrWhiteSpace(account.AccountLatinName) ? account.AccountName : account.AccountLatinName));
            return string.Empty;
        }
        public string GetAccountName(Guid accountGuid, bool IsLatin)
        {
            AccountViewModel account = Connection.Table<AccountViewModel>().FirstOrDefault(s => s.AccountGuid == accountGuid);
            if (account != null)
                return (IsLatin ? (string.IsNullOrWhiteSpace(account.AccountLatinName) ? account.AccountName : account.AccountLatinName) : account.AccountName);
            return string.Empty;
        }
        public string GetAccountCode(Guid accountGuid)
        {
            AccountViewModel account = Connection.Table<AccountViewModel>().FirstOrDefault(s => s.AccountGuid == accountGuid);
            if (account != null)
                return account.AccountCode;
            return string.Empty;
        }

        /// <summary>
        /// Returns true only when the insert raises no exception.
        /// </summary>
        public async Task<bool> AddAll(IList<AccountViewModel> entities)
        {
            bool result = false;

            var rowsAffected = 0;
            try
            {
                using (await Locker.LockAsync())
                {
                    // Passing true runs all the inserts in one transaction, so a failing row rolls
                    // back the whole batch.
                    rowsAffected = Connection.InsertAll(entities, true);
                }
                result = true;
            }
            catch (Exception)
            {
            }

            return result;
        }
        public async Task<bool> Add(AccountViewModel entity)
        {
            bool result = false;

            int rowsAffected = 0;
            try
            {
                using (await Locker.LockAsync())
                {
                    rowsAffected = Connection.Insert(entity);
                }
                result = true;
            }
            catch (Exception)
            {
            }

            return result;
        }

        public bool IsMainAccountAsync(Guid accountGuid)
        {
            AccountViewModel account = Connection.Table<AccountViewModel>().FirstOrDefault(s => s.AccountGuid == accountGuid);
            // An account is a main account when NSons is non-zero. An unknown GUID returns false.
            if (account != null && account.NSons.Value != 0)
            {
                return true;
            }
            return false;
        }
    }
}

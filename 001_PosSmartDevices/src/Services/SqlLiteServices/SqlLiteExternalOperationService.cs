/*
 * Stores ExternalOperationModel rows in SQLite for the current shift and caches that shift's
 * non-canceled operations in _externalOperations. SaveExternalOperation first calls
 * SaveExternalOperationLocally. That method stamps the shift and time, chooses insert or update,
 * and numbers new rows. When the POS card is in mix mode, the operation is then also passed to
 * SqlLiteMixModeService. Finally, the cache is patched in place rather than reloaded.
 * GetExternalOperations loads the cache lazily, Initialize and DeleteAllExternalOperations drop
 * it, and DeleteCloseShiftGeneratedExternalOperations trims it. Most calls read CurrentShift or
 * CurrentPosCard from the InMemoryDataRepository singleton, so those must be set first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SQLite;
using Xamarin.Forms;
using PosSmartDevices.Data;
using PosSmartDevices.Enum;
using PosSmartDevices.Extenstions;
using PosSmartDevices.Models;

[assembly: Xamarin.Forms.Dependency(typeof(PosSmartDevices.Services.SqlLiteServices.SqlLiteExternalOperationService))]
namespace PosSmartDevices.Services.SqlLiteServices
{
	public class SqlLiteExternalOperationService : SqlLiteDataService<ExternalOperationModel>
    {
        /// <summary>
        /// Null means not loaded yet. The entries are the same instances handed to callers, so
        /// in-place edits here are visible to them.
        /// </summary>
        List<ExternalOperationModel> _externalOperations;
        /// <summary>
        /// Dropping the cache makes the next GetExternalOperations read from the database.
        /// </summary>
        public override void Initialize()
        {
            _externalOperations = null;
        }

        /// <summary>
        /// Bulk insert through the base AddAll. It stamps no shift, date or number and does not
        /// touch the cache.
        /// </summary>
        public async void SaveExternalOperations(List<ExternalOperationModel> externalOperations)
        {
            await AddAll(externalOperations);
        }

        /// <summary>
        /// There are three cases. A row not found, not an edit and not canceled gets a GUID if it
        /// has none, gets the next number, and is inserted. A row not found that is an edit or
        /// canceled is inserted as given, keeping its Number. A found row is updated. The result is
        /// true only when exactly one row was affected.
        /// </summary>
        private async Task<bool> SaveExternalOperationLocally(ExternalOperationModel externalOperation)
        {
            int resultCode = 0;

            // Set external operation shift.
            externalOperation.ShiftGUID = InMemoryDataRepository.GetInMemoryDataRepository().CurrentShift.GUID;

            // Set external operation date.
            externalOperation.Date = DateTime.Now;

            // Get the found operation to know if it's inserting or updating.
            var foundOperation = await AsyncConnection.FindAsync<ExternalOperationModel>(externalOperation.GUID);

            if (foundOperation == null && !externalOperation.IsEdit && externalOperation.State != (int)ExternalOperationState.Canceled) // Insert new external operation.
            {
                if (externalOperation.GUID.IsNullOrEmpty())
                    externalOperation.GUID = Guid.NewGuid();

				// The number is assigned before the insert so the stored row carries it.
				externalOperation.Number = await GetNextNewExternalOperatioNumber();
				resultCode = await AsyncConnection.InsertAsync(externalOperation);
            }
            else if (foundOperation == null && (externalOperation.IsEdit || externalOperation.State == (int)ExternalOperationState.Canceled)) // Insert new external operation.
            {
                resultCode = await AsyncConnection.InsertAsync(externalOperation);
            }
            else // Update existing external operation.
            {
                resultCode = await AsyncConnection.UpdateAsync(externalOperation);
            }

            return (resultCode == 1) ? true : false;
        }

        public async Task<bool> SaveExternalOperation(ExternalOperationModel externalOperation)
        {
            // If the local write did not affect exactly one row, the method stops there: no
            // mix-mode call and no cache change.
            if (!await SaveExternalOperationLocally(externalOperation))
                return false;

            if (InMemoryDataRepository.GetInMemoryDataRepository().CurrentPosCard.IsMixMode)
            {
                var mixModeService = DependencyService.Get<SqlLiteMixModeService>();
                await mixModeService.AddOrUpdateMixModeInfo(externalOperation);
            }

            // Refresh local external operations
            if (_externalOperations != null)
            {
                if (externalOperation.State == (int)ExternalOperationState.Canceled)
                {
                    // The Guid.Empty check keeps an operation without a GUID from matching cached
                    // entries.
                    var foundExternalOperation = _externalOperations.FirstOrDefault(e => e.GUID == externalOperation.GUID && externalOperation.GUID != Guid.Empty);
                    if (foundExternalOperation != null)
                        _externalOperations.Remove(foundExternalOperation);

                    // Important: return here to exclude deleted external operations.
                    return true;
                }

                // Only the fields listed below are copied onto the cached instance. Others, such
                // as Number, Date and ShiftGUID, keep their cached values until a reload.
                var editedExternalOperation = _externalOperations.FirstOrDefault(e => e.GUID == externalOperation.GUID);
                if (editedExternalOperation != null)
                {
                    editedExternalOperation.IsDebit = externalOperation.IsDebit;
                    editedExternalOperation.IsPayment = externalOperation.IsPayment;
                    editedExternalOperation.WasItPayment = externalOperation.WasItPayment;
                    editedExternalOperation.CreditAccountGUID = externalOperation.CreditAccountGUID;
                    editedExternalOperation.DebitAccountGUID = externalOperation.DebitAccountGUID;
                    editedExternalOperation.CustomerGUID = externalOperation.CustomerGUID;
                    editedExternalOperation.CurrencyGUID = externalOperation.CurrencyGUID;
                    editedExternalOperation.CurrencyValue = externalOperation.CurrencyValue;
                    editedExternalOperation.Amount = externalOperation.Amount;
                    editedExternalOperation.Note = externalOperation.Note;
                    editedExternalOperation.State = externalOperation.State;
                    editedExternalOperation.Type = externalOperation.Type;
                    editedExternalOperation.GenerateState = externalOperation.GenerateState;
                    editedExternalOperation.AccountNameText = externalOperation.AccountNameText;
					editedExternalOperation.CreditAccountName = externalOperation.CreditAccountName;
					editedExternalOperation.DebitAccountName = externalOperation.DebitAccountName;
				}
                else if (externalOperation.State == (int)ExternalOperationState.Added) // Add new external operation to the local list.
                {
                    var newExternalOperation = _externalOperations.FirstOrDefault(e => e.GUID == externalOperation.GUID && externalOperation.GUID != Guid.Empty);
                    if (newExternalOperation == null)
                        _externalOperations.Add(externalOperation);
                }
            }

            return true;
        }

        public async Task<bool> DeleteIfExist(Guid operationGuid)
        {
            Guid shiftGuid = InMemoryDataRepository.GetInMemoryDataRepository().CurrentShift.GUID;
            var foundOperation = AsyncConnection.Table<ExternalOperationModel>().Where(e => e.ShiftGUID == shiftGuid && e.GUID == operationGuid);
            if (foundOperation != null)
                return await DeleteExternalOperation(operationGuid);

            return true;
        }

        /// <summary>
        /// Deletes the row directly in the database without touching the cache, so a loaded list
        /// keeps the entry until a reload or Initialize. Returns false if the delete throws.
        /// </summary>
        public async Task<bool> DeleteExternalOperation(Guid operationGuid)
        {
            try
            {
                string deleteExternalOperationQuery = string.Format("DELETE FROM ExternalOperation WHERE Guid ='{0}'", operationGuid);
                Connection.Execute(deleteExternalOperationQuery);
            }
            catch (Exception)
            {
                return await Task.FromResult(false);
            }
            return await Task.FromResult(true);
        }

        /// <summary>
        /// Loads the list on first use or when reload is set; otherwise it returns the cached list.
        /// The query joins AccountViewModel twice to fetch the credit and debit account names,
        /// excludes canceled rows, and orders by number. DISTINCT collapses identical rows the
        /// joins could produce.
        /// </summary>
        public async Task<List<ExternalOperationModel>> GetExternalOperations(bool reload = false)
		{
			if (_externalOperations == null || reload)
			{
				Guid shiftGuid = InMemoryDataRepository.GetInMemoryDataRepository().CurrentShift.GUID;
				_externalOperations = await AsyncConnection.QueryAsync<ExternalOperationModel>(string.Format($@"SELECT 
                                                                                                        DISTINCT EO.*, 
                                                                                                        CAC.AccountName AS CreditAccountName,
																										CAC.AccountLatinName AS CreditAccountLatinName,
																										DAC.AccountName AS DebitAccountName,
																										DAC.AccountLatinName AS DebitAccountLatinName
                                                                                                   FROM 
																										ExternalOperation EO
                                                                                                   LEFT JOIN 
																										AccountViewModel CAC ON EO.CreditAccountGUID = CAC.AccountGuid
																										LEFT JOIN AccountViewModel DAC ON EO.DebitAccountGUID = DAC.AccountGuid
                                                                                               WHERE 
																										EO.ShiftGuid == '{shiftGuid}' AND EO.State != {(int)ExternalOperationState.Canceled}
                                                                                               ORDER BY number"));
			}
			return _externalOperations;

		}

        /// <summary>
        /// Unlike GetExternalOperations, this is not cached, includes canceled rows, carries no
        /// account names, and returns null when there is no current shift.
        /// </summary>
        public async Task<List<ExternalOperationModel>> GetAllExternalOperations()
        {
            var currentShift = InMemoryDataRepository.GetInMemoryDataRepository().CurrentShift;

            if (currentShift == null)
                return null;

            var allExternalOperations = await AsyncConnection.Table<ExternalOperationModel>().Where(e => e.ShiftGUID == currentShift.GUID).ToListAsync();

            return allExternalOperations;
        }

        /// <summary>
        /// Deletes every row in the table, across all shifts, then drops the cache. Returns an
        /// empty string on success, or the exception message after rollback.
        /// </summary>
        public async Task<string> DeleteAllExternalOperations()
        {
            string resultMessage = string.Empty;
            try
            {
                Connection.BeginTransaction();
                Connection.DeleteAll<ExternalOperationModel>();
                Connection.Commit();

                if (_externalOperations != null)
                {
                    _externalOperations.Clear();
                    _externalOperations = null;
                }

            }
            catch (Exception ex)
            {
                resultMessage = ex.Message;
                Connection.Rollback();
            }
            return resultMessage;
        }

        /// <summary>
        /// Runs on a thread-pool thread. It deletes only the current shift's rows whose
        /// GenerateState is Closed, then removes the same entries from the cache. Returns false
        /// after rollback if anything throws.
        /// </summary>
        public async Task<bool> DeleteCloseShiftGeneratedExternalOperations()
        {
            return await Task.Run(() =>
            {
                try
                {
                    Guid shiftGuid = InMemoryDataRepository.GetInMemoryDataRepository().CurrentShift.GUID;
                    Connection.BeginTransaction();
                    string deleteExternalOperationQuery = string.Format("DELETE FROM ExternalOperation WHERE ShiftGuid ='{0}' AND GenerateState = {1}", shiftGuid, (int)ExternalOperationGenerateState.Closed);

                    Connection.Execute(deleteExternalOperationQuery);
                    Connection.Commit();

                    if (_externalOperations != null)
                        _externalOperations.RemoveAll(e => e.GenerateState == (int)ExternalOperationGenerateState.Closed);

                    return true;
                }
                catch (Exception)
                {
                    Connection.Rollback();
                    return false;
                }
            });
        }

        /// <summary>
        /// In mix mode, numbering comes from SqlLiteMixModeService. Otherwise the result is the
        /// highest Number in the current shift plus one. ExecuteScalarAsync&lt;int&gt; yields 0
        /// when there are no rows, so a shift's first operation gets 1; existing numbers 1 to 4
        /// give 5.
        /// </summary>
        public async Task<int> GetNextNewExternalOperatioNumber()
        {
            if (InMemoryDataRepository.GetInMemoryDataRepository().CurrentPosCard.IsMixMode)
            {
                var mixModeService = DependencyService.Get<SqlLiteMixModeService>();
                return await mixModeService.GetNextNewExternalOperatioNumber();
            }

			var shiftGuid = InMemoryDataRepository.GetInMemoryDataRepository().CurrentShift.GUID;
            string query = $"SELECT Number FROM ExternalOperation WHERE ShiftGuid='{shiftGuid}' ORDER BY Number DESC LIMIT 1";
			int result = await AsyncConnection.ExecuteScalarAsync<int>(query);
			return result + 1;
		}

    }
}

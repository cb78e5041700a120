/*
 * Saves and reads external operations for the current shift and keeps an optional in-memory list
 * of them. GetExternalOperations fills that list from the server on first use or when reload is
 * true. After each successful save, SaveExternalOperation keeps the list in step by removing,
 * updating or adding the matching entry. Initialize clears the list so the next read fetches
 * again. Shift GUID and device ID come from InMemoryDataRepository, so a current shift must be set
 * first. In mix mode each saved operation is also written to the local SqlLite store.
 */
using PosSmartDevices.Data;
using PosSmartDevices.Enum;
using PosSmartDevices.Models;
using PosSmartDevices.Services.SqlLiteServices;
using RestClient.Client;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Collections.Generic;
using PosSmartDevices.Common;
using Xamarin.Forms;

[assembly: Xamarin.Forms.Dependency(typeof(PosSmartDevices.Services.RemoteServices.ExternalOperationService))]
namespace PosSmartDevices.Services.RemoteServices
{
    public class ExternalOperationService : DataService<ExternalOperationModel>
    {
        #region Fields

        /// <summary>
        /// Cached operations of the current shift. Null means not loaded, and then
        /// SaveExternalOperation skips all list upkeep.
        /// </summary>
        private List<ExternalOperationModel> _externalOperations;

        #endregion Fields

        #region Methods

        /// <summary>
        /// Drops the cache, so the next GetExternalOperations call fetches from the server even
        /// with reload false.
        /// </summary>
        public override void Initialize()
        {
            _externalOperations = null;
        }

        /// <summary>
        /// Stamps the operation with the current shift and device before posting it. A null
        /// response counts as a failed save, and nothing local is touched.
        /// </summary>
        public async Task<bool> SaveExternalOperation(ExternalOperationModel externalOperation, bool showProgressBar = true)
        {
            var inmemoryData = InMemoryDataRepository.GetInMemoryDataRepository();
            var currentDevice = inmemoryData.GetCurrentDeviceInfo();
            externalOperation.ShiftGUID = inmemoryData.CurrentShift.GUID;
            externalOperation.DeviceID = currentDevice.DeviceIdentifier;
            var savedOperation = await RestClient.SaveAsync(externalOperation, "api/ExternalOperation/Save", true, showProgressBar);

            if (savedOperation == null)
                return false;

            // In mix mode the server's copy gets the caller's PrevAmount, IsEdit and WasItPayment
            // before it is written locally, so the local record holds those values alongside the
            // server-assigned fields.
            if (InMemoryDataRepository.GetInMemoryDataRepository().CurrentPosCard.IsMixMode)
            {
                savedOperation.PrevAmount = externalOperation.PrevAmount;
                savedOperation.IsEdit = externalOperation.IsEdit;
                savedOperation.WasItPayment = externalOperation.WasItPayment;
                var mixModeService = DependencyService.Get<SqlLiteMixModeService>();
                await mixModeService.AddOrUpdateMixModeInfo(savedOperation);
            }

            // Copies the server-assigned GUID, date and number back onto the caller's object. The
            // list lookups below match on this GUID, so this step must come first.
            externalOperation.GUID = savedOperation.GUID;
            externalOperation.Date = savedOperation.Date;
            externalOperation.Number = savedOperation.Number;

            if (_externalOperations != null)
            {
                // if delete
                if (externalOperation.State == 1)
                {
                    // State 1 is treated as a delete. The cached entry with the same non-empty
                    // GUID is removed if present, and the method returns without the edit or add
                    // steps.
                    var foundExternalOperation = _externalOperations.FirstOrDefault(e => e.GUID == externalOperation.GUID && externalOperation.GUID != Guid.Empty);
                    if (foundExternalOperation != null)
                        _externalOperations.Remove(foundExternalOperation);

                    return true;
                }

                // if edit
                var editedExternalOperation = _externalOperations.FirstOrDefault(e => e.GUID == externalOperation.GUID);
                // For an edit, each listed field is copied onto the cached instance instead of
                // replacing it, so the object already in the list, and any reference to it,
                // reflects the save.
                if (editedExternalOperation != null)
                {
                    editedExternalOperation.Date = externalOperation.Date;
                    editedExternalOperation.IsDebit = externalOperation.IsDebit;
                    editedExternalOperation.IsPayment = externalOperation.IsPayment;
                    editedExternalOperation.CreditAccountGUID = externalOperation.CreditAccountGUID;
                    editedExternalOperation.DebitAccountGUID = externalOperation.DebitAccountGUID;
                    editedExternalOperation.CustomerGUID = externalOperation.CustomerGUID;
                    editedExternalOperation.Amount = externalOperation.Amount;
                    editedExternalOperation.Note = externalOperation.Note;
                    editedExternalOperation.State = externalOperation.State;
                    editedExternalOperation.Type = externalOperation.Type;
                    editedExternalOperation.GenerateState = externalOperation.GenerateState;
                    editedExternalOperation.AccountNameText = externalOperation.AccountNameText;

                    editedExternalOperation.CreditAccountName = externalOperation.CreditAccountName;
                    editedExternalOperation.DebitAccountName = externalOperation.DebitAccountName;
                    editedExternalOperation.CreditAccountLatinName = externalOperation.CreditAccountLatinName;
                    editedExternalOperation.DebitAccountLatinName = externalOperation.DebitAccountLatinName;
                    editedExternalOperation.CurrencyGUID = externalOperation.CurrencyGUID;
                    editedExternalOperation.CurrencyValue = externalOperation.CurrencyValue;

                    editedExternalOperation.IsSupervisorApprovalUsed = externalOperation.IsSupervisorApprovalUsed;
                }
                else
                {
                    // A new entry is added only when State is 0 and no cached entry has the same
                    // non-empty GUID. Example: a new operation saved with State 0 gets GUID G from
                    // the server, finds no match and is appended. If the same object is later
                    // saved with State 1, it is found by G and removed.
                    if ((externalOperation.State == 0) && (_externalOperations.FirstOrDefault(e => e.GUID == externalOperation.GUID && externalOperation.GUID != Guid.Empty) == null))
                        _externalOperations.Add(externalOperation);
                }
            }

            return true;
        }

        /// <summary>
        /// Fetches when nothing is cached or reload is true, and replaces the whole list. Otherwise
        /// it returns the same list instance, so changes callers make to it stay in the cache.
        /// </summary>
        public async Task<List<ExternalOperationModel>> GetExternalOperations(bool reload = false)
        {

            if ((_externalOperations == null) | reload)
            {
                var shiftGuid = InMemoryDataRepository.GetInMemoryDataRepository().CurrentShift.GUID;
                var restClient = new ApiClient<ExternalOperationModel, ExternalOperationModel>();
                // Sends the shift GUID and the current Configuration.IsRtl() value as query
                // parameters.
                string url = $"api/ExternalOperation/GetExternalOperations?shiftGuid={shiftGuid}&rtl={Configuration.IsRtl()}";
                _externalOperations = await restClient.GetAllAsync(url);
            }
            return _externalOperations;
        }

        /// <summary>
        /// Uses the same request shape as GetExternalOperations against another endpoint, but the
        /// result is never cached and _externalOperations is left untouched.
        /// </summary>
        public async Task<List<ExternalOperationModel>> GetAllExternalOperations()
        {
            var shiftGuid = InMemoryDataRepository.GetInMemoryDataRepository().CurrentShift.GUID;
            var restClient = new ApiClient<ExternalOperationModel, ExternalOperationModel>();
            string url = $"api/ExternalOperation/GetAllExternalOperations?shiftGuid={shiftGuid}&rtl={Configuration.IsRtl()}";
            return await restClient.GetAllAsync(url);
        }
        /// <summary>
        /// Returns the server's message, an empty string for a null or empty list, or the exception
        /// text appended when the call throws.
        /// </summary>
        public async Task<string> SaveExternalOperations(List<ExternalOperationModel> externalOperations)
        {
            string resultMessage = string.Empty;
            InMemoryDataRepository inmemoryData = InMemoryDataRepository.GetInMemoryDataRepository();
            var currentDevice = inmemoryData.GetCurrentDeviceInfo();
            try
            {
                if (externalOperations == null || !externalOperations.Any())
                    return resultMessage;

                foreach (var externalOperation in externalOperations)
                {
                    // The device ID is stamped only when a current device is known; otherwise each
                    // operation keeps the DeviceID it already had.
                    if (currentDevice != null)
                        externalOperation.DeviceID = currentDevice.DeviceIdentifier;
                }
                var restClient = new ApiClient<ExternalOperationModel, string>();
                resultMessage = await restClient.SaveAllAsync(externalOperations, "api/ExternalOperation/SaveExternalOperations", true);

            }
            catch (Exception ex)
            {
                resultMessage += ex.Message;
            }
            return resultMessage;
        }
        /// <summary>
        /// Starts at NoChange, which is also the value returned if the request throws.
        /// </summary>
        public async Task<UpdateDownPaymentExternalOperationResult> UpdateDownPaymentExternalOperation(Guid ticketGuid, string note)
        {
            UpdateDownPaymentExternalOperationResult result = UpdateDownPaymentExternalOperationResult.NoChange;
            try
            {
                var restClient = new ApiClient<Guid, UpdateDownPaymentExternalOperationResult>();
                // The note is URL-escaped and a null note becomes empty, so text with spaces or &
                // cannot break the query string.
                string uri = $"api/ExternalOperation/UpdateDownPaymentExternalOperation?ticketGuid={ticketGuid}&note={Uri.EscapeDataString(note ?? string.Empty)}";
                result = await restClient.GetAsync(uri, true, false);
            }
            catch (Exception ex)
            {
            }
            return result;
        }

        #endregion Methods
    }
}

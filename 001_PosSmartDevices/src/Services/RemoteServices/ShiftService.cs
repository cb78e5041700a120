/*
 * Wraps the POS shift endpoints: opening, closing and reopening shifts, checking who holds an open
 * shift, and reading shift cash, currencies, digests and station card data. Each method builds a
 * relative URL from GUIDs and flags, sends it through a new ApiClient or the class's RestClient,
 * and mostly turns any exception into a fixed fallback such as NoShift, false, 0 or null. Several
 * methods read the current user or current shift from the in-memory repository. CloseShiftsAsync
 * has no catch, and GetCurrentShift and GetOpenShift rethrow IncompatibleVersionException, so
 * those errors reach the caller.
 */
using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using RestClient.Client;
using PosSmartDevices.Models;
using PosSmartDevices.Common;
using PosSmartDevices.PageModels;
using PosSmartDevices.Enum;
using PosSmartDevices.Data;
using System.Security.Cryptography;

[assembly: Xamarin.Forms.Dependency(typeof(PosSmartDevices.Services.RemoteServices.ShiftService))]
namespace PosSmartDevices.Services.RemoteServices
{
    public class ShiftService : Data.DataService<Shift>
    {
        /// <summary>
        /// Posts an OpenShiftParameters built with its default values and returns the server's
        /// OpenShiftStatus; if the request throws, it returns NoShift, the value set before the
        /// call.
        /// </summary>
        public async Task<OpenShiftStatus> CheckUserOpenedShift(string deviceId,Guid posUserGuid)
        {
            OpenShiftParameters requestParam = new OpenShiftParameters();

            OpenShiftStatus result = OpenShiftStatus.NoShift;
            var restClient = new ApiClient<OpenShiftParameters, OpenShiftStatus>();

            try
            {
                string controller = "api/POSShifts/CheckUserOpenedShift";
                result = await restClient.SaveAsync(requestParam, controller, true, false);

                return result;
            }
            catch (Exception ex)
            {
                return result;
            }
        }

        public async Task<UnCloseShiftStatus> CanUncloseShift(Guid shiftGuid)
        {
            var restClient = new ApiClient<UnCloseShiftStatus, UnCloseShiftStatus>();
            // If the call fails, the result refuses the unclose, so a server error is not taken
            // as permission.
            UnCloseShiftStatus result = UnCloseShiftStatus.NotLastShiftInStation;
            try
            {
                // The shift GUID is written into the query in its 36-character hyphenated form.
                var controller = $"api/POSShifts/CanUncloseShift/?shiftGuid={ shiftGuid}";
                result = await restClient.GetAsync(controller, true, true);

                return result;
            }
            catch (Exception ex)
            {
                return result;
            }
        }

     
        public async Task<BillTypesMatchedStatus> BillTypesIsMatched(Guid posGuid, Guid saleBillTypeGuid)
        {
            var restClient = new ApiClient<BillTypesMatchedStatus, BillTypesMatchedStatus>();
            // Starting at IsMatched means that when the request throws, the method reports the
            // bill types as matching.
            BillTypesMatchedStatus result = BillTypesMatchedStatus.IsMatched;
            try
            {
                var controller = $"api/POSShifts/BillTypesIsMatched/?posGuid={ posGuid}&saleBillTypeGuid={saleBillTypeGuid }";
                result = await restClient.GetAsync(controller, true, true);

                return result;
            }
            catch (Exception ex)
            {
                return result;
            }
        }
        /// <summary>
        /// Asks whether this POS has an open shift for the signed-in user; the user GUID is read
        /// inside the try, so a missing current user also ends in false.
        /// </summary>
        public async Task<bool> IsThereOpenedShiftForPosAsync(Guid posGuid)
        {
            var restClient = new ApiClient<bool, bool>();
            bool result = false;
            try
            {
                var controller = $"api/POSShifts/IsThereOpenedShiftForPos/?posGuid={ posGuid}&EmployeeId={InMemoryDataRepository.GetInMemoryDataRepository().CurrentUser.Guid }";
                result = await restClient.GetAsync(controller, true, true);

                return result;
            }
            catch (Exception ex)
            {
                return result;
            }
        }

        /// <summary>
        /// Same check across other POS stations for the current employee; any failure, including a
        /// missing current user, yields false.
        /// </summary>
        public async Task<bool> IsThereOpenedShiftForEmployeeOnAnotherPosAsync(Guid stationGuid)
        {
            var restClient = new ApiClient<bool, bool>();
            bool result = false;
            try
            {
                var controller = $"api/POSShifts/IsThereOpenedShiftForEmployeeOnAnotherPosAsync/?stationGuid={ stationGuid}&employeeGuid={ InMemoryDataRepository.GetInMemoryDataRepository().CurrentUser.Guid }";
                result = await restClient.GetAsync(controller, true, false);

                return result;
            }
            catch (Exception ex)
            {
                return result;
            }
        }

        /// <summary>
        /// Posts the parameters to Constants.ShiftOpenURL and returns the server's status.
        /// </summary>
        public async Task<OpenShiftStatus> OpenShiftsAsync(OpenShiftParameters openShiftParameters)
        {
            var restClient = new ApiClient<OpenShiftParameters, OpenShiftStatus>();

            try
            {
                var x = await restClient.SaveAsync(openShiftParameters, Constants.ShiftOpenURL, true, false);
                return x;
            }
            catch (Exception ex)
            {
                // Unlike CheckUserOpenedShift, a failure here returns Error rather than NoShift,
                // so callers can tell a failed open from the absence of a shift.
                return OpenShiftStatus.Error;
            }
        }

        /// <summary>
        /// Posts a default OpenShiftParameters to the InsertShiftDetails endpoint and returns the
        /// server's bool, or false on any exception.
        /// </summary>
        public async Task<bool> InsertShiftDetails(Guid shiftGuid,string deviceId, Guid posUserGuid)
        {
            var openShiftParameters = new OpenShiftParameters();
            var restClient = new ApiClient<OpenShiftParameters, bool>();
            var result = false;
            try
            {
                var controller = "api/POSShifts/InsertShiftDetails";
                result = await restClient.SaveAsync(openShiftParameters, controller, true, true);

                return result;
            }
            catch (Exception ex)
            {
                return result;
            }
        }
        /// <summary>
        /// Loads the shift for the POS and employee, with the right-to-left setting sent as
        /// rtl=True or rtl=False.
        /// </summary>
        public async Task<Shift> GetCurrentShift(Guid posTypeGuid, Guid posUserGuid)
        {
            try
            {
                var x = await RestClient.GetAsync($"api/POSShifts/GetCurrentShift/?posGuid={posTypeGuid}&employeeId={posUserGuid}&rtl={Configuration.IsRtl()}", true, false);
                return x;
            }
            catch (Exceptions.IncompatibleVersionException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                return null;
            }
        }
        /// <summary>
        /// Same pattern for the station's open shift: the version exception propagates, anything
        /// else gives null.
        /// </summary>
        public async Task<Shift> GetOpenShift(Guid stationGuid)
        {
            try
            {
                var x = await RestClient.GetAsync($"api/POSShifts/GetOpenShift/?stationGUID={stationGuid}", true, false);
                return x;
            }
            catch (Exceptions.IncompatibleVersionException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                return null;
            }
        }
        /// <summary>
        /// Returns the server's MixModeInfo for the shift, or null on any exception.
        /// </summary>
        public async Task<MixModeInfo> GetShiftInfo(Guid shiftGuid)
        {
            var restClient = new ApiClient<MixModeInfo, MixModeInfo>();

            try
            {
                var controller = $"api/POSShifts/GetShiftInfo/?shiftGuid={shiftGuid}";
                var x = await restClient.GetAsync(controller, true, true);
                return x;
            }
            catch (Exception ex)
            {
                return null;
            }
        }
        /// <summary>
        /// The catch is empty, so posCard keeps its null start value whenever the request throws,
        /// and the method returns null in that case.
        /// </summary>
        public async Task<PosCard> GetPosCardInfo(Guid posStationGuid)
        {
            var restClient = new ApiClient<DeviceInfo, PosCard>();
            PosCard posCard = null;
            try
            {
                var controller = $"api/POSShifts/GetPosInfo?posGuid={posStationGuid}";
                posCard = await restClient.GetAsync(controller, true, false);
               
            }
            catch (Exception ex)
            {

            }
            return posCard;
        }
        /// <summary>
        /// Returns the cash held for one shift in one currency; a failure returns 0, which cannot
        /// be told apart from a real zero amount.
        /// </summary>
        public async Task<double> GetShiftCashAsync(Guid shiftGuid, Guid currencyGuid)
        {
            var restClient = new ApiClient<double, double>();

            try
            {
                var newShift = $"api/POSShifts/GetShiftsCash?shiftGuid={shiftGuid}&currency={currencyGuid}";
                var x = await restClient.GetAsync(newShift, true, true);
                return x;
            }
            catch (Exception ex)
            {
                return 0;
            }
        }

        public async Task<List<CurrencyItemViewModel>> GetCurrenciesExchangRate()
        {
            var restClient = new ApiClient<Guid, List<CurrencyItemViewModel>>();
            // The current shift's GUID is read before the try, so this call requires a loaded
            // shift; a null CurrentShift throws to the caller instead of returning null.
            Guid shiftGuid = PosSmartDevices.Data.InMemoryDataRepository.GetInMemoryDataRepository().CurrentShift.GUID;
            try
            {
                var currenciesloaded = $"api/POSShifts/GetCurrenciesExchangRate?shiftGuid={shiftGuid}&rtl={Configuration.IsRtl()}";
                var x = await restClient.GetAsync(currenciesloaded, true, true);
                return x;
            }
            catch (Exception ex)
            {
                return null;
            }

        }


        /// <summary>
        /// Reads the opening-cash amounts per currency for a POS, localised by the rtl flag, or
        /// null on failure.
        /// </summary>
        public async Task<List<ShiftOpeningCashCurrency>> GetShiftOpeningCash(Guid posGuid)
        {
            var restClient = new ApiClient<Guid, List<ShiftOpeningCashCurrency>>();

            try
            {
                var currenciesloaded = $"api/POSShifts/GetShiftOpeningCash?posGuid={posGuid}&rtl={Configuration.IsRtl()}";
                var x = await restClient.GetAsync(currenciesloaded, true, true);
                return x;
            }
            catch (Exception ex)
            {
                return null;
            }
        }

        /// <summary>
        /// The shift GUID is sent twice, in the query string and as the request body; any failure
        /// returns false.
        /// </summary>
        public async Task<bool> UnCloseShiftAsync(Guid shiftGuid)
        {
            var restClient = new ApiClient<Guid, bool>();

            try
            {
                var currenciesUncloseShiftURL = $"api/POSShifts/UnCloseShift/?shiftGuid={shiftGuid}";
                var x = await restClient.SaveAsync(shiftGuid, currenciesUncloseShiftURL, true, true);
                return x;
            }
            catch (Exception ex)
            {
                return false;
            }
        }

        /// <summary>
        /// Stamps the device identifier onto the Shift passed in, so the caller's object is
        /// changed; when no device info exists, the DeviceID already on the shift is kept.
        /// </summary>
        public async Task<CloseShiftResult> CloseShiftsAsync(Shift shift)
        {
            var restClient = new ApiClient<Shift, CloseShiftResult>();

            var inmemoryData = InMemoryDataRepository.GetInMemoryDataRepository();
            var currentDevice = inmemoryData.GetCurrentDeviceInfo();
            if (currentDevice != null)
                shift.DeviceID = currentDevice.DeviceIdentifier;
            // No try/catch wraps this call, so network or server errors propagate to the caller.
            CloseShiftResult x = await restClient.SaveAsync(shift, Constants.ShiftCloseURL, true, true);
            return x;
        }
        public async Task<List<ShiftDiegstDetailItem>> GetShiftDigestDetaislInfo()
        {
            var restClient = new ApiClient<Guid, List<ShiftDiegstDetailItem>>();
            // As in GetCurrenciesExchangRate, the GUID is read outside the try, so a loaded
            // current shift is a precondition.
            var shiftGuid = PosSmartDevices.Data.InMemoryDataRepository.GetInMemoryDataRepository().CurrentShift.GUID;
            try
            {
                var newShift = $"api/POSShifts/GetShiftDigestDetails/?shiftGuid={shiftGuid}";
                var x = await restClient.GetAsync(newShift, true, true);
                return x;
            }
            catch (Exception ex)
            {
                return null;
            }
        }
        public async Task<List<ShiftDiegstGroupTemp>> GetShiftDigestInfo()
        {
            var restClient = new ApiClient<Guid, List<ShiftDiegstGroupTemp>>();
            InMemoryDataRepository memoryData = InMemoryDataRepository.GetInMemoryDataRepository();
            try
            {
                // Unlike GetShiftDigestDetaislInfo, this checks both the repository and its
                // current shift first and returns null when either is missing, instead of
                // throwing.
                if (memoryData != null && memoryData.CurrentShift != null)
                {
                    var shiftGuid = InMemoryDataRepository.GetInMemoryDataRepository().CurrentShift.GUID;
                    var newShift = $"api/POSShifts/GetShiftDigestInfo/?shiftGuid={shiftGuid}";
                    var x = await restClient.GetAsync(newShift, true, true);
                    return x;
                }
                else
                    return null;
            }
            catch (Exception ex)
            {
                return null;
            }
        }
    }
}

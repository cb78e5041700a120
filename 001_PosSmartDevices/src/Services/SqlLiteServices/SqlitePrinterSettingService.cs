/*
 * Reads and writes StationPrinterSetting rows, their StationPrinterAdditionalCopy children and the
 * AdditionalCopyPrintSettingHeader rows those copies point to. A setting belongs to a printer when
 * its PrinterId equals that printer's DeviceConnectionInformation.Id. A copy belongs to a setting
 * when its StationPrinterSettingsGUID equals the setting's GUID. GetAllPrinterSettings assembles
 * the full graph: it walks each device from SqlLiteDataRepository.PrinterService, finds that
 * device's setting, loads the setting's sorted copies and attaches the device. Most write methods
 * group several tables in one transaction on the shared Connection and report failure as false
 * instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PosSmartDevices.Data;
using PosSmartDevices.Extenstions;
using PosSmartDevices.Models.PrintDesigns;
using PosSmartDevices.Models.Printing;

[assembly: Xamarin.Forms.Dependency(typeof(PosSmartDevices.Services.SqlLiteServices.SqlitePrinterSettingService))]
namespace PosSmartDevices.Services.SqlLiteServices
{
    public class SqlitePrinterSettingService : SqlLiteDataService<StationPrinterSetting>
    {
        /// <summary>
        /// Loads every setting row to confirm that one with this PrinterId exists, then queries the
        /// table again for that row. Returns null when the printer has no setting or the table is
        /// empty.
        /// </summary>
        public StationPrinterSetting GetPrinterSettings(int printerId)
        {
            List<StationPrinterSetting> printerSetingLst = GetPrinterSettings();
            if (printerSetingLst != null && printerSetingLst.Exists(s => s.PrinterId == printerId))
                return Connection.Table<StationPrinterSetting>().FirstOrDefault(s => s.PrinterId == printerId);
            else
                return null;

        }

        /// <summary>
        /// Returns headers ordered by OperationType and then Number, or null rather than an empty
        /// list when the table has no rows, so callers must check for null.
        /// </summary>
        public List<AdditionalCopyPrintSettingHeader> GetAdditionalCopyPrintHeader()
        {
            List<AdditionalCopyPrintSettingHeader> headerModel = Connection.Table<AdditionalCopyPrintSettingHeader>().ToList();
            List<AdditionalCopyPrintSettingHeader> sortedModel = null;
            if (headerModel != null && headerModel.Count > 0)
                sortedModel = new List<AdditionalCopyPrintSettingHeader>(headerModel.OrderBy(model => model.OperationType)
                                                .ThenBy(cmodel => cmodel.Number));
            return sortedModel;
        }

        #region Printer System Options

        /// <summary>
        /// Returns null both for an empty table and when the query throws, so callers cannot tell
        /// the two cases apart.
        /// </summary>
        public List<StationPrinterSetting> GetPrinterSettings()
        {
            try
            {
                if (Connection.Table<StationPrinterSetting>() != null && Connection.Table<StationPrinterSetting>().Count() > 0)
                    return Connection.Table<StationPrinterSetting>().ToList();
                else
                    return null;
            }
            catch (Exception ex)
            {
                return null;
            }

        }

        /// <summary>
        /// Deletes each given copy row without a transaction. Returns false only for null input or
        /// an exception, so an empty list, or rows that were already gone, still give true; the
        /// affected-row total is not used.
        /// </summary>
        public bool DeletePrinterAdditionalCopy(List<StationPrinterAdditionalCopy> printerAdditionalCopies)
        {
            bool result = false;
            if (printerAdditionalCopies == null)
                return result;

            int affectedRowCount = 0;
            try
            {


                for (int i = 0; i < printerAdditionalCopies.Count; i++)
                {
                    affectedRowCount += Connection.Delete(printerAdditionalCopies[i]);
                }

                result = true;
            }
            catch (Exception ex)
            {
                result = false;
            }
            return result;
        }

        public StationPrinterSetting GetPrinterSettings(DeviceConnectionInformation info)
        {
            if (info != null)
                return GetPrinterSettings(info.Id);
            else
                return null;
        }

        /// <summary>
        /// Takes the first row flagged IsDefault. When it names a printer (PrinterId above zero),
        /// deviceConnectionInfo is filled from the printer service; it stays null if that printer
        /// row no longer exists.
        /// </summary>
        public StationPrinterSetting GetDefaultPrinterSettings()
        {
            StationPrinterSetting printerSettingModel = Connection.Table<StationPrinterSetting>().FirstOrDefault(s => s.IsDefault);
            if (printerSettingModel != null && printerSettingModel.PrinterId > 0)
                printerSettingModel.deviceConnectionInfo = SqlLiteDataRepository.PrinterService.GetModel(printerSettingModel.PrinterId);
            return printerSettingModel;
        }

        /// <summary>
        /// Saves all settings and then each setting's copies in one transaction; null or empty
        /// input returns false. result is set to true after Commit, so the value returned by
        /// InsertOrReplaceAllNoSync does not change the outcome.
        /// </summary>
        public bool SaveAllPrinterSettings(IList<StationPrinterSetting> printers)
        {
            bool result = false;
            int affectedRowCount = 0;
            if (printers == null || printers.Count == 0)
                return result;
            try
            {

                Connection.BeginTransaction();

                result = InsertOrReplaceAllNoSync(printers);

                foreach (var printerSettingModel in printers)
                {
                    // Settings without copies are skipped; copy rows already stored are replaced
                    // rather than duplicated.
                    if (printerSettingModel.AdditionalCopies != null && printerSettingModel.AdditionalCopies.Count > 0)
                        affectedRowCount = Connection.InsertOrReplaceAll(printerSettingModel.AdditionalCopies);
                }
                Connection.Commit();

                result = true;
            }
            catch (Exception ex)
            {
                Connection.Rollback();
                result = false;
            }
            return result;
        }

        /// <summary>
        /// Updates the setting and upserts its copies and its connection record as one unit. A null
        /// printer rolls back the transaction just opened and returns false.
        /// </summary>
        public bool UpdatePrintSettings(StationPrinterSetting printer)
        {
            try
            {
                Connection.BeginTransaction();
                if (printer != null)
                {
                    Connection.Update(printer);
                    Connection.InsertOrReplaceAll(printer.AdditionalCopies);
                    Connection.InsertOrReplace(printer.deviceConnectionInfo);
                    Connection.Commit();
                    return true;
                }
                else
                {
                    Connection.Rollback();
                    return false;
                }
            }
            catch (Exception ex)
            {
                Connection.Rollback();
                return false;
            }
        }

        /// <summary>
        /// Removes only the setting row and leaves its additional copies in place; the overload
        /// taking a DeviceConnectionInformation also removes the copies.
        /// </summary>
        public bool DeletePrinterSettings(int printerId)
        {
            bool result = false;
            int affectedRowCount = 0;
            try
            {
                StationPrinterSetting printerSettingModel = GetPrinterSettings(printerId);
                if (printerSettingModel != null)
                {
                    Connection.BeginTransaction();
                    affectedRowCount = Connection.Delete(printerSettingModel);
                    Connection.Commit();
                    if (affectedRowCount > 0)
                        result = true;
                }
            }
            catch (Exception ex)
            {
                Connection.Rollback();
            }
            return result;
        }
        public bool DeletePrinterSettings(DeviceConnectionInformation printerDevice)
        {
            bool result = false;
            int affectedRowCount = 0;
            if (printerDevice == null)
                return result;
            try
            {
                StationPrinterSetting printerSettingModel = GetPrinterSettings(printerDevice);
                if (printerSettingModel != null)
                {
                    Connection.BeginTransaction();
                    affectedRowCount = Connection.Delete(printerSettingModel);
                    // Copies are removed only when the setting delete actually hit a row;
                    // otherwise the transaction is rolled back and false is returned.
                    if (affectedRowCount > 0)
                    {
                        // The copies are found by the GUID of the setting object just deleted,
                        // which is still readable in memory.
                        var additionalCopies = GetAdditionCopyPrinterSettings(printerSettingModel);
                        if (additionalCopies != null && additionalCopies.Count > 0)
                        {
                            for (int i = 0; i < additionalCopies.Count; i++)
                            {
                                affectedRowCount += Connection.Delete(additionalCopies[i]);
                            }
                        }
                        result = true;
                        Connection.Commit();
                    }
                    else
                        Connection.Rollback();
                }
            }
            catch (Exception ex)
            {
                Connection.Rollback();
            }
            return result;
        }

        /// <summary>
        /// Uses plain inserts, unlike the upserts in UpdatePrintSettings. Any exception rolls back
        /// the setting, the copies and the connection record together and returns false.
        /// </summary>
        public bool SavePrinterSettings(StationPrinterSetting printer)
        {
            try
            {
                Connection.BeginTransaction();
                if (printer != null)
                {
                    Connection.Insert(printer);
                    Connection.InsertAll(printer.AdditionalCopies);
                    Connection.Insert(printer.deviceConnectionInfo);
                    Connection.Commit();
                    return true;
                }
                else
                {
                    Connection.Rollback();
                    return false;
                }
            }
            catch (Exception ex)
            {
                Connection.Rollback();
                return false;
            }
        }



        /// <summary>
        /// Loads a setting's copies by its GUID, attaches each copy's header by matching
        /// AdditionalCopyPrintSettingHeaderGUID, and sorts by header OperationType and then Number.
        /// A copy with no matching header sorts by null keys, which OrderBy puts before non-null
        /// values. When no headers exist at all, the copies come back in query order.
        /// printersetting must not be null.
        /// </summary>
        public List<StationPrinterAdditionalCopy> GetAdditionCopyPrinterSettings(StationPrinterSetting printersetting)
        {
            List<StationPrinterAdditionalCopy> printerAdditionalCopyModelLst = Connection.Table<StationPrinterAdditionalCopy>().Where(p => p.StationPrinterSettingsGUID == printersetting.GUID).ToList();
            List<StationPrinterAdditionalCopy> sortedModel = null;
            List<AdditionalCopyPrintSettingHeader> headerModelLst = GetAdditionalCopyPrintHeader();
            if (headerModelLst != null && headerModelLst.Count > 0)
            {
                foreach (var additionalCopyModel in printerAdditionalCopyModelLst)
                {
                    // Only copies whose header GUID is found are given a header model; the others
                    // keep the header model they already had.
                    if (headerModelLst.Count(model => model.GUID == additionalCopyModel.AdditionalCopyPrintSettingHeaderGUID) > 0)
                    {
                        var headerModel = headerModelLst.FirstOrDefault(model => model.GUID == additionalCopyModel.AdditionalCopyPrintSettingHeaderGUID);
                        additionalCopyModel.AdditionalCopyPrintSettingHeaderModel = headerModel;
                    }
                }
                sortedModel = new List<StationPrinterAdditionalCopy>(printerAdditionalCopyModelLst
                    .OrderBy(model => model.AdditionalCopyPrintSettingHeaderModel?.OperationType)
                    .ThenBy(model => model.AdditionalCopyPrintSettingHeaderModel?.Number));
            }
            else
                sortedModel = new List<StationPrinterAdditionalCopy>(printerAdditionalCopyModelLst);
            return sortedModel;
        }


        /// <summary>
        /// Builds one entry per printer that has a setting and leaves out printers without one.
        /// Returns an empty list, not null, when nothing matches.
        /// </summary>
        public List<StationPrinterSetting> GetAllPrinterSettings()
        {
            List<StationPrinterSetting> printerSettingModelLst = new List<StationPrinterSetting>();
            List<DeviceConnectionInformation> deviceModelLst = SqlLiteDataRepository.PrinterService.GetAllModels();
            if (deviceModelLst != null && deviceModelLst.Count > 0)
            {
                foreach (var deviceModel in deviceModelLst)
                {
                    var printSetting = SqlLiteDataRepository.PrinterSettingService.GetPrinterSettings(deviceModel);
                    if (printSetting != null)
                    {
                        printSetting.AdditionalCopies = SqlLiteDataRepository.PrinterSettingService.GetAdditionCopyPrinterSettings(printSetting);
                        // The device from the outer loop is attached directly, so the connection
                        // record is not queried a second time.
                        printSetting.deviceConnectionInfo = deviceModel;
                        printerSettingModelLst.Add(printSetting);
                    }
                }
            }
            return printerSettingModelLst;
        }


        #endregion
    }
}

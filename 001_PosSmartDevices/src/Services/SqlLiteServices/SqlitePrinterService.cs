/*
 * Reads and writes DeviceConnectionInformation rows through the inherited synchronous Connection.
 * Reads return null or an empty list for an empty table instead of throwing. Writes wrap their
 * work in BeginTransaction and Commit, and roll back and return false when an exception escapes.
 * The assembly attribute registers the class with Xamarin.Forms' DependencyService so it can be
 * resolved by type. SqlitePrinterSettingService calls GetModel and GetAllModels to attach these
 * records to station printer settings.
 */
using System;
using System.Collections.Generic;
using PosSmartDevices.Data;
using PosSmartDevices.Models.PrintDesigns;
using System.Linq;
using System.Threading.Tasks;

[assembly: Xamarin.Forms.Dependency(typeof(PosSmartDevices.Services.SqlLiteServices.SqlitePrinterService))]
namespace PosSmartDevices.Services.SqlLiteServices
{
    public class SqlitePrinterService : SqlLiteDataService<DeviceConnectionInformation>
    {
        /// <summary>
        /// Returns the row whose Id equals printId, or null when no row matches; the Count check
        /// makes an empty table return null without running the lookup.
        /// </summary>
        public DeviceConnectionInformation GetModel(int printId)
        {
            if (Connection.Table<DeviceConnectionInformation>() != null && Connection.Table<DeviceConnectionInformation>().Count() > 0)
                return Connection.Table<DeviceConnectionInformation>().FirstOrDefault(model => model.Id == printId);
            else
                return null;
        }

        /// <summary>
        /// Never returns null: an empty table yields the empty list created below.
        /// </summary>
        public List<DeviceConnectionInformation> GetAllModels()
        {
            List<DeviceConnectionInformation> printers = new List<DeviceConnectionInformation>();

            if (Connection.Table<DeviceConnectionInformation>() != null && Connection.Table<DeviceConnectionInformation>().Count() > 0)
                printers = Connection.Table<DeviceConnectionInformation>().ToList();

            return printers;
        }

        /// <summary>
        /// Clears the connection records together with every StationPrinterAdditionalCopy and
        /// StationPrinterSetting row. No transaction is opened, so if a later call fails, the
        /// tables cleared before it stay cleared.
        /// </summary>
        public void DeleteAllModels()
        {
            Connection.DeleteAll<DeviceConnectionInformation>();
            Connection.DeleteAll<Models.Printing.StationPrinterAdditionalCopy>();
            Connection.DeleteAll<Models.Printing.StationPrinterSetting>();
        }

        public bool DeleteModel(int printId)
        {
            bool result = false;
            int affectedRowCount = 0;
            try
            {
                // The row is looked up first, so an unknown Id returns false without opening a
                // transaction.
                DeviceConnectionInformation printModel = GetModel(printId);
                if (printModel != null)
                {
                    Connection.BeginTransaction();
                    affectedRowCount = Connection.Delete(printModel);
                    Connection.Commit();
                    // True only when SQLite reports at least one deleted row.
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


        /// <summary>
        /// Returns false for a null model, and also on any exception after rolling back; otherwise
        /// it returns the result of InsertOrReplace.
        /// </summary>
        public async Task<bool> SaveModel(DeviceConnectionInformation model)
        {
            if (model == null)
                return false;
            bool status;
            try
            {
                Connection.BeginTransaction();
                status = await InsertOrReplace(model);
                Connection.Commit();
            }
            catch (Exception e)
            {
                Connection.Rollback();
                return false;
            }

            return status;
        }

        public async Task<bool> SaveAllModels(List<DeviceConnectionInformation> printers)
        {
            if (printers == null || printers.Count == 0)
                return false;

            try
            {
                Connection.BeginTransaction();

                if (printers != null)
                {
                    // The InsertOrReplaceAll result is not used, so the true below means only that
                    // no exception was thrown.
                    bool status = await InsertOrReplaceAll(printers);
                    Connection.Commit();
                    return true;
                }
                else
                    return false;
            }
            catch (Exception ex)
            {
                Connection.Rollback();
                return false;
            }
        }
    }
}

/*
 * Loads and saves RelatedAdditionalCopyPrintSetting rows, which link a station (StationGUID) to an
 * AdditionalCopyPrintSettingHeader through AdditionalCopyPSGUID, along with the
 * AdditionalCopyPrintSettingDetail rows under each header. Reading covers only the station of the
 * current POS card in InMemoryDataRepository. It fills each link's header list, and each header
 * carries its details. Saving writes every link, then headers and details only for header GUIDs
 * not yet stored, inside one transaction. The full delete clears all three tables together.
 */
using PosSmartDevices.Data;
using PosSmartDevices.Models.Printing;
using System.Linq;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

[assembly: Xamarin.Forms.Dependency(typeof(PosSmartDevices.Services.SqlLiteServices.SqliteRelatedAdditionalCopyPrintSettingService))]
namespace PosSmartDevices.Services.SqlLiteServices
{
    public class SqliteRelatedAdditionalCopyPrintSettingService : SqlLiteDataService<RelatedAdditionalCopyPrintSetting>
    {
        /// <summary>
        /// Runs one query per link and one per header. The result is the list from the first query,
        /// so it is empty rather than null when the station has no links.
        /// </summary>
        public List<RelatedAdditionalCopyPrintSetting> GetRelatedAdditionalCopyPrintSetting()
        {
            // CurrentPosCard must be set here, because its Guid is the station filter.
            Guid posGuid = InMemoryDataRepository.GetInMemoryDataRepository().CurrentPosCard.Guid;

            // Get the related additional copy print settings.
            List<RelatedAdditionalCopyPrintSetting> relatedPrintDesigns =
                                   Connection.Table<RelatedAdditionalCopyPrintSetting>().Where(rPrintDesign => rPrintDesign.StationGUID == posGuid).ToList();

            // Foreach related setting, get the respective headers.
            if (relatedPrintDesigns != null && relatedPrintDesigns.Count > 0)
            {
                foreach (var relatedPrintDesign in relatedPrintDesigns)
                {
                    List<AdditionalCopyPrintSettingHeader> printDesigns = Connection.Table<AdditionalCopyPrintSettingHeader>().Where(pDesign => pDesign.GUID == relatedPrintDesign.AdditionalCopyPSGUID).ToList();

                    if (printDesigns != null)
                    {
                        // Foreach header, get the respective details
                        foreach (var additionalCopyPrintSetting in printDesigns)
                        {
                            additionalCopyPrintSetting.AdditionalCopyPrintSettingDetails = Connection.Table<AdditionalCopyPrintSettingDetail>().Where(pDetail => pDetail.AdditionalCopyPSGUID == additionalCopyPrintSetting.GUID).ToList();
                            // Headers are appended to each loaded link's
                            // AdditionalCopyPrintSettingHeaders collection, which therefore has to
                            // be non-null on those rows.
                            relatedPrintDesign.AdditionalCopyPrintSettingHeaders.Add(additionalCopyPrintSetting);
                        }
                    }
                }
            }
            return relatedPrintDesigns;

        }

        /// <summary>
        /// Returns false after a rollback, so callers can tell a failed save.
        /// </summary>
        public async Task<bool> AddRelatedAdditionalCopyPrintSetting (List<RelatedAdditionalCopyPrintSetting> relatedAdditionalCopyPrintSetting)
        {
            try
            {
                Connection.BeginTransaction();
                // Every link is written first, before the header check below decides whether that
                // link's headers and details are also written.
                await AddAll(relatedAdditionalCopyPrintSetting);
                if (relatedAdditionalCopyPrintSetting != null && relatedAdditionalCopyPrintSetting.Count > 0)
                {
                    foreach (var relatedAdditionalCopyPrint in relatedAdditionalCopyPrintSetting)
                    {
                        // Counts stored headers with this link's header GUID; the ORDER BY has no
                        // effect on a COUNT.
                        String query = "SELECT COUNT(*) FROM AdditionalCopyPrintSettingHeader WHERE GUID = ? ORDER BY Number";
                        int res = await AsyncConnection.ExecuteScalarAsync<int>(query, relatedAdditionalCopyPrint.AdditionalCopyPSGUID);

                        if (res > 0)
                        {
                            // A rule whose header already exists is skipped; the rules after it
                            // are still written.
                            continue;
                        }
                        else
                        {
                            // Inserts the link's headers and then each header's details, using
                            // plain inserts.
                            var result = Connection.InsertAll(relatedAdditionalCopyPrint.AdditionalCopyPrintSettingHeaders);
                            foreach (var header in relatedAdditionalCopyPrint.AdditionalCopyPrintSettingHeaders)
                            {
                                result = Connection.InsertAll(header.AdditionalCopyPrintSettingDetails);
                            }
                        }

                    }
                }
                Connection.Commit();
            }
            catch (Exception ex)
            {
                Connection.Rollback();
                return false;
            }
            return true;
        }

        /// <summary>
        /// Details, then headers, then links are cleared in one transaction; on error it rolls
        /// back and returns false.
        /// </summary>
        public bool DeleteAllRelatedAdditionalCopyPrintSettings()
        {
            try
            {
                Connection.BeginTransaction();
                Connection.DeleteAll<AdditionalCopyPrintSettingDetail>();
                Connection.DeleteAll<AdditionalCopyPrintSettingHeader>();
                Connection.DeleteAll<RelatedAdditionalCopyPrintSetting>();
                Connection.Commit();
            }
            catch (Exception ex)
            {
                Connection.Rollback();
                return false;
            }
            return true;
        }
    }
}

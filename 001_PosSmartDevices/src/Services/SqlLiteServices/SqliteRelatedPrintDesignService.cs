/*
 * Loads and saves print layouts for the current station. RelatedPrintDesign rows link a
 * StationGUID to a PrintDesign by PrintDesignGUID; each design owns PrintSection rows, and each
 * section owns PrintSectionItem rows, both matched by ParentGUID. Reading walks that tree one
 * level at a time with awaited async queries and fills Sections and Items. Saving stores the
 * links, then the designs, sections and items. It upserts when the design GUID is already stored
 * and inserts otherwise, and it copies image items to local storage before they are saved.
 * AddAllPrintDesignsType adds PrintDesignsType rows without duplicating a DesignType.
 */
using PosSmartDevices.Data;
using PosSmartDevices.Enum;
using PosSmartDevices.Extenstions;
using PosSmartDevices.Models.PrintDesigns;
using System.Linq;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

[assembly: Xamarin.Forms.Dependency(typeof(PosSmartDevices.Services.SqlLiteServices.SqliteRelatedPrintDesignService))]
namespace PosSmartDevices.Services.SqlLiteServices
{
    public class SqliteRelatedPrintDesignService : SqlLiteDataService<RelatedPrintDesign>
    {
        public async Task<List<RelatedPrintDesign>> GetRelatedPrintDesgins()
        {
            // CurrentPosCard must be set here, because its Guid selects which links are loaded.
            Guid posGuid = InMemoryDataRepository.GetInMemoryDataRepository().CurrentPosCard.Guid;

            // Get the RelatedPrintDesigns.
            List<RelatedPrintDesign> relatedPrintDesigns = 
                                   await AsyncConnection.Table<RelatedPrintDesign>().Where(rPrintDesign => rPrintDesign.StationGUID == posGuid).ToListAsync();

            // Foreach related print design, get the respective printDesign.
            foreach (var relatedPrintDesign in relatedPrintDesigns)
            {
                // Runs one query per link, one per design and one per section, each awaited in
                // turn, so the query count grows with the size of the tree.
                List<PrintDesign> printDesigns = await AsyncConnection.Table<PrintDesign>().Where(pDesign => pDesign.GUID == relatedPrintDesign.PrintDesignGUID).ToListAsync();

                // Foreach printDesign in printDesigns, get the respective sections
                foreach (var printDesign in printDesigns)
                {
                    List<PrintSection> sections = await AsyncConnection.Table<PrintSection>().Where(pSection => pSection.ParentGUID == printDesign.GUID).ToListAsync();
                    printDesign.Sections = sections;

                    // Foreach section in sections, get the respective items
                    foreach (var section in printDesign.Sections)
                    {
                        List<PrintSectionItem> items = await AsyncConnection.Table<PrintSectionItem>().Where(pSectinoItem => pSectinoItem.ParentGUID == section.GUID).ToListAsync();
                        section.Items = items;
                    }
                }
            }


            return relatedPrintDesigns;
        }

        /// <summary>
        /// Writes the links, then for each link its designs, their sections and the sections'
        /// items. No transaction is opened here, so rows written before an exception stay saved;
        /// any exception makes the method return false.
        /// </summary>
        public async Task<bool> AddRelatedPrintDesign (List<RelatedPrintDesign> relatedPrintDesigns)
        {
            bool processResult = false;
            try
            {
                await AddAll(relatedPrintDesigns);
                foreach (var relatedPrintDesign in relatedPrintDesigns)
                {
                    // Counts stored designs with this link's GUID to choose between replacing
                    // existing rows and plain inserts; the ORDER BY has no effect on the count.
                    String query = "SELECT COUNT(*) FROM PrintDesign WHERE GUID = ? ORDER BY Number";
                    int res = await AsyncConnection.ExecuteScalarAsync<int>(query, relatedPrintDesign.PrintDesignGUID);

                    if(res > 0)
                    {
                        var result = Connection.InsertOrReplaceAll(relatedPrintDesign.PrintDesigns);
                        foreach (var printDesign in relatedPrintDesign.PrintDesigns)
                        {
                            result = Connection.InsertOrReplaceAll(printDesign.Sections);
                            foreach (var section in printDesign.Sections)
                            {
                                // StoreImagesLocallyAndUpdatePath runs before the items are
                                // written, so any change it makes to these items is saved with
                                // them.
                                var imageSectionItems = section.Items.Where(x => x.Type == PrintSectionItemType.Image || x.Type == PrintSectionItemType.InternalImage);
                                if (imageSectionItems != null && imageSectionItems.Count() > 0)
                                    await Utilities.ImageManager.StoreImagesLocallyAndUpdatePath(imageSectionItems);

                                result = Connection.InsertOrReplaceAll(section.Items);
                            }
                        }
                    }
                    else
                    {
                        // The design GUID is not stored yet, so the designs, sections and items
                        // all use plain inserts.
                        var result = Connection.InsertAll(relatedPrintDesign.PrintDesigns);
                        foreach (var printDesign in relatedPrintDesign.PrintDesigns)
                        {
                            result = Connection.InsertAll(printDesign.Sections);
                            foreach (var section in printDesign.Sections)
                            {
                                var imageSectionItems = section.Items.Where(x => x.Type == PrintSectionItemType.Image || x.Type == PrintSectionItemType.InternalImage);
                                if (imageSectionItems != null && imageSectionItems.Count() > 0)
                                    await Utilities.ImageManager.StoreImagesLocallyAndUpdatePath(imageSectionItems);

                                result = Connection.InsertAll(section.Items);
                            }
                        }
                    }
                }
                processResult = true;
            }
            catch (Exception ex)
            {
                processResult = false;
            }

            return processResult;
        }

        /// <summary>
        /// Items, sections, designs, links and design types are cleared in one transaction; on
        /// error it rolls back and returns false.
        /// </summary>
        public bool DeleteAllRelatedPrintDesigns()
        {
            try
            {
                Connection.BeginTransaction();
                Connection.DeleteAll<PrintSectionItem>();
                Connection.DeleteAll<PrintSection>();
                Connection.DeleteAll<PrintDesign>();
                Connection.DeleteAll<RelatedPrintDesign>();
                Connection.DeleteAll<PrintDesignsType>();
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
        /// Inserts each type only when no row with the same DesignType exists, so repeated calls
        /// add no duplicates; null or empty input returns false. The four values bind by column
        /// position in the order Guid, Number, Name, DesignType.
        /// </summary>
        public bool AddAllPrintDesignsType(List<PrintDesignsType> printDesigns)
        {
            bool result = false;
            if (printDesigns == null || printDesigns.Count == 0)
                return false;
            try
            {
                foreach (var printDesignModel in printDesigns)
                {
                    // The fifth parameter repeats DesignType for the NOT EXISTS check; Execute
                    // returns 1 when the row is inserted and 0 when it is skipped.
                    string command = "INSERT INTO PrintDesignsType SELECT ?, ?, ?, ? WHERE NOT EXISTS(SELECT 1 FROM PrintDesignsType WHERE DesignType = ?)";
                    int res = Connection.Execute(command, printDesignModel.Guid, printDesignModel.Number, printDesignModel.Name, printDesignModel.DesignType, printDesignModel.DesignType);
                    // true means only that the loop ran without an exception, not that any row was
                    // inserted.
                    result = true;
                }
            }
            catch (Exception ex)
            {
                Connection.Rollback();
                return false;
            }
            return result;

        }
    }
}

/*
 * Stores special offers in SQLite with their groups, material conditions, slides and related
 * items, and reads them back as object graphs built by one child query per offer and per group. It
 * also builds raw SQL that lists the materials an offer covers: GetSORelatedMaterialSQLCmd turns
 * the offer's group entries into GUID IN lists, and both the count method and the paged-list
 * method use it, so they must bind exactly the placeholders it emits. GetSOCompundMaterials and
 * GetOfferGroupByItemGuid resolve single items against an offer. NotifyifNewSpecialOffersAdded
 * compares the live table with the Temp snapshot that SaveSpecialOfffersTemporary last wrote, so
 * the snapshot has to be taken first.
 */
using PosSmartDevices.Data;
using PosSmartDevices.Enum;
using PosSmartDevices.Extenstions;
using PosSmartDevices.Models;
using PosSmartDevices.Models.SpecialOffers;
using PosSmartDevices.PageModels.GridViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

[assembly: Xamarin.Forms.Dependency(typeof(PosSmartDevices.Services.SqlLiteServices.SqliteSpecialOffersService))]
namespace PosSmartDevices.Services.SqlLiteServices
{
    /// <summary>
    /// The assembly attribute above registers it with Xamarin.Forms DependencyService, and
    /// Connection is inherited from SqlLiteDataService.
    /// </summary>
    public class SqliteSpecialOffersService : SqlLiteDataService<SpecialOffer>
    {
        /// <summary>
        /// Filled by GetSpecialOffers. It is reused only when that method is called with reload
        /// false after a first load; otherwise it is rebuilt on every call.
        /// </summary>
        List<SpecialOffer> _specialOffers;

        /// <summary>
        /// Inserts the offers and every child collection in one transaction and returns true on
        /// commit. Any exception rolls back all rows from this call and reaches the caller only as
        /// false.
        /// </summary>
        public bool AddSpecialOffers(List<SpecialOffer> specialOffers)
        {
            try
            {
                // Opened before the first insert so that offers and their children commit or roll
                // back together.
                Connection.BeginTransaction();

                Connection.InsertAll(specialOffers);

                foreach (var specialOffer in specialOffers)
                {
                    //Related Special Offer Group
                    AddSpecialOfferGroups(specialOffer.SpecialOfferGroups);

                    //Related Special Offer Material Conditions
                    Connection.InsertAll(specialOffer.SpecialOfferMaterialConditions, false);

                    //Related Special Offer Slides
                    Connection.InsertAll(specialOffer.SpecialOfferSlides, false);
                }

                Connection.Commit();
                return true;
            }
            catch (Exception)
            {
                // The exception is not rethrown, so callers see only the false result.
                Connection.Rollback();
                return false;
            }
        }

        /// <summary>
        /// Inserts a batch of offer groups, then each group's related materials and related groups.
        /// The false argument is sqlite-net's runInTransaction, because the call runs inside the
        /// transaction that AddSpecialOffers has already opened.
        /// </summary>
        void AddSpecialOfferGroups(List<SpecialOfferGroup> specialOfferGroups)
        {
            Connection.InsertAll(specialOfferGroups, false);

            foreach (var specialOfferGroup in specialOfferGroups)
            {
                //Related to this special offer group over material 
                Connection.InsertAll(specialOfferGroup.RelatedMaterials, false);
                //Related to this special offer group over group
                Connection.InsertAll(specialOfferGroup.RelatedGroups, false);
            }
        }

        /// <summary>
        /// Sets IsQtyExpired on one offer, then calls FetchSpecialOffers on the shared
        /// InMemoryDataRepository. The fetch comes after the UPDATE, so it runs against the changed
        /// row.
        /// </summary>
        public void UpdateOfferState(Guid offerGuid)
        {
            string strSql = string.Format(@"UPDATE SpecialOffer SET IsQtyExpired = 1 WHERE GUID = '{0}'", offerGuid);
            Connection.Execute(strSql);

            InMemoryDataRepository repositry = InMemoryDataRepository.GetInMemoryDataRepository();
            repositry.FetchSpecialOffers();
        }

        /// <summary>
        /// Returns all offers with groups, material conditions, slides and related items attached.
        /// With reload false and a list already cached, the database is not read and the same list
        /// instance is returned.
        /// </summary>
        public List<SpecialOffer> GetSpecialOffers(bool reload = true)
        {
            if (_specialOffers == null
                || reload)
            {
                // Each offer costs three child queries, and each of its groups two more, so the
                // number of queries grows with the number of offers and groups.
                _specialOffers = Connection.Table<SpecialOffer>().ToList();
                if (_specialOffers != null)
                {
                    foreach (var specialOffer in _specialOffers)
                    {
                        specialOffer.SpecialOfferGroups = Connection.Table<SpecialOfferGroup>().Where(SOfferGroup => SOfferGroup.SpecialOfferGUID == specialOffer.GUID).ToList();
                        specialOffer.SpecialOfferMaterialConditions = Connection.Table<SpecialOfferMaterialCondition>().Where(SOfferMaterialConditions => SOfferMaterialConditions.SpecialOfferGUID == specialOffer.GUID).ToList();
                        // Slides are sorted by FromQty because UpdateToQtyInSlidesSpecialOffer
                        // derives each ToQty from the next slide in list order.
                        specialOffer.SpecialOfferSlides = Connection.Table<SpecialOfferSlide>().Where(SOSlides => SOSlides.SpecialOfferGUID == specialOffer.GUID).OrderBy(s => s.FromQty).ToList();

                        //Update ToQty in SpecialOfferSlides
                        UpdateToQtyInSlidesSpecialOffer(specialOffer.SpecialOfferSlides);

                        foreach (var group in specialOffer.SpecialOfferGroups)
                        {
                            //Related to this special offer group over group
                            group.RelatedGroups = Connection.Table<SpecialOfferRelatedItem>().Where(item => item.IsGroup == true && item.OfferGroupGuid == group.GUID).ToList();

                            //Related to this special offer group over material
                            group.RelatedMaterials = Connection.Table<SpecialOfferRelatedItem>().Where(item => item.IsGroup == false && item.OfferGroupGuid == group.GUID).ToList();
                        }
                    }
                }
            }

            return _specialOffers;
        }

        /// <summary>
        /// Counts the materials an offer covers, optionally filtered by name. It returns 0 when no
        /// query is built, which happens when the offer has no matching group entries.
        /// </summary>
        public int GetSORelatedMaterialCount(Guid soGuid, string filterName, bool isOfferGroup)
        {
            int iCount = 0;
            string strSearchQuery = null;
            String tableColumnWhereCondition = String.Empty;
            try
            {
                // The count form has no ordering, no image join and no LIMIT, so only the two LIKE
                // placeholders need values.
                strSearchQuery = GetSORelatedMaterialSQLCmd(soGuid, 0, 0, filterName, false, true, isOfferGroup);
                if (!String.IsNullOrEmpty(strSearchQuery))
                {
                    // The filter is bound twice, wrapped in % wildcards, once for Name and once
                    // for LatinName. For example, "cola" matches "Diet Cola" in either column.
                    if (!String.IsNullOrEmpty(filterName))
                        iCount = Connection.ExecuteScalar<int>(strSearchQuery, "%" + filterName + "%", "%" + filterName + "%");
                    else
                        iCount = Connection.ExecuteScalar<int>(strSearchQuery);

                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return iCount;
        }

        /// <summary>
        /// Returns one page of the offer's covered materials as CellViewModel rows, or null rather
        /// than an empty list when no query is built.
        /// </summary>
        public List<CellViewModel> GetSORelatedMaterial(Guid soGuid, int pageIndex, int rows,string filterName, bool isRtl, bool isOfferGroup)
        {
            List<CellViewModel> MaterialWithAllCell = null;
            string strSearchQuery = null;
            try
            {
                strSearchQuery = GetSORelatedMaterialSQLCmd(soGuid, pageIndex, rows, filterName, isRtl, false, isOfferGroup);
                if (!String.IsNullOrEmpty(strSearchQuery))
                {
                    // Arguments follow the placeholder order in the SQL: two LIKE patterns, then
                    // rows for LIMIT and pageIndex for OFFSET. pageIndex is used directly as a row
                    // offset, so rows 20 with pageIndex 40 yields rows 41 to 60.
                    if (!String.IsNullOrEmpty(filterName))
                        MaterialWithAllCell = Connection.Query<CellViewModel>(strSearchQuery, "%" + filterName + "%", "%" + filterName + "%", rows, pageIndex).ToList();
                    else
                        MaterialWithAllCell = Connection.Query<CellViewModel>(strSearchQuery).ToList();

                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return MaterialWithAllCell;
        }

        /// <summary>
        /// Builds the SELECT for an offer's covered materials, or returns null when the offer has
        /// no entries for the isOfferGroup flag or none of them produce GUIDs. Group-type entries
        /// expand to child groups matched on mt.GroupGUID, and Material-type entries match on
        /// mt.GUID. Compound-type entries add their parent material's GUID. The two conditions are
        /// joined with OR, and the name filter, ordering and paging follow.
        /// </summary>
        public string GetSORelatedMaterialSQLCmd(Guid soGuid, int pageIndex, int rows,string filterName, bool isRtl, bool isCountQry = false, bool isOfferGroup = false)
        {
            List<SpecialOfferGroup> specialOfferGroups = null;
            List<Guid> groupGuids = null;
            List<RelatedGroup> chilGroups = null;
            List<Guid> chilGroupGuids = null;
            string strGroupGuidCmd = null;
            string strMaterialGuidmd = null;
            List<Guid> materialGuids = null;
            string likeCmd = null;
            string query = null;
            int length = 0;
            string pagination = String.Empty;

            try
            {
                // Added only when a filter is given. Its two ? placeholders must be bound by the
                // caller.
                if(!String.IsNullOrEmpty(filterName))
                    likeCmd = " and (mt.Name like ? or mt.LatinName like ? )";
                specialOfferGroups = GetSpecialOfferGroup(soGuid, isOfferGroup);
                if (specialOfferGroups != null && specialOfferGroups.Count > 0)
                {
                    groupGuids = specialOfferGroups.Where(sogm => sogm.SpecialOfferGrpType == SpecialOfferGroupType.Group).Select(model => model.ItemGUID).ToList();
                    if (groupGuids != null && groupGuids.Count > 0)
                    {
                        // Only the GUIDs of the groups that GetRelatedChildGroup returns enter the
                        // IN list. The offer's own group GUIDs are not added here.
                        chilGroups = GetSpecialOfferRelatedGroup(groupGuids);
                        chilGroupGuids = chilGroups.Select(model => model.GroupGuid).ToList();
                        strGroupGuidCmd = SQLHelper.ConvertToInCommaSeprated(chilGroupGuids);
                    }

                    materialGuids = specialOfferGroups.Where(sogm => sogm.SpecialOfferGrpType == SpecialOfferGroupType.Material).Select(model => model.ItemGUID).ToList();
                    // Compound entries contribute ParentItemGUID, deduplicated, so each parent
                    // material appears once. GetSOCompundMaterials lists the components under a
                    // chosen parent.
                    var compounds = specialOfferGroups.Where(sogm => sogm.SpecialOfferGrpType == SpecialOfferGroupType.Compound).Select(model => model.ParentItemGUID).Distinct().ToList();
                    materialGuids.AddRange(compounds);

                    if (materialGuids != null && materialGuids.Count > 0)
                    {
                        length = materialGuids.Count - 1;
                        strMaterialGuidmd = SQLHelper.ConvertToInCommaSeprated(materialGuids);
                    }
                    // Count queries skip ordering, since it would not change a count.
                    if (!isCountQry)
                    {
                        // Right-to-left mode sorts by Name. Otherwise LatinName is used, falling
                        // back to Name when LatinName is null or empty.
                        if(isRtl)
                            pagination = " order by mt.Name";
                        else
                            pagination = " order by  CASE WHEN (mt.LatinName IS NULL OR length(mt.LatinName) = 0) THEN mt.Name ELSE mt.LatinName END ";
                    }

                    // When there is neither a group list nor a material list, no query is built
                    // and null goes back to the callers, which then skip the database call.
                    if (strGroupGuidCmd != null || strMaterialGuidmd != null)
                    {
                        // Placeholders: {0} group condition, {1} " or " when both conditions
                        // exist, {2} material condition, {3} name filter, {4} ORDER BY, {5}
                        // paging. When a MaterialImage row exists for the material, its
                        // BackgroundImage is used instead of the material's own.
                        String strSQL = (isCountQry ? "select count(*) " : "select mt.GUID, mt.GroupGUID, mt.Code, mt.Name, mt.LatinName, mt.HasSegments, case when (mtImg.GUID is not null ) then mtImg.BackgroundImage else mt.BackgroundImage END as BackgroundImage ")
                          + "from  Material as mt " + (isCountQry ? String.Empty : "left join MaterialImage as mtImg on(mtImg.GUID = mt.GUID) ")
                          + "where ({0} {1} {2}) {3} {4} {5}";

                        if(!String.IsNullOrEmpty(filterName))
                        {
                            // In the filtered variant, paging uses ? placeholders, so the full
                            // query takes four bound values. For example, a group list with no
                            // material list gives where ( ( mt.GroupGUID in (...) ) ) followed by
                            // the LIKE clause.
                            query = String.Format(strSQL, strGroupGuidCmd == null ? String.Empty : String.Format(" ( mt.GroupGUID in ({0}) ) ", strGroupGuidCmd.ToString()), ((strGroupGuidCmd != null && strMaterialGuidmd != null) ? " or " : String.Empty), strMaterialGuidmd == null ? String.Empty : String.Format(" ( mt.GUID in ({0}) ) ", strMaterialGuidmd.ToString()), likeCmd, pagination, isCountQry ? String.Empty: " LIMIT ? OFFSET ?");

                        }
                        else
                        {
                            // In the unfiltered variant, rows and pageIndex are written into the
                            // SQL text, so the query takes no parameters.
                            query = String.Format(strSQL, strGroupGuidCmd == null ? String.Empty : String.Format(" ( mt.GroupGUID in ({0}) ) ", strGroupGuidCmd.ToString()), ((strGroupGuidCmd != null && strMaterialGuidmd != null) ? " or " : String.Empty), strMaterialGuidmd == null ? String.Empty : String.Format(" ( mt.GUID in ({0}) ) ", strMaterialGuidmd.ToString()), String.Empty, pagination, isCountQry ? String.Empty : String.Format(" LIMIT {0} OFFSET {1} ", rows, pageIndex));
                        }

                    }
                    else
                        query = null;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return query;
        }

        /// <summary>
        /// Passes the group GUIDs straight to MaterialsService.GetRelatedChildGroup and returns its
        /// result.
        /// </summary>
        public List<RelatedGroup> GetSpecialOfferRelatedGroup(List<Guid> groupGuid)
        {
            List<RelatedGroup> relatedGroup = null;
            relatedGroup = SqlLiteDataRepository.MaterialsService.GetRelatedChildGroup(groupGuid);
            return relatedGroup;
        }

        /// <summary>
        /// Returns the offer's group entries whose IsOfferGroup matches the flag, written as 1 or
        /// 0. If the offer GUID does not exist, the inner join gives an empty list.
        /// </summary>
        public List<SpecialOfferGroup> GetSpecialOfferGroup(Guid soGuid, bool isOfferGroup)
        {
            List<SpecialOfferGroup> specialOfferGroup = null;
            String tableColumnWhereCondition = String.Empty;
            String query = String.Empty;
            try
            {
                tableColumnWhereCondition = String.Format(" (so.GUID =  '{0}' and sog.IsOfferGroup =  {1})", soGuid, isOfferGroup ? 1 : 0);
                query = String.Format("select  sog.* from SpecialOffer as so inner join SpecialOfferGroup as sog on (sog.SpecialOfferGUID = so.GUID) where {0}", tableColumnWhereCondition);
                specialOfferGroup = Connection.Query<SpecialOfferGroup>(query).ToList();
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return specialOfferGroup;
        }

        /// <summary>
        /// Finds one group entry of offer soGuid that covers itemGuid. It matches either a type 1
        /// entry meeting the parent-group condition, or a type 2 or 3 entry whose ItemGUID is the
        /// material or its Parent. Returns null when nothing matches. With LIMIT 1 and no ORDER BY,
        /// the query does not fix which of several matches is returned.
        /// </summary>
        public SpecialOfferGroup GetOfferGroupByItemGuid(Guid soGuid, Guid itemGuid, bool includeOfferGroupFilter = false, bool isOfferGroup = false)
        {
            List<SpecialOfferGroup> specialOfferGroup = null;
            SpecialOfferGroup sOfferGroup = null;

            String tableColumnWhereCondition = String.Empty;
            String orTableColumnWhereCondition = String.Empty;
            String materialParentGroupsQryStr = String.Empty;
            String query = String.Empty;
            String matParentParentGuidStr = String.Empty;
            String matAndParentGuidStr = string.Empty;
            try
            {
                tableColumnWhereCondition = string.Format(" (so.GUID =  '{0}')", soGuid);
                // The material is read first because its Parent and GroupGUID drive both branches
                // of the condition.
                var currentMaterial = SqlLiteDataRepository.MaterialsService.GetMaterialByGuid(itemGuid);
                matAndParentGuidStr = string.Format("'{0}'", itemGuid);
                // A non-empty Parent is added to the IN list, giving 'item','parent', so entries
                // placed on the parent material match too.
                if(!currentMaterial.Parent.IsNullOrEmpty())
                {
                    matParentParentGuidStr = currentMaterial.Parent.ToString();
                    matAndParentGuidStr += string.Format(",'{0}'", matParentParentGuidStr);
                }
                // The returned text is placed straight after sog.ItemGUID, so it must be a
                // complete condition tail. When it is empty, the type 1 branch matches any type 1
                // entry of the offer.
                materialParentGroupsQryStr = SqlLiteDataRepository.MaterialsService.GetRelatedParentGroupByItemGuidSQLInCmd(currentMaterial.GroupGUID);
                if (!string.IsNullOrEmpty(materialParentGroupsQryStr))
                    orTableColumnWhereCondition = string.Format("AND sog.ItemGUID {0}", materialParentGroupsQryStr);

                tableColumnWhereCondition += string.Format(" AND ((sog.SpecialOfferGrpType = 1 {0}) OR (sog.ItemGUID in( {1}) and (sog.SpecialOfferGrpType = 2 or sog.SpecialOfferGrpType = 3)))", orTableColumnWhereCondition, matAndParentGuidStr);
                // The IsOfferGroup filter applies only when requested. Otherwise entries of both
                // kinds qualify.
                if (includeOfferGroupFilter)
                    tableColumnWhereCondition += string.Format(" and (sog.IsOfferGroup = {0})", isOfferGroup? 1:0);
                query = string.Format("select  sog.* from SpecialOffer as so inner join SpecialOfferGroup as sog on (sog.SpecialOfferGUID = so.GUID) where {0}  LIMIT 1 ", tableColumnWhereCondition);

                specialOfferGroup = Connection.Query<SpecialOfferGroup>(query).ToList();
                if (specialOfferGroup != null && specialOfferGroup.Count > 0)
                    sOfferGroup = specialOfferGroup[0];

            }
            catch (Exception ex)
            {
                throw ex;
            }
            return sOfferGroup;
        }

        /// <summary>
        /// Sets each slide's ToQty to one less than the next slide's FromQty, so the list must
        /// already be sorted by FromQty. For example, FromQty 1, 5, 10 gives ToQty 4 and 9. The
        /// last slide keeps its existing ToQty, and a null next FromQty gives a null ToQty. An
        /// empty list is left unchanged.
        /// </summary>
        public void UpdateToQtyInSlidesSpecialOffer(List<SpecialOfferSlide> SpecialOfferSlides)
        {
            for (int i = 0; i < SpecialOfferSlides.Count; i++)
            {
                if (i < SpecialOfferSlides.Count - 1)
                {
                    SpecialOfferSlides[i].ToQty = SpecialOfferSlides[i + 1].FromQty == null ? null : SpecialOfferSlides[i + 1].FromQty - 1;
                }
            }
        }

        /*
        Save all offers in a Temp Table
        */
        public int SaveSpecialOfffersTemporary()
        {
            string SelectQry = "SELECT * FROM SpecialOffer";

            // Temp's columns follow SpecialOffer's column order because INSERT INTO Temp SELECT *
            // copies by position. Adding or reordering SpecialOffer columns needs the same change
            // here.
            Connection.Execute("CREATE TABLE IF NOT EXISTS Temp  (GUID Guid, Number INT, Name string,LatinName string,SpecialOfferType Type,Discount Type,IsDiscountPercentage BOOL,State INT,MaxQty DOUBLE, ExpireQty DOUBLE,IsNotifyWhenclosetoOffer BOOL,IsCompoundWithOffers BOOL,IsAppliedOnValueMultiplies BOOL,IsDateRange BOOl,IsTimeRange BOOL, StartDate DateTime,EndDate DateTime,StartTime DateTime,EndTime DateTime,Saturday BOOL,Sunday BOOL,Monday BOOL,Tuesday BOOL,Wednesday BOOL, Thursday BOOL,Friday BOOL, OfferQty DOUBLE, GrantQty DOUBLE, IsQtyExpired BOOL, IsTimeLinkedToDate BOOL, StartDateTime DateTime, EndDateTime DateTime, OfferSpentAmount  FLOAT)");

            // Clearing first makes Temp hold only the current offers, not rows left from earlier
            // snapshots.
            Connection.Execute("DELETE FROM  Temp");

            // Returns the row count reported by Execute, which is the number of offers copied.
            return Connection.Execute("INSERT INTO Temp  " + SelectQry + " ");

        }

        /// <summary>
        /// Returns true if any GUID now in SpecialOffer is missing from the Temp snapshot. Removed
        /// or edited offers do not count.
        /// </summary>
        public bool NotifyifNewSpecialOffersAdded()  // this method check if new special offers added into SpecialOffer Table
        {
            List<SpecialOffer> newSpecialOffers = Connection.Table<SpecialOffer>().OrderBy(n => n.Number).ToList();

            List<SpecialOffer> oldSpecialOffers = null;
            bool NewOffersAdded;
            string strSq;
            string Error;
            try
            {
                // If reading Temp fails, for example because the table was never created, the
                // message is kept and oldSpecialOffers stays null.
                strSq = "SELECT * FROM Temp Order BY Number";
                oldSpecialOffers = Connection.Query<SpecialOffer>(strSq);   //Execute SELECT Statement

            }
            catch (Exception e)
            {
                Error = e.Message;
            }
            NewOffersAdded = false;
            if (!(newSpecialOffers != null || oldSpecialOffers != null) || (newSpecialOffers == null && oldSpecialOffers != null))
            {
                return false;
            }
            else if (newSpecialOffers != null && oldSpecialOffers == null)
            {
                // A failed Temp read counts as new offers being present, even when SpecialOffer is
                // empty.
                return true;
            }
            else
            {
                // Stops at the first offer missing from the snapshot. A snapshot {A,B} with
                // current {A,B,C} returns true, current {A} returns false, and two empty tables
                // return false.
                foreach (var newSpecialOffer in newSpecialOffers)
                {
                    var v = oldSpecialOffers.FirstOrDefault(t => t.GUID == newSpecialOffer.GUID);
                    if (v != null)
                    {
                        NewOffersAdded = false;
                    }
                    else
                    {
                        NewOffersAdded = true;
                        break;
                    }
                }
                return NewOffersAdded;
            }
        }

        /// <summary>
        /// Lists an offer's compound components under one parent: the Compound-type entries'
        /// ItemGUIDs, limited to materials whose Parent is MatParentGuid. Returns null when the
        /// offer has no entries for the flag, or none of them are of Compound type.
        /// </summary>
        public List<CellViewModel> GetSOCompundMaterials(Guid soGuid, Guid MatParentGuid, bool isOfferGroup)
        {
            List<CellViewModel> MaterialWithAllCell = null;
            try
            {
                string strCmd = null;
                List<Guid> materialGuids = null;
                string query = null;
                int length = 0;
                try
                {
                    var specialOfferGroups = GetSpecialOfferGroup(soGuid, isOfferGroup);
                    if (specialOfferGroups == null || specialOfferGroups.Count == 0)
                        return MaterialWithAllCell;

                    materialGuids = specialOfferGroups.Where(sogm => sogm.SpecialOfferGrpType == SpecialOfferGroupType.Compound).Select(model => model.ItemGUID).ToList();
                    if (materialGuids == null || materialGuids.Count == 0)
                        return MaterialWithAllCell;

                    length = materialGuids.Count - 1;
                    strCmd = SQLHelper.ConvertToInCommaSeprated(materialGuids);

                    // Unlike the related-material query, this one selects Parent and takes
                    // BackgroundImage from Material only.
                    query = "select mt.GUID, mt.GroupGUID, mt.Code, mt.Name, mt.LatinName, mt.BackgroundImage, mt.HasSegments ,mt.Parent from  Material as mt where ({0} AND {1})";
                    query = string.Format(query, strCmd == null ? "'" + Guid.Empty + "'" : String.Format(" ( mt.GUID in ({0}) ) ", strCmd.ToString()), strCmd == null ? "'" + Guid.Empty + "'" : String.Format(" mt.Parent = '{0}' ", MatParentGuid.ToString()));

                    MaterialWithAllCell = Connection.Query<CellViewModel>(query).ToList();
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return MaterialWithAllCell;
        }

    }
}

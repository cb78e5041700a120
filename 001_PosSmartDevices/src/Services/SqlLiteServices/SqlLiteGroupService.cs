/*
 * Reads product groups from SQLite, both as paged grid cells and as single lookups. A GroupImage
 * row's image overrides the group's own BackgroundImage, and a linked special offer supplies
 * discount fields. The service also sets default images in bulk and inserts group images. The
 * count and page queries share the same filter, Name or LatinName LIKE %name%, so a pager can size
 * its pages from the count.
 */
using System.Collections.Generic;
using System.Linq;
using PosSmartDevices.Data;
using PosSmartDevices.Models;
using System;
using PosSmartDevices.PageModels.GridViewModels;
using PosSmartDevices.Extenstions;

[assembly: Xamarin.Forms.Dependency(typeof(PosSmartDevices.Services.SqlLiteServices.SqlLiteGroupService))]
namespace PosSmartDevices.Services.SqlLiteServices
{
	public class SqlLiteGroupService : SqlLiteDataService<Group>
    {
        #region Gets
        public IList<Group> GetGroups()
        {
            return Connection.Table<Group>().ToList();
        }

        /// <summary>
        /// An exception is swallowed and the method returns 0. The pattern is bound twice because
        /// the filter has two placeholders.
        /// </summary>
        public int GetGroupCount(string name = null)
        {
            string whereQuery = string.Empty;
            string query = string.Empty;
            int count = 0;
            try
            {
                if (!string.IsNullOrEmpty(name))
                    whereQuery = " where (gr.Name like ? or gr.LatinName like ? )";

                query = string.Format("select count(*) from  Groups as gr  {0} ", whereQuery);
                if (!string.IsNullOrEmpty(name))
                    count = Connection.ExecuteScalar<int>(query, "%" + name + "%", "%" + name + "%");
                else
                    count = Connection.ExecuteScalar<int>(query);
            }
            catch (Exception exp)
            {
                var expMessage = exp.Message;
            }
            return count;
        }

        /// <summary>
        /// pageIndex goes straight into OFFSET, so it is a row offset, not a page number: rows 20
        /// with pageIndex 40 returns rows 41 to 60. Right-to-left sorts by Name; otherwise it sorts
        /// by LatinName, falling back to Name when LatinName is null or empty. OfferPercentage and
        /// IsOfferPercentage are null when no SpecialOfferGroup link matches.
        /// </summary>
        public List<CellViewModel> GetGroupCellViewPage(int pageIndex, int rows, string name = null, bool isRtl = false)
        {
            List<CellViewModel> customerList = null;
            string whereQuery = string.Empty;
            string orderByQuery = string.Empty;
            string query = string.Empty;
            string rawQuery = string.Empty;

            try
            {
                if (!string.IsNullOrEmpty(name))
                    whereQuery = " where (gr.Name like ? or gr.LatinName like ? )";

                if (isRtl)
                    orderByQuery = " order by gr.Name";
                else
                    orderByQuery = " order by  CASE WHEN (gr.LatinName IS NULL OR LENGTH(gr.LatinName) = 0) THEN gr.Name ELSE gr.LatinName END ";

                rawQuery = "select gr.GroupGUID as GUID, gr.GroupGUID, gr.Code, gr.Name, gr.LatinName,case when(grImg.GUID is not null) then grImg.BackgroundImage else gr.BackgroundImage END as BackgroundImage,case when (offerGrList.ItemGUID is not null ) then offerGr.Discount else  null end as OfferPercentage, case when (offerGrList.ItemGUID is not null ) then offerGr.IsDiscountPercentage  else null end as IsOfferPercentage from  Groups as gr left join GroupImage as grImg on (grImg.GUID = gr.GroupGUID) left join SpecialOfferGroup as offerGrList on (gr.GroupGUID = offerGrList.ItemGUID and offerGrList.SpecialOfferGrpType = 1) left join SpecialOffer as offerGr on (offerGrList.SpecialOfferGUID = offerGr.GUID AND offerGr.type in(1,3,6))  {0}  {1} {2}";

                if (!string.IsNullOrEmpty(name))
                {
                    // The placeholders bind in order: the two LIKE patterns, then LIMIT, then
                    // OFFSET, matching the argument order.
                    query = string.Format(rawQuery, whereQuery, orderByQuery, " LIMIT ? OFFSET ?");
                    customerList = Connection.Query<CellViewModel>(query, "%" + name + "%", "%" + name + "%", rows, pageIndex);
                }
                else
                {
                    query = string.Format(rawQuery, whereQuery, orderByQuery, string.Format(" LIMIT {0} OFFSET {1}", rows, pageIndex));
                    customerList = Connection.Query<CellViewModel>(query);
                }
            }
            catch (Exception exp)
            {
                throw exp;
            }
            return customerList;
        }

        /// <summary>
        /// A null or empty GUID returns null. The image override is the same as in the page query,
        /// and only the first matching row is returned.
        /// </summary>
        public Group GetByGuid(Guid? groupGuid)
        {
            if (groupGuid.IsNullOrEmpty()) { return null; }
            List<Group> groupList = null;
            Group returnedItem = null;

            string query;
            string whereQuery = string.Empty;
            try
            {
                whereQuery = string.Format(" grp.GroupGuid = '{0}' ", groupGuid);
                query = string.Format("select grp.*, case when(grImg.GUID is not null) then grImg.BackgroundImage else grp.BackgroundImage END as BackgroundImage from Groups as grp left join GroupImage as grImg on (grImg.GUID = grp.GroupGUID) where {0} ", whereQuery.ToString());
                groupList = Connection.Query<Group>(query).ToList();

                if (groupList != null && groupList.Count > 0)
                    returnedItem = groupList[0];
            }
            catch (Exception exp)
            {
                throw exp;
            }
            return returnedItem;
        }
        #endregion

        #region Update
        /// <summary>
        /// The target set depends on the arguments: one group when guid is given, else the groups
        /// in modelGuid, else every group with a null or empty image. Returns false for an empty
        /// path or an exception, and true otherwise, even when no row changed.
        /// </summary>
        public bool SetDefaultImagePath(string defaultImageFullPath, Guid? guid = null, List<Guid> modelGuid = null)
        {
            bool setDefaultImage = false;
            if (string.IsNullOrEmpty(defaultImageFullPath))
                return setDefaultImage;
            string query = "UPDATE Groups SET BackgroundImage = ? where {0};";
            string whereCondition = " (BackgroundImage is null or length(BackgroundImage) = 0) ";
            string sqlQuery;
            int effectedRows = 0;
            try
            {
                if (!guid.IsNullOrEmpty())
                    whereCondition = string.Format("GroupGuid = '{0}'", guid.Value);
                else if (modelGuid != null && modelGuid.Count > 0)
                    whereCondition = string.Format(" GroupGuid IN ({0}) ", SQLHelper.ConvertToInCommaSeprated(modelGuid));

                sqlQuery = string.Format(query, whereCondition);
                effectedRows = Connection.Execute(sqlQuery, defaultImageFullPath);

                setDefaultImage = true;
            }
            catch (Exception)
            {
            }

            return setDefaultImage;
        }

        /// <summary>
        /// InsertOrReplaceAll runs inside a transaction. The result is true only when at least one
        /// row was affected; a null or empty list, or an exception, returns false.
        /// </summary>
        public bool AddImageAll(IList<GroupImage> entities)
        {
            int effectedRows = 0;
            bool inserted = false;

            if (entities == null || entities.Count == 0)
                return inserted;

            try
            {
                effectedRows = Connection.InsertOrReplaceAll(entities, true);

                if (effectedRows > 0)
                    inserted = true;
            }
            catch (Exception)
            {

            }
            return inserted;
        }
        #endregion
    }
}

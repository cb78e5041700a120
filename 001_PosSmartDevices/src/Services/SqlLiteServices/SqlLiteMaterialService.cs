/*
 * Reads and updates material records in a local SQLite database through the inherited Connection,
 * and the assembly attribute registers the class with the Xamarin.Forms DependencyService. Two
 * in-memory lists cache every row and the rows whose Parent is Guid.Empty. Initialize clears them,
 * and GetMaterial and GetSubMaterial read through them, so those lookups see the table as it was
 * at the last load. The count and paging methods share one pattern: filterBy "GROUP" or "NAME"
 * chooses the WHERE fragments, and GetRelatedChildGroupSQLInCmd expands a group GUID into an IN
 * clause over related groups using recursive CTEs. A second query over GroupItem adds materials
 * linked to that group. Name patterns are bound as parameters, while GUIDs and paging values are
 * formatted into the SQL text; most methods swallow exceptions and return null, false, 0 or an
 * empty string, but several lookups near the end rethrow.
 */
#region

using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using PosSmartDevices.Data;
using PosSmartDevices.Extenstions;
using PosSmartDevices.Models;
using PosSmartDevices.PageModels.GridViewModels;

#endregion

[assembly: Xamarin.Forms.Dependency(typeof(PosSmartDevices.Services.SqlLiteServices.SqlLiteMaterialService))]
namespace PosSmartDevices.Services.SqlLiteServices
{
    /// <summary>
    /// Material data service built on the generic SQLite base, adding cached lists, group-aware
    /// counting and paging, offer lookups and image-path updates for the Material table.
    /// </summary>
    public class SqlLiteMaterialService : SqlLiteDataService<Material>
    {
        /// <summary>
        /// Filled lazily by GetMaterials with the rows whose Parent equals Guid.Empty; null means
        /// it has not been loaded since the last Initialize.
        /// </summary>
        private IList<Material> _localMaterialList;
        /// <summary>
        /// Filled lazily by GetMaterialsWihSubItem with every Material row, sub-items included;
        /// null means it has not been loaded yet.
        /// </summary>
        private IList<Material> _localMaterialWithSubItemList;

        /// <summary>
        /// Drops both caches so the next GetMaterials or GetMaterialsWihSubItem call reloads from
        /// the table. If the Material table changes and this is not called, GetMaterial and
        /// GetSubMaterial keep returning the old rows.
        /// </summary>
        public override void Initialize()
        {
            _localMaterialList = null;
            _localMaterialWithSubItemList = null;
        }

        public IList<Material> GetMaterialsWihSubItem()
        {
            // The ?? assignment loads the whole table on the first call and returns that same list
            // instance on later calls until Initialize resets it.
            return _localMaterialWithSubItemList ?? ( _localMaterialWithSubItemList = Connection.Table<Material>().ToList() );
        }

        public IList<Material> GetMaterials()
        {
            // Keeps only rows whose Parent equals Guid.Empty, so this cache never holds
            // sub-materials and GetMaterial cannot find them.
            return _localMaterialList ?? ( _localMaterialList = Connection.Table<Material>().Where( model => model.Parent == Guid.Empty ).ToList() );
        }

        /// <summary>
        /// Writes MaterialImage rows through InsertOrReplaceAll. Returns false for null or empty
        /// input, when the call reports zero rows, or when it throws, because the exception is
        /// swallowed.
        /// </summary>
        public bool AddImageAll( IList<MaterialImage> entities )
        {
            int result = 0;
            bool success = false;
            if ( entities == null || entities.Count == 0 )
                return success;
            try
            {
                result = Connection.InsertOrReplaceAll( entities, true );
                if ( result > 0 )
                    success = true;
            }
            catch ( Exception )
            {
            }
            return success;
        }

        /// <summary>
        /// Counts using the GROUP filter. A null groupGuid applies no group clause and skips the
        /// GroupItem count, so the result is the count of all top-level materials.
        /// </summary>
        public int GetMaterialCountByGroup( Guid? groupGuid = null )
        {
            string filterBy = "GROUP";
            return GetMaterialCount( filterBy, groupGuid );
        }

        /// <summary>
        /// Counts using the NAME filter. Both name and groupGuid are optional, and each adds its
        /// own clause only when it is supplied.
        /// </summary>
        public int GetMaterialCountByName( string name = null, Guid? groupGuid = null )
        {
            string filterBy = "NAME";
            return GetMaterialCount( filterBy, groupGuid, name );
        }

        /// <summary>
        /// Returns the number of top-level Material rows matched by their own GroupGUID, plus, when
        /// a group is given, the number matched through GroupItem rows with ItemType 1. filterBy is
        /// compared with GROUP and NAME ignoring case; any other value applies no filter. On an
        /// exception the message is read and dropped, and the count reached so far is returned, so
        /// a failure in the second query still returns the first count.
        /// </summary>
        public int GetMaterialCount( string filterBy, Guid? groupGuid = null, string name = null )
        {
            string criGroup = string.Empty;
            int materialCount = 0;
            int collectiveMaterialCount = 0;
            string inString = string.Empty;
            string inCommaSeprated = null;
            string sqlCmdMT = string.Empty;
            string sqlCmdCT = string.Empty;
            string nameCri = string.Empty;
            string collectiveGroupCri = string.Empty;
            try
            {
                // GROUP uses the IN clause over the group's related groups when
                // GetRelatedChildGroupSQLInCmd returns one, and falls back to an equality test on
                // the single GUID only when that string is empty.
                if ( string.Compare( filterBy, "GROUP", true ) == 0 && !groupGuid.IsNullOrEmpty() )
                {
                    inCommaSeprated = GetRelatedChildGroupSQLInCmd( groupGuid.Value );
                    if ( !string.IsNullOrEmpty( inCommaSeprated ) )
                    {
                        criGroup = string.Format( " and (mt.GroupGUID  {0})", inCommaSeprated );
                        collectiveGroupCri = string.Format( " and (gri.GroupGUID  {0})", inCommaSeprated );
                    }
                    else
                    {
                        criGroup = string.Format( " and (mt.GroupGUID = '{0}')", groupGuid );
                        collectiveGroupCri = string.Format( " and (gri.GroupGUID  = '{0}' )", groupGuid );
                    }
                }
                // NAME has no equality fallback. When the IN string is empty, the group
                // restriction is left out of both queries.
                if ( string.Compare( filterBy, "NAME", true ) == 0 )
                {
                    // The two ? placeholders are later bound to the same pattern, so the text can
                    // match either Name or LatinName.
                    if ( !string.IsNullOrEmpty( name ) )
                        nameCri = " and (mt.Name like ? or mt.LatinName like ? )";
                    if ( !groupGuid.IsNullOrEmpty() )
                    {
                        inCommaSeprated = GetRelatedChildGroupSQLInCmd( groupGuid.Value );
                        if ( !string.IsNullOrEmpty( inCommaSeprated ) )
                        {
                            criGroup = string.Format( " and (mt.GroupGUID  {0})", inCommaSeprated );
                            collectiveGroupCri = string.Format( " and (gri.GroupGUID  {0})", inCommaSeprated );
                        }
                    }
                }

                // The Parent condition keeps only materials that are not sub-items. {0} receives
                // the name clause and {1} the group clause, either of which may be empty.
                sqlCmdMT = string.Format( @"select count(*) from  Material as mt where (mt.Parent is null or mt.Parent = '00000000-0000-0000-0000-000000000000')  {0} {1} ",
                                            nameCri, criGroup );
                // Parameters are bound under exactly the condition that set nameCri, so the
                // placeholder count always matches. For example, name "tea" binds "%tea%" to both
                // placeholders.
                if ( string.Compare( filterBy, "NAME", true ) == 0 && !string.IsNullOrEmpty( name ) )
                    materialCount = Connection.ExecuteScalar<int>( sqlCmdMT, "%" + name + "%", "%" + name + "%" );
                else
                    materialCount = Connection.ExecuteScalar<int>( sqlCmdMT );

                // The GroupItem count runs only when a group is given. It reuses nameCri, so with
                // a name the same two patterns are bound again for this query.
                if ( !groupGuid.IsNullOrEmpty() )
                {
                    sqlCmdCT = string.Format(
                                                @"select count(*) from  GroupItem as gri inner join Material as mt  on (mt.GUID = gri.MatGuid AND gri.ItemType = 1) where (mt.Parent is null or mt.Parent = '00000000-0000-0000-0000-000000000000')  {0} {1} ", nameCri,
                                                collectiveGroupCri );
                    if ( string.Compare( filterBy, "NAME", true ) == 0 && !string.IsNullOrEmpty( name ) )
                        collectiveMaterialCount = Connection.ExecuteScalar<int>( sqlCmdCT, "%" + name + "%", "%" + name + "%" );
                    else
                        collectiveMaterialCount = Connection.ExecuteScalar<int>( sqlCmdCT );
                    // The two counts are added as they are. For example, 10 direct matches and 3
                    // GroupItem matches return 13.
                    materialCount += collectiveMaterialCount;
                }
            }
            catch ( Exception ex )
            {
                string stri = ex.Message;
            }
            return materialCount;
        }

        /// <summary>
        /// Forwards to GetMaterialsRNDByPage with filterBy NAME. Note that the callee takes
        /// groupGuid before name, so the arguments are reordered here.
        /// </summary>
        public List<CellViewModel> GetMaterialsRNDPageByName( int pageIndex,
                                                                int rows,
                                                                string name,
                                                                bool isRtl = false,
                                                                Guid? groupGuid = null )
        {
            string filterBy = "NAME";
            return GetMaterialsRNDByPage( filterBy, pageIndex, rows, groupGuid, name, isRtl );
        }

        /// <summary>
        /// Forwards to GetMaterialsRNDByPage with filterBy GROUP and no name.
        /// </summary>
        public List<CellViewModel> GetMaterialsRNDPageByGroup( int pageIndex,
                                                                    int rows,
                                                                    Guid? groupGuid = null,
                                                                    bool isRtl = false )
        {
            string filterBy = "GROUP";
            return GetMaterialsRNDByPage( filterBy, pageIndex, rows, groupGuid, null, isRtl );
        }

        /// <summary>
        /// Returns one page of top-level materials as CellViewModel rows, with any active offer
        /// discount joined in. It filters only on Material.GroupGUID, so it adds no
        /// GroupItem-linked materials and no MaterialImage overrides. Any exception is swallowed
        /// and null is returned.
        /// </summary>
        public List<CellViewModel> GetMaterialsRNDByPage( string filterBy,
                                                            int pageIndex,
                                                            int rows,
                                                            Guid? groupGuid = null,
                                                            string name = null,
                                                            bool isRtl = false )
        {
            List<CellViewModel> objList = null;
            string criteria = string.Empty;
            string criGroup = string.Empty;
            string sqlCmd = string.Empty;
            string cmdSQL = string.Empty;
            string inCommaSeprated = null;
            try
            {
                // Same GROUP rule as GetMaterialCount: the IN clause when one is available,
                // otherwise equality on the GUID.
                if ( string.Compare( filterBy, "GROUP", true ) == 0 && !groupGuid.IsNullOrEmpty() )
                {
                    inCommaSeprated = GetRelatedChildGroupSQLInCmd( groupGuid.Value );
                    if ( !string.IsNullOrEmpty( inCommaSeprated ) )
                        criGroup = string.Format( " and (mt.GroupGUID  {0})", inCommaSeprated );
                    else
                        criGroup = string.Format( " and (mt.GroupGUID = '{0}')", groupGuid );
                }
                // For NAME with a group, criGroup joins the group clause and then the name clause.
                // The group clause has no placeholders, so the two name patterns are the only
                // bound values before LIMIT. Without a group, only the name clause is used.
                if ( string.Compare( filterBy, "NAME", true ) == 0 )
                {
                    if ( !groupGuid.IsNullOrEmpty() )
                    {
                        inCommaSeprated = GetRelatedChildGroupSQLInCmd( groupGuid.Value );
                        criGroup = string.Format( " {0}  {1}",
                                                  string.Format( " and (mt.GroupGUID  {0})", inCommaSeprated ),
                                                  string.IsNullOrEmpty( name ) ? string.Empty : "and (mt.Name like ? or mt.LatinName like ? )" );
                    }
                    else if ( !string.IsNullOrEmpty( name ) )
                        criGroup = " and (mt.Name like ? or mt.LatinName like ? )";
                }
                // Right-to-left layouts sort by Name. Other layouts sort by LatinName and fall
                // back to Name only when LatinName is NULL, so an empty LatinName sorts as empty.
                if ( isRtl )
                    criteria = " order by mt.Name";
                else
                    criteria = " order by  CASE WHEN mt.LatinName IS NULL THEN mt.Name ELSE mt.LatinName END ";
                // The two LEFT JOIN pairs find offers for the material's group
                // (SpecialOfferGrpType 1) and for the material itself (type 2), counting only
                // SpecialOffer.type 1, 3 or 6. For both the discount and its percentage flag, the
                // CASE takes the group offer first, then the material offer, else NULL. {0} holds
                // the filters, {1} the ordering and {2} the paging.
                cmdSQL =
                        @"select mt.GUID, mt.GroupGUID, mt.Code, mt.Name, mt.LatinName, mt.BackgroundImage, case when (offerGrList.ItemGUID is not null )
                        then offerGr.Discount when (offerMtList.ItemGUID is not null ) then offerMt.Discount else  null end
                        as OfferPercentage, case when (offerGrList.ItemGUID is not null ) then offerGr.IsDiscountPercentage 
                        when (offerMtList.ItemGUID is not null ) then offerMt.IsDiscountPercentage else null end as IsOfferPercentage from  Material as mt 
                        left join SpecialOfferGroup as offerGrList on (mt.GroupGUID = offerGrList.ItemGUID and offerGrList.SpecialOfferGrpType = 1) 
                        left join SpecialOffer as offerGr on (offerGrList.SpecialOfferGUID = offerGr.GUID AND offerGr.type in(1,3,6)) 
                        left join SpecialOfferGroup as offerMtList on (mt.GUID = offerMtList.ItemGUID and offerMtList.SpecialOfferGrpType = 2) 
                        left join SpecialOffer as offerMt on (offerMtList.SpecialOfferGUID = offerMt.GUID AND offerMt.type in(1,3,6)) 
                        where (mt.Parent is null or mt.Parent = '00000000-0000-0000-0000-000000000000')   {0}  {1} {2}";
                // pageIndex goes into OFFSET, so it is a row offset, not a page number. With rows
                // 20 and pageIndex 40, the query returns rows 41 to 60 of the ordered result. The
                // argument order matches the placeholders: two name patterns, then LIMIT, then
                // OFFSET.
                if ( string.Compare( filterBy, "NAME", true ) == 0 && !string.IsNullOrEmpty( name ) )
                {
                    sqlCmd = string.Format( cmdSQL, criGroup, criteria, " LIMIT ? OFFSET ?" );
                    objList = Connection.Query<CellViewModel>( sqlCmd, "%" + name + "%", "%" + name + "%", rows, pageIndex );
                }
                else
                {
                    // With no name parameters, LIMIT and OFFSET are formatted into the SQL text
                    // instead of bound.
                    sqlCmd = string.Format( cmdSQL, criGroup, criteria, string.Format( " LIMIT {0} OFFSET {1}", rows, pageIndex ) );
                    objList = Connection.Query<CellViewModel>( sqlCmd ).ToList();
                }
            }
            catch ( Exception )
            {
            }

            return objList;
        }



        /// <summary>
        /// Runs the given SQL statement exactly as passed. Returns false for null or empty input;
        /// otherwise returns true whenever Execute does not throw, even if no row changed.
        /// </summary>
        public bool UpdateImagePath( string sqlCmd )
        {
            bool success = false;
            if ( string.IsNullOrEmpty( sqlCmd ) )
                return success;
            int result = 0;
            try
            {
                result = Connection.Execute( sqlCmd );
                success = true;
            }
            catch ( Exception )
            {
            }
            return success;
        }

        /// <summary>
        /// Writes defaultImageFullPath into BackgroundImage, bound as the only parameter. The
        /// target is the row with GUID guid when guid is set; otherwise the GUIDs in matGuid;
        /// otherwise every row whose BackgroundImage is null or empty. guid takes precedence over
        /// matGuid, and explicitly targeted rows are overwritten even if they already have an
        /// image.
        /// </summary>
        public bool SetDefaultImagePath( string defaultImageFullPath, Guid? guid = null, List<Guid> matGuid = null )
        {
            bool success = false;
            if ( string.IsNullOrEmpty( defaultImageFullPath ) )
                return success;
            string sqlCmdFormat =
                    "UPDATE Material SET BackgroundImage = ? where {0};";
            // Default WHERE clause, used only when neither guid nor a non-empty matGuid is
            // supplied.
            string criteria = " (BackgroundImage is null or length(BackgroundImage) = 0) ";
            string sqlCmd = null;
            int result = 0;
            try
            {
                if ( !guid.IsNullOrEmpty() )
                    criteria = string.Format( "GUID = '{0}'", guid.Value );
                else if ( matGuid != null && matGuid.Count > 0 )
                    criteria = string.Format( " GUID IN ({0}) ", SQLHelper.ConvertToInCommaSeprated( matGuid ) );

                sqlCmd = string.Format( sqlCmdFormat, criteria );
                result = Connection.Execute( sqlCmd, defaultImageFullPath );
                // Success means only that Execute did not throw; the affected-row count is not
                // checked. A null or empty path returns false before any query runs.
                success = true;
            }
            catch ( Exception )
            {
            }
            return success;
        }

        /// <summary>
        /// Forwards to GetMaterialCellViewPage with filterBy NAME. The name is passed after
        /// groupGuid in the callee's parameter order.
        /// </summary>
        public List<MaterialCellViewModel> GetMaterialCellViewPageByName( int pageIndex,
                                                                            int rows,
                                                                            string name,
                                                                            bool isRtl = false,
                                                                            Guid? groupGuid = null )
        {
            string filterBy = "NAME";
            return GetMaterialCellViewPage( filterBy, pageIndex, rows, groupGuid, name, isRtl );
        }

        /// <summary>
        /// Forwards to GetMaterialCellViewPage with filterBy GROUP and no name.
        /// </summary>
        public List<MaterialCellViewModel> GetMaterialCellViewPageByGroup( int pageIndex,
                                                                                int rows,
                                                                                Guid? groupGuid = null,
                                                                                bool isRtl = false )
        {
            string filterBy = "GROUP";
            return GetMaterialCellViewPage( filterBy, pageIndex, rows, groupGuid, null, isRtl );
        }

        //get material from  matgroup and groupitem table with groupguid with page
        public List<MaterialCellViewModel> GetMaterialCellViewPage( string filterBy,
                                                                        int pageIndex,
                                                                        int rows,
                                                                        Guid? groupGuid = null,
                                                                        string name = null,
                                                                        bool isRtl = false )
        {
            // Returns one page of top-level materials as MaterialCellViewModel rows. When a group
            // is given, it merges materials whose own GroupGUID matches with materials linked
            // through GroupItem (ItemType 1). Returns null if any step throws.
            List<MaterialCellViewModel> objList = null;
            string criteria = string.Empty;
            string criGroup = string.Empty;
            string sqlCmd = string.Empty;
            string sqlCmdFormat1 = string.Empty;
            string sqlCmdFormat2 = string.Empty;
            string inCommaSeprated = null;
            string cmdSQL = string.Empty;
            string cmdSQL2 = string.Empty;
            string nameCri = string.Empty;
            string collectiveGroupCri = string.Empty;
            try
            {
                // GROUP sets both the direct (mt) and GroupItem (gri) group clauses, falling back
                // to equality on the GUID when the IN string is empty.
                if ( string.Compare( filterBy, "GROUP", true ) == 0 && !groupGuid.IsNullOrEmpty() )
                {
                    inCommaSeprated = GetRelatedChildGroupSQLInCmd( groupGuid.Value );
                    if ( !string.IsNullOrEmpty( inCommaSeprated ) )
                    {
                        criGroup = string.Format( " and (mt.GroupGUID  {0})", inCommaSeprated );
                        collectiveGroupCri = string.Format( " and (gri.GroupGUID  {0})", inCommaSeprated );
                    }
                    else
                    {
                        criGroup = string.Format( " and (mt.GroupGUID = '{0}')", groupGuid );
                        collectiveGroupCri = string.Format( " and (gri.GroupGUID  = '{0}' )", groupGuid );
                    }
                }
                // NAME sets the group clauses only when the IN string is non-empty. criGroup is
                // still empty at this point, so the += produces just this clause.
                if ( string.Compare( filterBy, "NAME", true ) == 0 )
                {
                    if ( !string.IsNullOrEmpty( name ) )
                        nameCri = " and (mt.Name like ? or mt.LatinName like ? )";
                    if ( !groupGuid.IsNullOrEmpty() )
                    {
                        inCommaSeprated = GetRelatedChildGroupSQLInCmd( groupGuid.Value );
                        if ( !string.IsNullOrEmpty( inCommaSeprated ) )
                        {
                            criGroup += string.Format( " and (mt.GroupGUID  {0})", inCommaSeprated );
                            collectiveGroupCri = string.Format( " and (gri.GroupGUID  {0})", inCommaSeprated );
                        }
                    }
                }
                // Right-to-left layouts sort by Name. Other layouts sort by the computed
                // OrderByName column, which falls back to Name when LatinName is NULL or empty.
                if ( isRtl )
                    criteria = " order by mt.Name";
                else
                    criteria = " order by OrderByName ";
                // Direct half of the query. BackgroundImage comes from MaterialImage when a row
                // with the same GUID exists, otherwise from Material, and the offer columns use
                // the group-first rule. {0} receives the name clause and {1} the group clause.
                sqlCmdFormat1 =
                        @"select mt.GUID AS GUID, mt.GroupGUID AS GroupGUID,  mt.Code AS Code, mt.Name AS Name, mt.LatinName AS LatinName, 
                            mt.HasSegments AS HasSegments,
                                case when (mt.LatinName is null OR length(mt.LatinName) = 0) 
                                            then mt.Name else mt.LatinName end AS OrderByName, case when (mtImg.GUID is not null ) 
                                            then mtImg.BackgroundImage else mt.BackgroundImage end AS BackgroundImage,  
                                case when (offerGrList.ItemGUID is not null ) then offerGr.Discount 
                                    when (offerMtList.ItemGUID is not null ) then 
                                    offerMt.Discount else  null end AS OfferPercentage, 
                                case when (offerGrList.ItemGUID is not null ) then offerGr.IsDiscountPercentage when
                                (offerMtList.ItemGUID is not null ) then offerMt.IsDiscountPercentage else null end AS IsOfferPercentage
                        from  Material as mt left join MaterialImage as mtImg on (mtImg.GUID = mt.GUID) left join SpecialOfferGroup as offerGrList 
                        on (mt.GroupGUID = offerGrList.ItemGUID   and offerGrList.SpecialOfferGrpType = 1) 
                        left join SpecialOffer as offerGr on (offerGrList.SpecialOfferGUID = offerGr.GUID AND offerGr.type in(1,3,6)) left join SpecialOfferGroup as offerMtList  on (mt.GUID = offerMtList.ItemGUID and offerMtList.SpecialOfferGrpType = 2) left join SpecialOffer as 
                        offerMt on (offerMtList.SpecialOfferGUID = offerMt.GUID AND offerMt.type in(1,3,6)) 
                        where (mt.Parent is null or mt.Parent = '00000000-0000-0000-0000-000000000000')   {0} {1}   ";
                if ( !groupGuid.IsNullOrEmpty() )
                {
                    // GroupItem half, built only when a group is given: the same columns for
                    // materials linked through GroupItem with ItemType 1, with gri.GroupGUID
                    // filtered by collectiveGroupCri.
                    sqlCmdFormat2 =
                            @"select mt.GUID AS GUID, mt.GroupGUID AS GroupGUID,  mt.Code AS Code, mt.Name AS Name, mt.LatinName AS LatinName, mt.HasSegments AS HasSegments,
                                case when (mt.LatinName is null OR length(mt.LatinName) = 0) then mt.Name else mt.LatinName end AS OrderByName, case when (mtImg.GUID is not null ) then mtImg.BackgroundImage
                            else mt.BackgroundImage end as BackgroundImage,  case when (offerGrList.ItemGUID is not null) then offerGr.Discount when (offerMtList.ItemGUID is not null ) then offerMt.Discount else  null end AS OfferPercentage, case when (offerGrList.ItemGUID is not null ) then offerGr.IsDiscountPercentage when (offerMtList.ItemGUID is not null ) then offerMt.IsDiscountPercentage else null end AS IsOfferPercentage  
                        from  GroupItem as gri inner join Material as mt  on (mt.GUID = gri.MatGuid AND gri.ItemType = 1) 
                        left join MaterialImage as mtImg on (mtImg.GUID = mt.GUID) 
                         left join SpecialOfferGroup as offerGrList  on (mt.GroupGUID = offerGrList.ItemGUID
                        and offerGrList.SpecialOfferGrpType = 1)  left join SpecialOffer as offerGr on (offerGrList.SpecialOfferGUID = offerGr.GUID AND offerGr.type in(1,3,6)) left join SpecialOfferGroup as offerMtList  on (mt.GUID = 
                        offerMtList.ItemGUID and offerMtList.SpecialOfferGrpType = 2) left join SpecialOffer as offerMt on (offerMtList.SpecialOfferGUID = 
                        offerMt.GUID AND offerMt.type in(1,3,6))  where (mt.Parent is null or mt.Parent = '00000000-0000-0000-0000-000000000000')   {0} {1}  ";
                    // UNION drops rows that are identical across both halves. Since both halves
                    // compute the same columns, a material matched both ways appears once. The
                    // ORDER BY and LIMIT appended below apply to the combined result.
                    sqlCmd =
                            string.Format( sqlCmdFormat1, nameCri, criGroup )
                                + " UNION  "
                                + string.Format( sqlCmdFormat2, nameCri, collectiveGroupCri );
                }
                else
                    sqlCmd = string.Format( sqlCmdFormat1, nameCri, criGroup );

                // With a name and a group, the SQL holds four name placeholders (two per half)
                // followed by LIMIT and OFFSET, so the pattern is passed four times. Without a
                // group, only the direct half exists and the pattern is passed twice.
                if ( string.Compare( filterBy, "NAME", true ) == 0 && !string.IsNullOrEmpty( name ) )
                {
                    cmdSQL = string.Format( "{0} {1} {2}", sqlCmd, criteria, " LIMIT ? OFFSET ?" );
                    if ( !groupGuid.IsNullOrEmpty() )
                        objList = Connection.Query<MaterialCellViewModel>( cmdSQL, "%" + name + "%", "%" + name + "%", "%" + name + "%", "%" + name + "%", rows, pageIndex );
                    else
                        objList = Connection.Query<MaterialCellViewModel>( cmdSQL, "%" + name + "%", "%" + name + "%", rows, pageIndex );
                }
                else
                {
                    // Without a name there are no placeholders, so the paging values are formatted
                    // into the text. pageIndex is a row offset here as well.
                    cmdSQL = string.Format( "{0}  {1}   {2}", sqlCmd, criteria,
                                            string.Format( " LIMIT {0} OFFSET {1}", rows, pageIndex ) );
                    objList = Connection.Query<MaterialCellViewModel>( cmdSQL ).ToList();
                }
            }
            catch ( Exception )
            {
            }

            return objList;
        }


        /// <summary>
        /// Forwards to GetMaterialsByPage with filterBy NAME; groupGuid is optional.
        /// </summary>
        public List<Material> GetMaterialsPageByName( int pageIndex,
                                                        int rows,
                                                        string name,
                                                        bool isRtl = false,
                                                        Guid? groupGuid = null )
        {
            string filterBy = "NAME";
            return GetMaterialsByPage( filterBy, pageIndex, rows, groupGuid, name, isRtl );
        }

        /// <summary>
        /// Forwards to GetMaterialsByPage with filterBy GROUP and no name.
        /// </summary>
        public List<Material> GetMaterialsPageByGroup( int pageIndex,
                                                        int rows,
                                                        Guid? groupGuid = null,
                                                        bool isRtl = false )
        {
            string filterBy = "GROUP";
            return GetMaterialsByPage( filterBy, pageIndex, rows, groupGuid, null, isRtl );
        }

        //get material from  matgroup and groupitem table with groupguid with page
        public List<Material> GetMaterialsByPage( string filterBy,
                                                    int pageIndex,
                                                    int rows,
                                                    Guid? groupGuid = null,
                                                    string name = null,
                                                    bool isRtl = false )
        {
            // Returns full Material rows (mt.* plus the two offer columns) for one page. It always
            // combines the direct query with the GroupItem query, whether or not a group is given.
            // Returns null if any step throws.
            List<Material> objList = null;
            string criteria = string.Empty;
            string criGroup = string.Empty;
            string sqlCmd = string.Empty;
            string sqlCmdFormat1 = string.Empty;
            string sqlCmdFormat2 = string.Empty;
            string inCommaSeprated = null;
            string cmdSQL = string.Empty;
            string cmdSQL2 = string.Empty;
            string nameCri = string.Empty;
            string collectiveGroupCri = string.Empty;
            try
            {
                // GROUP builds both group clauses as in GetMaterialCellViewPage, with the equality
                // fallback when the IN string is empty.
                if ( string.Compare( filterBy, "GROUP", true ) == 0 && !groupGuid.IsNullOrEmpty() )
                {
                    inCommaSeprated = GetRelatedChildGroupSQLInCmd( groupGuid.Value );
                    if ( !string.IsNullOrEmpty( inCommaSeprated ) )
                    {
                        criGroup = string.Format( " and (mt.GroupGUID  {0})", inCommaSeprated );
                        collectiveGroupCri = string.Format( " and (gri.GroupGUID  {0})", inCommaSeprated );
                    }
                    else
                    {
                        criGroup = string.Format( " and (mt.GroupGUID = '{0}')", groupGuid );
                        collectiveGroupCri = string.Format( " and (gri.GroupGUID  = '{0}' )", groupGuid );
                    }
                }
                // NAME sets the name clause and, when a group is given, both group clauses from
                // the IN string.
                if ( string.Compare( filterBy, "NAME", true ) == 0 )
                {
                    if ( !string.IsNullOrEmpty( name ) )
                        nameCri = " and (mt.Name like ? or mt.LatinName like ? )";
                    if ( !groupGuid.IsNullOrEmpty() )
                    {
                        inCommaSeprated = GetRelatedChildGroupSQLInCmd( groupGuid.Value );
                        criGroup = string.Format( " and (mt.GroupGUID  {0})", inCommaSeprated );
                        collectiveGroupCri = string.Format( " and (gri.GroupGUID  {0})", inCommaSeprated );
                    }
                }
                // Same ordering rule as GetMaterialsRNDByPage: Name for right-to-left layouts,
                // otherwise LatinName with a fallback to Name when LatinName is NULL.
                if ( isRtl )
                    criteria = " order by mt.Name";
                else
                    criteria = " order by  CASE WHEN mt.LatinName IS NULL THEN mt.Name ELSE mt.LatinName END ";
                // Direct half with one slot. The caller passes criGroup followed by nameCri; the
                // group clause holds no placeholders, so the two name patterns are still the first
                // bound values.
                sqlCmdFormat1 =
                        @"select mt.* ,case when (offerGrList.ItemGUID is not null ) then offerGr.Discount 
                    when (offerMtList.ItemGUID is not null ) then offerMt.Discount else  null end as OfferPercentage, 
                    case when (offerGrList.ItemGUID is not null ) then offerGr.IsDiscountPercentage when (offerMtList.ItemGUID is not null ) then 
                    offerMt.IsDiscountPercentage else null end as IsOfferPercentage from  Material as mt 
                    left join SpecialOfferGroup as offerGrList on (mt.GroupGUID = offerGrList.ItemGUID and offerGrList.SpecialOfferGrpType = 1) 
                    left join SpecialOffer as offerGr on (offerGrList.SpecialOfferGUID = offerGr.GUID AND offerGr.type in(1,3,6)) 
                     left join SpecialOfferGroup as offerMtList  on (mt.GUID = offerMtList.ItemGUID and offerMtList.SpecialOfferGrpType = 2) left join SpecialOffer as offerMt on 
                    (offerMtList.SpecialOfferGUID = offerMt.GUID AND offerMt.type in(1,3,6)) where (mt.Parent is null or mt.Parent = '00000000-0000-0000-0000-000000000000') {0}";
                // GroupItem half, filtered by name ({0}) and then by the gri group clause ({1}).
                // With no group, no gri filter applies, so this half returns every top-level
                // material linked through any GroupItem row with ItemType 1.
                sqlCmdFormat2 =
                        @"select mt.* ,case when (offerGrList.ItemGUID is not null ) then offerGr.Discount
                     when (offerMtList.ItemGUID is not null ) then offerMt.Discount else  null end as OfferPercentage, case when (offerGrList.ItemGUID is not null ) 
                    then offerGr.IsDiscountPercentage when (offerMtList.ItemGUID is not null ) then 
                    offerMt.IsDiscountPercentage else null end as IsOfferPercentage from  GroupItem as gri inner join Material as mt  
                    on (mt.GUID = gri.MatGuid AND gri.ItemType = 1)left join SpecialOfferGroup as offerGrList on (mt.GroupGUID = offerGrList.ItemGUID 
                    and offerGrList.SpecialOfferGrpType = 1) left join SpecialOffer as offerGr on 
                    (offerGrList.SpecialOfferGUID = offerGr.GUID AND offerGr.type in(1,3,6)) 
                     left join SpecialOfferGroup as offerMtList  on (mt.GUID = offerMtList.ItemGUID and offerMtList.SpecialOfferGrpType = 2) left join SpecialOffer as offerMt on 
                    (offerMtList.SpecialOfferGUID = offerMt.GUID AND offerMt.type in(1,3,6)) where (mt.Parent is null or mt.Parent = '00000000-0000-0000-0000-000000000000') {0} {1}";
                // UNION ALL keeps duplicates, so a material matched by both halves is returned
                // once per half. The trailing " {0} {1}" is concatenated after the first Format
                // calls and is filled by the second Format with the ORDER BY and the paging
                // clause.
                sqlCmd =
                        string.Format( sqlCmdFormat1, criGroup + nameCri ) + " UNION ALL "
                                                                    + string.Format( sqlCmdFormat2, nameCri, collectiveGroupCri ) + " {0} {1}";
                // With a name, four patterns are bound (two per half) before rows and pageIndex,
                // matching the placeholder order in the combined SQL.
                if ( string.Compare( filterBy, "NAME", true ) == 0 && !string.IsNullOrEmpty( name ) )
                {
                    cmdSQL = string.Format( sqlCmd, criteria, " LIMIT ? OFFSET ?" );
                    objList = Connection.Query<Material>( cmdSQL, "%" + name + "%", "%" + name + "%", "%" + name + "%", "%" + name + "%", rows, pageIndex );
                }
                else
                {
                    cmdSQL = string.Format( sqlCmd, criteria, string.Format( " LIMIT {0} OFFSET {1}", rows, pageIndex ) );
                    objList = Connection.Query<Material>( cmdSQL ).ToList();
                }
            }
            catch ( Exception )
            {
            }

            return objList;
        }




        /// <summary>
        /// Builds an " in (...)" fragment from several sources: the group and its descendants under
        /// Groups.ParentGuid; the collective groups that GroupItem rows with ItemType 0 place
        /// inside it, together with their descendants; and one further level of collective groups
        /// nested in those. GetRelatedChildGroup(Guid) always seeds its result with the given GUID,
        /// so a successful call yields at least that GUID. An empty string comes back only when the
        /// lookups return nothing or something throws.
        /// </summary>
        public string GetRelatedChildGroupSQLInCmd( Guid parentGroupGuid )
        {
            StringBuilder result = new StringBuilder();
            List<Guid> groupGuidList = null;
            try
            {
                // Descendant walk through Groups.ParentGuid; returns null rather than throwing
                // when its query fails.
                var groupList = GetRelatedChildGroup( parentGroupGuid );
                // First level of collective groups, found through GroupItem rows with ItemType 0,
                // plus their Groups descendants.
                var csGrpList = GetRelatedChildCollectiveGroup( parentGroupGuid );
                // " in (" is written only when at least one list has entries, so the nothing-found
                // case stays an empty string, which callers test for before choosing their
                // equality fallback.
                if ( ( groupList != null && groupList.Count > 0 )
                        || ( csGrpList != null && csGrpList.Count > 0 ) )
                    result.Append( "  in (" );
                if ( groupList != null && groupList.Count > 0 )
                {
                    groupGuidList = groupList.Select( model => model.GroupGuid ).ToList();
                    result.Append( SQLHelper.ConvertToInCommaSeprated( groupGuidList ) );
                }
                // A comma separates the direct list from the collective list only when the direct
                // list was written.
                if ( csGrpList != null && csGrpList.Count > 0 )
                {
                    if ( groupList != null && groupList.Count > 0 )
                        result.Append( "," );
                    groupGuidList = csGrpList.Select( model => model.GroupGuid ).ToList();
                    result.Append( SQLHelper.ConvertToInCommaSeprated( groupGuidList ) );
                    // Expands the collective groups one more step through GroupItem nesting.
                    // csGrpList is replaced by this second-level result, which the closing check
                    // below then reads.
                    csGrpList = GetRelatedChildCollectiveGroup( groupGuidList );
                    if ( csGrpList != null && csGrpList.Count > 0 )
                    {
                        result.Append( "," );
                        groupGuidList = csGrpList.Select( model => model.GroupGuid ).ToList();
                        result.Append( SQLHelper.ConvertToInCommaSeprated( groupGuidList ) );
                    }
                }
                if ( ( groupList != null && groupList.Count > 0 ) || ( csGrpList != null && csGrpList.Count > 0 ) )
                    result.Append( ")" );
            }
            catch ( Exception )
            {
            }
            return result.ToString();
        }




        /// <summary>
        /// Walks the Groups tree downward from each listed GUID that exists in Groups and returns
        /// every group reached, with its depth in Level (0 for the seeds). Returns null for null or
        /// empty input, or when the query throws.
        /// </summary>
        public List<RelatedGroup> GetRelatedChildGroup( List<Guid> parentGroupGuid )
        {
            if ( parentGroupGuid == null || parentGroupGuid.Count == 0 )
                return null;
            List<RelatedGroup> objList = null;
            string sqlQueryCmd = null;
            string strGroupList = null;

            strGroupList = SQLHelper.ConvertToInCommaSeprated( parentGroupGuid );
            // The recursive step matches ParentGuid to GroupGuid in lower case, so GUID text
            // stored in a different case still joins. ORDER BY 2 orders the CTE queue by Level, so
            // shallower groups are produced before deeper ones.
            sqlQueryCmd =
                   string.Format( @" WITH RECURSIVE under_group(GroupGuid,Level) AS ( SELECT GroupGuid ,0   FROM Groups WHERE  GroupGuid IN ({0}) UNION ALL   SELECT Groups.GroupGuid, under_group.Level + 1 FROM Groups, under_group WHERE lower(Groups.ParentGuid) = lower(under_group.GroupGuid)    order by 2 )  SELECT * FROM under_group; ", strGroupList.ToString(), strGroupList.ToString() );
            try
            {
                objList = Connection.Query<RelatedGroup>( sqlQueryCmd ).ToList();
            }
            catch ( Exception )
            {
            }
            return objList;
        }

        /// <summary>
        /// Same downward walk from a single GUID, but the seed is the literal GUID itself, so it
        /// appears at Level 0 even when no Groups row has it. For example, a group with one child
        /// returns two rows, at Levels 0 and 1.
        /// </summary>
        public List<RelatedGroup> GetRelatedChildGroup( Guid parentGroupGuid )
        {
            List<RelatedGroup> objList = null;
            string sqlQueryCmd =
                    string.Format( @" WITH RECURSIVE under_group(GroupGuid,Level) AS ( SELECT '{0}',0   UNION ALL   SELECT Groups.GroupGuid, under_group.Level + 1 FROM Groups, under_group WHERE lower(Groups.ParentGuid) = lower(under_group.GroupGuid)    order by 2 )SELECT * FROM under_group; ", parentGroupGuid );
            try
            {
                objList = Connection.Query<RelatedGroup>( sqlQueryCmd ).ToList();
            }
            catch ( Exception )
            {
            }
            return objList;
        }

        /// <summary>
        /// Seeds with the MatGuid of GroupItem rows that have ItemType 0 under the given group; the
        /// recursive step treats these values as group GUIDs and adds their descendants through
        /// Groups.ParentGuid. The given group itself is not part of this result. Returns null on
        /// failure.
        /// </summary>
        public List<RelatedGroup> GetRelatedChildCollectiveGroup( Guid parentGroupGuid )
        {
            List<RelatedGroup> objList = null;
            string sqlQueryCmd =
                    @" WITH RECURSIVE under_group(GroupGuid,Level) AS ( SELECT GroupItem.MatGuid, 0   FROM GroupItem WHERE lower(GroupItem.GroupGuid) = lower('"
                        + parentGroupGuid
                        +
                        @"') AND ItemType = 0  UNION ALL   SELECT Groups.GroupGuid, under_group.Level + 1 FROM Groups, under_group WHERE lower(Groups.ParentGuid) = lower(under_group.GroupGuid)    order by 2 )SELECT * FROM under_group; ";

            try
            {
                objList = Connection.Query<RelatedGroup>( sqlQueryCmd ).ToList();
            }
            catch ( Exception )
            {
            }
            return objList;
        }

        /// <summary>
        /// Seeds with Groups rows that appear as MatGuid in ItemType 0 GroupItem rows under any
        /// listed group. It then recurses through GroupItem again rather than Groups.ParentGuid,
        /// following GroupItem nesting to any depth. Returns null on failure, with the exception
        /// message read and discarded.
        /// </summary>
        public List<RelatedGroup> GetRelatedChildCollectiveGroup( List<Guid> parentGroupGuid )
        {
            List<RelatedGroup> objList = null;
            string strGroupList = SQLHelper.ConvertToInCommaSeprated( parentGroupGuid );

            string sqlQueryCmd =
                    string.Format( @" WITH RECURSIVE under_group(GroupGuid,Level) AS ( SELECT Groups.GroupGuid, 0   FROM GroupItem , Groups WHERE lower(GroupItem.GroupGuid) in (" + strGroupList
                                       + ") AND (ItemType = 0)  AND (Groups.GroupGuid = GroupItem.MatGuid) UNION ALL   SELECT Groups.GroupGuid, under_group.Level + 1 FROM GroupItem , Groups, under_group WHERE (GroupItem.GroupGuid = under_group.GroupGuid) AND (lower(Groups.GroupGuid) = lower(GroupItem.MatGuid)) AND (ItemType = 0)     order by 2 )SELECT * FROM under_group; ", parentGroupGuid );

            try
            {
                objList = Connection.Query<RelatedGroup>( sqlQueryCmd ).ToList();
            }
            catch ( Exception ex )
            {
                string Message = ex.Message;
            }
            return objList;
        }

        /// <summary>
        /// Walks upward from the child. The seed is the child GUID itself, and each step adds the
        /// ParentGuid of the Groups row whose GroupGuid matches, compared in lower case. The result
        /// therefore starts with the child, followed by its chain of parents. Returns null on
        /// failure.
        /// </summary>
        public List<RelatedGroup> GetRelatedParentGroup( Guid childGroupGuid )
        {
            List<RelatedGroup> objList = null;
            string sqlQueryCmd =
                    string.Format( @" WITH RECURSIVE parent_group(GroupGuid) AS ( SELECT '{0}'   UNION ALL   SELECT Groups.ParentGuid FROM Groups, parent_group WHERE lower(Groups.GroupGuid) = lower(parent_group.GroupGuid) AND (Groups.ParentGuid IS NOT NULL or  Groups.ParentGuid != '00000000-0000-0000-0000-000000000000'  ) ) SELECT * FROM parent_group; ", childGroupGuid );
            try
            {
                objList = Connection.Query<RelatedGroup>( sqlQueryCmd ).ToList();
            }
            catch ( Exception )
            {
            }
            return objList;


        }

        /// <summary>
        /// Returns an empty string when IsNullOrEmpty reports the GUID as unset; otherwise returns
        /// the IN fragment for its parent chain.
        /// </summary>
        public string GetRelatedParentGroupByItemGuidSQLInCmd( Guid groupGuid )
        {
            string result = string.Empty;
            if ( !groupGuid.IsNullOrEmpty() )
                result = GetRelatedParentGroupSQLInCmd( groupGuid );
            return result;
        }

        /// <summary>
        /// Formats each GUID from GetRelatedParentGroup as a quoted item inside " in (...)".
        /// Returns an empty string when the list is null or empty, or when the lookup throws.
        /// </summary>
        public string GetRelatedParentGroupSQLInCmd( Guid parentGroupGuid )
        {
            StringBuilder result = new StringBuilder();

            int lengthCount = 0;
            try
            {
                var objList = GetRelatedParentGroup( parentGroupGuid );
                if ( objList != null && objList.Count > 0 )
                {
                    var groupGuidList = objList.Select( model => model.GroupGuid ).ToList();
                    // Index of the last item, which gets no separator. With three GUIDs, indexes 0
                    // and 1 are followed by " , " and index 2 by nothing, so the list closes
                    // cleanly before ")".
                    lengthCount = groupGuidList.Count - 1;
                    result.Append( "  in (" );
                    for ( int i = 0; i < groupGuidList.Count; i++ )
                    {
                        Guid guid = groupGuidList[i];
                        result.AppendFormat( " '{0}' {1} ", guid, i < lengthCount ? " , " : string.Empty );
                    }
                    result.Append( ")" );
                }



            }
            catch ( Exception )
            {
            }

            return result.ToString();
        }



        /// <summary>
        /// Returns true when at least one top-level material has SNFlag equal to 1. Unlike most
        /// queries here, an exception is rethrown to the caller.
        /// </summary>
        public bool HasSerialNumberItems()
        {
            string sqlCmdMT = string.Format( "select count(*) from  Material where (Parent is null or Parent = '00000000-0000-0000-0000-000000000000') and SNFlag = 1 " );
            bool result = false;
            int count = 0;
            try
            {
                count = Connection.ExecuteScalar<int>( sqlCmdMT );
                if ( count > 0 )
                    result = true;
                else
                    result = false;
            }
            catch ( Exception str )
            {
                {
                    throw str;
                }
            }
            return result;

        }

        /// <summary>
        /// Exact match on Code, read from the table rather than the caches; returns null when no
        /// row has that code.
        /// </summary>
        public Material GetMaterialByCode( string materialCode )
        {
            return Connection.Table<Material>().FirstOrDefault( model => model.Code == materialCode );
        }

        /// <summary>
        /// Returns false for an empty GUID, for a GUID with no matching row, or for a row whose
        /// SNFlag is null; otherwise returns the flag's value.
        /// </summary>
        public bool HasSerialNumber( Guid materialGuid )
        {
            if ( materialGuid.IsNullOrEmpty() )
                return false;

            bool? hasSerialNumber = Connection.Table<Material>().FirstOrDefault( model => model.GUID == materialGuid )?.SNFlag;
            if ( !hasSerialNumber.HasValue )
                return false;
            else
                return hasSerialNumber.Value;
        }



        /// <summary>
        /// Rows whose Parent is anything other than Guid.Empty, which are the sub-items that
        /// GetMaterials leaves out.
        /// </summary>
        public IList<Material> GetAllSubMaterials()
        {
            return Connection.Table<Material>().Where( model => model.Parent != Guid.Empty ).ToList();
        }

        /// <summary>
        /// Every row with HasSegments set, sub-items included, read fresh from the table.
        /// </summary>
        public List<Material> GetAllCompoundMaterials()
        {
            return Connection.Table<Material>().Where( model => model.HasSegments == true ).ToList();
        }

        /// <summary>
        /// Counts rows with HasSegments = 1, restricted to the given GUIDs when the list is
        /// non-empty. A null or empty list counts all compound materials. Exceptions are rethrown.
        /// </summary>
        public int GetCompoundItemCount( List<Guid> materialGuidList )
        {
            string criMaterial = string.Empty;
            string inCommaSeprated = string.Empty;
            int result = 0;
            string sqlCmdMT = null;

            try
            {
                if ( materialGuidList != null && materialGuidList.Count > 0 )
                    inCommaSeprated = string.Format( "AND mt.GUID in ({0})", SQLHelper.ConvertToInCommaSeprated( materialGuidList ) );
                criMaterial = string.Format( " mt.HasSegments = 1 {0}", inCommaSeprated );
                sqlCmdMT = string.Format( "select count(*) from  Material as mt  where {0} ", criMaterial );
                result = Connection.ExecuteScalar<int>( sqlCmdMT );
            }
            catch ( Exception ex )
            {
                throw ex;
            }


            return result;
        }

        /// <summary>
        /// Null or empty input returns null. Null entries are skipped, and the last non-null value
        /// writes no trailing comma.
        /// </summary>
        public List<Material> GetMaterialsByGuid( List<Guid?> materialGuidList )
        {
            if ( materialGuidList == null || materialGuidList.Count == 0 )
                return null;
            List<Material> objList = null;
            string sqlCmd;
            StringBuilder result = new StringBuilder();
            // The last non-null index writes no separator; with 2 GUIDs index 0 gets " , " and
            // index 1 none.
            int lengthCount = materialGuidList.FindLastIndex( g => g.HasValue );
            // Any exception from building or running the query is rethrown rather than swallowed.
            try
            {
                result.Append( "mt.GUID in (" );
                for ( int i = 0; i < materialGuidList.Count; i++ )
                {
                    Guid? guid = materialGuidList[i];
                    if ( guid.HasValue )
                        result.AppendFormat( " '{0}' {1} ", guid.Value, i < lengthCount ? " , " : string.Empty );
                }
                result.Append( ")" );

                // Besides mt.*, the select adds a BackgroundImage column that takes
                // MaterialImage's value when a row with the same GUID exists, otherwise Material's
                // own value.
                sqlCmd = string.Format( @"select mt.* , case when (mtImg.GUID is not null ) then mtImg.BackgroundImage else mt.BackgroundImage END as BackgroundImage from Material as  mt left join MaterialImage as mtImg on (mtImg.GUID = mt.GUID) where {0} ", result.ToString() );

                objList = Connection.Query<Material>( sqlCmd ).ToList();
            }
            catch ( Exception ex )
            {
                throw ex;
            }
            return objList;
        }

        /// <summary>
        /// Builds an IN list over GroupGUID. Wrapping each Guid in Guid? makes HasValue always
        /// true, so every entry is written and only the last index gets no separator. Returns null
        /// for null or empty input; exceptions are rethrown. Sub-items are included, and no image
        /// override is applied.
        /// </summary>
        public List<Material> GetMaterialsByGroupGuid( List<Guid> groupGuidList )
        {
            if ( groupGuidList == null || groupGuidList.Count == 0 )
                return null;
            List<Material> objList = null;
            string sqlCmd;
            StringBuilder result = new StringBuilder();
            int lengthCount = groupGuidList.Count - 1;
            try
            {
                result.Append( "mt.GroupGUID in (" );
                for ( int i = 0; i < groupGuidList.Count; i++ )
                {
                    Guid? guid = new Guid?( groupGuidList[i] );
                    if ( guid.HasValue )
                        result.AppendFormat( " '{0}' {1} ", guid.Value, i < lengthCount ? " , " : string.Empty );
                }
                result.Append( ")" );

                sqlCmd = string.Format(
                                        @"select * from  Material as  mt where {0} ", result.ToString() );
                objList = Connection.Query<Material>( sqlCmd ).ToList();
            }
            catch ( Exception ex )
            {
                throw ex;
            }
            return objList;
        }

        /// <summary>
        /// Returns the first row for the GUID with the MaterialImage override applied. Returns null
        /// for an empty GUID or when no row matches; exceptions are rethrown.
        /// </summary>
        public Material GetMaterialByGuid( Guid? materialGuid )
        {
            if ( materialGuid.IsNullOrEmpty() )
                return null;
            List<Material> objList = null;
            Material result = null;
            string sqlCmd;
            string criMaterial = string.Empty;
            try
            {
                criMaterial = string.Format( "(mt.GUID = '{0}') ", materialGuid.Value );
                sqlCmd = string.Format( @"select mt.* , case when (mtImg.GUID is not null ) then mtImg.BackgroundImage else mt.BackgroundImage END as BackgroundImage from Material as  mt left join MaterialImage as mtImg on (mtImg.GUID = mt.GUID) where {0} ", criMaterial.ToString() );

                objList = Connection.Query<Material>( sqlCmd ).ToList();
                if ( objList != null && objList.Count > 0 )
                    result = objList[0];
            }
            catch ( Exception ex )
            {
                throw ex;
            }
            return result;
        }

        /// <summary>
        /// Without checkParent, returns just the material. With checkParent, also returns every row
        /// whose Parent is that GUID, so a compound material comes back together with its
        /// sub-items. Returns null for an empty GUID; exceptions are rethrown.
        /// </summary>
        public List<Material> GetCompoundMaterialsByGuid( Guid? materialGuid, bool checkParent = false )
        {
            if ( materialGuid.IsNullOrEmpty() )
                return null;
            List<Material> objList = null;
            string sqlCmd;
            string criMaterial = string.Empty;
            string checkParentCrite = string.Empty;
            try
            {
                if ( checkParent )
                    checkParentCrite = string.Format( "or mt.Parent = '{0}'", materialGuid.Value );
                criMaterial = string.Format( "(mt.GUID = '{0}' {1}) ", materialGuid.Value, checkParentCrite );
                sqlCmd = string.Format( @"select mt.*   from  Material as  mt  where {0} ", criMaterial.ToString() );

                objList = Connection.Query<Material>( sqlCmd ).ToList();
            }
            catch ( Exception ex )
            {
                throw ex;
            }
            return objList;
        }

        /// <summary>
        /// Returns the materials whose GUID appears in CrossSaleMaterial under the given parent,
        /// with the MaterialImage override applied. Returns null for an empty GUID; exceptions are
        /// rethrown.
        /// </summary>
        public List<Material> GetCrossSaleRelatedMaterialByGuid( Guid? parentMatGuid )
        {
            if ( parentMatGuid.IsNullOrEmpty() )
                return null;
            List<Material> objList = null;
            string sqlCmd;
            string inCri = string.Empty;
            string orderBy = string.Empty;
            try
            {
                inCri =
                        string.Format(
                                        "mt.GUID in (select csm.MaterialGuid from CrossSaleMaterial as csm  where   csm.ParentGuid = '{0}' order by csm.Number  )",
                                        parentMatGuid.Value );
                sqlCmd =
                        string.Format(
                                        @"select mt.*,   case when (mtImg.GUID is not null ) then mtImg.BackgroundImage else mt.BackgroundImage END as BackgroundImage  from  Material as  mt  left join MaterialImage as mtImg on (mtImg.GUID = mt.GUID)  where {0}  ",
                                        inCri );

                objList = Connection.Query<Material>( sqlCmd ).ToList();
            }
            catch ( Exception ex )
            {
                throw ex;
            }
            return objList;
        }

        /// <summary>
        /// Same shape as the cross-sale lookup, but reads UpSaleMaterial. Returns null for an empty
        /// GUID; exceptions are rethrown.
        /// </summary>
        public List<Material> GetUpSaleRelatedMaterialByGuid( Guid? parentMatGuid )
        {
            if ( parentMatGuid.IsNullOrEmpty() )
                return null;
            List<Material> objList = null;
            string sqlCmd;
            string inCri = string.Empty;
            string orderBy = string.Empty;
            StringBuilder cmdBuilder = new StringBuilder();
            try
            {
                inCri =
                        string.Format(
                                        "mt.GUID in (select usm.MaterialGuid from UpSaleMaterial as usm  where   usm.ParentGuid = '{0}' order by usm.Number  )",
                                        parentMatGuid.Value );
                sqlCmd =
                        string.Format(
                                        @"select mt.*,  case when (mtImg.GUID is not null ) then mtImg.BackgroundImage else mt.BackgroundImage END as BackgroundImage  from Material as  mt  left join MaterialImage as mtImg on (mtImg.GUID = mt.GUID)  where {0}  ",
                                        inCri );

                objList = Connection.Query<Material>( sqlCmd ).ToList();
            }
            catch ( Exception ex )
            {
                throw ex;
            }
            return objList;
        }

        /// <summary>
        /// Direct children of the given material, queried from the table on every call with no
        /// caching.
        /// </summary>
        public IList<Material> GetSubMaterials( Guid guid )
        {
            return Connection.Table<Material>().Where( model => model.Parent == guid ).ToList();
        }

        /// <summary>
        /// Served from the GetMaterials cache, so only top-level materials can be found, and
        /// results reflect the table as of the last load after Initialize.
        /// </summary>
        public Material GetMaterial( Guid guid )
        {
            return GetMaterials().FirstOrDefault( m => m.GUID == guid );
        }

        /// <summary>
        /// Served from the full cache, so sub-items are found as well; results are as stale as that
        /// cache.
        /// </summary>
        public Material GetSubMaterial( Guid guid )
        {
            return GetMaterialsWihSubItem().FirstOrDefault( m => m.GUID == guid );
        }

        /// <summary>
        /// Returns true when any row has this material as its Parent; a failing query returns
        /// false.
        /// </summary>
        public bool HasSubItems( Guid matGuid )
        {
            int count;
            try
            {
                count = Connection.Table<Material>().Count( model => model.Parent == matGuid );
            }
            catch ( Exception )
            {
                return false;
            }
            return count > 0;
        }

        /// <summary>
        /// Counts every Material row, sub-items included; returns 0 if the query throws.
        /// </summary>
        public int GetStationMaterialsCount()
        {
            int materialsCount;
            try
            {
                materialsCount = Connection.Table<Material>().Count();
            }
            catch ( Exception )
            {
                return 0;
            }
            return materialsCount;
        }
    }
}

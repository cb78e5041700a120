/*
 * Reads cross-sale material rows from local SQLite. GetCrossSaleMaterials() caches the whole table
 * in _localCrossSaleMaterialList until Initialize clears it. The overload filters rows by
 * ParentGuid, and HasCrossSaleMaterial counts the table's rows.
 */
[assembly: Xamarin.Forms.Dependency(typeof(PosSmartDevices.Services.SqlLiteServices.SqlLiteCrossSaleMaterialService))]
namespace PosSmartDevices.Services.SqlLiteServices
{
    using Data;
    using Extenstions;
    using Models;
    using System;
    using System.Collections.Generic;
    using System.Linq;

    public class SqlLiteCrossSaleMaterialService : SqlLiteDataService<CrossSaleMaterial>
    {
        private IList<CrossSaleMaterial> _localCrossSaleMaterialList;

        public override void Initialize() =>
            this._localCrossSaleMaterialList = null;

        /// <summary>
        /// The first call loads and stores the list. Later calls reuse it until Initialize sets the
        /// field back to null.
        /// </summary>
        public IList<CrossSaleMaterial> GetCrossSaleMaterials() =>
            this._localCrossSaleMaterialList ?? (this._localCrossSaleMaterialList = Connection.Table<CrossSaleMaterial>().ToList());

        public List<CrossSaleMaterial> GetCrossSaleMaterials(Guid parentGuid)
        {
            List<CrossSaleMaterial> retCrossSaleMaterialitemList = null;
            string query = string.Empty;
            string cond = string.Empty;

            // An empty parent GUID returns null. A failing query also returns null, because its
            // exception is swallowed below.
            if (parentGuid.IsNullOrEmpty())
                return retCrossSaleMaterialitemList;

            try
            {
                cond = "where ParentGuid = ? ";
                // ParentGuid is bound as the string form of the GUID.
                query = $@"select * from CrossSaleMaterial {cond}";
                retCrossSaleMaterialitemList = Connection.Query<CrossSaleMaterial>(query, parentGuid.ToString()).ToList();
            }
            catch (Exception)
            {
            }

            return retCrossSaleMaterialitemList;
        }

        public bool HasCrossSaleMaterial()
        {
            string query = $@"select count(*) from  CrossSaleMaterial";
            bool retValue = false;
            int recordsAffected = 0;

            try
            {
                // Any positive count gives true. Errors here are rethrown, unlike in the filtered
                // lookup.
                recordsAffected = Connection.ExecuteScalar<int>(query);
                if (recordsAffected > 0)
                    retValue = true;
                else
                    retValue = false;
            }
            catch (Exception Ex)
            {
                throw Ex;
            }

            return (retValue);
        }
    }
}

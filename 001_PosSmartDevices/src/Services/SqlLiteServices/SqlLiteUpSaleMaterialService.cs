/*
 * Reads up-sale materials from the local database, keeping the full list in memory after the first
 * read, and looks up cross-sale materials by parent GUID. Initialize clears that cached list, so
 * the next GetUpSaleMaterials reads the table again. The cross-sale lookup and the count query go
 * straight to the database each time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PosSmartDevices.Data;
using PosSmartDevices.Models;
using PosSmartDevices.Extenstions;

[assembly: Xamarin.Forms.Dependency(typeof(PosSmartDevices.Services.SqlLiteServices.SqlLiteUpSaleMaterialService))]
namespace PosSmartDevices.Services.SqlLiteServices
{
    public class SqlLiteUpSaleMaterialService : SqlLiteDataService<UpSaleMaterial>
    {
        /// <summary>
        /// Null means not loaded yet; once it is set, the same list instance is handed to every
        /// caller until Initialize runs.
        /// </summary>
        IList<UpSaleMaterial> _localUpSaleMaterialList;

        public override void Initialize()
        {
            _localUpSaleMaterialList = null;
            return;
        }
        public IList<UpSaleMaterial> GetUpSaleMaterials()
        {
            if (_localUpSaleMaterialList != null)
                return _localUpSaleMaterialList;

            // Rows added to the table after this point are not seen until Initialize resets the
            // cache.
            _localUpSaleMaterialList = Connection.Table<UpSaleMaterial>().ToList();

            return _localUpSaleMaterialList;
        }

        public List<CrossSaleMaterial> GetCrossSaleMaterials(Guid parentGuid)
        {
            List<CrossSaleMaterial> result = null;
            string commandText = string.Empty;
            string whereExpression = string.Empty;

            // An empty or missing parent GUID returns null without touching the database.
            if (parentGuid.IsNullOrEmpty())
                return result;
            try
            {
                whereExpression = "where ParentGuid = ? ";
                commandText = string.Format("select * from CrossSaleMaterial {0}", whereExpression);
                // The GUID is bound through the ? placeholder as a string, so the query matches
                // only rows whose ParentGuid is stored in the same text form.
                result = Connection.Query<CrossSaleMaterial>(commandText, parentGuid.ToString()).ToList();
            }
            catch (Exception ex)
            {
            }
            // Null when the query throws, otherwise a list that may be empty.
            return result;
        }
        /// <summary>
        /// Counts the table rows directly instead of using the cache, so the answer reflects the
        /// database even before GetUpSaleMaterials has run.
        /// </summary>
        public bool HasUpSaleMaterial()
        {
            string commandText = string.Format("select count(*) from  UpSaleMaterial");
            bool hasSaleMaterial = false;
            int count = 0;
            try
            {
                count = Connection.ExecuteScalar<int>(commandText);
                if (count > 0)
                    hasSaleMaterial = true;
                else
                    hasSaleMaterial = false;
            }
            catch (Exception ex)
            {
                // Database errors are rethrown rather than reported as false.
                throw ex;
            }
            return hasSaleMaterial;
        }
    }
}

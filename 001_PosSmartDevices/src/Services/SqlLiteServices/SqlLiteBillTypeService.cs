/*
 * Loads one bill type by GUID and attaches the matching GCC tax code's Code as TaxCodeCode.
 */
[assembly: Xamarin.Forms.Dependency(typeof(PosSmartDevices.Services.SqlLiteServices.SqlLiteBillTypeService))]
namespace PosSmartDevices.Services.SqlLiteServices
{
    using Data;
    using Models;
    using SQLite;
    using System;
    using System.Linq;

    public class SqlLiteBillTypeService : SqlLiteDataService<BillType>
    {
        public BillType GetByGuid(Guid billGuid)
        {
            BillType result = null;
            string query = null;

            try
            {
                // The LEFT JOIN keeps a bill type that has no tax-code row, leaving TaxCodeCode
                // null.
                query = @"SELECT BT.* , GCCTC.Code AS TaxCodeCode FROM BillType AS BT LEFT JOIN GCCTaxCode AS GCCTC ON (GCCTC.TaxCode = BT.TaxCode) WHERE BT.GUID = ? ";

                var TCCList = Connection.Query<BillType>(query, billGuid.ToString()).ToList();
                // No match gives null. If several tax-code rows match, only the first row is kept.
                if (TCCList != null && TCCList.Count > 0)
                    result = TCCList[0];
            }
            catch (Exception Ex)
            {
                throw Ex;
            }

            return (result);
        }
    }
}

/*
 * Provides MatExBarcode rows from SQLite. One path returns the whole table, cached in memory after
 * the first read; the other runs a fresh query filtered by exact barcode.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PosSmartDevices.Data;
using PosSmartDevices.Models;

[assembly: Xamarin.Forms.Dependency(typeof(PosSmartDevices.Services.SqlLiteServices.SqlLiteMaterialBarcodesService))]
namespace PosSmartDevices.Services.SqlLiteServices
{
	public class SqlLiteMaterialBarcodesService : SqlLiteDataService<MatExBarcode>
    {
        /// <summary>
        /// Null until the first GetMaterialBarcodess call. Rows written later are not seen until
        /// Initialize resets the cache to null.
        /// </summary>
        IList<MatExBarcode> _localMaterialBarcodesList;
        public override void Initialize()
        {
            _localMaterialBarcodesList = null;
        }

        public IList<MatExBarcode> GetMaterialBarcodess()
        {
            return _localMaterialBarcodesList ?? (_localMaterialBarcodesList = Connection.Table<MatExBarcode>().ToList());
        }

        /// <summary>
        /// The barcode is matched exactly as a bound parameter. A null or empty barcode returns the
        /// whole table, read fresh and not cached.
        /// </summary>
        public List<MatExBarcode> GetMaterialBarcodeList(string barcode)
        {
            List<MatExBarcode> materialBarcodeList = null;
            string query = string.Empty;
            string whereQuery = string.Empty;
            try
            {
                if(! string.IsNullOrEmpty(barcode))
                    whereQuery = "where Barcode = ? ";

                query = string.Format("select * from MatExBarcode {0}", whereQuery);
                if (!string.IsNullOrEmpty(barcode))
                    materialBarcodeList = Connection.Query<MatExBarcode>(query, barcode).ToList();
                else
                    materialBarcodeList = Connection.Query<MatExBarcode>(query).ToList();
            }
            catch (Exception exp)
            {
                throw exp;
            }
            return materialBarcodeList;
        }
    }
}

/*
 * Reads and clears the locally stored return coupons through the SQLite connections inherited from
 * SqlLiteDataService. GetReturnCoupons loads the whole table asynchronously. GetReturnCoupon runs
 * a raw query for the first coupon matching an id and a coupon type. DeleteAllReturnCoupons
 * empties the table inside a transaction and reports failure as text instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using PosSmartDevices.Data;
using PosSmartDevices.Enum;
using PosSmartDevices.Extenstions;
using PosSmartDevices.Models;

[assembly: Xamarin.Forms.Dependency(typeof(PosSmartDevices.Services.SqlLiteServices.SqLiteReturnCouponsService))]
namespace PosSmartDevices.Services.SqlLiteServices
{
    /// <summary>
    /// SqLiteReturnCouponsService service
    /// </summary>
    public class SqLiteReturnCouponsService : SqlLiteDataService<POSSDReturnCoupon>
    {
        /// <summary>
        ///  Get Return Coupons
        ////  post :Sqlite: return counpons
        /// </summary>
        /// <returns>counpons </returns>
        public Task<List<POSSDReturnCoupon>> GetReturnCoupons()
        {
            return AsyncConnection.Table<POSSDReturnCoupon>().ToListAsync();
        }

        /// <summary>
        /// Get Return Coupon by given GUI & typr
        /// </summary>
        /// <param name="guid">guid</param>
        /// <param name="type">coupon Type</param>
        /// <returns> POSSDReturnCoupon</returns>
        public POSSDReturnCoupon GetReturnCoupon(Guid? guid, CouponType type)
        {
            // A null or empty id returns null before any query is built, the same result as an id
            // with no stored coupon.
            if (guid.IsNullOrEmpty()) return null;
            var result = new List<POSSDReturnCoupon>();
            POSSDReturnCoupon returnCoupon = null;
            string query;
            var whereClause = string.Empty;

            try
            {
                // The enum is cast to int, so the Type column is compared with its numeric value,
                // and the id is compared as the text Guid.ToString() produces.
                whereClause = $" rc.GUID = '{guid}' AND rc.Type = {(int) type}  ";

                query = $"select rc.* from  {nameof(POSSDReturnCoupon)} as  rc where {whereClause}  ";
                result = Connection.Query<POSSDReturnCoupon>(query).ToList();

                // Only the first matching row is returned; if several coupons share the id and
                // type the rest are ignored, and no match leaves the result null.
                if (result != null && result.Count > 0)
                {
                    returnCoupon = result[0];
                }
            }
            catch (Exception exp)
            {
                throw exp;
            }

            return returnCoupon;
        }

        /// <summary>
        /// Delete All ReturnCoupons 
        /// </summary>
        /// <returns>error message</returns>
        public async Task<string> DeleteAllReturnCoupons()
        {
            var resultMessage = string.Empty;
            try
            {
                Connection.BeginTransaction();
                Connection.DeleteAll<POSSDReturnCoupon>();
                Connection.Commit();
            }
            catch (Exception ex)
            {
                // An empty string means success; on failure the exception text is returned and the
                // delete is rolled back.
                resultMessage = ex.Message;
                Connection.Rollback();
            }

            return resultMessage;
        }
    }
}

/*
 * Generic base for the per-table SQLite services: it runs sqlite-net insert, replace, update and
 * delete calls for one model type TModel on a synchronous connection. Every async method takes the
 * class's AsyncLock, holds it only while the synchronous connection call runs, then releases it by
 * disposing the releaser. The two NoSync and NoAsync methods skip the lock entirely. The methods
 * differ in what a true result means and in how they handle errors, with some rethrowing and some
 * returning false, as noted on each. Initialize is an empty hook that subclasses can override.
 */
using PosSmartDevices.Extenstions;
using PosSmartDevices.SqlLite;
using SQLite;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace PosSmartDevices.Data
{
    public class SqlLiteDataService<TModel>  
	{
		/// <summary>
		/// Both connections are taken from SqlLiteDatabase.GetSqlLiteDataBase() when each service
		/// instance is constructed.
		/// </summary>
		protected SQLiteConnection Connection = SqlLiteDatabase.GetSqlLiteDataBase().Connection;
        protected SQLiteAsyncConnection AsyncConnection =SqlLiteDatabase.GetSqlLiteDataBase().AsyncConnection;
       
		/// <summary>
		/// This is a static field in a generic class, so there is one lock per closed type TModel.
		/// Callers using the same model are serialized, while services for different models do not
		/// wait on each other.
		/// </summary>
		protected static readonly AsyncLock Locker = new AsyncLock();

        #region Create methods
        /// <summary>
        /// AddAll
        /// </summary>
        public async Task<bool> AddAll(IList<TModel> entities)
        {
            bool result = false;
            int rowsAffected = 0;
            try
            {
                using (var releaser = await Locker.LockAsync())
                {
					// With sqlite-net's runInTransaction set to true, the inserts run in one
					// transaction, so a failing row leaves none of the batch inserted. The result
					// is true whenever no exception is thrown, even for an empty list.
					rowsAffected = Connection.InsertAll(entities,true);
                }
                result = true;
            }
            catch (Exception ex)
            {
                throw ex;

            }

            return result;
        }
        /// <summary>
        /// InsertOrReplaceAll
        /// </summary>
        public async Task<bool> InsertOrReplaceAll(IList<TModel> entities)
        {
            bool result = false;
            int rowsAffected = 0;
            try
            {
                using (var releaser = await Locker.LockAsync())
                {
                    // The result is true whenever the call completes, whatever the row count; any
                    // failure propagates to the caller.
                    rowsAffected = Connection.InsertOrReplaceAll(entities, true);
                }
                result = true;
            }
            catch (Exception ex)
            {
                throw ex;

            }

            return result;
        }
        /// <summary>
        /// InsertOrReplaceAllNoSync
        /// </summary>
        public bool InsertOrReplaceAllNoSync(IList<TModel> entities)
        {
            bool result = false;
            int rowsAffected = 0;
            try
            {
                // Runs without Locker, so it can overlap a locked call on the same model. Any
                // exception is swallowed and reported only as false.
                rowsAffected = Connection.InsertOrReplaceAll(entities, true);
                result = true;
            }
            catch (Exception ex)
            {
            }

            return result;
        }
        /// <summary>
        /// InsertOrReplaceNoAsync
        /// </summary>
        public bool InsertOrReplaceNoAsync(TModel entity)
        {
            bool result = false;
            int rowsAffected = 0;
            try
            {
                // Also runs without Locker and turns any exception into false, so the caller never
                // learns the cause of a failure.
                rowsAffected = Connection.InsertOrReplace(entity);
                result = true;
            }
            catch (Exception ex)
            {
            }

            return result;
        }

        /// <summary>
        /// InsertOrReplace
        /// </summary>
        public async Task<bool> InsertOrReplace(TModel entity)
        {
            bool result = false;
            int rowsAffected = 0;
            try
            {
                using (var releaser = await Locker.LockAsync())
                {
                    rowsAffected = Connection.InsertOrReplace(entity);
                }

                // Any positive row count counts as success, unlike Add, which requires exactly one
                // row.
                result = (rowsAffected > 0);
            }
            catch (Exception ex)
            {
                throw ex;

            }

            return result;
        }

        /// <summary>
        /// Add
        /// </summary>
        public async Task<bool> Add(TModel entity)
        {
            bool result = false;
            int rowsAffected = 0;
            try
            {
                using (var releaser = await Locker.LockAsync())
                {
                      rowsAffected = Connection.Insert(entity);
                }
                // Insert returns the number of rows added; for a single entity that is 1, so any
                // other count leaves the result false.
                if (rowsAffected == 1) result = true;
            }
            catch (Exception ex)
            {
                string msg = ex.Message;
                throw ex;

            }

            return result;
        }
        #endregion

        #region Update methods

        public async Task<bool> Update(TModel entity)
        {
            using (var releaser = await Locker.LockAsync())
                return (Connection.Update(entity)==1);

        }
        #endregion

        #region Delete methods

        public async Task<bool> Delete(TModel entity)
        {
            using (var releaser = await Locker.LockAsync())
                return (Connection.Delete(entity) == 1);
        }
        public async Task<bool> DeleteAll()
        {
            bool result = false;
            int rowsAffected = 0;
            try
            {
                using (var releaser = await Locker.LockAsync())
                {
                    // An empty table still yields true. Unlike the other locked methods, a failure
                    // here is swallowed and returned as false.
                    rowsAffected = Connection.DeleteAll<TModel>();
                }
                result = true;
            }
            catch (Exception ex)
            {
                result = false;
            }

            return result;
        }


        #endregion
        /// <summary>
        /// The base version does nothing; subclasses override it to add their own setup.
        /// </summary>
        public virtual void Initialize()
        {
        }
    }
}

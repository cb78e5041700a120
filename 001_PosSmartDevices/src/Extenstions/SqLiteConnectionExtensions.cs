/*
 * Extends sqlite-net connections with a table-existence check against sqlite_master and bulk
 * INSERT OR REPLACE helpers that return the total count the inserts report. In both bulk forms a
 * null sequence returns 0. By default the whole batch runs in one transaction; otherwise each row
 * is written as its own statement.
 */
using System.Collections;
using System.Threading.Tasks;
using SQLite;

namespace PosSmartDevices.Extenstions
{
    public static class SqLiteConnectionExtensions
    {
        public static bool IsTableExist(this SQLiteConnection connection, string tableName) {
            var dbTable = "SELECT * FROM sqlite_master WHERE type = 'table' AND tbl_name = ?";

            // ExecuteScalar returns the first column of the first matching row, or null when no
            // table with that name exists.
            var tableCommand = connection.ExecuteScalar<string>(dbTable, tableName);
            return tableCommand != null;
        }

        public static int InsertOrReplaceAll(this SQLiteConnection connection, System.Collections.IEnumerable objects, bool runInTransaction = true)
        {
            var c = 0;
            if (objects == null)
                return c;

            if (runInTransaction)
            {
                connection.RunInTransaction(() =>
                {
                    foreach (var r in objects)
                    {
                        // Orm.GetType uses each object's runtime type, so a mixed sequence writes
                        // each row to its own type's table. OR REPLACE overwrites an existing row
                        // with a conflicting key. An exception here makes RunInTransaction roll
                        // the batch back.
                        c += connection.Insert(r, "OR REPLACE", Orm.GetType(r));
                    }
                });
            }
            else
            {
                foreach (var r in objects)
                {
                    c += connection.Insert(r, "OR REPLACE", Orm.GetType(r));
                }
            }

            return c;
        }

        public static async Task<int> InsertOrReplaceAllAsync (this SQLiteAsyncConnection connection, IEnumerable objects, bool runInTransaction = true)
        {
            var c = 0;
            if (objects == null)
                return c;

            if (runInTransaction)
            {
                // The lambda gets a synchronous connection from RunInTransactionAsync, so the
                // blocking Insert is used inside it. The captured counter is complete once the
                // await returns.
                await connection.RunInTransactionAsync(nonAsyncConnection =>
                {
                    foreach (var r in objects)
                    {
                        c += nonAsyncConnection.Insert(r, "OR REPLACE", Orm.GetType(r));
                    }
                });
            }
            else
            {
                foreach (var r in objects)
                {
                    // Without a transaction, rows are awaited one by one, so a failure partway
                    // leaves the earlier rows written.
                    c += await connection.InsertAsync(r, "OR REPLACE", Orm.GetType(r));
                }
            }
            return c;
        }
    }
}

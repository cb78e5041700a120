/*
 * Tracks synchronization patch types in SQLite with a success flag. InsertAllSyncPatchTypes
 * records each requested type as not yet successful, SetSyncPatchSuccess sets the flag for one
 * type, and the two failed-patch queries read back the types still unsuccessful.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using PosSmartDevices.Data;
using PosSmartDevices.Enum;
using PosSmartDevices.Models;

using Xamarin.Forms;

[assembly: Xamarin.Forms.Dependency(typeof(PosSmartDevices.Services.SqlLiteServices.SqliteSynchronizationPatchService))]
namespace PosSmartDevices.Services.SqlLiteServices
{
    public class SqliteSynchronizationPatchService : SqlLiteDataService<SynchronizationPatch>
    {
        /// <summary>
        /// Returns the types of rows with IsSuccess false, each cast back from its stored int to
        /// SyncPatchType.
        /// </summary>
        public List<SyncPatchType> GetFailedSyncPatch()
        {
           return Connection.Table<SynchronizationPatch>().Where(p => p.IsSuccess == false).Select(s =>
               (SyncPatchType) s.PatchType).ToList();
        }

        public async Task SetSyncPatchSuccess(SyncPatchType patchType)
        {
           // true.GetHashCode() evaluates to 1, the value written for true. Every row with that
           // PatchType is updated, and a type with no row changes nothing.
           await AsyncConnection.QueryAsync<SynchronizationPatch>(
               $"Update {nameof(SynchronizationPatch)} SET IsSuccess = {true.GetHashCode()}  WHERE PatchType = {(int) patchType} ");
        }

        public bool IsThereFailedSyncPatch()
        {
            return Connection.Table<SynchronizationPatch>().Any(p => !p.IsSuccess);
        }


        /// <summary>
        /// The HashSet keeps each type once per call. Every row starts with IsSuccess false, so the
        /// type counts as failed until SetSyncPatchSuccess marks it.
        /// </summary>
        public async Task InsertAllSyncPatchTypes(HashSet<SyncPatchType> syncPatchTypes)
        {
            var syncPatchList = new List<SynchronizationPatch>();
            foreach (var patchType in syncPatchTypes)
            {
                var patch = new SynchronizationPatch(){ PatchName = patchType.ToString(), PatchType = (int)patchType, IsSuccess = false};
                syncPatchList.Add(patch);
            }
            await InsertOrReplaceAll(syncPatchList);

        }

    }
}

/*
 * Checks sync results against the local SQLite store. One check passes only when no sync patch has
 * failed. The others compare a count received from the server with the matching local row count.
 * Each method returns true only on an exact match, so callers must pass the server-side count.
 */
namespace PosSmartDevices.Data
{
    /// <summary>
    /// başarılı sync tamamlandığına dair true false gibi değerler tutar
    /// </summary>
    public class SyncValidation
    {
        public bool AllSyncIsSuccess()
        {
           return !SqlLiteDataRepository.SyncPatchService.IsThereFailedSyncPatch();
        }//aksayan bir sync yoksa true vardsa false

        /// <summary>
        /// True only when the server's permission count equals the local employee permission count.
        /// For example, 12 synced against 11 stored gives false.
        /// </summary>
        public bool IsEmployeePermissionSyncValidation(int syncedPermissionCount)
        {
            return syncedPermissionCount==SqlLiteDataRepository.EmployeePermissionsService.GetEmployeePermissionCount();
        }
        public bool IsSuperVisorPermissionSyncValidation(int syncedPermissionCount)
        {
            return syncedPermissionCount == SqlLiteDataRepository.EmployeePermissionsService.GetSuperVisorPermissionCount();
        }

        /// <summary>
        /// Compares the locally stored station material count with the count fetched from the
        /// server.
        /// </summary>
        public bool IsMaterialSyncValidation(int materialGetFromServerCount)
        {
            return SqlLiteDataRepository.MaterialsService.GetStationMaterialsCount() == materialGetFromServerCount;
        }
    }
}

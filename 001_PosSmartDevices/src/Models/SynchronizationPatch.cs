/*
 * One stored row per PatchType, with the patch name and a success flag.
 */
namespace PosSmartDevices.Models
{
    public class SynchronizationPatch
    {
        [SQLite.PrimaryKey]
        public int PatchType { get; set; }
        public string PatchName { get; set; }
        public bool IsSuccess { get; set; }
    }
}

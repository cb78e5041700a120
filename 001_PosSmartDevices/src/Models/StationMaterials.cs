/*
 * Plain data holder for a station's material list and a synced material count. Materials stays
 * null until it is assigned.
 */
using System.Collections.Generic;
namespace PosSmartDevices.Models
{
    public class StationMaterials
    {
        #region Properties
        public List<Material> Materials { get; set; }
        public int SyncedMaterialCount { get; set; }
        #endregion
        #region Construction
        public StationMaterials()
        {
        }
        #endregion
    }
}

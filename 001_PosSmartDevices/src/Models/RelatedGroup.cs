using System;
using SQLite;

namespace PosSmartDevices.Models
{
    /// <summary>
    /// A group's position in the group tree, used to walk parents by level.
    /// </summary>
    public class RelatedGroup
    {
        #region Properties
        /// <summary>
        /// Id of the group
        /// </summary>
        public Guid GroupGuid { get; set; }
        /// <summary>
        /// The parent of this group
        /// </summary>
        public Guid ParentGuid { get; set; }
        /// <summary>
        /// The depth of the group starting from level 0 (root)
        /// </summary>
        public int Level { get; set; }
        #endregion
    }
}

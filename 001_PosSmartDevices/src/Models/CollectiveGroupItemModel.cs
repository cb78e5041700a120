/*
 * SQLite row for the GroupItem table that links a material to a group. Both Guids are indexed for
 * lookups.
 */
using SQLite;
using System;
namespace PosSmartDevices.Models
{
    [Table("GroupItem")]
    public class CollectiveGroupItemModel
    {
        #region  Properties
        [PrimaryKey]
        public Guid GUID { get; set; }
        [Indexed]
        public Guid GroupGuid { get; set; }
        [Indexed]
        public Guid MatGuid { get; set; }
        public byte ItemType { get; set; }

        #endregion
    }
}

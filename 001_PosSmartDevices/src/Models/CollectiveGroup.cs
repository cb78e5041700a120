/*
 * CollectiveGroup links a group to a related Guid under a kind. CollectiveGroupItem takes a link's
 * group and kind and starts an empty list of related group Guids for callers to fill.
 */
using PosSmartDevices.Enum;
using System;
using System.Collections.Generic;
namespace PosSmartDevices.Models
{
    public class CollectiveGroup
    {
        #region  Properties
        public Guid GroupGuid { get; set; }
        public Guid RelatedGuid { get; set; }
        public GroupKind GroupKind { get; set; }
        #endregion
        public CollectiveGroup()
        {
        }
    }
    public class CollectiveGroupItem
    {
        #region Properties
        public Guid GroupGuid { get; set; }
        public GroupKind GroupKind { get; set; }
        public List<Guid> RelatedGroups { get; set; }
        #endregion
        #region Construction
        /// <summary>
        /// The RelatedGuid of g is not copied. RelatedGroups always begins empty, never null.
        /// </summary>
        public CollectiveGroupItem(CollectiveGroup g)
        {
            GroupGuid = g.GroupGuid;
            GroupKind = g.GroupKind;
            RelatedGroups = new List<Guid>();
        }
        #endregion
    }
}

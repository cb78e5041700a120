/*
 * Reads collective group rows and folds them into one CollectiveGroupItem per GroupGuid, each
 * listing that group's RelatedGuid values. GetCollectiveGroupItems builds this folded list once
 * and caches it. GetRelatedGroups answers from that cache. Initialize clears both cache fields.
 */
[assembly: Xamarin.Forms.Dependency(typeof(PosSmartDevices.Services.SqlLiteServices.SqlLiteCollectiveGroupService))]
namespace PosSmartDevices.Services.SqlLiteServices
{
    using Data;
    using Models;
    using System;
    using System.Collections.Generic;
    using System.Linq;

    public class SqlLiteCollectiveGroupService : SqlLiteDataService<CollectiveGroup>
    {
        private IList<CollectiveGroup> collectiveGroups;
        private IList<CollectiveGroupItem> collectiveGroupItems;

        public override void Initialize()
        {
            this.collectiveGroups = null;
            this.collectiveGroupItems = null;
        }

        /// <summary>
        /// The result is not stored back into collectiveGroups, so each call reads the table while
        /// that field is null.
        /// </summary>
        public IList<CollectiveGroup> GetCollectiveGroups() =>
            this.collectiveGroups ?? Connection.Table<CollectiveGroup>().ToList();

        public IList<CollectiveGroupItem> GetCollectiveGroupItems()
        {
            if (this.collectiveGroupItems == null)
            {
                this.collectiveGroupItems = new List<CollectiveGroupItem>();
                // Sorting by GroupGuid puts each group's rows together. For example, rows (A,r1),
                // (B,r3), (A,r2) yield item A with [r1,r2] and item B with [r3].
                foreach (CollectiveGroup group in (from g in SqlLiteDataRepository.CollectiveGroupsService.GetCollectiveGroups()
                                                   orderby g.GroupGuid
                                                   select g).ToList<CollectiveGroup>())
                {
                    CollectiveGroupItem item = this.collectiveGroupItems.FirstOrDefault<CollectiveGroupItem>(g => g.GroupGuid == group.GroupGuid);
                    if (item == null)
                    {
                        this.collectiveGroupItems.Add(new CollectiveGroupItem(group));
                    }
                    // This finds the item that already existed or was just added. A repeated
                    // RelatedGuid is appended again.
                    this.collectiveGroupItems.FirstOrDefault<CollectiveGroupItem>(g => g.GroupGuid == group.GroupGuid).RelatedGroups.Add(group.RelatedGuid);
                }
            }
            return this.collectiveGroupItems;
        }

        public List<Guid> GetRelatedGroups(Guid groupGuid)
        {
            CollectiveGroupItem item = this.GetCollectiveGroupItems().FirstOrDefault(g => g.GroupGuid == groupGuid);
            if (item != null)
            {
                return item.RelatedGroups;
            }
            // An unknown group yields a new empty list, not null.
            return new List<Guid>();
        }
    }
}

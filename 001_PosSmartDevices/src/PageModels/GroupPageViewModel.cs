/*
 * Backs the group browser: it loads product groups from GroupsService into GroupViewModel wrappers
 * and keeps them sorted, with an all-materials entry first. It also exposes a filtered view and
 * the selected group. LoadData builds Groups once and points FilteredGroups at the same
 * collection. When no group is selected it picks the POS card's default group, and on each call it
 * applies discount special offers to the groups. Paged cell lists and group counts are passed
 * straight to GroupsService.
 */
namespace PosSmartDevices.PageModels
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Threading.Tasks;

    using Common;

    using Models;

    using PageModels.GridViewModels;

    using PosSmartDevices.Enum;
    using PosSmartDevices.MarkupExtensions;
    using PosSmartDevices.Resources;
    using SpecialOffers;

    using Xamarin.Forms;

    using Group = Models.Group;
    using static PosSmartDevices.Data.SqlLiteDataRepository;

    public class GroupPageViewModel : Base.ViewModelBase
    {
        private ObservableCollection<GroupViewModel> _groups;
        private ObservableCollection<GroupViewModel> _filteredGroups;
        private string _pagePositionText;

        public ImageSource AllMaterialImageSource
        {
            get
            {
                return ImageResourceExtension.GetImageSource("PlusSignAdd.png");
            }
        }
        public ObservableCollection<GroupViewModel> Groups
        {
            get => _groups;
            set => SetProperty(ref _groups, value);
        }
        public ObservableCollection<GroupViewModel> FilteredGroups
        {
            get => _filteredGroups;
            set => SetProperty(ref _filteredGroups, value);
        }
        public string PagePositionText
        {
            get => _pagePositionText;
            set => SetProperty(ref _pagePositionText, value);
        }
        public ObservableCollection<GridViewModel> GroupPages { get; set; }
        public GroupViewModel SelectedGroup { get; set; }
        /// <summary>
        /// Shown only when the user has the inventory permission and the station options contain an
        /// entry named StationMaterialsInventory; both conditions are checked on every read.
        /// </summary>
        public bool IsMaterialsInventoryVisible =>
            CurrentUser.IsHasPermission(EmployeePermissionType.ViewInventoryMaterials) &&
            Enumerable.Any<Options>(
                InMemoryDataRepository.Options,
                op => op.Name == Common.Constants.StationMaterialsInventory);


        /// <summary>
        /// A blank or whitespace term makes FilteredGroups the same instance as Groups, so later
        /// changes to Groups show through. Any other term builds a new collection using a
        /// case-insensitive substring match on LocalizedName, so that "ab" matches "Cabbage".
        /// Before LoadData runs, _groups is null and the call does nothing.
        /// </summary>
        public void FilterGroups(string searchTerm)
        {
            if (_groups == null) return;
            FilteredGroups = string.IsNullOrWhiteSpace(searchTerm)
                ? Groups
                : new ObservableCollection<GroupViewModel>(Groups
                    .Where(g => g.LocalizedName.ToLower().Contains(searchTerm.ToLower())));
            FilteredGroups.OrderBy(x => x.GroupIndex).ThenBy(x => x.LocalizedName);
        }

        public int GetGroupCount(string name = null) => GroupsService.GetGroupCount(name);

        public List<CellViewModel> FilterGroup(int pageIndex, int rows, string namefilter = null, bool isRtl = false) => GroupsService.GetGroupCellViewPage(pageIndex,rows,namefilter,isRtl);

        public void LoadData()
        {
            // Groups are fetched and sorted only on the first call. Later calls reuse them but
            // still run the selection and special-offer steps.
            if (_groups == null)
            {
                Groups = new ObservableCollection<GroupViewModel>(GroupsService.GetGroups().Select(g => new GroupViewModel(g)));
                Sort(Groups);
                FilteredGroups = Groups;
            }

            if (SelectedGroup == null)
            {
                // With no default group on the POS card, Guid.Empty is used. This temporary Group
                // only carries the GUID into SetSelectedGroup, which replaces SelectedGroup with
                // the record from the service.
                Group group = new Group
                {
                    GroupGuid = InMemoryDataRepository.CurrentPosCard.DefaultGroupGUID ??
                                System.Guid.Empty
                };
                SelectedGroup = new GroupViewModel(group);
                SetSelectedGroup(SelectedGroup.GroupGuid, "");
            }

            // Runs on every LoadData call and passes the whole Groups collection, including the
            // all-materials entry.
            SetDiscountSpecialOfferGroups();
        }

        /// <summary>
        /// Sorts in place with Move, so the same collection instance stays bound, and then returns
        /// it. Any existing Guid.Empty entry is removed first, so calling this again does not add a
        /// second all-materials entry. For example, groups with (index, name) of (2,B), (1,C) and
        /// (1,A) end up ordered as All, A, C, B.
        /// </summary>
        public ObservableCollection<GroupViewModel> Sort(ObservableCollection<GroupViewModel> collection)
        {
            var groupToRemove = collection.FirstOrDefault(c => c.GroupGuid == System.Guid.Empty);
            if (groupToRemove != null)
                collection.Remove(groupToRemove);
            var sortList = collection.OrderBy(x => x.GroupIndex).ThenBy(x => x.LocalizedName).ToList();
            for (var i = 0; i < sortList.Count(); i++)
                collection.Move(collection.IndexOf(sortList[i]), i);
            collection.Insert(0, new GroupViewModel(new Group
            {
                Name = AppResources.AllMaterialsLabel,
                GroupGuid = System.Guid.Empty
            }));
            return collection;
        }

        /// <summary>
        /// If GetByGuid yields null, the GroupViewModel constructor throws.
        /// </summary>
        public void SetSelectedGroup(System.Guid itemGuid, string itemName)
        {
            Group currentGroup = GroupsService.GetByGuid(itemGuid);
            SelectedGroup = new GroupViewModel(currentGroup);
        }

        public void SetDiscountSpecialOfferGroups()
        {
            StationSpecialOfferManager.GetStationSpecialOfferManager().SetDiscountSpecialOfferGroups(Groups);
        }

        /// <summary>
        /// Wraps IsInternetConnected, statically imported from SqlLiteDataRepository, and passes
        /// false.
        /// </summary>
        public async Task<bool> CheckInternetConnected()
        {
            return await IsInternetConnected(false);
        }
    }
}

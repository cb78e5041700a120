/*
 * Wraps a Group record for binding. Every getter reads from the wrapped Group, and most setters
 * store the value through SetProperty on a private field and then copy it into the Group, so the
 * Group always holds the current values. Changing Name or LatinName also announces LocalizedName,
 * whose text comes from Group.ToString(). The offer fields exist only on the wrapper and are
 * excluded from JSON and SQLite.
 */
namespace PosSmartDevices.PageModels
{
    using System;

    using Common;

    using Models;

    using Base;

    using Newtonsoft.Json;

    using SQLite;

    public class GroupViewModel : ViewModelBase
    {
        private readonly Group _group;
        private int? _number;
        private string _code;
        private string _name;
        private string _latinName;
        private string _localizedName;
        private Guid _groupGuid;
        private Guid? _parentGuid;
        private int _groupIndex;
        private string _backgroundImage;
        /// <summary>
        /// A null group throws NullReferenceException at once, so every member can dereference
        /// _group without further checks.
        /// </summary>
        public GroupViewModel(Group group)
        {
            if (group == null) throw new NullReferenceException();
            _group = group;
        }

        public int? Number
        {
            get => _group.Number;
            set { SetProperty(ref _number, value); _group.Number = _number; }
        }

        public string Code
        {
            get => _group.Code;
            set { SetProperty(ref _code, value); _group.Code = _code; }
        }

        public string Name
        {
            get => _group.Name;
            set { SetProperty(ref _name, value); _group.Name = _name; OnPropertyChanged(nameof(LocalizedName)); }
        }

        public string LatinName
        {
            get => _group.LatinName;
            set { SetProperty(ref _latinName, value); _group.LatinName = _latinName; OnPropertyChanged(nameof(LocalizedName)); }
        }

        public string LocalizedName
        {
            get => _group.ToString();
            set => SetProperty(ref _localizedName, ToString());
        }

        public Guid GroupGuid
        {
            get => _group.GroupGuid;
            set { SetProperty(ref _groupGuid, value); _group.GroupGuid = _groupGuid; }
        }

        public Guid? ParentGuid
        {
            get => _group.ParentGuid;
            set { SetProperty(ref _parentGuid, value); _group.ParentGuid = _parentGuid; }
        }

        public int GroupIndex
        {
            get => _group.GroupIndex;
            set { SetProperty(ref _groupIndex, value); _group.GroupIndex = _groupIndex; }
        }

        /// <summary>
        /// Writes straight to the Group without raising any change notification.
        /// </summary>
        public int GroupKind
        {
            get => _group.Groupkind;
            set => _group.Groupkind = value;
        }

        public string BackgroundImage
        {
            get => _group.BackgroundImage;
            set { SetProperty(ref _backgroundImage, value); _group.BackgroundImage = _backgroundImage;  }
        }

        [JsonIgnore]
        [Ignore]
        public double OfferPercentage { get; set; }

        [JsonIgnore]
        [Ignore]
        public bool IsOfferPercentage { get; set; }

        /// <summary>
        /// The text is empty unless the offer is above zero. Otherwise it is the number, followed
        /// by a percent sign when IsOfferPercentage is set. For example, 15 gives "15%" or "15",
        /// and 0 gives empty text.
        /// </summary>
        [JsonIgnore]
        [Ignore]
        public string OfferPercentageText => OfferPercentage > 0 ? IsOfferPercentage
            ? $"{OfferPercentage}%"
            : $"{OfferPercentage}" : string.Empty;
    }
}

/*
 * GroupImage is a SQLite row pairing a group Guid with its image text. Group is a row in the
 * Groups table, keyed by GroupGuid, with an optional parent. Group inherits image loading from
 * ImageLoaderModel and supplies the image API paths and the Groups folder. Unlike CurrencyItem and
 * Customer, it also overrides the new-list URL. ToString gives the name to show for the current
 * layout direction.
 */
using Newtonsoft.Json;
using PosSmartDevices.Common;
using SQLite;
using System;

namespace PosSmartDevices.Models
{
    public class GroupImage
    {
        #region Constructor
        public GroupImage(Guid guid,string backgoudImage)
        {
            GUID = guid;
            BackgroundImage = backgoudImage;
        }
        #endregion

        [PrimaryKey]
        public Guid GUID { get; set; }
        public string BackgroundImage { get; set; }
    }

    [Table("Groups")]
    public class Group : ImageLoaderModel
    {
        
        #region Properties
       
        public string Code { get; set; }
        public string Name { get; set; }
        public string LatinName { get; set; }
        [PrimaryKey]
        public Guid GroupGuid { get; set; }
        public Guid? ParentGuid { get; set; }
        public int GroupIndex { get; set; }
        public int Groupkind { get; set; }

       #endregion

        #region Overrides
        public override string ToString()
        {
            // Right-to-left shows Name. Otherwise LatinName is shown unless it is null or
            // whitespace.
            return Configuration.IsRtl() ? this.Name : string.IsNullOrWhiteSpace(this.LatinName) ? this.Name : this.LatinName;
        }
        #endregion

        #region Helper Properties

        [JsonIgnore]
        [Ignore]
        public override string ImageUrl
        {
            get
            {
                // Relative path; GetImagePath prepends the server root.
                return $"api/POSRelatedGroups/GetImage/?id={GroupGuid.ToString()}";
            }
        }



        public override string GetImageListUrl()
        {
            // Composite format with three placeholders, in order: id, page size and page index.
            return "api/POSRelatedGroups/GetImage/?id={0}&PageSize={1}&PageIndex={2}";
        }

        public override string GetImageNewListUrl()
        {
            // Has no placeholders, unlike GetImageListUrl.
            return "api/POSRelatedGroups/GetGroupImageNewList";
        }

        [JsonIgnore]
        [Ignore]
        public override string TargetModelFolder
        {
            get
            {
                return "Groups";
            }
        }
        #endregion

    }
}

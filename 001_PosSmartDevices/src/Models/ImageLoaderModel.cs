/*
 * Base for models that show a remote picture. Subclasses give a relative ImageUrl and a folder
 * name, and GetImagePath prefixes that URL with the configured server root. BackgroundImage
 * notifies bindings through SetProperty when it changes. The two list URL methods return an empty
 * string unless a subclass overrides them.
 */
using PosSmartDevices.Common;

namespace PosSmartDevices.Models
{
    public abstract class ImageLoaderModel : BindableBase
    {
        private string _backgroundImage;
        public int? Number { get; set; }

        public string BackgroundImage
        {
            get
            {
                return _backgroundImage;
            }
            set
            {
                SetProperty(ref _backgroundImage, value);
            }
        }
        #region Helper Properites
        public abstract string ImageUrl { get; }

        public virtual string GetImageListUrl()
        {
            return string.Empty;
        }

        public virtual string GetImageNewListUrl()
        {
            return string.Empty;
        }

        public abstract string TargetModelFolder { get; }

        public virtual string GetImagePath()
        {
            // The two strings are joined with no separator. The subclass URLs start with "api/",
            // so ServerRootUrl must end with a slash.
            return Configuration.ServerRootUrl + ImageUrl;
        }
        #endregion
    }
}

/*
 * Drives a settings screen with a side menu: the constructor fills a fixed five-entry menu and
 * selects the first entry, and every later selection also goes through the SelectedPage setter.
 * That setter calls OnSelectedPageChanged, which switches on one of the five visibility flags the
 * view binds to, restyles the old and new menu rows and copies the row's name into Title.
 * _previouslySelected is the only state kept between selections, and it lets the previous row go
 * back to plain colors. SettingsItemPageModel is the row type, pairing a display name with the
 * menu enum value the switch keys on.
 */
using System.Collections.ObjectModel;
using System.Linq;
using PosSmartDevices.Controls;
using PosSmartDevices.Enum;
using PosSmartDevices.PageModels.Base;
using PosSmartDevices.Utilities;
using Xamarin.Forms;
using PosSmartDevices.Resources;

namespace PosSmartDevices.PageModels
{
    public class SettingPageModel : ViewModelBase
    {
        #region Fields

        private ObservableCollection<SettingsItemPageModel> _settingsList;
        /// <summary>
        /// Last row given the selected colors; it is read on the next selection so that row can be
        /// reset, and it stays null until the first selection.
        /// </summary>
        private SettingsItemPageModel _previouslySelected;
        private SettingsItemPageModel _selectedPage;
        private bool _isPersonalizeSettingsVisible;
        private bool _isDeviceInfoVisible;
        private bool _isSynchronizationSettingsVisible;
        private bool _isAboutViewVisible;
        private bool _isPrintSettingsViewVisible;
        private string _title;
        #endregion

        #region Constructors

        public SettingPageModel()
        {
            LoadData(); 
        }

        #endregion

        #region Properties

        public ObservableCollection<SettingsItemPageModel> SettingsList
        {
            get { return _settingsList; }
            set { SetProperty(ref _settingsList, value); }
        }
        /// <summary>
        /// OnSelectedPageChanged runs after every assignment, even when the same item is set again,
        /// so re-selecting a row repeats the restyling and the title update.
        /// </summary>
        public SettingsItemPageModel SelectedPage
        {
            get { return _selectedPage; }
            set
            {
                SetProperty(ref _selectedPage, value);
                OnSelectedPageChanged();
            }
        }
        public void OnSelectedPageChanged()
        {
            // Clearing the selection (null) returns early and leaves the flags, row colors and
            // Title as they were.
            if (SelectedPage == null) return;

            // Each case sets all five flags so only the panel for the chosen entry stays visible.
            // A MenuItems value with no case keeps the flags from the previous selection but still
            // restyles rows and sets Title.
            switch (SelectedPage.MenuItems)
            {
                case SettingMenuItem.Personalize:
                    IsPersonalizeSettingsVisible = true;
                    IsSynchronizationSettingsVisible = false;
                    IsAboutViewVisible = false;
                    IsPrintSettingsViewVisible = false;
                    IsDeviceInfoVisible = false;
                    break;

                case SettingMenuItem.Sync:
                    IsPersonalizeSettingsVisible = false;
                    IsSynchronizationSettingsVisible = true;
                    IsAboutViewVisible = false;
                    IsPrintSettingsViewVisible = false;
                    IsDeviceInfoVisible = false;
                    break;
                case SettingMenuItem.Printing:
                    IsPersonalizeSettingsVisible = false;
                    IsSynchronizationSettingsVisible = false;
                    IsAboutViewVisible = false;
                    IsPrintSettingsViewVisible = true;
                    IsDeviceInfoVisible = false;
                    break;
                case SettingMenuItem.About:
                    IsPersonalizeSettingsVisible = false;
                    IsSynchronizationSettingsVisible = false;
                    IsAboutViewVisible = true;
                    IsPrintSettingsViewVisible = false;
                    IsDeviceInfoVisible = false;
                    break;
                case SettingMenuItem.DeviceInfo:
                    IsDeviceInfoVisible = true;
                    IsPersonalizeSettingsVisible = false;
                    IsSynchronizationSettingsVisible = false;
                    IsAboutViewVisible = false;
                    IsPrintSettingsViewVisible = false;
                    break;
            }
            // The old row is reset before the new one is highlighted. When the same row is
            // selected twice, both calls hit one object, and this order leaves it highlighted.
            if (_previouslySelected != null)
                SetListItemStyle(_previouslySelected, false);

            SetListItemStyle(SelectedPage, true);

            _previouslySelected = SelectedPage;

            Title = SelectedPage.MenuName;

        }
        /// <summary>
        /// Selected rows get the light-blue background with white text; deselected rows go back to
        /// white with black text.
        /// </summary>
        private void SetListItemStyle(SettingsItemPageModel listItem, bool selected)
        {
            if (selected)
            {
                listItem.BackgroundColor = ApplicationResourceDictionary.LightBlue;
                listItem.TextColor = Color.White;
            }
            else
            {
                listItem.BackgroundColor = Color.White;
                listItem.TextColor = Color.Black;
            }
        }
        public bool IsPersonalizeSettingsVisible
        {
            get { return _isPersonalizeSettingsVisible; }
            set { SetProperty(ref _isPersonalizeSettingsVisible, value); }
        }
        public bool IsDeviceInfoVisible
        {
            get { return _isDeviceInfoVisible; }
            set { SetProperty(ref _isDeviceInfoVisible, value); }
        }
        public bool IsSynchronizationSettingsVisible
        {
            get { return _isSynchronizationSettingsVisible; }
            set { SetProperty(ref _isSynchronizationSettingsVisible, value); }
        }
        public bool IsAboutViewVisible
        {
            get { return _isAboutViewVisible; }
            set { SetProperty(ref _isAboutViewVisible, value); }
        }
        public bool IsPrintSettingsViewVisible
        {
            get { return _isPrintSettingsViewVisible; }
            set { SetProperty(ref _isPrintSettingsViewVisible, value); }
        }
        
        public string Title
        {
            get { return _title; }
            set { SetProperty(ref _title, value); }
        }

        #endregion

        #region Methods

        /// <summary>
        /// The add order is the on-screen menu order. The last entry shows the DeviceID resource
        /// text but maps to SettingMenuItem.DeviceInfo.
        /// </summary>
        private void LoadData()
        {
            SettingsList = new ObservableCollection<SettingsItemPageModel>();
            SettingsList.Add(new SettingsItemPageModel { MenuName = AppResources.Personalize, MenuItems = SettingMenuItem.Personalize });
            SettingsList.Add(new SettingsItemPageModel { MenuName = AppResources.Sync, MenuItems = SettingMenuItem.Sync });
            SettingsList.Add(new SettingsItemPageModel { MenuName = AppResources.Printing, MenuItems = SettingMenuItem.Printing });
            SettingsList.Add(new SettingsItemPageModel { MenuName = AppResources.About, MenuItems = SettingMenuItem.About });
            SettingsList.Add(new SettingsItemPageModel { MenuName = AppResources.DeviceID, MenuItems = SettingMenuItem.DeviceInfo });
            // Selecting the first entry here means a newly built page already shows the
            // Personalize panel, with its row highlighted and Title set, before any tap.
            SelectedPage = SettingsList.FirstOrDefault();
        }

         #endregion

    }
    #region SettingsItemViewModel

    /// <summary>
    /// Menu row model: MenuItems picks the panel in OnSelectedPageChanged, and MenuName becomes the
    /// page Title.
    /// </summary>
    public class SettingsItemPageModel : ViewCellViewModel
    {
        public SettingMenuItem MenuItems { get; set; }

        public string MenuName { get; set; }

    }
    #endregion
}

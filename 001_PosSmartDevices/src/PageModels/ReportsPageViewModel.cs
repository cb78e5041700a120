/*
 * Builds the reports menu from the current report permissions and reacts when a menu entry is
 * tapped. LoadData and InitializeVisiability fill ReportsList and pre-select the first entry.
 * OnSelectedPageChanged then either opens a report page modally or toggles option panels,
 * depending on the selected entry and whether it is enabled. It also recolours the newly selected
 * row and the one selected before it, using _previouslySelected to remember the earlier row.
 * Permission flags come from InMemoryDataRepository. The Materials Inventory path also needs an
 * internet connection and at least one store for the current POS card.
 */
using PosSmartDevices.Common;
using PosSmartDevices.Controls;
using PosSmartDevices.Data;
using PosSmartDevices.Enum;
using PosSmartDevices.PageModels.Base;
using PosSmartDevices.Pages;
using PosSmartDevices.Pages.ReportViews;
using PosSmartDevices.Resources;
using PosSmartDevices.Utilities;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using static PosSmartDevices.Data.DataRepository;

namespace PosSmartDevices.PageModels
{
    public class ReportItemPageModel : ViewCellViewModel
    {
        bool isEnabled;

        public ReportMenuItem MenuItem { get; set; }
        public string MenuName { get; set; }
        /// <summary>
        /// Setting IsEnabled also raises a change for PreviewAccess, because that text is computed
        /// from IsEnabled and has no setter of its own to raise it.
        /// </summary>
        public bool IsEnabled {
            get => isEnabled;
            set {
                SetProperty(ref isEnabled, value);
                OnPropertyChanged("PreviewAccess");
            }
        }
        public string PreviewAccess
        {
            // An enabled item shows no hint, while a disabled item shows the no-access message.
            get => IsEnabled ? string.Empty : AppResources.YouDoNotHaveAccessReport;
        }
    }

    public class ReportsPageModel : ViewModelBase
    {
        ObservableCollection<ReportItemPageModel> _reportsList;
        /// <summary>
        /// Holds the row highlighted by the last call to OnSelectedPageChanged, so its colours can
        /// be reset when another row is chosen.
        /// </summary>
        ReportItemPageModel _previouslySelected;
        ReportItemPageModel _selectedPage;
        bool _isPreviousShiftDigestOptionsVisible;
        bool _isWorkingHoursOptionsVisible;
        bool _isMaterialsInventoryVisible;

        public ReportsPageModel()
        {
            // LoadData must run first: it creates ReportsList, which InitializeVisiability then
            // appends to. The first entry stays selected because later entries are added after it.
            LoadData();
            InitializeVisiability();
        }

        public ObservableCollection<ReportItemPageModel> ReportsList {
            get { return _reportsList; }
            set { SetProperty(ref _reportsList, value); }
        }

        public ReportItemPageModel SelectedPage
        {
            get { return _selectedPage; }
            set { SetProperty(ref _selectedPage, value); }
        }

        public bool IsPreviousShiftDigestOptionsVisible {
            get { return _isPreviousShiftDigestOptionsVisible; }
            set { SetProperty(ref _isPreviousShiftDigestOptionsVisible, value); }
        }

        public bool IsWorkingHoursOptionsVisible
        {
            get { return _isWorkingHoursOptionsVisible; }
            set { SetProperty(ref _isWorkingHoursOptionsVisible, value); }
        }

        public bool IsMaterialsInventoryVisible
        {
            get { return _isMaterialsInventoryVisible; }
            set { SetProperty(ref _isMaterialsInventoryVisible, value); }
        }

        /// <summary>
        /// Reads SelectedPage without a null check, so an entry must be selected before this runs.
        /// The colour update at the end runs after the switch for every menu item, including when
        /// an alert was shown instead of a page.
        /// </summary>
        public async void OnSelectedPageChanged()
        {
            switch (SelectedPage.MenuItem)
            {
                case ReportMenuItem.PreviousShiftDigest:
                    IsPreviousShiftDigestOptionsVisible = SelectedPage.IsEnabled;
                    IsWorkingHoursOptionsVisible = false;
                    break;
                case ReportMenuItem.SalesAnalysis:
                    IsPreviousShiftDigestOptionsVisible = false;
                    IsWorkingHoursOptionsVisible = false;
                    // The item is disabled while the modal push is awaited, so a repeat tap during
                    // that await finds IsEnabled false and pushes no second page. It is enabled
                    // again once the await returns.
                    if (SelectedPage.IsEnabled)
                    {
                        SelectedPage.IsEnabled = false;
                        await App.Navigator.Navigation.PushModalAsync(new SalesAnalysisReportPage());
                        SelectedPage.IsEnabled = true;
                    }
                    break;
                case ReportMenuItem.WorkingHours:
                    IsPreviousShiftDigestOptionsVisible = false;
                    IsWorkingHoursOptionsVisible = SelectedPage.IsEnabled;
                    break;
                case ReportMenuItem.MaterialsInventory:
                    // Checks connectivity first, then asks for the number of stores linked to the
                    // current POS card. The report only opens when that count is greater than
                    // zero; both failures show an alert and leave the visibility flag unchanged.
                    if (!await CheckInternetConnected())
                    {
                        AlertManager.DisplayAlert(AppResources.ConnectionError, AppResources.NoInternetConnectionMsg, AppResources.Cancel);
                    }
                    else
                    {
                        int num_Stores = await MaterialsInventoryService.GetNumberStationStores(InMemoryDataRepository.GetInMemoryDataRepository().CurrentPosCard.Guid);
                        if (!(num_Stores > 0))
                        {
                            AlertManager.DisplayAlert(AppResources.NoPOSStoresError, AppResources.NoPOSStoresMsg, AppResources.Cancel);
                        }
                        else
                        {
                            await App.Navigator.Navigation.PushModalAsync(new MaterialsInventoryReport(false));
                            IsMaterialsInventoryVisible = SelectedPage.IsEnabled;
                        }
                    }
                    break;
            }
            // Resets the previous row to white background and black text before highlighting the
            // new one. On the first call nothing was selected before, so only the new row is
            // styled.
            if (_previouslySelected != null) SetListItemStyle(_previouslySelected, false);
            SetListItemStyle(SelectedPage, true);
            _previouslySelected = SelectedPage;
        }

        protected virtual void OnReportMenuItemTappedCommand()
        {
            OnSelectedPageChanged();
        }

        void SetListItemStyle(ReportItemPageModel listItem, bool selected)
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

        void LoadData()
        {
            // The list starts with only the Sales Analysis entry. Its IsEnabled comes from the
            // sales-analysis permission, so the entry is always listed but may be greyed out.
            ReportsList = new ObservableCollection<ReportItemPageModel>()
            {
                new ReportItemPageModel(){MenuName = AppResources.SalesAnalysis, MenuItem = ReportMenuItem.SalesAnalysis, IsEnabled = InMemoryDataRepository.ReportPermissionsOptions.AllowViewSalesAnalysisReport},
            };
            SelectedPage = ReportsList.FirstOrDefault();
        }
        private void InitializeVisiability()
        {
            // The Materials Inventory entry is added only when its permission is granted. Since
            // that same flag is its IsEnabled, the entry is never listed in a disabled state.
            if (InMemoryDataRepository.ReportPermissionsOptions.AllowMaterialsInventory)
            {
                ReportsList.Add(new ReportItemPageModel() { MenuName = AppResources.MaterialsInventory, MenuItem = ReportMenuItem.MaterialsInventory, IsEnabled = InMemoryDataRepository.ReportPermissionsOptions.AllowMaterialsInventory });
            }
        }

        public async Task<bool> CheckInternetConnected()
        {
            return await IsInternetConnected(false);
        }
    }
}

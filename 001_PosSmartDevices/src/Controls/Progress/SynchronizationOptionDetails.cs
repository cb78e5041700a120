/*
 * Describes one sync step as a bindable item: its type, description text, status and progress
 * value. The title, colours and status image are not stored; they are computed from Type and
 * Status on each read, using localized resources and the app's resource dictionary. The Status
 * setter raises change notifications for these computed properties, so bound cells refresh when a
 * step moves from in-progress to success or failure.
 */
using PosSmartDevices.Common;
using PosSmartDevices.Enum;
using PosSmartDevices.MarkupExtensions;
using PosSmartDevices.Resources;
using PosSmartDevices.Utilities;
using Xamarin.Forms;
using ImageSource = Xamarin.Forms.ImageSource;
namespace PosSmartDevices.Controls.Progress
{
    public class SynchronizationOptionDetails : BindableBase
    {
        SynchronizationOptionType _type;
        string _description;
        /// <summary>
        /// Status starts as NotStarted, which renders like InProgress: a white background, black
        /// text and the busy image.
        /// </summary>
        SyncOptionStatus _status = SyncOptionStatus.NotStarted;
        double _progressValue = 0;
        public SynchronizationOptionType Type { get => _type; set => SetProperty(ref _type, value); }
        public string Title { get => GetTitle(); }
        /// <summary>
        /// Description holds the per-step text that SyncProgressViewModel replaces with progress,
        /// finished or error wording.
        /// </summary>
        public string Description { get => _description; set => SetProperty(ref _description, value); }
        public SyncOptionStatus Status
        {
            get => _status;
            set
            {
                // SetProperty announces only Status itself, so each dependent computed property is
                // raised by name here.
                SetProperty(ref _status, value);
                OnPropertyChanged(nameof(SyncStateImageSource));
                OnPropertyChanged(nameof(Title));
                OnPropertyChanged(nameof(SyncItemBackGroundColor));
                OnPropertyChanged(nameof(SyncItemTextColor));
            }
        }
        /// <summary>
        /// ProgressValue is stored and notified on its own; Status neither reads nor changes it.
        /// </summary>
        public double ProgressValue { get => _progressValue; set => SetProperty(ref _progressValue, value); }

        private ImageSource GetImage()
        {
            // NotStarted and InProgress share the animated busy image, Success and Failed each get
            // their own icon, and any other value falls back to the error icon.
            switch (Status)
            {
                case SyncOptionStatus.NotStarted:
                case SyncOptionStatus.InProgress: return ImageResourceExtension.GetImageSource("BusyIndicator1.gif");
                case SyncOptionStatus.Success: return ImageResourceExtension.GetImageSource("syncDone.png");
                case SyncOptionStatus.Failed: return ImageResourceExtension.GetImageSource("syncError.png");
                default: return ImageResourceExtension.GetImageSource("syncError.png");
            }
        }
        private Color GetBackGroundColor()
        {
            // Only finished steps get coloured backgrounds from the resource dictionary;
            // unfinished or unknown states stay white.
            switch (Status)
            {
                case SyncOptionStatus.NotStarted:
                case SyncOptionStatus.InProgress: return Color.White;
                case SyncOptionStatus.Success: return ApplicationResourceDictionary.SyncSuccessBacgroundColor;
                case SyncOptionStatus.Failed: return ApplicationResourceDictionary.SyncErrorBacgroundColor;
                default: return Color.White;
            }
        }
        private Color GetTextColor()
        {
            // Unfinished steps use black text and finished steps use the matching dictionary
            // colour; a status outside the listed values gets white text.
            switch (Status)
            {
                case SyncOptionStatus.NotStarted:
                case SyncOptionStatus.InProgress: return Color.Black;
                case SyncOptionStatus.Success: return ApplicationResourceDictionary.SyncSuccessTextColor;
                case SyncOptionStatus.Failed: return ApplicationResourceDictionary.SyncErrorTextColor;
                default: return Color.White;
            }
        }
        private string GetTitle()
        {
            // Maps each sync type to its localized title; a type that is not listed returns an
            // empty string, so its cell shows no title.
            switch (Type)
            {
                case SynchronizationOptionType.SyncPosStation: return AppResources.POSCardSync;
                case SynchronizationOptionType.SyncCloseShiftDifferencesAccount: return AppResources.CloseShiftDifferencesAccountSync;
                case SynchronizationOptionType.SyncShopInfo: return AppResources.ShopSync;
                case SynchronizationOptionType.SyncUser: return AppResources.UserSync;
                case SynchronizationOptionType.SyncUserPermission: return AppResources.UserPermissionSync;
                case SynchronizationOptionType.SyncBillTypes: return AppResources.BillTypeSync;
                case SynchronizationOptionType.SyncReturnSalesOptions: return AppResources.ReturnSalesSync;
                case SynchronizationOptionType.SyncOrderOptions: return AppResources.OrderOptionsSync;
                case SynchronizationOptionType.SyncSalesmen: return AppResources.SalesmanSync;
                case SynchronizationOptionType.SyncDrivers: return AppResources.DriverSync;
                case SynchronizationOptionType.SyncDeliveryArea: return AppResources.DeliveryAreaSync;
                case SynchronizationOptionType.SyncCodingInfo: return AppResources.CodingInfoSync;
                case SynchronizationOptionType.SyncBankCards: return AppResources.BankCardSync;
                case SynchronizationOptionType.SyncOptions: return AppResources.OptionsSync;
                case SynchronizationOptionType.SyncCustomerOptions: return AppResources.CustomerOptionsSync;
                case SynchronizationOptionType.SyncReturnCopounSettings: return AppResources.ReturnCopounSettingsSync;
                case SynchronizationOptionType.SyncSegment: return AppResources.MatSegmentationSync;
                case SynchronizationOptionType.IsGroupsChecked: return AppResources.MaterialsSync;
                case SynchronizationOptionType.SyncNewMaterials: return AppResources.NewMaterialsSync;
                case SynchronizationOptionType.SyncModifiedMaterials: return AppResources.ModifiedMaterialsSync;
                case SynchronizationOptionType.IsMaterialImageChecked: return AppResources.MaterialsImageSync;
                case SynchronizationOptionType.IsCustomersChecked: return AppResources.CustomersSync;
                case SynchronizationOptionType.IsAccountsChecked: return AppResources.AccountsSync;
                case SynchronizationOptionType.IsExchangeChecked: return AppResources.CurrencySync;
                case SynchronizationOptionType.IsPrintChecked: return AppResources.PrintSettingsSync;
                case SynchronizationOptionType.IsSpecialOffersChecked: return AppResources.SpecialOffersSync;
                default: return string.Empty;
            }
        }
        /// <summary>
        /// These three are read-only wrappers over the helpers above, so bindings see new values
        /// only when a notification for them is raised.
        /// </summary>
        public Color SyncItemTextColor { get => GetTextColor(); }
        public Color SyncItemBackGroundColor { get => GetBackGroundColor(); }
        public ImageSource SyncStateImageSource { get => GetImage(); }
    }
}

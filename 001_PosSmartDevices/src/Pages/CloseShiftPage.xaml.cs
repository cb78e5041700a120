/*
 * Shows a popup for closing a shift. The constructor builds a view model for the given shift,
 * hides the header grid columns that the view model marks as not visible, and routes the view
 * model's message events to alerts. When the popup first appears, it loads the shift's expected
 * cash and highlights the view model's selected currency. Tapping another currency resets the
 * items and moves the highlight. IsPopupOpened stops a second load while the popup stays open, and
 * OnDisappearing detaches the four handlers that initialize attached.
 */
using System;
using Xamarin.Forms.Xaml;
using PosSmartDevices.PageModels;
using Xamarin.Forms;
using PosSmartDevices.Utilities;
using Rg.Plugins.Popup.Extensions;
using PosSmartDevices.Common;
using PosSmartDevices.Pages.Base;
using PosSmartDevices.Resources;
using PosSmartDevices.Models;

namespace PosSmartDevices.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CloseShiftPage : PopupPageBase
    {
        #region Fields
        #endregion

        #region Properties

        public CloseShiftPageViewModel ViewModel { get; set; }

        /// <summary>
        /// Set on first appearance and cleared on cancel or on disappearing. While it is true,
        /// later OnAppearing calls skip both the base call and the expected-cash reload.
        /// </summary>
        public bool IsPopupOpened = false;
        #endregion

        #region Constructor     
        /// <summary>
        /// The currency row that is currently highlighted, kept so its colors can be restored when
        /// another row is tapped. It is null before any selection, or after a selection that is not
        /// a CurrencyItemViewModel.
        /// </summary>
        private CurrencyItemViewModel selected;
        private double _width;
        private double _height;
        private bool AllocateSize = true;
        public CloseShiftPage(Shift shift)
        {

            InitializeComponent();

            initialize(shift);

            // Columns are hidden by setting their width to zero, so indexes 1 and 4 must match the
            // layout of the header grid in XAML.
            if (!ViewModel.IsExpectedCashVisible)
                grdHeaders.ColumnDefinitions[1].Width = 0;

            if (!ViewModel.IsDifferenceVisible)
                grdHeaders.ColumnDefinitions[4].Width = 0;

            // The counted cash text is copied into the float cash entry only here, at construction
            // time.
            if (!ViewModel.IsTransferShiftMoneyEnabled)
                FloatCashEntry.EntryText = CountedCashEntry.EntryText;
        }

        #endregion

        void initialize(Shift shift)
        {
            ContentHeader.TitleText = AppResources.Shift;

            // Factory picks one of the three listed view model types. The result is both the
            // page's binding context and the source of the events subscribed below.
            BindingContext = ViewModel = Factory.CreateViewModel<CloseShiftPageViewModel,
                                                                 PageModels.SqlLiteViewModels.SqlLiteCloseShiftPageViewModel,
                                                                 PageModels.SqlLiteViewModels.MixModeCloseShiftPageViewModel>(shift);

            ViewModel.NoInternetConnectionEvent += NoInternetConnectionEventHandler;
            ViewModel.AcceptCancelMessageEvent += AcceptCancelMessageEventHandler;
            ViewModel.ErrorMessageEvent += ErrorMessageEventHandler;
            ViewModel.WarningMessageEvent += WarningMessageRequest;
        }

        void AcceptCancelMessageEventHandler(MessagingCenterArgs messageArgs)
        {
            AcceptCancelCallBack(messageArgs);
        }
        void NoInternetConnectionEventHandler()
        {
            ShowNoInternetConnectionAlert();
        }
        /// <summary>
        /// Errors are shown with both Ok and Cancel buttons. Warnings, below, get Ok only.
        /// </summary>
        void ErrorMessageEventHandler(string message)
        {
            AlertManager.DisplayAlert(AppResources.Error, message, AppResources.Ok, AppResources.Cancel);
        }
        void WarningMessageRequest(string message)
        {
            AlertManager.DisplayAlert(AppResources.Warning, message, AppResources.Ok);
        }

        #region EventHandlers
        protected async void OnCancel(object sender, EventArgs e)
        {
            IsPopupOpened = false;
            await Navigation.PopPopupAsync();
        }

        private void OnCurrencyItemSelected(object sender, Syncfusion.ListView.XForms.ItemTappedEventArgs e)
        {
            // Every currency item is reset and the previous row's colors are restored before the
            // tapped row is highlighted.
            foreach (var item in ViewModel.CurrencyItemsList)
                item.Reset();

            if (selected != null)
            {
                selected.BackgroundColor = ApplicationResourceDictionary.GrayBackground;
                selected.TextColor = ApplicationResourceDictionary.ListItemTextColor;
            }

            SetSelectedCurrencyItem(e.ItemData);
        }

        private void SetSelectedCurrencyItem(object selectedItem)
        {
            CurrencyItemsListView.SelectedItem = selectedItem;

            // The cast gives null for anything that is not a CurrencyItemViewModel. In that case
            // no highlight is applied and the view model's SelectedCurrency is left unchanged.
            selected = CurrencyItemsListView.SelectedItem as CurrencyItemViewModel;

            if (selected != null)
            {
                selected.BackgroundColor = ApplicationResourceDictionary.SelectedListItemBackgroundColor;
                selected.TextColor = ApplicationResourceDictionary.SelectedListItemTextColor;
                ViewModel.SelectedCurrency = selected;
                // Subscribing here lets the view model react to changes made on the selected
                // currency.
                ViewModel.SelectedCurrency.PropertyChanged += ViewModel.SelectedCurrency_PropertyChanged;
            }
        }
        #endregion
        async void LoadExpectedCashList()
        {
            await ViewModel.LoadExpectedCash(ViewModel.CurrentShift.GUID);

            // Runs only after the load finishes, and highlights whatever SelectedCurrency the view
            // model holds at that point.
            SetSelectedCurrencyItem(ViewModel.SelectedCurrency);
        }

        #region Methods
        protected override void OnAppearing()
        {
            if (!IsPopupOpened)
            {
                IsPopupOpened = true;
                base.OnAppearing();
                LoadExpectedCashList();
            }
        }
        protected override void OnDisappearing()
        {
            IsPopupOpened = false;
            base.OnDisappearing();
            ViewModel.AcceptCancelMessageEvent -= AcceptCancelMessageEventHandler;
            ViewModel.NoInternetConnectionEvent -= NoInternetConnectionEventHandler;
            ViewModel.ErrorMessageEvent -= ErrorMessageEventHandler;
            ViewModel.WarningMessageEvent -= WarningMessageRequest;
        }

        #endregion
    }
}

/*
 * Shows a popup of ticket actions and reports the user's choice to whoever subscribes to
 * MenuItemSelected. The constructor sets label font sizes, then Initialize creates the view model
 * if needed and loads its data. Each image tap goes to a handler that checks view-model flags and,
 * for returns, exchanges and the cash drawer, the current user's permission or a supervisor's
 * approval. The handler then raises MenuItemSelected with an ExtraInfoItemPageModel carrying a
 * TicketMenuItem and removes the popup. The cash drawer is the exception: it is opened here and no
 * event is raised. When the page disappears, ClearEvents detaches the tap handlers.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Rg.Plugins.Popup.Services;
using PosSmartDevices.Pages.Base;
using PosSmartDevices.Data;
using PosSmartDevices.Enum;
using PosSmartDevices.PageModels;
using PosSmartDevices.Resources;
using PosSmartDevices.Common;
using PosSmartDevices.PageModels.Printing;
using PosSmartDevices.Utilities;

namespace PosSmartDevices.Pages
{
    public partial class ExtraInfoPage : PopupPageBase
    {
        #region Properties

        /// <summary>
        /// Starts with an empty lambda, so Invoke never meets a null delegate even when nobody has
        /// subscribed.
        /// </summary>
        public event Action<ExtraInfoItemPageModel> MenuItemSelected = a => { };

        /// <summary>
        /// Rebuilt on every selection, so it always holds the most recent choice passed to
        /// MenuItemSelected.
        /// </summary>
        ExtraInfoItemPageModel _selectedItem;

        /// <summary>
        /// Initialize assigns this together with BindingContext, but only when there is no binding
        /// context yet. Every handler reads its enable flags from here.
        /// </summary>
        public ExtraInfoPageModel ViewModel { get; set; }

        /// <summary>
        /// _width and _height hold the last size that triggered a layout. Both start at 0, so the
        /// first real allocation always counts as a change.
        /// </summary>
        private double _width;

        private double _height;

        /// <summary>
        /// A change must exceed this tolerance in width or height to trigger a new layout. For
        /// example, going from 800 to 801.5 is ignored, but going from 800 to 803 is not.
        /// </summary>
        private double epsilon = 2;

        #endregion

        #region Constructors

        public ExtraInfoPage()
        {
            // Must run first, because it creates the named labels and grids that the following
            // lines use.
            InitializeComponent();
            TransactionTypeLabel.FontSize = ApplicationResourceDictionary.LargeFontSize;
            TransactionInfoLabel.FontSize = ApplicationResourceDictionary.LargeFontSize;
            OrdersInfoLabel.FontSize = ApplicationResourceDictionary.LargeFontSize;
            SwitchSalesLabel.FontSize = ApplicationResourceDictionary.MediumFontSize;
            ReturnedSalesLabel.FontSize = ApplicationResourceDictionary.MediumFontSize;
            SalesLabel.FontSize = ApplicationResourceDictionary.MediumFontSize;
            ManualBarcodeLabel.FontSize = ApplicationResourceDictionary.MediumFontSize;
            TicketDigestLabel.FontSize = ApplicationResourceDictionary.MediumFontSize;
            TicketNoteLabel.FontSize = ApplicationResourceDictionary.MediumFontSize;
            SalesOrderLable.FontSize = ApplicationResourceDictionary.MediumFontSize;
            PickupOrderLabel.FontSize = ApplicationResourceDictionary.MediumFontSize;
            DeliveryOrderLabel.FontSize = ApplicationResourceDictionary.MediumFontSize;
            CashDrawerLabel.FontSize = ApplicationResourceDictionary.MediumFontSize;
            // Runs after the fonts are set, so the view model exists and its data is loaded before
            // the page is shown.
            Initialize();
        }

        #endregion

        #region Events

        /// <summary>
        /// For each image, only the first gesture recognizer is checked. If it is a
        /// TapGestureRecognizer, its handler is detached and then every recognizer on that image is
        /// cleared. After this, taps on these images no longer reach the handlers.
        /// </summary>
        private void ClearEvents()
        {
            if (PickupOrderTypeImage.GestureRecognizers != null && PickupOrderTypeImage.GestureRecognizers.Count > 0 &&
                    PickupOrderTypeImage.GestureRecognizers[0] != null &&
                    PickupOrderTypeImage.GestureRecognizers[0] is TapGestureRecognizer)
            {
                (PickupOrderTypeImage.GestureRecognizers[0] as TapGestureRecognizer).Tapped -= OnPickupOrderTypeItemSelected;
                PickupOrderTypeImage.GestureRecognizers.Clear();
            }

            if (DeliveryOrderTypeImage.GestureRecognizers != null && DeliveryOrderTypeImage.GestureRecognizers.Count > 0 &&
                DeliveryOrderTypeImage.GestureRecognizers[0] != null &&
                    DeliveryOrderTypeImage.GestureRecognizers[0] is TapGestureRecognizer)
            {
                (DeliveryOrderTypeImage.GestureRecognizers[0] as TapGestureRecognizer).Tapped -= OnDeliveryOrderTypeItemSelected;
                DeliveryOrderTypeImage.GestureRecognizers.Clear();
            }

            if (BarcodeImage.GestureRecognizers != null && BarcodeImage.GestureRecognizers.Count > 0 &&
                BarcodeImage.GestureRecognizers[0] != null &&
                    BarcodeImage.GestureRecognizers[0] is TapGestureRecognizer)
            {
                (BarcodeImage.GestureRecognizers[0] as TapGestureRecognizer).Tapped -= OnBarcodeItemSelected;
                BarcodeImage.GestureRecognizers.Clear();
            }

            if (CashDrawerImage.GestureRecognizers != null && CashDrawerImage.GestureRecognizers.Count > 0 &&
                CashDrawerImage.GestureRecognizers[0] != null &&
                    CashDrawerImage.GestureRecognizers[0] is TapGestureRecognizer)
            {
                (CashDrawerImage.GestureRecognizers[0] as TapGestureRecognizer).Tapped -= OnCashDrawerItemSelected;
                CashDrawerImage.GestureRecognizers.Clear();
            }

            if (TicketDigestImage.GestureRecognizers != null && TicketDigestImage.GestureRecognizers.Count > 0 &&
                TicketDigestImage.GestureRecognizers[0] != null &&
                    TicketDigestImage.GestureRecognizers[0] is TapGestureRecognizer)
            {
                (TicketDigestImage.GestureRecognizers[0] as TapGestureRecognizer).Tapped -= OnTicketDigestItemSelected;
                TicketDigestImage.GestureRecognizers.Clear();
            }

            if (TicketNoteImage.GestureRecognizers != null && TicketNoteImage.GestureRecognizers.Count > 0 &&
                TicketNoteImage.GestureRecognizers[0] != null &&
                    TicketNoteImage.GestureRecognizers[0] is TapGestureRecognizer)
            {
                (TicketNoteImage.GestureRecognizers[0] as TapGestureRecognizer).Tapped -= OnTicketNoteItemSelected;
                TicketNoteImage.GestureRecognizers.Clear();
            }

            if (SalesOrderImage.GestureRecognizers != null && SalesOrderImage.GestureRecognizers.Count > 0 &&
                SalesOrderImage.GestureRecognizers[0] != null &&
                    SalesOrderImage.GestureRecognizers[0] is TapGestureRecognizer)
            {
                (SalesOrderImage.GestureRecognizers[0] as TapGestureRecognizer).Tapped -= OnSalesOrderTypeItemSelected;
                SalesOrderImage.GestureRecognizers.Clear();
            }

            if (SwitchSalesImage.GestureRecognizers != null && SwitchSalesImage.GestureRecognizers.Count > 0 &&
                SwitchSalesImage.GestureRecognizers[0] != null &&
                    SwitchSalesImage.GestureRecognizers[0] is TapGestureRecognizer)
            {
                (SwitchSalesImage.GestureRecognizers[0] as TapGestureRecognizer).Tapped -= OnSwitchSalesItemSelected;
                SwitchSalesImage.GestureRecognizers.Clear();
            }

            if (ReturnedSalesImage.GestureRecognizers != null && ReturnedSalesImage.GestureRecognizers.Count > 0 &&
                ReturnedSalesImage.GestureRecognizers[0] != null &&
                    ReturnedSalesImage.GestureRecognizers[0] is TapGestureRecognizer)
            {
                (ReturnedSalesImage.GestureRecognizers[0] as TapGestureRecognizer).Tapped -= OnReturnedSalesItemSelected;
                ReturnedSalesImage.GestureRecognizers.Clear();
            }

            if (SalesImage.GestureRecognizers != null && SalesImage.GestureRecognizers.Count > 0 &&
                SalesImage.GestureRecognizers[0] != null &&
                    SalesImage.GestureRecognizers[0] is TapGestureRecognizer)
            {
                (SalesImage.GestureRecognizers[0] as TapGestureRecognizer).Tapped -= OnSalesItemSelected;
                SalesImage.GestureRecognizers.Clear();
            }
        }

        #endregion

        #region Methods

        public void Initialize()
        {
            // If a binding context was already supplied, it is kept, and ViewModel keeps whatever
            // value it had before.
            if (BindingContext == null)
                BindingContext = ViewModel = new ExtraInfoPageModel();
            // TypesIsEnable is computed before LoadData runs.
            ViewModel.TypesIsEnable = ViewModel.BillTypesIsEnable();
            ViewModel.LoadData();
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            // Only Android and UWP follow the allocated size. Other platforms never recalculate
            // here.
            if (Device.RuntimePlatform == Device.Android || Device.RuntimePlatform == Device.UWP)
            {
                // Layout is redone only when the width or the height moved by more than epsilon.
                // Repeated allocations of almost the same size do nothing.
                if (Math.Abs(_width - width) > epsilon || Math.Abs(_height - height) > epsilon)
                {
                    _width = width;
                    _height = height;
                    CalculatePageSize();
                }
            }
        }

        /// <summary>
        /// Sizes the grids from the stored _width and _height. Example: _width 1000 and _height 800
        /// give ExtraInfoGrid 630 by 500, and TransactionInfoGrid (int)(630*58/100) = 365. If the
        /// grid's current Width is 0, width stays 0 and both width requests become 0. Other
        /// platforms get a fixed 500 by 300.
        /// </summary>
        void CalculatePageSize()
        {
            if (Device.RuntimePlatform == Device.Android || Device.RuntimePlatform == Device.UWP)
            {
                double width = 0;

                if (ExtraInfoGrid.Width != 0)
                    width = _width * 63 / 100;
                ExtraInfoGrid.WidthRequest = (int)width;
                ExtraInfoGrid.HeightRequest = (int)(_height / 1.6);
                TransactionInfoGrid.WidthRequest = (int)(width * 58 / 100);
            }
            else
            {
                ExtraInfoGrid.WidthRequest = 500;
                ExtraInfoGrid.HeightRequest = 300;
            }
        }

        /// <summary>
        /// Ignored unless bill types are enabled and the POS has the sales bill type. The event is
        /// raised before the popup is removed.
        /// </summary>
        private async void OnSalesItemSelected(object sender, EventArgs e)
        {
            if (!ViewModel.EnableBillTypes || !ViewModel.PosHasSalesBillType) return;
            _selectedItem = new ExtraInfoItemPageModel()
            {
                MenuItems = TicketMenuItem.Sales,
            };
            MenuItemSelected.Invoke(_selectedItem);

            await PopupNavigation.Instance.RemovePageAsync(this);
        }

        /// <summary>
        /// Shared path for the items below. RemovePageAsync is not awaited, so this returns while
        /// the popup may still be closing.
        /// </summary>
        void OpenExtraInfoItemPage(TicketMenuItem Type)
        {
            _selectedItem = new ExtraInfoItemPageModel()
            {
                MenuItems = Type,
            };
            MenuItemSelected.Invoke(_selectedItem);

            PopupNavigation.Instance.RemovePageAsync(this);
        }

        /// <summary>
        /// Purchases, purchase returns and the memory view, which LoadData lists; a purchase type
        /// is taken only while it is enabled.
        /// </summary>
        private void OnListedItemSelected(object sender, EventArgs e)
        {
            // The tap's parameter must be a TicketMenuItem; any other value makes this cast throw.
            var item = (TicketMenuItem)((TappedEventArgs)e).Parameter;
            if ((item == TicketMenuItem.Purchases && !ViewModel.EnablePurchasesBillType) || (item == TicketMenuItem.ReturnedPurchases && !ViewModel.EnableReturnedPurchasesBillType)) return;
            OpenExtraInfoItemPage(item);
        }

        /// <summary>
        /// Callback from Supervisor.GetPermission. The dictionary is indexed directly, so a result
        /// without a SalesReturn key throws KeyNotFoundException.
        /// </summary>
        void OnSupervisorSalesReturnApprovalDone(Dictionary<EmployeePermissionType, bool> supervisorHasPermissions)
        {
            if (supervisorHasPermissions[EmployeePermissionType.SalesReturn])
            {
                OpenExtraInfoItemPage(TicketMenuItem.ReturnedSales);
                return;
            }

            ShowErrorMessage(AppResources.EmployeeHasNotTheAuthoritryAndThereIsNoSupervisor);
        }

        private void OnReturnedSalesItemSelected(object sender, EventArgs e)
        {
            if (!ViewModel.EnableBillTypes || !ViewModel.PosHasReturnedSalesBillType) return;

            // The current user's own permission is tried first; supervisor approval is only the
            // fallback.
            if (InMemoryDataRepository.GetInMemoryDataRepository().CurrentUser.IsHasPermission(EmployeePermissionType.SalesReturn))
            {
                OpenExtraInfoItemPage(TicketMenuItem.ReturnedSales);
                return;
            }

            // When the station has no supervisors, nothing happens and no message is shown. The
            // cash-drawer handler behaves differently here.
            if (Supervisor.IsStationContainsSupervisors())
                Supervisor.GetPermission(Guid.Empty, 0, OnSupervisorSalesReturnApprovalDone, EmployeePermissionType.SalesReturn);
        }

        void OnSupervisorChangeApprovalDone(Dictionary<EmployeePermissionType, bool> supervisorHasPermissions)
        {
            // Same pattern as the sales-return callback, but for the Change permission. An
            // approval opens ExchangeSales.
            if (supervisorHasPermissions[EmployeePermissionType.Change])
            {
                OpenExtraInfoItemPage(TicketMenuItem.ExchangeSales);
                return;
            }

            ShowErrorMessage(AppResources.EmployeeHasNotTheAuthoritryAndThereIsNoSupervisor);
        }

        private void OnSwitchSalesItemSelected(object sender, EventArgs e)
        {
            // Gated by EnableBillTypes and the switch-sales bill type, then by the Change
            // permission, in the same order as returned sales.
            if (!ViewModel.EnableBillTypes || !ViewModel.PosHasSwitchSalesBillType) return;

            if (InMemoryDataRepository.GetInMemoryDataRepository().CurrentUser.IsHasPermission(EmployeePermissionType.Change))
            {
                OpenExtraInfoItemPage(TicketMenuItem.ExchangeSales);
                return;
            }

            if (Supervisor.IsStationContainsSupervisors())
                Supervisor.GetPermission(Guid.Empty, 0, OnSupervisorChangeApprovalDone, EmployeePermissionType.Change);
        }

         /// <summary>
         /// Ticket note, barcode and ticket digest have no enable or permission checks. They always
         /// raise the event and close the popup.
         /// </summary>
         private async void OnTicketNoteItemSelected(object sender, EventArgs e)
        {
            _selectedItem = new ExtraInfoItemPageModel()
            {
                MenuItems = TicketMenuItem.TicketNote,
            };
            MenuItemSelected.Invoke(_selectedItem);
            await PopupNavigation.Instance.RemovePageAsync(this);
        }

        private async void OnBarcodeItemSelected(object sender, EventArgs e)
        {
            _selectedItem = new ExtraInfoItemPageModel()
            {
                MenuItems = TicketMenuItem.Barcode,
            };
            MenuItemSelected.Invoke(_selectedItem);
            await PopupNavigation.Instance.RemovePageAsync(this);
        }

        private async void OnCashDrawerItemSelected(object sender, EventArgs e)
        {
            // The drawer is opened directly, and MenuItemSelected is not raised for this choice.
            if (InMemoryDataRepository.GetInMemoryDataRepository().CurrentUser.IsHasPermission(EmployeePermissionType.OpenCashDrawer))
            {
                // OpenCashDrawer is async void and cannot be awaited, so removing the popup starts
                // without waiting for the drawer to open.
                OpenCashDrawer();
                await PopupNavigation.Instance.RemovePageAsync(this);
                return;
            }

            // Unlike returns and exchanges, a station without supervisors gets an error message
            // here.
            if (Supervisor.IsStationContainsSupervisors())
                Supervisor.GetPermission(Guid.Empty, 0, OnSupervisorOpenCashDrawerApprovalDone, EmployeePermissionType.OpenCashDrawer);
            else
                ShowErrorMessage(AppResources.EmployeeHasNotTheAuthoritryAndThereIsNoSupervisor);
        }

        async void OnSupervisorOpenCashDrawerApprovalDone(Dictionary<EmployeePermissionType, bool> supervisorHasPermissions)
        {
            // A supervisor approval follows the same path as a user who holds the permission: open
            // the drawer, then close the popup.
            if (supervisorHasPermissions[EmployeePermissionType.OpenCashDrawer])
            {
                OpenCashDrawer();
                await PopupNavigation.Instance.RemovePageAsync(this);
                return;
            }
            ShowErrorMessage(AppResources.EmployeeHasNotTheAuthoritryAndThereIsNoSupervisor);
        }

        async void OpenCashDrawer()
        {
            // A new PrintManager is built for each call, using the view model's in-memory
            // repository.
            var printMgr = new PrintManager(ViewModel.InMemoryDataRepository);
            await printMgr.OpenCashDrawer();
        }

        private async void OnTicketDigestItemSelected(object sender, EventArgs e)
        {
            _selectedItem = new ExtraInfoItemPageModel()
            {
                MenuItems = TicketMenuItem.TicketDigest,
            };
            MenuItemSelected.Invoke(_selectedItem);
            await PopupNavigation.Instance.RemovePageAsync(this);
        }

        private async void OnSalesOrderTypeItemSelected(object sender, EventArgs e)
        {
            // For order types, the popup is removed first and the event is raised afterwards.
            // Subscribers therefore run only after removal completes, the reverse of the sales
            // handlers.
            if (!ViewModel.EnableBillTypes || !ViewModel.IsHasOrderType) return;
            await PopupNavigation.Instance.RemovePageAsync(this);
            _selectedItem = new ExtraInfoItemPageModel()
            {
                MenuItems = TicketMenuItem.SalesOrder,
            };
            MenuItemSelected.Invoke(_selectedItem);
        }

        private async void OnPickupOrderTypeItemSelected(object sender, EventArgs e)
        {
            // Pickup and delivery orders have no enable or permission checks, unlike sales orders.
            await PopupNavigation.Instance.RemovePageAsync(this);
            _selectedItem = new ExtraInfoItemPageModel()
            {
                MenuItems = TicketMenuItem.PickupOrder,
            };
            MenuItemSelected.Invoke(_selectedItem);
        }

        private async void OnDeliveryOrderTypeItemSelected(object sender, EventArgs e)
        {
            await PopupNavigation.Instance.RemovePageAsync(this);
            _selectedItem = new ExtraInfoItemPageModel()
            {
                MenuItems = TicketMenuItem.DeliveryOrder,
            };
            MenuItemSelected.Invoke(_selectedItem);
        }
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Runs after the base handler, and detaches every image tap handler each time the page
            // disappears.
            ClearEvents();
        }
        #endregion
    }
}

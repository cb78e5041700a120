/*
 * Drives the ticket's extra-options menu on a point-of-sale screen: it decides which bill types,
 * order types and tools the user may pick, and how each option looks. The constructor reads the
 * returned-sales options, the order options and the current POS card from InMemoryDataRepository,
 * along with the current user's permissions, into plain flags. It then sets TypesIsEnable from the
 * shift and ticket state. The Enable* properties combine those flags on every read, and each icon
 * and label color follows its Enable* flag. When TypesIsEnable changes,
 * CurrentTicketItemsCoun_PropertyChanged re-announces the derived properties so bindings read them
 * again, while LoadData builds the menu entries once from the POS card's allowances.
 */
namespace PosSmartDevices.PageModels
{
    using System.Collections.ObjectModel;

    using Common;

    using Models;

    using PosSmartDevices.Enum;
    using PosSmartDevices.MarkupExtensions;
    using PosSmartDevices.Models;
    using PosSmartDevices.PageModels.Base;
    using PosSmartDevices.Resources;
    using PosSmartDevices.Utilities;

    using System.ComponentModel;

    using Xamarin.Forms;

    public class ExtraInfoPageModel : ViewModelBase
    {
        /// <summary>
        /// Menu entries built by LoadData. The field stays null until the first LoadData call, and
        /// LoadData tests that null to build the entries only once.
        /// </summary>
        private ObservableCollection<ExtraInfoItemPageModel> _extraInfoList;

        /// <summary>
        /// Master switch for choosing a bill or order type: every Enable*BillType and
        /// Enable*OrderType property requires it to be true.
        /// </summary>
        private bool _typesIsEnable;

        public ObservableCollection<ExtraInfoItemPageModel> ExtraInfoList
        {
            get { return _extraInfoList; }
            set { SetProperty(ref _extraInfoList, value); }
        }

        /// <summary>
        /// The handler below compares against the literal "TypesIsEnable", so renaming this
        /// property would stop the dependent properties from being refreshed.
        /// </summary>
        public bool TypesIsEnable
        {
            get
            {
                return _typesIsEnable;
            }
            set
            {
                SetProperty(ref _typesIsEnable, value);
            }
        }

        /// <summary>
        /// Flags for what the POS configuration offers, filled by the constructor. As plain public
        /// fields they raise no change notification, so bindings see them only through the Enable*
        /// properties.
        /// </summary>
        public bool PosHasSalesBillType;

        public bool PosHasReturnedSalesBillType;

        public bool PosHasSwitchSalesBillType;

        public bool PosHasPurchasesBillType;

        public bool PosHasReturnedPurchasesBillType;

        /// <summary>
        /// Each icon and label color below forms a pair keyed on one Enable* flag: the normal icon
        /// and DarkBlue when it is enabled, and the disabled icon and DisableLabelTextColor
        /// otherwise. They are computed on every read and hold no state of their own.
        /// </summary>
        public ImageSource SalesTypeImageSource => EnableSalesBillType
            ? ImageResourceExtension.GetImageSource("SalesTypeIcon.png")
            : ImageResourceExtension.GetImageSource("SalesTypeDisableIcon.png");

        public Color SalesBillTypeLabelColor => EnableSalesBillType
            ? ApplicationResourceDictionary.DarkBlue
            : ApplicationResourceDictionary.DisableLabelTextColor;

        public ImageSource ReturnedSalesTypeImageSource => EnableReturnedSalesBillType
            ? ImageResourceExtension.GetImageSource("ReturnedSalesType.png")
            : ImageResourceExtension.GetImageSource("ReturnedSalesTypeDisable.png");

        public Color ReturnedSalesBillTypeLabelColor => EnableReturnedSalesBillType
            ? ApplicationResourceDictionary.DarkBlue
            : ApplicationResourceDictionary.DisableLabelTextColor;

        public ImageSource SwitchSalesTypeImageSource => EnableSwitchSalesBillType
            ? ImageResourceExtension.GetImageSource("SwitchSalesTypeIcon.png")
            : ImageResourceExtension.GetImageSource("SwitchSalesTypeDisableIcon.png");

        public Color SwitchSalesBillTypeLabelColor => EnableSwitchSalesBillType
            ? ApplicationResourceDictionary.DarkBlue
            : ApplicationResourceDictionary.DisableLabelTextColor;

        public ImageSource PurchasesTypeImageSource => EnablePurchasesBillType
            ? ImageResourceExtension.GetImageSource("PurchasesTypeIcon.png")
            : ImageResourceExtension.GetImageSource("PurchasesTypeDisableIcon.png");

        public Color PurchasesBillTypeLabelColor => EnablePurchasesBillType
            ? ApplicationResourceDictionary.DarkBlue
            : ApplicationResourceDictionary.DisableLabelTextColor;

        public ImageSource ReturnedPurchasesTypeImageSource => EnableReturnedPurchasesBillType
            ? ImageResourceExtension.GetImageSource("PurchasesTypeIcon.png")
            : ImageResourceExtension.GetImageSource("PurchasesTypeDisableIcon.png");

        public Color ReturnedPurchasesBillTypeLabelColor => EnableReturnedPurchasesBillType
            ? ApplicationResourceDictionary.DarkBlue
            : ApplicationResourceDictionary.DisableLabelTextColor;

        public ImageSource SalesOrderTypeImageSource => EnableSalesOrderType
            ? ImageResourceExtension.GetImageSource("Order_Icon.png")
            : ImageResourceExtension.GetImageSource("Disable_Order_Icon.png");

        public Color SalesOrderTypeLabelColor => EnableSalesOrderType
            ? ApplicationResourceDictionary.DarkBlue
            : ApplicationResourceDictionary.DisableLabelTextColor;

        public ImageSource DeliveryOrderTypeImageSource => EnableDeliveryOrderType
            ? ImageResourceExtension.GetImageSource("Delivery_Order_Icon.png")
            : ImageResourceExtension.GetImageSource("Disable_Delivery_Order_Icon.png");

        public Color DeliveryOrderTypeLabelColor => EnableDeliveryOrderType
            ? ApplicationResourceDictionary.DarkBlue
            : ApplicationResourceDictionary.DisableLabelTextColor;

        public ImageSource PickupOrderTypeImageSource => EnablePickupOrderType
            ? ImageResourceExtension.GetImageSource("Pickup_Icon.png")
            : ImageResourceExtension.GetImageSource("Disable_Pickup_Icon.png");

        public Color PickupOrderTypeLabelColor => EnablePickupOrderType
            ? ApplicationResourceDictionary.DarkBlue
            : ApplicationResourceDictionary.DisableLabelTextColor;

        public ImageSource BarcodeImageSource => EnableBarcode
            ? ImageResourceExtension.GetImageSource("BarcodeIcon.png")
            : ImageResourceExtension.GetImageSource("DisabledBarcodeIcon.png");

        public Color BarcodeLabelColor => EnableBarcode
            ? ApplicationResourceDictionary.DarkBlue
            : ApplicationResourceDictionary.DisableLabelTextColor;

        public ImageSource CashDrawerImageSource => EnableCashDrawer
            ? ImageResourceExtension.GetImageSource("CashDrawerIcon.png")
            : ImageResourceExtension.GetImageSource("CashDrawerIcon.png");

        public Color CashDrawerLabelColor => EnableCashDrawer
            ? ApplicationResourceDictionary.DarkBlue
            : ApplicationResourceDictionary.DisableLabelTextColor;

        public ImageSource TicketDigestImageSource => EnableTicketDigest
            ? ImageResourceExtension.GetImageSource("TicketDigestIcon.png")
            : ImageResourceExtension.GetImageSource("DisableTicketDigestIcon.png");

        public Color TicketDigestLabelColor => EnableTicketDigest
            ? ApplicationResourceDictionary.DarkBlue
            : ApplicationResourceDictionary.DisableLabelTextColor;

        public ImageSource TicketNoteImageSource => EnableTicketNote
            ? ImageResourceExtension.GetImageSource("TransactionNoteIcon.png")
            : ImageResourceExtension.GetImageSource("DisableTransactionNoteIcon.png");

        public Color TicketNoteLabelColor => EnableTicketNote
            ? ApplicationResourceDictionary.DarkBlue
            : ApplicationResourceDictionary.DisableLabelTextColor;

        /// <summary>
        /// Only mirrors TypesIsEnable, for bindings that need the master switch on its own.
        /// </summary>
        public bool EnableBillTypes => TypesIsEnable;

        /// <summary>
        /// A bill type is selectable only when types are enabled, the POS card defines that type
        /// and the user holds its permission. The permission is checked on each read rather than
        /// cached.
        /// </summary>
        public bool EnableSalesBillType => TypesIsEnable && PosHasSalesBillType &&
                                            HasSalesTypePermission;

        private bool HasSalesTypePermission => CurrentUser.IsHasPermission(EmployeePermissionType.Sales);

        /// <summary>
        /// For returns, either the user's SalesReturn permission or the station having supervisors
        /// is enough, unlike sales and purchases, which require the user's own permission.
        /// </summary>
        public bool EnableReturnedSalesBillType => TypesIsEnable && PosHasReturnedSalesBillType &&
                                                   (HasReturnedSalesTypePermission || Supervisor.IsStationContainsSupervisors()); 

        private bool HasReturnedSalesTypePermission => CurrentUser.IsHasPermission(EmployeePermissionType.SalesReturn);

        /// <summary>
        /// Exchange follows the same rule as returns, using the Change permission.
        /// </summary>
        public bool EnableSwitchSalesBillType => TypesIsEnable && PosHasSwitchSalesBillType &&
                                                 (HasSwitchSalesTypePermission || Supervisor.IsStationContainsSupervisors());

        private bool HasSwitchSalesTypePermission => CurrentUser.IsHasPermission(EmployeePermissionType.Change);

        public bool EnablePurchasesBillType => TypesIsEnable && PosHasPurchasesBillType &&
                                                HasPurchaseTypePermission;

        private bool HasPurchaseTypePermission => CurrentUser.IsHasPermission(EmployeePermissionType.Purchase);

        public bool EnableReturnedPurchasesBillType => TypesIsEnable && PosHasReturnedPurchasesBillType &&
                                                        HasPurchaseReturnTypePermission;

        private bool HasPurchaseReturnTypePermission => CurrentUser.IsHasPermission(EmployeePermissionType.PurchaseReturn);

        /// <summary>
        /// True when at least one of delivery or pickup passed both the POS check and the employee
        /// check in the constructor. PosHasSalesOrderType is not consulted here.
        /// </summary>
        public bool EnableSalesOrderType => TypesIsEnable && IsHasOrderType;

        /// <summary>
        /// Delivery and pickup need the constructor's combined flag plus a pay permission, so an
        /// employee can be allowed to add an order type yet still be unable to select it here. For
        /// example, a user with AddDeliveryOrder but without PayDeliveryOrder has
        /// IsHasDeliveryOrderType true, so EnableSalesOrderType can be true while
        /// EnableDeliveryOrderType is false.
        /// </summary>
        public bool EnableDeliveryOrderType => TypesIsEnable && IsHasDeliveryOrderType &&
                                               CurrentUser.IsHasPermission(EmployeePermissionType.PayDeliveryOrder);

        public bool EnablePickupOrderType => TypesIsEnable && IsHasPickupOrderType &&
                                             CurrentUser.IsHasPermission(EmployeePermissionType.PayPickupOrder);

        /// <summary>
        /// Order-type flags filled by the constructor: the PosHas* flags come from the order
        /// options, the EmployeeHas* flags from the add-order permissions, and each IsHas* flag is
        /// the AND of the matching two.
        /// </summary>
        public bool PosHasSalesOrderType;

        public bool PosHasDeliveryOrderType;

        public bool PosHasPickupOrderType;

        public bool EmployeeHasOrderType;

        public bool EmployeeHasDeliveryOrderType;

        public bool EmployeeHasPickupOrderType;

        public bool IsHasDeliveryOrderType;

        public bool IsHasPickupOrderType;

        public bool IsHasOrderType;

        /// <summary>
        /// These tools do not depend on TypesIsEnable: barcode entry needs a suitable ticket,
        /// digest and note need only an open shift, and the cash drawer is always on.
        /// </summary>
        public bool EnableBarcode => BarcodeIsEnable();

        public bool EnableCashDrawer => true;

        public bool EnableTicketDigest => IsOpenedShift(); 
        
        public bool EnableTicketNote => IsOpenedShift(); 

        public ExtraInfoPageModel()
        {
            ReturenedSalesOptions returenedSalesOptions = InMemoryDataRepository.ReturenedSalesOptions;
            OrdersOptions ordersOptions = InMemoryDataRepository.OrdersOptions;
            PosCard localCard = InMemoryDataRepository.CurrentPosCard;
            
            // Both the returned-sales options and the POS card must be present. If either is
            // missing the constructor returns here, leaving every flag and TypesIsEnable false and
            // never subscribing the refresh handler.
            if (returenedSalesOptions == null || localCard == null) return;
            // A bill type counts as configured when its GUID on the POS card is not Guid.Empty.
            PosHasSalesBillType = localCard.SaleBillTypeGUID != System.Guid.Empty;
            PosHasPurchasesBillType = localCard.PurchaseBillTypeGUID != System.Guid.Empty;
            PosHasReturnedPurchasesBillType = localCard.PurchaseReturnBillTypeGUID != System.Guid.Empty;
            // Returns and exchanges are offered when either the general form or the from-sales
            // form is allowed.
            PosHasReturnedSalesBillType = returenedSalesOptions.bAllowGeneralReturn ||
                                          returenedSalesOptions.bAllowReturnFromSales;
            PosHasSwitchSalesBillType = returenedSalesOptions.bAllowGeneralExchage ||
                                             returenedSalesOptions.bAllowExchangeFromSales;
            // Missing order options leave all three PosHas*OrderType flags false, which in turn
            // makes the combined IsHas* flags false.
            if (ordersOptions != null)
            {
                PosHasSalesOrderType = ordersOptions.OrderType != 0;
                // OrderType is read as bit flags: the bit with value 2 marks delivery, the bit
                // with value 1 marks pickup, and any nonzero value sets PosHasSalesOrderType. For
                // example, 3 sets all three flags, 2 sets the sales-order and delivery flags but
                // not pickup, and 0 sets none.
                PosHasDeliveryOrderType = (ordersOptions.OrderType & 2) != 0;
                PosHasPickupOrderType = (ordersOptions.OrderType & 1) != 0;
            }
            
            EmployeeHasDeliveryOrderType = CurrentUser.IsHasPermission(EmployeePermissionType.AddDeliveryOrder);
            EmployeeHasPickupOrderType = CurrentUser.IsHasPermission(EmployeePermissionType.AddPickupOrder);
            EmployeeHasOrderType = EmployeeHasDeliveryOrderType || EmployeeHasPickupOrderType;

            IsHasDeliveryOrderType = PosHasDeliveryOrderType && EmployeeHasDeliveryOrderType;
            IsHasPickupOrderType = PosHasPickupOrderType && EmployeeHasPickupOrderType;
            IsHasOrderType = IsHasDeliveryOrderType || IsHasPickupOrderType;

            // This runs before the handler is subscribed, so the first assignment does not trigger
            // a refresh. The derived properties are read when the view first binds.
            TypesIsEnable = BillTypesIsEnable();

            // Subscribes to the class's own PropertyChanged event, so that a later change to
            // TypesIsEnable reaches every computed property.
            PropertyChanged += CurrentTicketItemsCoun_PropertyChanged;
        }

        /// <summary>
        /// Computed properties have no setters that could raise their own notifications, so this
        /// relays the TypesIsEnable notification to each of them. It also refreshes the barcode,
        /// cash drawer, digest and note properties, which do not read TypesIsEnable, and within
        /// this class this is the only place they are re-announced. Any property added above has to
        /// be listed here to be refreshed.
        /// </summary>
        public void CurrentTicketItemsCoun_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "TypesIsEnable")
            {
                OnPropertyChanged("SalesTypeImageSource");
                OnPropertyChanged("ReturnedSalesTypeImageSource");
                OnPropertyChanged("SwitchSalesTypeImageSource");
                OnPropertyChanged("PurchasesTypeImageSource");
                OnPropertyChanged("SalesBillTypeLabelColor");
                OnPropertyChanged("ReturnedSalesBillTypeLabelColor");
                OnPropertyChanged("SwitchSalesBillTypeLabelColor");
                OnPropertyChanged("PurchasesBillTypeLabelColor");
                OnPropertyChanged("ReturnedPurchasesBillTypeLabelColor");
                OnPropertyChanged("EnableBillTypes");
                OnPropertyChanged("EnableSalesBillType");
                OnPropertyChanged("EnableReturnedSalesBillType");
                OnPropertyChanged("EnableSwitchSalesBillType");
                OnPropertyChanged("EnablePurchasesBillType");
                OnPropertyChanged("EnableReturnedPurchasesBillType");
                OnPropertyChanged("SalesOrderTypeImageSource");
                OnPropertyChanged("EnableSalesOrderType");
                OnPropertyChanged("SalesOrderTypeLabelColor");
                OnPropertyChanged("EnableDeliveryOrderType");
                OnPropertyChanged("DeliveryOrderTypeImageSource");
                OnPropertyChanged("DeliveryOrderTypeLabelColor");
                OnPropertyChanged("EnablePickupOrderType");
                OnPropertyChanged("PickupOrderTypeImageSource");
                OnPropertyChanged("PickupOrderTypeLabelColor");
                OnPropertyChanged("EnableBarcode");
                OnPropertyChanged("EnableCashDrawer");
                OnPropertyChanged("BarcodeImageSource");
                OnPropertyChanged("CashDrawerImageSource");
                OnPropertyChanged("BarcodeLabelColor");
                OnPropertyChanged("CashDrawerLabelColor");
                OnPropertyChanged("EnableTicketDigest");
                OnPropertyChanged("TicketDigestImageSource");
                OnPropertyChanged("TicketDigestLabelColor");
                OnPropertyChanged("EnableTicketNote");
                OnPropertyChanged("TicketNoteImageSource");
                OnPropertyChanged("TicketNoteLabelColor");
            }
        }

        /// <summary>
        /// Type selection needs an open shift. When a ticket exists, the ticket must also be empty
        /// and must not be the sale side of an exchange. For example, no ticket gives true, a
        /// regular ticket with 2 items gives false, and the same ticket with 0 items gives true.
        /// </summary>
        public bool BillTypesIsEnable()
        {
            if (!IsOpenedShift()) return false;
            
            if (InMemoryDataRepository.CurrentTicket == null) return true;
            if (InMemoryDataRepository.CurrentTicket.IsSaleTicketForGeneralExchange ||
                InMemoryDataRepository.CurrentTicket.IsSaleTicketForExchangeFromSale)
                return false;
            return InMemoryDataRepository.CurrentTicket.TicketItemsCount == 0;
        }

        /// <summary>
        /// Manual barcode entry needs an open shift and an existing ticket. It is refused for
        /// return tickets made from a sale or from an exchange, and for pickup orders.
        /// </summary>
        private bool BarcodeIsEnable()
        {
            if (!IsOpenedShift()) return false;
            if (InMemoryDataRepository.CurrentTicket == null) return false;
            if (InMemoryDataRepository.CurrentTicket.IsReturnTicketForExchangeFromSale) return false;
            if (InMemoryDataRepository.CurrentTicket.IsReturnTicketReturnedFromSale) return false;
            if (InMemoryDataRepository.CurrentTicket.OrderType == OrderType.Pickup) return false;
            return true;
        }

        /// <summary>
        /// Every shift-dependent check above goes through this method. It reads
        /// InMemoryDataRepository.CurrentShift directly, so that shift must be set before any of
        /// those checks is evaluated.
        /// </summary>
        private bool IsOpenedShift()
        {
            return InMemoryDataRepository.CurrentShift.IsOpenedShift;
        }

        public void LoadData()
        {
            // The list is built only once per instance, so later calls keep the existing entries
            // even if the POS card settings have changed since.
            if (_extraInfoList != null) return;
            ExtraInfoList = new ObservableCollection<ExtraInfoItemPageModel>();
            // Entry order is fixed: sales first; then purchases, returned purchases, returned
            // sales and exchange, each only when the POS card allows it; then digest, manual
            // barcode, note and memory in every case.
            ExtraInfoList.Add(new ExtraInfoItemPageModel()
            {
                MenuName = AppResources.SalesType,
                MenuItems = TicketMenuItem.Sales
            });
            // Visibility here comes from the POS card's allow flags, which are separate from the
            // GUID checks and permissions that the Enable* properties use.
            if (InMemoryDataRepository.CurrentPosCard.IsPurchaseAllowed)
            {
                ExtraInfoList.Add(new ExtraInfoItemPageModel()
                {
                    MenuName = AppResources.PurchasesType,
                    MenuItems = TicketMenuItem.Purchases
                });
            }

            if (InMemoryDataRepository.CurrentPosCard.IsPurchaseReturnAllowed)
            {
                ExtraInfoList.Add(new ExtraInfoItemPageModel()
                {
                    MenuName = AppResources.ReturnedPurchasesType,
                    MenuItems = TicketMenuItem.ReturnedPurchases
                });
            }
            if (InMemoryDataRepository.CurrentPosCard.IsSaleReturnAllowed)
            {
                ExtraInfoList.Add(new ExtraInfoItemPageModel()
                {
                    MenuName = AppResources.ReturnedSalesType,
                    MenuItems = TicketMenuItem.ReturnedSales
                });
            }
            if (InMemoryDataRepository.CurrentPosCard.bAllowReturnExchange)
            {
                ExtraInfoList.Add(new ExtraInfoItemPageModel()
                {
                    MenuName = AppResources.SwitchSales,
                    MenuItems = TicketMenuItem.ExchangeSales
                });
            }

            ExtraInfoList.Add(new ExtraInfoItemPageModel()
            {
                MenuName = AppResources.TicketDigest,
                MenuItems = TicketMenuItem.TicketDigest
            });
            ExtraInfoList.Add(new ExtraInfoItemPageModel()
            {
                MenuName = AppResources.ManualBarcode,
                MenuItems = TicketMenuItem.Barcode
            });
            ExtraInfoList.Add(new ExtraInfoItemPageModel()
            {
                MenuName = AppResources.TicketNote,
                MenuItems = TicketMenuItem.TicketNote
            });

            // Unlike the other entries, this menu name is a literal string rather than an
            // AppResources value.
            ExtraInfoList.Add(new ExtraInfoItemPageModel() { MenuName = "Memory", MenuItems = TicketMenuItem.MemoryView });
        }
    }
}

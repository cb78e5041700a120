/*
 * A popup lets the user pick the unit for one ticket line and choose between a price-list price
 * and a manual price, then writes the choice back to the ticket item. The constructor builds the
 * price-list/manual segment control, and OnAppearing fills the unit radio group and one price
 * radio group per unit, showing at most one price group at a time. Radio and segment events update
 * the view model. When the view model raises SetTicketItemUnitPriceValue, the values are copied to
 * the ticket item, either in full or only for the permissions a supervisor approved. Every exit
 * removes this popup and pushes the ticket item operations popup again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Plugin.BxlMpXamarinSDK;
using PosSmartDevices.Common;
using PosSmartDevices.Controls;
using PosSmartDevices.Controls.CustomControls;
using PosSmartDevices.Controls.CustomControls.CustomRadioButton;
using PosSmartDevices.Data;
using PosSmartDevices.Enum;
using PosSmartDevices.PageModels;
using PosSmartDevices.PageModels.TicketItemOperationViewModel;
using PosSmartDevices.Pages.Base;
using PosSmartDevices.Resources;
using PosSmartDevices.Models;
using PosSmartDevices.Utilities;
using Rg.Plugins.Popup.Services;
using Syncfusion.XForms.Buttons;
using SelectionChangedEventArgs = Syncfusion.XForms.Buttons.SelectionChangedEventArgs;
using Xamarin.Forms;
using PosSmartDevices.Extenstions;

namespace PosSmartDevices.Pages.TicketItemsOperations
{
    public partial class UnitPricePage : PopupPageBase
    {
        #region private readonly

        /// <summary>
        /// Popup pushed back onto the popup stack by RemovePagesAsync whenever this page closes.
        /// </summary>
        private readonly TicketItemOperations _ticketItemOperations;

        /// <summary>
        /// Taken from the ticket item. SetPriceEntryText and GetBestPriceType read their per-unit
        /// price lists from here, while the other methods read the view model's lists.
        /// </summary>
        private readonly PriceUnitHelper _priceUnitHelper;

        /// <summary>
        /// Ticket line being edited. Only SetTicketItemUnitPrice and the two SetAppropriate methods
        /// write to it, so nothing changes until the view model raises its event.
        /// </summary>
        private readonly TicketItemViewModel _ticketItem;

        #endregion

        #region contructor and overrides

        /// <summary>
        /// ViewModel must be assigned before the segment control is built, because
        /// CanChangePriceType, called in the initializer, reads ViewModel.
        /// </summary>
        public UnitPricePage(TicketItemViewModel item, TicketItemOperations ticketItemOperations)
        {
            InitializeComponent();
            _ticketItemOperations = ticketItemOperations;
            _ticketItem = item;
            _priceUnitHelper = _ticketItem.PriceUnitHelper;
            BindingContext = ViewModel = new UnitPricePageViewModel(item);
            // Segment 0 is the price list and segment 1 is manual. A user without
            // ChangeManualPrice on a station with no supervisors always starts on segment 0,
            // whatever ViewModel.IsManualPrice holds.
            CustomSfSegmentControl priceTypeSegment = new CustomSfSegmentControl
            {
                IsEnabled = CanChangePriceType(),
                SelectedIndex = _currentUser.IsHasPermission(EmployeePermissionType.ChangeManualPrice) || (Supervisor.IsStationContainsSupervisors()) ? ViewModel.IsManualPrice : 0,
                VisibleSegmentsCount = 2,
                DisplayMode = SegmentDisplayMode.Text,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
                WidthRequest = Device.RuntimePlatform == "UWP" ? 120 : 135,
                ItemsSource = new List<string>
                {
                    AppResources.PriceList,
                    AppResources.Manual
                }
            };
            // The selected segment index becomes ViewModel.IsManualPrice and switches the page
            // between the entry and the radio groups.
            priceTypeSegment.SelectionChanged += Segment_SelectedSegmentChanged;
            priceTypeStackLayout.Children.Add(priceTypeSegment);
        }

        /// <summary>
        /// Called on every OnAppearing. The three price groups must be initialized before
        /// IsManualChanged runs, because its price-list path calls UpdatePriceListValue, which sets
        /// a value on all three groups.
        /// </summary>
        private void Initailize()
        {
            InitItemUnitList();
            InitializePriceLists();
            IsManualChanged(ViewModel.IsManualPrice);
            priceEntry.IsEnabled = IsEnablePriceEntry();
        }

        private void InitializePriceLists()
        {
            InitPriceListForUnit1List();
            InitPriceListForUnit2List();
            InitPriceListForUnit3List();
        }
        #endregion

        /// <summary>
        /// Read from the repository on each access, so it reflects whoever is the current user at
        /// that moment.
        /// </summary>
        private PosEmployee _currentUser => InMemoryDataRepository.GetInMemoryDataRepository().CurrentUser;

        #region Public
        public UnitPricePageViewModel ViewModel { get; }

        #endregion
        #region UI Methods

        /// <summary>
        /// Maps a price type to the view model's matching permission flag. AnyPrice is true if any
        /// flag is set, including the manual one. Any type without a case, such as None, gives
        /// false.
        /// </summary>
        private bool IsEnablePriceType(MaterialPrice price)
        {
            switch (price)
            {
                case MaterialPrice.Whole:
                    return ViewModel.CanChangeItemWholePrice;

                case MaterialPrice.Vendor:
                    return ViewModel.CanChangeItemVendorPrice;

                case MaterialPrice.Retail:
                    return ViewModel.CanChangeItemRetailPrice;

                case MaterialPrice.Half:
                    return ViewModel.CanChangeItemHalfPrice;

                case MaterialPrice.Export:
                    return ViewModel.CanChangeItemExportPrice;
                case MaterialPrice.EndUser:
                    return ViewModel.CanChangeItemEndUserPrice;
                case MaterialPrice.AnyPrice:
                    return ViewModel.CanChangeItemManualPrice ||
                           ViewModel.CanChangeItemEndUserPrice ||
                           ViewModel.CanChangeItemExportPrice ||
                           ViewModel.CanChangeItemHalfPrice ||
                           ViewModel.CanChangeItemRetailPrice ||
                           ViewModel.CanChangeItemVendorPrice ||
                           ViewModel.CanChangeItemWholePrice;
            }
            return false;
        }


        /// <summary>
        /// Sets the group's index from the ticket's SelectedPrice. If no radio ends up checked, it
        /// checks the radio whose Id equals that same number. An empty group is left unchanged.
        /// </summary>
        private void SetSelectedPrice(BindableRadioGroup priceRadioGroup)
        {
            if (priceRadioGroup.rads.Count > 0)
            {
                priceRadioGroup.SelectedIndex = _ticketItem.SelectedPrice;
                if (!priceRadioGroup.rads.Any(x => x.Checked))
                {
                    var unitTypeRadio = priceRadioGroup.rads
                        .FirstOrDefault(x => x.Id == _ticketItem.SelectedPrice);
                    if (unitTypeRadio != null)
                        unitTypeRadio.Checked = true;
                }
            }
        }

        /// <summary>
        /// &amp;&amp; binds tighter than ||, so the entry is enabled when the item price may be
        /// changed, or when the item is not switched and the station has supervisors.
        /// </summary>
        private bool IsEnablePriceEntry()
        {
            return (ViewModel.CanChangeItemPrice || !ViewModel.IsSwitchedItem && Supervisor.IsStationContainsSupervisors());
        }

        /// <summary>
        /// value is the unit key from the radio item, which InitItemUnitList sets from
        /// ViewModel.UnitList. Units maps it to a MaterialUnit. In manual mode only the entry text
        /// is refreshed; otherwise that unit's price group is shown and the price type is selected
        /// again in it.
        /// </summary>
        private void ItemUnitStateChangedHandler(object value)
        {
            ViewModel.SelectedUnit = (int)value;
            ViewModel.UnitType = _priceUnitHelper.Units[ViewModel.SelectedUnit];
            if (ViewModel.IsManualPrice == 1)
                SetPriceEntryText();
            else
                SelectPriceList(ViewModel.UnitType);
        }

        /// <summary>
        /// Keeps the view model's index, type and amount in step with the radio selection. These
        /// are the values that SetTicketItemUnitPrice later copies.
        /// </summary>
        private void SelectedPriceChanged(int newSelectedIndex, KeyValuePair<MaterialPrice, double> selectedPrice)
        {
            ViewModel.SelectedPrice = newSelectedIndex;
            ViewModel.PriceType = selectedPrice.Key;
            ViewModel.Price = selectedPrice.Value;
        }

        /// <summary>
        /// Uses the price list of the unit currently on screen. If UnitType is none of the three
        /// units, an empty dictionary is passed on, and UpdatePriceListValue falls back to the
        /// default pair.
        /// </summary>
        private void PriceListStateChangedHandler(object value)
        {
            Dictionary<MaterialPrice, double> priceList = new Dictionary<MaterialPrice, double>();
            switch (ViewModel.UnitType)
            {
                case MaterialUnit.Unit1:
                    priceList = ViewModel.PriceListForFirstUnit;
                    break;

                case MaterialUnit.Unit2:
                    priceList = ViewModel.PriceListForSecondUnit;
                    break;

                case MaterialUnit.Unit3:
                    priceList = ViewModel.PriceListForThirdUnit;
                    break;


            }
            UpdatePriceListValue(priceList, value);

        }

        /// <summary>
        /// The clicked type is used if the list has it; otherwise the POS card's default PriceType
        /// is used. The index is the key's position in the dictionary's enumeration order. Example:
        /// keys {Retail, Whole, Vendor} with Whole clicked give index 1. If the fallback type is
        /// missing too, FirstOrDefault returns a pair with key 0 and value 0, and IndexOf returns
        /// -1.
        /// </summary>
        private void UpdatePriceListValue(Dictionary<MaterialPrice, double> priceList, object value)
        {
            KeyValuePair<MaterialPrice, double> selectedItem;
            int selectedIndex;

            if (priceList.ContainsKey((MaterialPrice)value))
            {
                selectedItem = priceList.FirstOrDefault(x => (int)x.Key == (int)value);
                selectedIndex = priceList.Keys.ToList().IndexOf(selectedItem.Key);
            }
            else
            {
                selectedItem = priceList.FirstOrDefault(x => (int)x.Key == InMemoryDataRepository.GetInMemoryDataRepository().CurrentPosCard.PriceType);
                selectedIndex = priceList.Keys.ToList().IndexOf(selectedItem.Key);
            }

            // The same key is set on all three groups, not only on the visible one.
            priceRadioGroupForFirstUnit.SetValue((int)selectedItem.Key);
            priceRadioGroupForSecondUnit.SetValue((int)selectedItem.Key);
            priceRadioGroupForThirdUnit.SetValue((int)selectedItem.Key);
            SelectedPriceChanged(selectedIndex, selectedItem);
        }

        /// <summary>
        /// A null argument is ignored. The index is stored as IsManualPrice before IsManualChanged
        /// reads the view model.
        /// </summary>
        private void Segment_SelectedSegmentChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e == null)
                return;
            var segmentIndex = e.Index;
            ViewModel.IsManualPrice = segmentIndex;
            IsManualChanged(segmentIndex);
        }

        /// <summary>
        /// Manual mode hides all three price groups and shows the entry. Price-list mode hides the
        /// entry and lets SelectPriceList show one group. Any index other than 0 or 1 changes
        /// nothing.
        /// </summary>
        private void IsManualChanged(int newSelectedSegmentIndex)
        {
            if (newSelectedSegmentIndex == 0)
            {
                priceEntry.IsVisible = false;
                SelectPriceList(ViewModel.UnitType);
            }
            else if (newSelectedSegmentIndex == 1)
            {
                SetPriceEntryText();
                priceEntry.IsVisible = true;
                priceRadioGroupForFirstUnit.IsVisible = false;
                priceRadioGroupForSecondUnit.IsVisible = false;
                priceRadioGroupForThirdUnit.IsVisible = false;
            }
        }
        #endregion

        #region init Data

        /// <summary>
        /// The first part of the condition reduces to "has ChagneUnit permission or the station has
        /// supervisors". The unit buttons are also disabled when the item cannot change unit or
        /// Material.SNFlag is true. SNFlag must hold a value, or .Value throws.
        /// </summary>
        private void InitItemUnitList()
        {
            bool isEnableUnit = true;
            var managerPass = _currentUser.IsHasPermission(EmployeePermissionType.ChagneUnit);
            var supervisors = Supervisor.IsStationContainsSupervisors();

            var itemUnitList = new List<RadioGroupItemSource>();
            if (((!managerPass && supervisors) || managerPass) && (_ticketItem.CanChangeUnit && !_ticketItem.Material.SNFlag.Value))
            {
                isEnableUnit = true;
            }
            else
                isEnableUnit = false;
            foreach (var item in ViewModel.UnitList)
            {
                var unit = new RadioGroupItemSource
                {
                    Value = item.Key,
                    Text1 = _ticketItem.Material.GetUnitText(item.Key),
                    IsEnabled = isEnableUnit
                };
                itemUnitList.Add(unit);
            }
            unitRadioGroup.ItemSource = itemUnitList;
            // The handler is attached only after the group has been given its initial selection
            // from ViewModel.SelectedUnit.
            unitRadioGroup.InitializeControl(ViewModel.SelectedUnit);
            unitRadioGroup.OnStateChagne += ItemUnitStateChangedHandler;
        }

        /// <summary>
        /// Each of the three per-unit methods fills its own group from the matching view model list
        /// and attaches the shared PriceListStateChangedHandler. They run in order, unit 1 to unit
        /// 3.
        /// </summary>
        private void InitPriceListForUnit1List()
        {

            MaterialPrice selectedPrice = MaterialPrice.None;

            List<RadioGroupItemSource> itemSource = new List<RadioGroupItemSource>();
            InitPriceListForUnitList(ViewModel.PriceListForFirstUnit, out itemSource, out selectedPrice);
            priceRadioGroupForFirstUnit.ItemSource = itemSource;
            priceRadioGroupForFirstUnit.InitializeControl((int)selectedPrice);
            priceRadioGroupForFirstUnit.OnStateChagne += PriceListStateChangedHandler;
        }
        private void InitPriceListForUnit2List()
        {
            MaterialPrice selectedPrice = MaterialPrice.None;

            List<RadioGroupItemSource> itemSource = new List<RadioGroupItemSource>();
            InitPriceListForUnitList(ViewModel.PriceListForSecondUnit, out itemSource, out selectedPrice);
            priceRadioGroupForSecondUnit.ItemSource = itemSource;
            priceRadioGroupForSecondUnit.InitializeControl((int)selectedPrice);
            priceRadioGroupForSecondUnit.OnStateChagne += PriceListStateChangedHandler;
        }

        private void InitPriceListForUnit3List()
        {
            MaterialPrice selectedPrice = MaterialPrice.None;

            List<RadioGroupItemSource> itemSource = new List<RadioGroupItemSource>();
            InitPriceListForUnitList(ViewModel.PriceListForThirdUnit, out itemSource, out selectedPrice);
            priceRadioGroupForThirdUnit.ItemSource = itemSource;
            priceRadioGroupForThirdUnit.InitializeControl((int)selectedPrice);
            priceRadioGroupForThirdUnit.OnStateChagne += PriceListStateChangedHandler;
        }

        /// <summary>
        /// A price radio is enabled when its type is permitted or the station has supervisors. Its
        /// label is the resource string named after the enum member. selectedPrice stays None
        /// unless the entry matching ViewModel.PriceType sits at the ticket's SelectedPrice index.
        /// Example: Whole at index 2 with ticket SelectedPrice 2 gives Whole, while SelectedPrice 1
        /// gives None.
        /// </summary>
        private void InitPriceListForUnitList(Dictionary<MaterialPrice, double> priceDatasource, out List<RadioGroupItemSource> itemsource, out MaterialPrice selectedPrice)
        {
            var index = 0;
            bool isEnable = true;
            double value = 0;
            var supervisors = Supervisor.IsStationContainsSupervisors();
            selectedPrice = MaterialPrice.None;
            itemsource = new List<RadioGroupItemSource>();
            foreach (var item in priceDatasource)
            {
                var fromPrice = IsEnablePriceType(item.Key);
                if ((!fromPrice && supervisors) || fromPrice)
                    isEnable = true;
                else
                    isEnable = false;
                // Looks the value up by key again, which gives the same number as item.Value
                // because dictionary keys are unique.
                value = priceDatasource.FirstOrDefault(x => (x.Key == item.Key)).Value;

                var priceText = new RadioGroupItemSource
                {
                    Value = (int)item.Key,
                    Text1 = AppResources.ResourceManager.GetString(Convert.ToString(item.Key)),
                    Text2 = value.ToPrice(),
                    IsEnabled = isEnable
                };
                itemsource.Add(priceText);
                // Each call overwrites ViewModel.SelectedPrice when the list contains PriceType.
                // Of the three calls from InitializePriceLists, the last unit list that contains
                // the type sets the final index.
                if (item.Key == ViewModel.PriceType)
                {
                    ViewModel.SelectedPrice = index;
                    if (index == _ticketItem.SelectedPrice)
                        selectedPrice = item.Key;
                }
                index++;
            }
        }

        /// <summary>
        /// The entry is filled only when the user cannot change the price, manual mode is on and
        /// the current Price is 0. It then shows the helper's list value for the current price type
        /// and unit. A type missing from that list shows "0", and every other case leaves the text
        /// as it is.
        /// </summary>
        private void SetPriceEntryText()
        {
            if (!ViewModel.CanChangeItemPrice && ViewModel.IsManualPrice == 1)
            {
                if (ViewModel.Price == 0)
                {
                    switch (ViewModel.UnitType)
                    {
                        case MaterialUnit.Unit1:
                            priceEntry.Text = _priceUnitHelper.PriceListForFirstUnit.FirstOrDefault(x => x.Key == ViewModel.PriceType).Value.ToString();
                            break;
                        case MaterialUnit.Unit2:
                            priceEntry.Text = _priceUnitHelper.PriceListForSecondUnit.FirstOrDefault(x => x.Key == ViewModel.PriceType).Value.ToString();
                            break;
                        case MaterialUnit.Unit3:
                            priceEntry.Text = _priceUnitHelper.PriceListForThirdUnit.FirstOrDefault(x => x.Key == ViewModel.PriceType).Value.ToString();
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Linear scan over the keys, giving the same result as ContainsKey.
        /// </summary>
        private bool IsPriceTypeAvialableInPriceList(Dictionary<MaterialPrice, double> priceList, MaterialPrice priceType)
        {
            foreach (var item in priceList.Keys)
            {
                if (item == priceType)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Keeps the view model's price type if the helper's list for the current unit has it, and
        /// otherwise returns the POS card's default type. An unknown unit leaves the flag false, so
        /// the default type is returned.
        /// </summary>
        private MaterialPrice GetBestPriceType()
        {
            bool priceTypeIsAble = false;
            switch (ViewModel.UnitType)
            {
                case MaterialUnit.Unit1:
                    priceTypeIsAble = IsPriceTypeAvialableInPriceList(_priceUnitHelper.PriceListForFirstUnit, ViewModel.PriceType);
                    break;

                case MaterialUnit.Unit2:
                    priceTypeIsAble = IsPriceTypeAvialableInPriceList(_priceUnitHelper.PriceListForSecondUnit, ViewModel.PriceType);
                    break;

                case MaterialUnit.Unit3:
                    priceTypeIsAble = IsPriceTypeAvialableInPriceList(_priceUnitHelper.PriceListForThirdUnit, ViewModel.PriceType);
                    break;

            }
            return priceTypeIsAble ? ViewModel.PriceType : (MaterialPrice)ViewModel.InMemoryDataRepository.CurrentPosCard.PriceType;
        }

        /// <summary>
        /// Shows only the chosen unit's group and selects the current price type in it again. Any
        /// other unit value leaves visibility and selection unchanged.
        /// </summary>
        private void SelectPriceList(MaterialUnit unitType)
        {
            switch (unitType)
            {
                case MaterialUnit.Unit1:
                    priceRadioGroupForFirstUnit.IsVisible = true;
                    priceRadioGroupForSecondUnit.IsVisible = false;
                    priceRadioGroupForThirdUnit.IsVisible = false;
                    UpdatePriceListValue(ViewModel.PriceListForFirstUnit, ViewModel.PriceType);
                    break;
                case MaterialUnit.Unit2:
                    priceRadioGroupForFirstUnit.IsVisible = false;
                    priceRadioGroupForSecondUnit.IsVisible = true;
                    priceRadioGroupForThirdUnit.IsVisible = false;
                    UpdatePriceListValue(ViewModel.PriceListForSecondUnit, ViewModel.PriceType);
                    break;
                case MaterialUnit.Unit3:
                    priceRadioGroupForFirstUnit.IsVisible = false;
                    priceRadioGroupForSecondUnit.IsVisible = false;
                    priceRadioGroupForThirdUnit.IsVisible = true;
                    UpdatePriceListValue(ViewModel.PriceListForThirdUnit, ViewModel.PriceType);
                    break;
            }
        }

        /// <summary>
        /// A null dictionary means no supervisor approval step, so everything is copied. The loop
        /// runs only when the dictionary has fewer than two entries or at least one refusal.
        /// Example: {unit: true} alone updates the unit and then resets the price to the POS
        /// default type for that unit. Because the loop follows dictionary order, a later unit
        /// grant can overwrite a price already set for an earlier price grant.
        /// </summary>
        private async void SetTicketItemUnitPrice(Dictionary<EmployeePermissionType, bool> supervisorPermissions)
        {
            if (supervisorPermissions == null || IsHasChangePriceAndUnitPermissions(supervisorPermissions))
            {
                _ticketItem.PriceType = ViewModel.PriceType;
                _ticketItem.Price = ViewModel.Price;
                _ticketItem.IsManualPrice = ViewModel.IsManualPrice;
                _ticketItem.SelectedPrice = ViewModel.SelectedPrice;
                _ticketItem.SelectedUnit = ViewModel.SelectedUnit;
                _ticketItem.UnitType = ViewModel.UnitType;

                await RemovePagesAsync();

                return;
            }

            foreach (KeyValuePair<EmployeePermissionType, bool> Permission in supervisorPermissions)
            {
                if (ViewModel.IsChangePricePermission(Permission.Key) && Permission.Value == true)
                {
                    SetAppropriateTicketItemPriceForSelectedPrice();
                }

                if (ViewModel.IsChangeUnitPermission(Permission.Key) && Permission.Value == true)
                {
                    _ticketItem.SelectedUnit = ViewModel.SelectedUnit;
                    _ticketItem.UnitType = ViewModel.UnitType;
                    SetAppropriateTicketItemPriceForSelectedUnit(_ticketItem.UnitType);
                }
            }

            await RemovePagesAsync();
        }

        /// <summary>
        /// Applies only the approved price change. Manual mode copies the entered price as is.
        /// Price-list mode copies the chosen type's price from the list of the ticket's current
        /// unit, only when that list has the type.
        /// </summary>
        private void SetAppropriateTicketItemPriceForSelectedPrice()
        {
            if (ViewModel.IsManualPrice == 1)
            {
                _ticketItem.PriceType = ViewModel.PriceType;
                _ticketItem.Price = ViewModel.Price;
                _ticketItem.IsManualPrice = ViewModel.IsManualPrice;
                _ticketItem.SelectedPrice = ViewModel.SelectedPrice;
            }
            else
            {
                // For a price list choice with only price approval, the price is looked up under
                // the line's current unit rather than the unit selected on screen, since the
                // unit change was not approved.
                var unit = _ticketItem.UnitType;
                switch (unit)
                {
                    case MaterialUnit.Unit1:
                        if (ViewModel.PriceListForFirstUnit.ContainsKey(ViewModel.PriceType))
                        {
                            _ticketItem.Price = ViewModel.PriceListForFirstUnit.FirstOrDefault(p => p.Key == ViewModel.PriceType).Value;
                            _ticketItem.PriceType = ViewModel.PriceType;
                        }
                        break;
                    case MaterialUnit.Unit2:
                        if (ViewModel.PriceListForSecondUnit.ContainsKey(ViewModel.PriceType))
                        {
                            _ticketItem.Price = ViewModel.PriceListForSecondUnit.FirstOrDefault(p => p.Key == ViewModel.PriceType).Value;
                            _ticketItem.PriceType = ViewModel.PriceType;
                        }
                        break;
                    case MaterialUnit.Unit3:
                        if (ViewModel.PriceListForThirdUnit.ContainsKey(ViewModel.PriceType))
                        {
                            _ticketItem.Price = ViewModel.PriceListForThirdUnit.FirstOrDefault(p => p.Key == ViewModel.PriceType).Value;
                            _ticketItem.PriceType = ViewModel.PriceType;
                        }
                        break;
                    // A unit outside the three cases falls back to the default price type through
                    // SetAppropriateTicketItemPriceForSelectedUnit.
                    default:
                        SetAppropriateTicketItemPriceForSelectedUnit(unit);
                        break;
                }
                // SelectedPrice is copied even when the type was missing from the list and the
                // price was left unchanged.
                _ticketItem.IsManualPrice = 0;
                _ticketItem.SelectedPrice = ViewModel.SelectedPrice;
            }
        }

        /// <summary>
        /// Resets the ticket to the POS card's default price type and takes the price from the
        /// given unit's list; an unknown unit uses the first unit's list. SelectedPrice is the
        /// index of the first equal value, so with values [10, 10, 12] and the default type at
        /// index 1, the price is 10 and SelectedPrice is 0.
        /// </summary>
        private void SetAppropriateTicketItemPriceForSelectedUnit(MaterialUnit unit)
        {
            _ticketItem.PriceType = (MaterialPrice)InMemoryDataRepository.GetInMemoryDataRepository().CurrentPosCard.PriceType;
            _ticketItem.IsManualPrice = 0;
            switch (unit)
            {
                case MaterialUnit.Unit1:
                    _ticketItem.Price = ViewModel.PriceListForFirstUnit.FirstOrDefault(p => p.Key == _ticketItem.PriceType).Value;
                    _ticketItem.SelectedPrice = ViewModel.PriceListForFirstUnit.Values.ToList().IndexOf(_ticketItem.Price);
                    break;
                case MaterialUnit.Unit2:
                    _ticketItem.Price = ViewModel.PriceListForSecondUnit.FirstOrDefault(p => p.Key == _ticketItem.PriceType).Value;
                    _ticketItem.SelectedPrice = ViewModel.PriceListForSecondUnit.Values.ToList().IndexOf(_ticketItem.Price);
                    break;
                case MaterialUnit.Unit3:
                    _ticketItem.Price = ViewModel.PriceListForThirdUnit.FirstOrDefault(p => p.Key == _ticketItem.PriceType).Value;
                    _ticketItem.SelectedPrice = ViewModel.PriceListForThirdUnit.Values.ToList().IndexOf(_ticketItem.Price);
                    break;
                default:
                    _ticketItem.Price = ViewModel.PriceListForFirstUnit.FirstOrDefault(p => p.Key == _ticketItem.PriceType).Value;
                    _ticketItem.SelectedPrice = ViewModel.PriceListForFirstUnit.Values.ToList().IndexOf(_ticketItem.Price);
                    break;
            }
        }

        /// <summary>
        /// True only for two or more entries that are all granted. An empty dictionary or a single
        /// granted entry gives false, which sends SetTicketItemUnitPrice into its per-permission
        /// loop.
        /// </summary>
        private bool IsHasChangePriceAndUnitPermissions(Dictionary<EmployeePermissionType, bool> supervisorPermissions) =>
             supervisorPermissions.Count >= 2 &&
             supervisorPermissions.All(supervisorPermission => supervisorPermission.Value);
        #endregion

        #region events
        /// <summary>
        /// Leaves without writing anything to the ticket item.
        /// </summary>
        private async void OnBackButtonPress(object sender, EventArgs e)
        {
            await RemovePagesAsync();
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// The order is remove, then push. The ticket item operations popup returns on top after
        /// this page is gone.
        /// </summary>
        private async Task RemovePagesAsync()
        {
            await PopupNavigation.Instance.RemovePageAsync(this);
            await PopupNavigation.Instance.PushAsync(_ticketItemOperations);
        }
        #endregion

        #region OverridedMethods
        /// <summary>
        /// Runs Initailize each time the page appears. Radio and view model handlers are attached
        /// here and detached in OnDisappearing, so the subscriptions stay balanced across repeated
        /// appearances.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
            Initailize();
            ViewModel.SetTicketItemUnitPriceValue += SetTicketItemUnitPrice;
            ViewModel.RePopupTicketItem += RePopupTicketItemOperation;
        }

        /// <summary>
        /// Detaches every handler attached in Initailize and OnAppearing. It also unhooks the back
        /// tap from the first gesture recognizer, if that is a TapGestureRecognizer, and then
        /// clears all recognizers.
        /// </summary>
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            if (unitRadioGroup != null)
                unitRadioGroup.OnStateChagne -= ItemUnitStateChangedHandler;
            if (priceRadioGroupForFirstUnit != null)
                priceRadioGroupForFirstUnit.OnStateChagne -= PriceListStateChangedHandler;
            if (priceRadioGroupForSecondUnit != null)
                priceRadioGroupForSecondUnit.OnStateChagne -= PriceListStateChangedHandler;
            if (priceRadioGroupForThirdUnit != null)
                priceRadioGroupForThirdUnit.OnStateChagne -= PriceListStateChangedHandler;
            if (ViewModel != null)
            {
                ViewModel.SetTicketItemUnitPriceValue -= SetTicketItemUnitPrice;
                ViewModel.RePopupTicketItem -= RePopupTicketItemOperation;
            }

            if (BackButton.GestureRecognizers != null && BackButton.GestureRecognizers.Count > 0 && BackButton.GestureRecognizers[0] != null && BackButton.GestureRecognizers[0] is TapGestureRecognizer)
            {
                (BackButton.GestureRecognizers[0] as TapGestureRecognizer).Tapped -= OnBackButtonPress;
                BackButton.GestureRecognizers.Clear();
            }
        }
        #endregion

        /// <summary>
        /// The first check reduces to "has ChangeManualPrice permission or the station has
        /// supervisors". If it passes, the result matches IsEnablePriceEntry.
        /// </summary>
        private bool CanChangePriceType()
        {
            var canChangeAllPriceType = (!_currentUser.IsHasPermission(EmployeePermissionType.ChangeManualPrice) &&
                                         Supervisor.IsStationContainsSupervisors()) ||
                                        _currentUser.IsHasPermission(EmployeePermissionType.ChangeManualPrice);
            if (!canChangeAllPriceType)
                return false;
            return (ViewModel.CanChangeItemPrice || !ViewModel.IsSwitchedItem && Supervisor.IsStationContainsSupervisors());
        }

        /// <summary>
        /// Runs when the view model asks to return to the ticket item operations popup without
        /// applying changes here.
        /// </summary>
        private async void RePopupTicketItemOperation()
        {
            await RemovePagesAsync();
        }
    }
}

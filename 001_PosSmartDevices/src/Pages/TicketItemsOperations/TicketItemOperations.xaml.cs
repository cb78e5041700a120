/*
 * A popup page for one ticket item. It shows the material's image and name and binds a quantity
 * control and the discount, addition, unit price, serial number and tax rows to the item.
 * ReInitialize sets the binding context and wires tap handlers that depend on whether the item is
 * read-only. Each handler checks the current user's permissions or station supervisors, closes
 * this popup and opens a sub-page. Closing by a background tap normalizes the quantity, can be
 * blocked by a serial-number check, and calls Dispose to drop sub-page references and unsubscribe
 * the item's event.
 */
using FFImageLoading.Cache;
using PosSmartDevices.Common;
using PosSmartDevices.Controls.CustomControls;
using PosSmartDevices.Data;
using PosSmartDevices.Enum;
using PosSmartDevices.Extenstions;
using PosSmartDevices.Models;
using PosSmartDevices.Pages.Base;
using PosSmartDevices.PageModels;
using PosSmartDevices.Resources;
using PosSmartDevices.Utilities;
using PosSmartDevices.ValueConverters;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PosSmartDevices.Pages.TicketItemsOperations
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TicketItemOperations : PopupPageBase
    {
        #region Field

        /// <summary>
        /// Each holds the sub-page most recently opened from this popup; Dispose sets them back to
        /// null.
        /// </summary>
        PopupPage _discountPage;
        AdditionPage _additionPage;
        UnitPricePage _unitPricePage;
        SerialNumbersPage _serialNumbersPage;

        readonly NullToZeroConverter _nullToZeroConverter;
        readonly InMemoryDataRepository _inMemoryDataRepository;

        #endregion

        #region Property
        /// <summary>
        /// The item being edited; ReInitialize also sets it as the page's BindingContext, so the
        /// XAML and code bindings resolve against it.
        /// </summary>
        public TicketItemViewModel TicketItem { get; set; }

        #endregion

        #region Constructor
        /// <summary>
        /// Builds the image and name overlay in code, sets font sizes and then calls ReInitialize.
        /// The bindings made here resolve only once ReInitialize sets the BindingContext.
        /// </summary>
        public TicketItemOperations(TicketItemViewModel item)
        {
            InitializeComponent();

            // Background taps go through the OnBackgroundClicked override below, which can refuse
            // to close the page.
            CloseWhenBackgroundIsClicked = true;

            _nullToZeroConverter = new NullToZeroConverter();
            _inMemoryDataRepository = InMemoryDataRepository.GetInMemoryDataRepository();

            #region Base Image 

            // UWP gets a plain Image. Other platforms get an FFImageLoading CachedImage that
            // caches in memory and downsamples to the view size. Both bind to
            // Material.BackgroundImage.
            if (Device.RuntimePlatform == "UWP")
            {
                var imageSource = new Image
                {
                    Aspect = Aspect.AspectFit,
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center
                };

                imageSource.SetBinding(Image.SourceProperty, "Material.BackgroundImage");

                ImageGrid.Children.Add(imageSource, 0, 0);
            }
            else
            {
                var imageSource = new FFImageLoading.Forms.CachedImage
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    Aspect = Aspect.AspectFit,
                    InputTransparent = false,
                    DownsampleToViewSize = true,
                    CacheType = CacheType.Memory,
                    BitmapOptimizations = true
                };

                imageSource.SetBinding(FFImageLoading.Forms.CachedImage.SourceProperty, "Material.BackgroundImage");

                ImageGrid.Children.Add(imageSource, 0, 0);
            }

            #region Data template for visible material name
            // Added after the image to the same cell (0, 0), so it is drawn on top of it. The
            // background is black at 0.4 alpha, which keeps the white text readable over the
            // picture.
            var materialName = new Label   // Visible Name Material At Image
            {
                WidthRequest = 400,
                HeightRequest = 70,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.End,
                FontSize = ApplicationResourceDictionary.LargeFontSize,
                Margin = new Thickness(3, 0),
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                TextColor = Color.White,
                BackgroundColor = new Color(0, 0, 0, 0.4)
            };

            materialName.SetBinding(Label.TextProperty, "Material.LocalizedName");

            ImageGrid.Children.Add(materialName, 0, 0);
            #endregion

            #endregion

            ItemValueText.FontSize = ApplicationResourceDictionary.NormalFontSize;
            SerialNumbersLabel.FontSize = ApplicationResourceDictionary.NormalFontSize;
            TaxText.FontSize = ApplicationResourceDictionary.NormalFontSize;
            // Runs last so the item is bound only after every control built above exists.
            ReInitialize(item);
        }
        #endregion

        #region Method

        /// <summary>
        /// Public so the page can be rebound to another item. Gesture recognizers are cleared
        /// before being added, so repeated calls do not stack tap handlers.
        /// </summary>
        public void ReInitialize(TicketItemViewModel item)
        {
            var ticket = InMemoryDataRepository.GetInMemoryDataRepository().CurrentTicket;

            this.BindingContext = TicketItem = item;
            TicketItem.AcceptCancelMessageEvent += OnAcceptCancelMessageEvent;

            qtyControl.SetBinding(NumberOperationsControl.NumberProperty, "Qty", BindingMode.TwoWay);
            qtyControl.SetBinding(NumberOperationsControl.IsEnableProperty, "IsNotReadOnly", BindingMode.TwoWay);

            DiscountView.GestureRecognizers.Clear();
            AdditionView.GestureRecognizers.Clear();
            UnitPriceView.GestureRecognizers.Clear();

            // A read-only item can still open the discount page when it already carries a
            // discount, so that discount can be viewed.
            if (item.IsNotReadOnly || item.DiscountValue != 0)
            {
                DiscountView.GestureRecognizers.Add(new TapGestureRecognizer()
                {
                    Command = new Command(async () => await OnShowingTicketItemDiscountPage())
                });
            }

            if (item.IsNotReadOnly)
            {
                AdditionView.GestureRecognizers.Clear();
                AdditionView.GestureRecognizers.Add(new TapGestureRecognizer()
                {
                    Command = new Command(async () => await OnShowingTicketItemAdditionPage())
                });
            }

            // Both branches use a 30-unit first row. When the item has no price units, the label
            // is also left-aligned and vertically centered.
            if (TicketItem.PriceUnitHelper.Units.Count > 0)
            {
                UnitPriceGrid.RowDefinitions[0].Height = 30;
            }
            else
            {

                UnitPriceGrid.RowDefinitions[0].Height = 30;
                UnitPriceLabel.HorizontalOptions = LayoutOptions.Start;
                UnitPriceLabel.VerticalOptions = LayoutOptions.Center;
            }

            if (item.IsNotReadOnly)
            {
                UnitPriceView.GestureRecognizers.Clear();
                UnitPriceView.GestureRecognizers.Add(new TapGestureRecognizer()
                {
                    Command = new Command(async () => await OnShowingUnitPricePage())
                });
            }

            //serial numbers

            if (TicketItem.SerialNumbers == null || (TicketItem.SerialNumbers != null && TicketItem.SerialNumbers.Count == 0))
            {
                // Rows 7 and 8 hold the serial number section and collapse to zero height when the
                // item has no serial numbers, whether the list is null or empty.
                ticketItemOperations.RowDefinitions[7].Height = 0;
                ticketItemOperations.RowDefinitions[8].Height = 0;
            }
            else
            {
                // With serial numbers present, row 7 gets a height of 1 and row 8 sizes to its
                // content.
                ticketItemOperations.RowDefinitions[7].Height = 1;
                ticketItemOperations.RowDefinitions[8].Height = new GridLength(1, GridUnitType.Auto);

                SerialNumbersView.GestureRecognizers.Clear();
                SerialNumbersView.GestureRecognizers.Add(new TapGestureRecognizer()
                {
                    Command = new Command(async () =>
                    {
                        // The page is built on each tap. It gets OnDoneSerialNumbers as its
                        // completion callback and the item's read-only state, so a read-only
                        // item's serials can be shown without being edited.
                        _serialNumbersPage = new SerialNumbersPage(TicketItem.Material, 
                            TicketItem, OnDoneSerialNumbers, (TicketType)TicketItem.Ticket.Type,SerialNumbersPageCalledFrom.TicketItemOperation, item.IsNotReadOnly);
                        await ShowPopupPageAsync(_serialNumbersPage);
                    })
                });
            }

            // tax
            if ((int)TicketItem.Ticket.BillTypeData.TaxType == 0 && TicketItem.Material.TaxCoding == 0)
            {
                ticketItemOperations.RowDefinitions[9].Height = 0;
                ticketItemOperations.RowDefinitions[10].Height = 0;
            }
            else
            {
                TaxView.GestureRecognizers.Clear();
                TaxView.GestureRecognizers.Add(new TapGestureRecognizer()
                {
                    Command = new Command(async () =>
                    {
                        // This popup is removed before TaxPage is shown, so the two popups are
                        // never stacked.
                        await PopupNavigation.Instance.RemovePageAsync(this, true);
                        await ShowPopupPageAsync(new TaxPage(TicketItem));
                    })
                });
            }
        }

        /// <summary>
        /// If the user is allowed, the top popup is popped before the discount page opens. An empty
        /// SpecialOfferGUID selects DiscountPage, and any other value selects
        /// SpecialOfferDiscountPage. Both receive this page. If the user is not allowed, an error
        /// message is shown.
        /// </summary>
        async Task OnShowingTicketItemDiscountPage()
        {
            if (CanOpenTicketItemDiscountPage())
            {
                await PopupNavigation.Instance.PopAsync(true);
                if (TicketItem.SpecialOfferGUID == default(Guid))
                    _discountPage = new DiscountPage(TicketItem, this);
                else
                    _discountPage = new SpecialOfferDiscountPage(TicketItem, this);
                await ShowPopupPageAsync(_discountPage);
            }
            else
                ShowErrorMessage(AppResources.EmployeeHasNotTheAuthoritryAndThereIsNoSupervisor);
        }

        /// <summary>
        /// Follows the same pattern as the discount handler: a permission check, then pop this
        /// popup and show AdditionPage, or show the same error.
        /// </summary>
        async Task OnShowingTicketItemAdditionPage()
        {
            if (CanOpenTicketItemAdditionPage())
            {
                await PopupNavigation.Instance.PopAsync(true);
                _additionPage = new AdditionPage(TicketItem, this);

                await ShowPopupPageAsync(_additionPage);
            }
            else
                ShowErrorMessage(AppResources.EmployeeHasNotTheAuthoritryAndThereIsNoSupervisor);
        }

        /// <summary>
        /// Opens UnitPricePage in the same way, gated by CanOpenTicketItemUnitPricePage.
        /// </summary>
        async Task OnShowingUnitPricePage()
        {
            if (CanOpenTicketItemUnitPricePage())
            {
                await PopupNavigation.Instance.PopAsync(true);
                _unitPricePage = new UnitPricePage(TicketItem, this);

                await ShowPopupPageAsync(_unitPricePage);
            }
            else
                ShowErrorMessage(AppResources.EmployeeHasNotTheAuthoritryAndThereIsNoSupervisor);
        }

        /// <summary>
        /// True when the user's maximum item discount is above 0, or when it is null or 0 and the
        /// station has supervisors. For example, a maximum of 5 gives true, and null with no
        /// supervisors gives false. A negative maximum satisfies neither branch and gives false.
        /// </summary>
        bool CanOpenTicketItemDiscountPage() =>
            ((TicketItem.CurrentUser.MaxTicketItemDiscount != null && TicketItem.CurrentUser.MaxTicketItemDiscount > 0)
            || ((TicketItem.CurrentUser.MaxTicketItemDiscount == null || TicketItem.CurrentUser.MaxTicketItemDiscount == 0) && Supervisor.IsStationContainsSupervisors())) ? true : false;

        /// <summary>
        /// Allowed when the user holds any one of the eight unit or price permissions. Otherwise it
        /// is allowed only when the station has supervisors.
        /// </summary>
        bool CanOpenTicketItemUnitPricePage()
        {


            if (TicketItem.CurrentUser.IsHasPermission(EmployeePermissionType.ChagneUnit)
                   || TicketItem.CurrentUser.IsHasPermission(EmployeePermissionType.ChangeHalfPrice)
                   || TicketItem.CurrentUser.IsHasPermission(EmployeePermissionType.ChangeVendorPrice)
                   || TicketItem.CurrentUser.IsHasPermission(EmployeePermissionType.ChangeWholePrice)
                   || TicketItem.CurrentUser.IsHasPermission(EmployeePermissionType.ChangeEndUserPrice)
                   || TicketItem.CurrentUser.IsHasPermission(EmployeePermissionType.ChangeExportPrice)
                   || TicketItem.CurrentUser.IsHasPermission(EmployeePermissionType.ChangeRetailPrice)
                   || TicketItem.CurrentUser.IsHasPermission(EmployeePermissionType.ChangeManualPrice))
                return true;

            if (Supervisor.IsStationContainsSupervisors()) return true;

            return false;

        }

        /// <summary>
        /// Applies the same rule as the discount check, but to MaxTicketItemAddition.
        /// </summary>
        bool CanOpenTicketItemAdditionPage() =>
           ((TicketItem.CurrentUser.MaxTicketItemAddition != null && TicketItem.CurrentUser.MaxTicketItemAddition > 0) 
           || ((TicketItem.CurrentUser.MaxTicketItemAddition == null || TicketItem.CurrentUser.MaxTicketItemAddition == 0) && Supervisor.IsStationContainsSupervisors())) ? true : false;

        /// <summary>
        /// Subscribed in ReInitialize and removed in Dispose. It forwards the item's accept/cancel
        /// message to AcceptCancelCallBack.
        /// </summary>
        void OnAcceptCancelMessageEvent(MessagingCenterArgs messageArgs) => AcceptCancelCallBack(messageArgs);

        /// <summary>
        /// Called by SerialNumbersPage when it finishes. It replaces the item's serials with the
        /// chosen strings, stores the count as text and pops the top popup.
        /// </summary>
        private async void OnDoneSerialNumbers(List<SerialNumberItemViewModel> addedSerialNumbers, Material mat, TicketItemViewModel ticketItem)
        {
            TicketItem.SerialNumbers = addedSerialNumbers.Select(s => s.SerialNumber).ToList();
            TicketItem.SerialNumbersCount = addedSerialNumbers.Count.ToString();
            await PopupNavigation.Instance.PopAsync(true);
        }

        /// <summary>
        /// Confirmation callback from ChangeQtyForSerialNumbers. It sets the quantity to the number
        /// of serials and then closes this popup.
        /// </summary>
        public async void ChangeQty()
        {
            TicketItem.Qty = TicketItem.SerialNumbers.Count;

            await PopupNavigation.Instance.RemovePageAsync(this, true);
        }

        /// <summary>
        /// Confirmation callback from EmptySerialNumbers. It removes the item from its ticket and
        /// closes this popup.
        /// </summary>
        public async void DeleteTicketItem()
        {
            TicketItem.Ticket.TicketItems.Remove(TicketItem);

            await PopupNavigation.Instance.RemovePageAsync(this, true);
        }

        /// <summary>
        /// Returns true when closing may go ahead. A false result means the item has been asked for
        /// confirmation, and the callback closes the page. For example, 3 serials with Qty 2.5
        /// compare against (int)2, so the user is prompted. With Qty 3.7 the value truncates to 3,
        /// which matches, so the result is true. An empty list prompts to delete the item.
        /// </summary>
        bool CheckSerialNumbersCount()
        {
            if (TicketItem.SerialNumbers == null)
                return true;

            if (TicketItem.SerialNumbers.Count > 0 && TicketItem.SerialNumbers.Count != (int)TicketItem.Qty)
            {
                TicketItem.ChangeQtyForSerialNumbers(() => ChangeQty());
                return false;
            }

            if (TicketItem.SerialNumbers.Count == 0)
            {
                TicketItem.EmptySerialNumbers(() => DeleteTicketItem());
                return false;
            }

            return true;
        }

        /// <summary>
        /// For serial-tracked materials, the typed quantity is copied to the item first so
        /// CheckSerialNumbersCount compares against what the user entered. A false result keeps the
        /// popup open.
        /// </summary>
        protected override bool OnBackgroundClicked()
        {
            if (TicketItem.Material.SNFlag.HasValue && TicketItem.Material.SNFlag.Value)
            {
                if (float.TryParse(qtyControl.Text, out float result))
                    TicketItem.Qty = result;

                if (!CheckSerialNumbersCount())
                    return false;
            }

            // A positive parsed quantity is kept, and anything else becomes 1. For example, "0",
            // "-2" or "abc" all store 1.
            if (float.TryParse(qtyControl.Text, out float input))
            {
                if (input > 0)
                    TicketItem.Qty = input;
                else
                    TicketItem.Qty = 1;
            }
            else
                TicketItem.Qty = 1;

            var result1 = base.OnBackgroundClicked();
            Dispose();
            return result1;
        }

        /// <summary>
        /// Dispose may run both here and from OnBackgroundClicked. A second run only repeats the
        /// null assignments, and removing an already-removed event handler does nothing.
        /// </summary>
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            Dispose();
        }

        /// <summary>
        /// Releases the sub-page references and unsubscribes from the item's event, so the item no
        /// longer calls back into this page.
        /// </summary>
        void Dispose()
        {
            _discountPage = null;
            _additionPage = null;
            _unitPricePage = null;
            _serialNumbersPage = null;
            TicketItem.AcceptCancelMessageEvent -= OnAcceptCancelMessageEvent;

        }

        void MatNameLabel_SizeChanged(object sender, EventArgs e)
        {
            Label matNameLabel = (Label)sender;
            double widthHeightRatio = 0.5;
            matNameLabel.Text = TicketItem.Material.LocalizedName;

            int textLength = matNameLabel.Text.Length;
            int heightWidth = (int)Math.Sqrt((matNameLabel.Width * matNameLabel.Height)) / (int)matNameLabel.FontSize;
            double fontRatio = ((heightWidth * heightWidth)) / (double)textLength;

            int numberOfLines = (int)(matNameLabel.Height / (fontRatio * matNameLabel.FontSize));

            int numberOfCharacterInLine = (int)(matNameLabel.Width / (widthHeightRatio * matNameLabel.FontSize));

            if (numberOfLines > 2)
                matNameLabel.Text = matNameLabel.Text.Truncate((2 * numberOfCharacterInLine) - 10) + "..";

            // The shortened text is shown only on this label; the material's name is left as it is.
        }

        #endregion

    }
}

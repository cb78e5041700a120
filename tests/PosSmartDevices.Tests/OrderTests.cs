/*
 * Drives the point-of-sale app end to end against a BackOffice started inside each test, then
 * checks what the app sent to it. SaleScreen builds the start point: a synced station, order
 * permissions written to the local SQLite database, a shift opened on the back office, and a
 * login. From there, tests reach pages by tapping controls found in the logical element tree or on
 * the popup stack, and AppStart.WaitFor polls for each asynchronous result. SaveOrder creates and
 * saves one order, and every test after the offline one builds on it. Results are read back
 * through the back office's GetOrders and GetOrderEvents calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;
using Acr.UserDialogs;
using PosSmartDevices.Controls;
using PosSmartDevices.Effects;
using PosSmartDevices.Effects.TouchTracking;
using PosSmartDevices.Enum;
using PosSmartDevices.Models;
using PosSmartDevices.SqlLite;
using PosSmartDevices.Pages;
using PosSmartDevices.Pages.Customer;
using PosSmartDevices.Pages.Orders;
using PosSmartDevices.PageModels.OrdersViewModels;
using PosSmartDevices.Resources;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xunit;

namespace PosSmartDevices.Tests
{
    /// <summary>
    /// Delivery and pickup orders, order management, drivers and trips, from a logged-in cashier
    /// with an open shift, each from its entry point as the user reaches it.
    /// </summary>
    public class OrderTests
    {
        /// <summary>
        /// Passed to both SyncedStation and ShiftOpenOnBackOffice, so the same station is synced
        /// and gets the open shift.
        /// </summary>
        private static readonly Guid OfflineStation = new Guid("11111111-0000-0000-0000-000000000002");
        /// <summary>
        /// The item that SaveOrder and the edit tests add to tickets through AddItem.
        /// </summary>
        private static readonly Guid Tea = new Guid("c1000000-0000-0000-0000-000000000001");
        /// <summary>
        /// The customer that SaveOrder picks from the customers popup; tests compare it against the
        /// saved order's CustomerGUID.
        /// </summary>
        private static readonly Guid Customer = new Guid("70000000-0000-0000-0000-000000000001");

        // The run's own data folder is set before the app's database is first opened.
        static OrderTests() => AppStart.Wipe();

        /// <summary>
        /// Walks depth-first, with each element placed before its logical children. First, Last,
        /// Single and index lookups on the result depend on this order: segments[0] is the first
        /// segmented control met in the walk.
        /// </summary>
        private static IEnumerable<Element> Tree(Element element) => new[] { element }.Concat(((IElementController)element).LogicalChildren.SelectMany(Tree));

        /// <summary>
        /// Polls until a popup of type T is on the popup stack. When several are open,
        /// LastOrDefault returns the one pushed last.
        /// </summary>
        private static T Popup<T>() where T : class => AppStart.WaitFor(() => PopupNavigation.Instance.PopupStack.OfType<T>().LastOrDefault());

        /// <summary>Taps an image that takes touches through the app's touch effect.</summary>
        private static void Touch(Element image) => ((VisualElement)image).Effects.OfType<TouchEffect>().Single().OnTouchAction(image, new TouchActionEventArgs(TouchActionType.Released));

        /// <summary>
        /// Waits until the view has a TapGestureRecognizer, then fires the first one as a tap on
        /// that view.
        /// </summary>
        private static void Tap(View view) => AppStart.WaitFor(() => view.GestureRecognizers.OfType<TapGestureRecognizer>().FirstOrDefault()).SendTapped(view);

        /// <summary>
        /// Clicks the first visible button with exactly this text, so a hidden button with the same
        /// label is skipped; First throws when none matches.
        /// </summary>
        private static void Press(Element page, string text) => ((IButtonController)Tree(page).OfType<Button>().First(b => b.Text == text && b.IsVisible)).SendClicked();

        /// <summary>An enum value as the app or the back office writes it: by name or by number.</summary>
        private static bool Is(JsonNode value, System.Enum expected) => value.ToString() == expected.ToString() || value.ToString() == Convert.ToInt32(expected).ToString();

        /// <summary>The cashier logged in on a station whose shift is open: the sale screen.</summary>
        private static MaterialView SaleScreen(BackOffice backOffice, Guid? station = null)
        {
            // Syncs the station first; the permissions below are written after the sync and before
            // LoggedIn, so they are already in the database when the cashier logs in.
            var launch = Journey.SyncedStation(backOffice, station);
            // The back office grants the cashier the order permissions; here they stand in the
            // station's synced data.
            foreach (var permission in new[] { EmployeePermissionType.AddPickupOrder, EmployeePermissionType.AddDeliveryOrder, EmployeePermissionType.PayPickupOrder, EmployeePermissionType.PayDeliveryOrder,
                EmployeePermissionType.ReceivePaymentFromCustomer, EmployeePermissionType.CancelOrderFromOrderTab, EmployeePermissionType.ManageDeliveryOrder, EmployeePermissionType.ModifyOrderFromOrderTab })
                SqlLiteDatabase.GetSqlLiteDataBase().Connection.Insert(new EmployeePermission { GUID = Guid.NewGuid(), EmployeeGUID = Journey.Cashier, Name = permission.ToString(), HasPermission = true });
            // Opened on the back office before the login, for the same station that was synced.
            Journey.ShiftOpenOnBackOffice(backOffice, station);
            // LoggedIn completes the login; the page it leads to must be the sale screen, or
            // IsType fails the test.
            Journey.LoggedIn(launch);
            return Assert.IsType<MaterialView>(Host.Launcher.ShownPage());
        }

        /// <summary>The ticket menu of the sale screen (its options icon), then one of its entries.</summary>
        private static void TicketMenu(MaterialView sale, string entry)
        {
            // The options icon is found by its AutomationId and taken through its TouchEffect, not
            // through a gesture recognizer.
            Touch(Tree(sale).Single(e => e.AutomationId == "FancyImage_MoreInfo"));
            // The entry is looked up by name on the ExtraInfoPage popup that the icon opens.
            Tap(Popup<ExtraInfoPage>().FindByName<View>(entry));
        }

        /// <summary>
        /// Lets the app's fire-and-forget calls (a new ticket asks for its number) end before the
        /// test stops the back office.
        /// </summary>
        private static void Settle() => System.Threading.Tasks.Task.Delay(2000).Wait();

        /// <summary>The station's orders on the back office.</summary>
        private static JsonArray Orders(BackOffice backOffice) => JsonNode.Parse(backOffice.Post("api/Tickets/GetOrders", $"{{ \"StationGuid\": \"{Journey.OnlineStation}\" }}")).AsArray();

        /// <summary>
        /// The order's GUID comes from its OrderInfo node and is sent in the query string; the body
        /// is an empty JSON object.
        /// </summary>
        private static JsonArray Events(BackOffice backOffice, JsonNode order) => JsonNode.Parse(backOffice.Post("api/OrderEvent/GetOrderEvents/?OrderGuid=" + order["OrderInfo"]["GUID"], "{}")).AsArray();

        /// <summary>
        /// Rows are matched with == on object, that is by reference, so the row must hold the same
        /// instance the view model lists.
        /// </summary>
        private static void TapRow(Controls.DataGrid grid, object row)
        {
            // Waits until the grid has built a row for that object.
            AppStart.WaitFor(() => grid.Rows.FirstOrDefault(r => r.RowData == row));
            // Single throws if two rows hold the same object; the tap goes by the row's index.
            grid.Tap(grid.Rows.Single(r => r.RowData == row).RowIndex);
        }

        /// <summary>Taps the sale screen's pay button.</summary>
        private static void Pay(MaterialView sale) => Tap((View)typeof(MaterialView).GetField("paymentLayout", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(sale));

        /// <summary>
        /// An order started on the offline station is refused with a dialog, and the orders page
        /// stays shown.
        /// </summary>
        [Fact]
        public void OrdersAreRefusedOnAnOfflineStation()
        {
            // Disposed at the end of the test; the BackOffice here belongs to this test alone.
            using var backOffice = new BackOffice();
            var launch = Journey.SyncedStation(backOffice, OfflineStation);
            Journey.ShiftOpenOnBackOffice(backOffice, OfflineStation);
            var root = Journey.LoggedIn(launch);
            var orders = Assert.IsType<OrdersManagementPage>(Journey.Menu(root, MenuType.Orders));
            // Dialogs shown so far are counted, so only those raised by the tap below are
            // searched.
            int shown = UserDialogs.Shown.Count;
            Tap(orders.FindByName<View>("OrderImage"));
            // Polls the dialogs shown after the tap for the refusal message.
            Assert.NotNull(AppStart.WaitFor(() => UserDialogs.Shown.Skip(shown).FirstOrDefault(d => d.Message == AppResources.CannotUserSalesOrders)));
            // The refusal leaves the orders management page on screen.
            Assert.Same(orders, Host.Launcher.ShownPage());
        }

        /// <summary>
        /// A delivery (or pickup) order for the customer made from the ticket menu's sales order
        /// entry and saved, as the user does it: back on the sale screen.
        /// </summary>
        private static void SaveOrder(MaterialView sale, bool pickup = false)
        {
            // Opens OrderSalePage from the ticket menu; the order is built on this page and on the
            // OrderPage popup.
            TicketMenu(sale, "SalesOrderImage");
            var orderSale = AppStart.WaitFor(() => Host.Launcher.ShownPage() as OrderSalePage);
            Assert.NotNull(orderSale);
            Tap(orderSale.FindByName<View>("addCustomerImg"));
            var customers = Popup<CustomersPage>();
            var list = customers.FindByName<CustomListView>("customerListView");
            // Waits until the customer list has at least one item before picking from it.
            AppStart.WaitFor(() => ((System.Collections.IEnumerable)list.ItemsSource)?.Cast<object>().FirstOrDefault());
            // Single throws if the customer is missing or listed twice.
            list.Tap(((System.Collections.IEnumerable)list.ItemsSource).Cast<PageModels.Customers.CustomerViewModel>().Single(c => c.GUID == Customer));
            Press(customers, AppResources.Ok);
            var newOrder = orderSale.FindByName<Button>("newOrder");
            // Waits until the newOrder button is enabled, which happens after the customer is
            // chosen.
            Assert.NotNull(AppStart.WaitFor(() => newOrder.IsEnabled ? newOrder : null));
            Press(orderSale, AppResources.NewTransaction);
            var order = Popup<OrderPage>();

            // A delivery to the customer's default address from the station's shop: the area's
            // fee, a defined delivery time and a down payment.
            var segments = Tree(order).OfType<Syncfusion.XForms.Buttons.SfSegmentedControl>().ToList();
            // The first segmented control picks the order type: index 0 for delivery, 1 for
            // pickup.
            segments[0].Tap(pickup ? 1 : 0);
            // Index 1 on the second control; the saved order's ETD then carries the time set on
            // the TimePicker below.
            segments[1].Tap(1);
            // A delivery waits until the area's fee of 5 is loaded; a pickup does not wait.
            Assert.NotNull(AppStart.WaitFor(() => pickup || order.ViewModel.AreaDeliveryFee == 5 ? order : null));
            Tree(order).OfType<TimePicker>().Single().Time = new TimeSpan(20, 30, 0);
            // The last Entry in the tree takes the down payment: "1", which the saved order shows
            // as DownPayment 1.0.
            Tree(order).OfType<Entry>().Last().Text = "1";
            // Done closes OrderPage; the sale screen must be shown again in order mode.
            Journey.BackOnScreen(sale, () => Press(order, AppResources.Done), () => sale.ViewModel.IsOrder);
            sale.ViewModel.AddItem(Tea);
            Pay(sale);
            // Paying an order ticket opens SaveOrderPage instead of a payment page.
            var save = AppStart.WaitFor(() => Host.Launcher.ShownPage() as SaveOrderPage);
            // The number is read before saving, so the next ticket can be checked as number + 1:
            // an order numbered 1 leads to sales ticket 2.
            var number = sale.ViewModel.CurrentTicket.Number;
            // Back on the sale screen with a new sales ticket, numbered after the order's.
            Journey.BackOnScreen(sale, () => Press(save, AppResources.NewTransaction), () => !sale.ViewModel.IsOrder && sale.ViewModel.CurrentTicket.Number == number + 1);
        }

        /// <summary>
        /// One saved delivery order, checked field by field on the back office.
        /// </summary>
        [Fact]
        public void SalesOrderIsSavedWithItsEventsOnTheBackOffice()
        {
            using var backOffice = new BackOffice();
            SaveOrder(SaleScreen(backOffice));

            // Single also proves that exactly one order was saved.
            var saved = Orders(backOffice).Single();
            Assert.True(Is(saved["OrderType"], OrderType.Delivery));
            Assert.Equal(Customer.ToString(), (string)saved["CustomerGUID"]);
            var info = saved["OrderInfo"];
            // The fee of 5 comes from the delivery area and the down payment of 1 was typed in
            // SaveOrder.
            Assert.Equal((5.0, 1.0), ((double)info["DeliveryFee"], (double)info["DownPayment"]));
            Assert.Equal(("71000000-0000-0000-0000-000000000001", "5a000000-0000-0000-0000-000000000001"), ((string)info["CustomerAddressGUID"], (string)info["ShopGUID"]));
            // Only the time of day is compared: 20:30, as set on the TimePicker. The date part is
            // not checked.
            Assert.Equal(new TimeSpan(20, 30, 0), DateTime.Parse((string)info["ETD"]).TimeOfDay);
            // The back office stores an AddOrder event for the saved order.
            Assert.Contains(Events(backOffice, saved), e => Is(e["Event"], OrderEventType.AddOrder));
            // Lets the app's background calls finish before the back office is disposed.
            Settle();
        }

        /// <summary>
        /// Cancelling from the review popup needs a confirmation and a reason; the order ends up
        /// Canceled with a CancelOrder event.
        /// </summary>
        [Fact]
        public void OrdersTabListsAnOrderThatIsReviewedAndCancelledWithAReason()
        {
            using var backOffice = new BackOffice();
            SaveOrder(SaleScreen(backOffice));
            // SaleScreen returns only the sale view, so the menu is opened from the application's
            // main page, cast to RootPage.
            var orders = Assert.IsType<OrdersManagementPage>(Journey.Menu((RootPage)Application.Current.MainPage, MenuType.Orders));
            var model = (OrdersManagementPageViewModel)orders.BindingContext;
            // SingleOrDefault waits while the list is empty and throws if it holds more than one
            // order.
            var order = AppStart.WaitFor(() => model.Orders?.SingleOrDefault());
            Assert.Equal(Customer, order.CustomerGuid);

            // Tapping the order's row opens the review popup.
            TapRow(orders.FindByName<Controls.DataGrid>("orderGrid"), order);
            var review = Popup<OrderReviewPage>();
            // The down payment goes back to the customer: the app asks first.
            UserDialogs.Answers.Enqueue(AppResources.Yes);
            ((IButtonController)review.FindByName<Button>("CancelOrderButton")).SendClicked();
            // The cancel reason page appears after the confirmation is answered.
            var reason = Popup<CancelOrderReasonPage>();
            Tree(reason).OfType<Editor>().Single().Text = "Customer left";
            Press(reason, AppResources.Done);
            // Polls the back office until the order's state is Canceled, written by name or by
            // number.
            Assert.NotNull(AppStart.WaitFor(() => Is(Orders(backOffice).Single()["State"], TicketState.Canceled) ? orders : null));
            Assert.Contains(Events(backOffice, Orders(backOffice).Single()), e => Is(e["Event"], OrderEventType.CancelOrder));
            // Waits until every popup is closed after the cancellation.
            Assert.NotNull(AppStart.WaitFor(() => PopupNavigation.Instance.PopupStack.Count == 0 ? orders : null));
            Settle();
        }

        /// <summary>
        /// Two orders are saved: delivery number 1 and pickup number 2. The filter page then
        /// narrows the list by number, then by type.
        /// </summary>
        [Fact]
        public void OrderFilterNarrowsTheOrdersTabByNumberAndType()
        {
            using var backOffice = new BackOffice();
            var sale = SaleScreen(backOffice);
            SaveOrder(sale);
            SaveOrder(sale, pickup: true);
            var orders = Assert.IsType<OrdersManagementPage>(Journey.Menu((RootPage)Application.Current.MainPage, MenuType.Orders));
            var model = (OrdersManagementPageViewModel)orders.BindingContext;
            // Both orders must be listed before any filter is applied.
            Assert.NotNull(AppStart.WaitFor(() => model.Orders?.Count == 2 ? model : null));

            // The first order's number typed on the filter page: the back office sends that order alone.
            Tap(orders.FindByName<View>("FilterImage"));
            var filter = Popup<OrderFilterPage>();
            // The filter page's only Entry takes the order number.
            Tree(filter).OfType<Entry>().Single().Text = "1";
            Press(filter, AppResources.Ok);
            Assert.NotNull(AppStart.WaitFor(() => model.Orders?.Count == 1 ? model : null));
            // Number 1 is the delivery saved first.
            Assert.Equal((OrderType.Delivery, 1), (model.Orders.Single().OrderType, model.Orders.Single().OrderInfo.Number));

            // No number, and delivery unchecked: the pickup order alone.
            Tap(orders.FindByName<View>("FilterImage"));
            filter = Popup<OrderFilterPage>();
            // The number is cleared so that only the type filters.
            Tree(filter).OfType<Entry>().Single().Text = "";
            // The first CheckBox in the tree is the delivery type; unchecked, only the pickup
            // order remains.
            Tree(filter).OfType<CheckBox>().First().IsChecked = false;
            Press(filter, AppResources.Ok);
            Assert.NotNull(AppStart.WaitFor(() => model.Orders?.SingleOrDefault()?.OrderType == OrderType.Pickup ? model : null));
            // The pickup was saved second, so it is numbered 2.
            Assert.Equal(2, model.Orders.Single().OrderInfo.Number);
            Settle();
        }

        /// <summary>
        /// An order reopened for editing from its review popup is saved again over the same order.
        /// </summary>
        [Fact]
        public void OrderEditedFromItsReviewIsSavedWithTheNewQuantity()
        {
            using var backOffice = new BackOffice();
            var sale = SaleScreen(backOffice);
            SaveOrder(sale);
            var orders = Assert.IsType<OrdersManagementPage>(Journey.Menu((RootPage)Application.Current.MainPage, MenuType.Orders));
            var model = (OrdersManagementPageViewModel)orders.BindingContext;
            TapRow(orders.FindByName<Controls.DataGrid>("orderGrid"), AppStart.WaitFor(() => model.Orders?.SingleOrDefault()));
            var review = Popup<OrderReviewPage>();
            // The edit button only becomes usable once the review's view model enables it.
            Assert.NotNull(AppStart.WaitFor(() => review.ViewModel.IsEditOrderButtonEnable ? review : null));
            // The order back on the sale screen: one more tea, then saved again over the same order.
            Journey.BackOnScreen(sale, () => ((IButtonController)review.FindByName<Button>("EditOrderButton")).SendClicked(), () => sale.ViewModel.IsOrder && sale.ViewModel.CurrentTicket.Number == 1);
            // Added to the order's one tea, for a quantity of 2.
            sale.ViewModel.AddItem(Tea);
            Pay(sale);
            var save = AppStart.WaitFor(() => Host.Launcher.ShownPage() as SaveOrderPage);
            // Pressing NewTransaction saves the order and leaves order mode.
            Journey.BackOnScreen(sale, () => Press(save, AppResources.NewTransaction), () => !sale.ViewModel.IsOrder);
            var saved = Orders(backOffice).Single();
            // Single shows that the edit did not create a second order, and the quantities sum to
            // 1 + 1 = 2.
            Assert.Equal(2.0, saved["TicketItems"].AsArray().Sum(i => (double)i["Qty"]));
            Settle();
        }

        /// <summary>
        /// A save refused by the back office leaves SaveOrderPage shown and the ticket's state
        /// unchanged.
        /// </summary>
        [Fact]
        public void EditedOrderTheBackOfficeRefusesStaysOnTheSavePageForARetry()
        {
            using var backOffice = new BackOffice();
            var sale = SaleScreen(backOffice);
            SaveOrder(sale);
            var orders = Assert.IsType<OrdersManagementPage>(Journey.Menu((RootPage)Application.Current.MainPage, MenuType.Orders));
            var model = (OrdersManagementPageViewModel)orders.BindingContext;
            TapRow(orders.FindByName<Controls.DataGrid>("orderGrid"), AppStart.WaitFor(() => model.Orders?.SingleOrDefault()));
            var review = Popup<OrderReviewPage>();
            Assert.NotNull(AppStart.WaitFor(() => review.ViewModel.IsEditOrderButtonEnable ? review : null));
            Journey.BackOnScreen(sale, () => ((IButtonController)review.FindByName<Button>("EditOrderButton")).SendClicked(), () => sale.ViewModel.IsOrder && sale.ViewModel.CurrentTicket.Number == 1);
            sale.ViewModel.AddItem(Tea);
            Pay(sale);
            var save = AppStart.WaitFor(() => Host.Launcher.ShownPage() as SaveOrderPage);
            // The state is captured before the refused save, for comparison afterwards.
            var state = save.ViewModel.CurrentTicket.State;
            // The shift closed on the back office: the save is refused, its buttons come back for a
            // retry, and the order keeps its state so a retry saves it again as the same order.
            backOffice.Post("api/POSShifts/CloseShift", $"{{ \"GUID\": \"{Data.InMemoryDataRepository.GetInMemoryDataRepository().CurrentShift.GUID}\", \"IsForcedClose\": true, \"CurrencyItems\": [] }}");
            // Tried after the shift was forced closed on the back office.
            Press(save, AppResources.NewTransaction);
            // Both buttons come back enabled once the refusal is handled.
            Assert.NotNull(AppStart.WaitFor(() => save.ViewModel.IsNewTicketButtonEnabled && save.ViewModel.IsReturnToOrdersTabEnabled ? save : null));
            Assert.Same(save, Host.Launcher.ShownPage());
            // The ticket keeps the state it had before the attempt.
            Assert.Equal(state, save.ViewModel.CurrentTicket.State);
            Settle();
        }

        /// <summary>
        /// A saved pickup order is brought back to the sale screen and paid in cash; the back
        /// office then marks it Paid with a ClosingOut event.
        /// </summary>
        [Fact]
        public void PickupOrderIsClosedOutThroughPayment()
        {
            using var backOffice = new BackOffice();
            var sale = SaleScreen(backOffice);
            SaveOrder(sale, pickup: true);
            // The ticket menu's pickup entry opens OrderSalePage with the saved orders.
            TicketMenu(sale, "PickupOrderTypeImage");
            var closing = AppStart.WaitFor(() => Host.Launcher.ShownPage() as OrderSalePage);
            // The page's view model must list exactly one order.
            var order = AppStart.WaitFor(() => ((OrderSalePageViewModel)closing.BindingContext).Orders?.SingleOrDefault());
            TapRow(closing.FindByName<Controls.DataGrid>("orderGrid"), order);
            // Done on the review popup brings the sale screen back, with its ticket marked as
            // closing out.
            Journey.BackOnScreen(sale, () => ((IButtonController)Popup<OrderReviewPage>().FindByName<Button>("DoneButton")).SendClicked(), () => sale.ViewModel.CurrentTicket.IsClosingOut);

            // For the closing-out ticket, paying opens CashPage.
            Pay(sale);
            // Paid in cash: the ticket's net taken, Enter, then the new transaction on the print panel.
            var cash = AppStart.WaitFor(() => Host.Launcher.ShownPage() as CashPage);
            // The button labelled with the ticket's NetText enters the exact net.
            Press(cash, sale.ViewModel.CurrentTicket.NetText);
            Press(cash, AppResources.Enter);
            ((IButtonController)Tree(cash.FindByName<PrinterSettingView>("printSettingView")).OfType<Button>().Single()).SendClicked();
            // Polls the back office until the order's state is Paid.
            Assert.NotNull(AppStart.WaitFor(() => Is(Orders(backOffice).Single()["State"], TicketState.Paid) ? cash : null));
            // The sale screen returns with a ticket that is no longer closing out.
            Assert.NotNull(AppStart.WaitFor(() => Host.Launcher.ShownPage() is MaterialView && !sale.ViewModel.CurrentTicket.IsClosingOut ? sale : null));
            Assert.Contains(Events(backOffice, Orders(backOffice).Single()), e => Is(e["Event"], OrderEventType.ClosingOut));
            Settle();
        }

        /// <summary>
        /// Dragging the waiting order to a driver's column on the delivery board assigns it to that
        /// driver on the back office.
        /// </summary>
        [Fact]
        public void DeliveryBoardAssignsAWaitingOrderToADriver()
        {
            using var backOffice = new BackOffice();
            SaveOrder(SaleScreen(backOffice));
            var orders = Assert.IsType<OrdersManagementPage>(Journey.Menu((RootPage)Application.Current.MainPage, MenuType.Orders));
            Tap(orders.FindByName<View>("ManageDeliveryImage"));
            var delivery = AppStart.WaitFor(() => Host.Launcher.ShownPage() as DeliveryOrdersManagementPage);
            // The delivery page's view model is handed to AppStart together with its
            // RefreshDriverListTimer, before the driver list is used.
            AppStart.StopAtNextStart(delivery.BindingContext, "RefreshDriverListTimer");

            // The driver picked in the list, then the waiting order dragged to the driver's column.
            var drivers = Tree(delivery).OfType<CustomListView>().First();
            // Waits until the driver's list holds the driver with this GUID, then taps it.
            drivers.Tap(AppStart.WaitFor(() => ((System.Collections.IEnumerable)drivers.ItemsSource)?.Cast<DriverTabItemModel>().FirstOrDefault(d => d.Guid == new Guid("5d000000-0000-0000-0000-000000000001"))));
            var board = Tree(delivery).OfType<Syncfusion.SfKanban.XForms.SfKanban>().Single();
            // Column 0 holds the waiting orders; the test waits for the saved order to appear
            // there.
            var order = AppStart.WaitFor(() => board.Columns[0].Items.FirstOrDefault());
            // Column 1 is the picked driver's column.
            board.Move(order, board.Columns[1]);
            Assert.NotNull(AppStart.WaitFor(() => Is(Orders(backOffice).Single()["State"], TicketState.Assigned) ? delivery : null));
            // The driver GUID stored on the order is the one tapped in the list.
            Assert.Equal("5d000000-0000-0000-0000-000000000001", (string)Orders(backOffice).Single()["OrderInfo"]["DriverGUID"]);
            Assert.Contains(Events(backOffice, Orders(backOffice).Single()), e => Is(e["Event"], OrderEventType.AssignToDriver));
            Settle();
        }
    }
}

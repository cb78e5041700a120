using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using PosSmartDevices.Common;
using PosSmartDevices.Controls;
using PosSmartDevices.Data;
using PosSmartDevices.Enum;
using PosSmartDevices.Extenstions;
using PosSmartDevices.Models;
using PosSmartDevices.Models.Orders;
using PosSmartDevices.Models.PrintDesigns;
using PosSmartDevices.PageModels.OrdersViewModels;
using PosSmartDevices.Pages;
using PosSmartDevices.Pages.Orders;
using PosSmartDevices.Resources;
using PosSmartDevices.SqlLite;
using Rg.Plugins.Popup.Services;
using SQLite;
using Syncfusion.SfDataGrid.XForms;
using Xamarin.Forms;
using Xunit;

namespace PosSmartDevices.Tests
{
    /// <summary>
    /// Delivery trips: a driver's assigned orders sent out on a trip from the delivery board, and a
    /// trip in delivery closed out from the sale screen's ticket menu or the board's driver swipe,
    /// each from its entry point as the user reaches it, with the cashier's shift open.
    /// </summary>
    public class DeliveryTests
    {
        private const string Station = "11111111-0000-0000-0000-000000000001", Cashier = "e0000000-0000-0000-0000-000000000001";
        private const string Driver = "5d000000-0000-0000-0000-000000000001", Walker = "5d000000-0000-0000-0000-000000000002", Customer = "70000000-0000-0000-0000-000000000001", Tea = "c1000000-0000-0000-0000-000000000001";

        /// <summary>
        /// The tests' seed with the cashier's order permissions, a second driver who has no account
        /// to take the orders' value (Walker), and the station's driver summary design (the
        /// driver's name and the orders' count and value), in a file of its own.
        /// </summary>
        private static readonly Lazy<string> seed = new Lazy<string>(() =>
        {
            var root = JsonNode.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "seed.json"))).AsObject();
            void Add(string entity, string json) => root[entity].AsArray().Add(JsonNode.Parse(json));
            foreach (string permission in new[] { "AddDeliveryOrder", "PayDeliveryOrder", "ManageDeliveryOrder" })
                Add("EmployeePermission", $"{{ \"GUID\": \"{Guid.NewGuid()}\", \"EmployeeGUID\": \"{Cashier}\", \"Name\": \"{permission}\", \"HasPermission\": true }}");
            Add("Driver", $"{{ \"GUID\": \"{Walker}\", \"Number\": 2, \"Name\": \"Walker\", \"ExtraAccGUID\": \"a0000000-0000-0000-0000-000000000007\", \"MinusAccGUID\": \"a0000000-0000-0000-0000-000000000008\" }}");
            Add("PrintDesignsType", "{ \"Guid\": \"c5000000-0000-0000-0000-0000000000d1\", \"Number\": 2, \"Name\": \"Driver summary\", \"DesignType\": 3 }");
            string Item(int number, int key) => $"{{ \"GUID\": \"{Guid.NewGuid()}\", \"ParentGUID\": \"c5300000-0000-0000-0000-0000000000d1\", \"Type\": 1, \"Key\": {key}, \"Value\": \"\", \"Label\": \"\", \"DisplayOrder\": {number}, \"RowNumber\": {number - 1} }}";
            Add("RelatedPrintDesign", $"{{ \"GUID\": \"c5100000-0000-0000-0000-0000000000d1\", \"Number\": 2, \"StationGUID\": \"{Station}\", \"PrintDesignGUID\": \"c5200000-0000-0000-0000-0000000000d1\", " +
                "\"BillTypeGUID\": \"c5000000-0000-0000-0000-0000000000d1\", \"PrintDesigns\": [ { \"GUID\": \"c5200000-0000-0000-0000-0000000000d1\", \"Number\": 2, \"Name\": \"Driver summary\", \"Type\": 4, \"LanguageType\": 0, " +
                $"\"Sections\": [ {{ \"GUID\": \"c5300000-0000-0000-0000-0000000000d1\", \"ParentGUID\": \"c5200000-0000-0000-0000-0000000000d1\", \"Number\": 1, \"Type\": 8, \"RowsCount\": 3, \"Items\": [ {Item(1, 300)}, {Item(2, 401)}, {Item(3, 400)} ] }} ] }} ] }}");
            string path = Path.Combine(Path.GetTempPath(), "pos-tests", "delivery-seed-" + Guid.NewGuid().ToString("N") + ".json");
            File.WriteAllText(path, root.ToJsonString());
            return path;
        });

        /// <summary>Copies of the database just after a station's first sync from that seed.</summary>
        private static readonly Dictionary<Guid, string> synced = new Dictionary<Guid, string>();

        /// <summary>
        /// The cashier logged in on the station (the Online one unless given) synced from that seed
        /// (the first time through ConnectionSettings, later on the database it left), a shift
        /// open, and the station's main printer the network printer stand-in.
        /// </summary>
        private static RootPage LoggedIn(BackOffice backOffice, NetworkPrinter printer, Guid? station = null)
        {
            var guid = station ?? Journey.OnlineStation;
            var connection = SqlLiteDatabase.GetSqlLiteDataBase().Connection;
            LaunchPage launch;
            if (!synced.TryGetValue(guid, out string copy))
            {
                launch = Journey.Synced(backOffice, guid);
                connection.Backup(synced[guid] = Path.Combine(Path.GetTempPath(), "pos-tests", "delivery-synced-" + Guid.NewGuid().ToString("N") + ".db3"));
            }
            else
            {
                using (var saved = new SQLiteConnection(copy))
                    saved.Backup(connection.DatabasePath);
                connection.Update(new Properties { Key = Constants.Port, Value = backOffice.Port.ToString() });
                launch = Assert.IsType<LaunchPage>(AppStart.Start());
            }
            Journey.ShiftOpenOnBackOffice(backOffice, guid);
            var root = Journey.LoggedIn(launch);
            var repository = InMemoryDataRepository.GetInMemoryDataRepository();
            repository.AddPrinter(new DeviceConnectionInformation { Name = "Counter", IpAddress = "127.0.0.1", PortNumber = printer.Port.ToString(), SocketPrintingEnabled = true, IntefaceType = DeviceConnectionType.CONNECTION_ETHERNET }).Wait();
            var setting = repository.PrinterSettings.Single();
            setting.IsDefault = true;
            SqlLiteDataRepository.PrinterSettingService.UpdatePrintSettings(setting);
            repository.FetchAllPrinterSetting();
            return root;
        }

        /// <summary>
        /// A delivery order of 25 (10 teas, and 5 the fee), 5 of it paid down (its net 20), paid
        /// in cash, assigned to the driver, as the delivery board leaves it on the back office; its
        /// OrderInfo guid.
        /// </summary>
        private static Guid AssignedOrder(BackOffice backOffice, out Guid ticket, string driver = Driver)
        {
            Guid shift = InMemoryDataRepository.GetInMemoryDataRepository().CurrentShift.GUID, info = Guid.NewGuid();
            ticket = Guid.NewGuid();
            Assert.Equal("2", backOffice.Post("api/Tickets/Save", $"{{ \"Guid\": \"{ticket}\", \"ShiftGUID\": \"{shift}\", \"Type\": 0, \"State\": 6, \"OrderType\": 2, \"Net\": 20, " +
                $"\"TicketItems\": [ {{ \"Guid\": \"{Guid.NewGuid()}\", \"TicketGUID\": \"{ticket}\", \"MatGUID\": \"{Tea}\", \"Qty\": 10, \"Price\": 2, \"Value\": 20 }} ], " +
                $"\"CustomerGUID\": \"{Customer}\", \"OrderInfo\": {{ \"GUID\": \"{info}\", \"TicketGUID\": \"{ticket}\", \"StationGUID\": \"{InMemoryDataRepository.GetInMemoryDataRepository().CurrentPosCard.Guid}\", " +
                $"\"CustomerAddressGUID\": \"71000000-0000-0000-0000-000000000001\", \"DriverGUID\": \"{driver}\", \"Number\": 7, \"DeliveryFee\": 5, \"DownPayment\": 5, \"PayType\": 1 }} }}"));
            return info;
        }

        private static IEnumerable<Element> Tree(Element element) => new[] { element }.Concat(((IElementController)element).LogicalChildren.SelectMany(Tree));

        private static T Popup<T>() where T : class => AppStart.WaitFor(() => PopupNavigation.Instance.PopupStack.OfType<T>().LastOrDefault());

        private static void Press(Element page, string text) => ((IButtonController)Tree(page).OfType<Button>().First(b => b.Text == text && b.IsVisible)).SendClicked();

        private static JsonNode Order(BackOffice backOffice, Guid ticket) => JsonNode.Parse(backOffice.Post("api/Tickets/GetOrder?ticketGuid=" + ticket, "{}"));

        private static JsonArray Events(BackOffice backOffice, Guid info) => JsonNode.Parse(backOffice.Post("api/OrderEvent/GetOrderEvents/?OrderGuid=" + info, "{}")).AsArray();

        /// <summary>The order sent out on the driver's trip, as starting the delivery leaves it on the back office.</summary>
        private static Guid OrderInDelivery(BackOffice backOffice, out Guid ticket)
        {
            var info = AssignedOrder(backOffice, out ticket);
            Assert.Contains("\"Result\":1", backOffice.Post("api/OrderEvent/ChangeState", $"{{ \"ChangeStateType\": 3, \"DriverGuid\": \"{Driver}\", " +
                $"\"ShiftGuid\": \"{InMemoryDataRepository.GetInMemoryDataRepository().CurrentShift.GUID}\", \"UserGuid\": \"{Cashier}\" }}"));
            return info;
        }

        /// <summary>The external operations of the cashier's shift on the back office.</summary>
        private static JsonArray Operations(BackOffice backOffice) =>
            JsonNode.Parse(backOffice.Post("api/ExternalOperation/GetExternalOperations?shiftGuid=" + InMemoryDataRepository.GetInMemoryDataRepository().CurrentShift.GUID, "{}")).AsArray();

        /// <summary>
        /// The delivery board (the Orders page's manage delivery), the driver picked once the board
        /// shows his assigned order, and Start delivery pressed.
        /// </summary>
        private static DeliveryOrdersManagementPage StartDelivery(RootPage root, string driver)
        {
            var orders = Assert.IsType<OrdersManagementPage>(Journey.Menu(root, MenuType.Orders));
            var manage = orders.FindByName<View>("ManageDeliveryImage");
            manage.GestureRecognizers.OfType<TapGestureRecognizer>().First().SendTapped(manage);
            var delivery = AppStart.WaitFor(() => Host.Launcher.ShownPage() as DeliveryOrdersManagementPage);
            AppStart.StopAtNextStart(delivery.BindingContext, "RefreshDriverListTimer");
            var board = Tree(delivery).OfType<Syncfusion.SfKanban.XForms.SfKanban>().Single();
            AppStart.WaitFor(() => board.Columns.SelectMany(c => c.Items).FirstOrDefault());
            Drivers(delivery).Tap(((IEnumerable<DriverTabItemModel>)Drivers(delivery).ItemsSource).Single(d => d.Guid == new Guid(driver)));
            var start = Tree(delivery).OfType<Button>().Single(b => b.Text == AppResources.StartDelivery);
            Assert.NotNull(AppStart.WaitFor(() => start.IsEnabled ? start : null));
            ((IButtonController)start).SendClicked();
            return delivery;
        }

        private static CustomListView Drivers(DeliveryOrdersManagementPage delivery) => Tree(delivery).OfType<CustomListView>().First();

        [Fact]
        public void StartDeliveryTakesTheOrdersValueFromTheDriverAndPrintsTheTripSummary()
        {
            using var backOffice = new BackOffice(seed.Value);
            using var printer = new NetworkPrinter();
            var root = LoggedIn(backOffice, printer);
            var info = AssignedOrder(backOffice, out var ticket);

            var delivery = StartDelivery(root, Driver);

            // The driver takes the order's value, less what was paid down, before leaving.
            var collect = Popup<CollectOrdersValueFromDriverPage>();
            Assert.Equal(ticket, collect.ViewModel.Orders.Single().Guid);
            Assert.Equal(20.0.ToPrice(), collect.ViewModel.NetWithoutDownPaymentTotalText);
            Press(collect, AppResources.Done);
            Assert.NotNull(AppStart.WaitFor(() => (int)Order(backOffice, ticket)["State"] == (int)TicketState.InDelivery ? delivery : null));
            Assert.Equal(1, (int)Order(backOffice, ticket)["OrderInfo"]["TripNumber"]);
            Assert.Contains(Events(backOffice, info), e => (int)e["Event"] == (int)OrderEventType.StartDelivery);
            // The 20 the driver took is in the shift, from his account.
            var receipt = Assert.Single(Operations(backOffice), o => (int)o["Type"] == (int)ExternalOperationType.DriverPayment);
            Assert.Equal((20.0, false, info.ToString(), "a0000000-0000-0000-0000-000000000001"), ((double)receipt["Amount"], (bool)receipt["IsPayment"], (string)receipt["RelatedToGUID"], (string)receipt["CreditAccountGUID"]));

            // The trip's summary on the station's printer: raster rows with ink in them.
            byte[] job = printer.Jobs().Single();
            Assert.Contains(job.Places(0x1B, 0x2A, 33), at => job.Skip(at + 5).Take((job[at + 3] + 256 * job[at + 4]) * 3).Any(b => b != 0));
        }

        /// <summary>The ticket menu's delivery entry: the trips in delivery, listed.</summary>
        private static SfDataGrid Trips(MaterialView sale)
        {
            var more = (VisualElement)Tree(sale).Single(e => e.AutomationId == "FancyImage_MoreInfo");
            more.Effects.OfType<Effects.TouchEffect>().Single().OnTouchAction(more, new Effects.TouchTracking.TouchActionEventArgs(Effects.TouchTracking.TouchActionType.Released));
            var entry = AppStart.WaitFor(() => Popup<ExtraInfoPage>()?.FindByName<View>("DeliveryOrderTypeImage"));
            AppStart.WaitFor(() => entry.GestureRecognizers.OfType<TapGestureRecognizer>().FirstOrDefault()).SendTapped(entry);
            var grid = Popup<DriversInDeliveryPage>().FindByName<SfDataGrid>("dgDeliveryTripsCounts");
            Assert.NotNull(AppStart.WaitFor(() => grid.Rows.FirstOrDefault(r => r.RowData is DeliveryTripCount)));
            return grid;
        }

        /// <summary>The trip's row tapped: its closing out.</summary>
        private static DeliveryTripClosingOutOrdersPage TripClosing(SfDataGrid trips)
        {
            trips.Tap(trips.Rows.Single(r => r.RowData is DeliveryTripCount).RowIndex);
            return AppStart.WaitFor(() => Host.Launcher.ShownPage() as DeliveryTripClosingOutOrdersPage);
        }

        /// <summary>On a Mix station the sales are also kept on the device.</summary>
        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void TripInDeliveryIsClosedOutAsSalesAndTheDriverSettled(bool mix)
        {
            using var backOffice = new BackOffice(seed.Value);
            using var printer = new NetworkPrinter();
            LoggedIn(backOffice, printer, mix ? Journey.MixStation : Journey.OnlineStation);
            var sale = Assert.IsType<MaterialView>(Host.Launcher.ShownPage());
            var info = OrderInDelivery(backOffice, out var ticket);
            int number = sale.ViewModel.CurrentTicket.Number.Value;
            var closing = TripClosing(Trips(sale));
            var model = (DeliveryTripClosingOutOrdersPageViewModel)closing.BindingContext;
            // Loaded: the trip's order and its event, which each action sets.
            Assert.NotNull(AppStart.WaitFor(() => model.OrdersEvents?.Count == 1 ? model.Orders.SingleOrDefault() : null));

            // Every order delivered, then Done: each saved as a paid sale with the next sales number.
            Press(closing, AppResources.Delivered);
            Press(closing, AppResources.Done);
            Assert.NotNull(AppStart.WaitFor(() => (int)Order(backOffice, ticket)["State"] == (int)TicketState.Paid ? closing : null));
            Assert.Equal(number, (int)Order(backOffice, ticket)["Number"]);
            Assert.NotNull(AppStart.WaitFor(() => PopupNavigation.Instance.PopupStack.OfType<DriversInDeliveryPage>().FirstOrDefault()));
            Assert.Equal(number + 1, sale.ViewModel.CurrentTicket.Number);
            Assert.Equal(mix ? (int?)TicketState.Paid : null, SqlLiteDataRepository.TicketsService.GetTicketByTicketGuid(ticket)?.State);
            var events = Events(backOffice, info).Select(e => (OrderEventType)(int)e["Event"]).ToList();
            Assert.Equal(new[] { OrderEventType.GetDriverPayment, OrderEventType.StartDelivery, OrderEventType.Delivered, OrderEventType.SettlementDownPayment }, events.OrderBy(e => e));
            // The driver paid in the 20 he took for the order (25 less the 5 paid down), to the station's shift control account.
            var payment = Assert.Single(Operations(backOffice), o => (int)o["Type"] == (int)ExternalOperationType.DriverPayment);
            Assert.Equal((20.0, info.ToString(), "a0000000-0000-0000-0000-000000000001"), ((double)payment["Amount"], (string)payment["RelatedToGUID"], (string)payment["DebitAccountGUID"]));
        }

        [Fact]
        public void ADriverWithoutAnAccountLeavesAtOnceAndHisShortfallGoesToHisMinusAccount()
        {
            using var backOffice = new BackOffice(seed.Value);
            using var printer = new NetworkPrinter();
            var root = LoggedIn(backOffice, printer);
            AssignedOrder(backOffice, out var ticket, Walker);
            var delivery = StartDelivery(root, Walker);
            Assert.NotNull(AppStart.WaitFor(() => (int)Order(backOffice, ticket)["State"] == (int)TicketState.InDelivery ? delivery : null));
            Assert.Empty(Operations(backOffice).Where(o => (int)o["Type"] == (int)ExternalOperationType.DriverPayment));

            // A left swipe on the driver, en route, shows the trip settlement.
            var walker = AppStart.WaitFor(() => ((IEnumerable<DriverTabItemModel>)Drivers(delivery).ItemsSource).SingleOrDefault(d => d.Guid == new Guid(Walker) && d.IsEnRoute));
            Drivers(delivery).Swipe(walker, Syncfusion.ListView.XForms.SwipeDirection.Left, 100);
            var action = Tree(Drivers(delivery).SwipedView).OfType<BoxView>().Single();
            action.GestureRecognizers.OfType<TapGestureRecognizer>().Single().SendTapped(action);
            var closing = AppStart.WaitFor(() => Host.Launcher.ShownPage() as DeliveryTripClosingOutOrdersPage);
            var model = (DeliveryTripClosingOutOrdersPageViewModel)closing.BindingContext;
            // Loaded: the trip's order and its event, which each action sets.
            Assert.NotNull(AppStart.WaitFor(() => model.OrdersEvents?.Count == 1 ? model.Orders.SingleOrDefault() : null));

            // Delivered; the driver hands in 15 of the 20 he collected.
            Press(closing, AppResources.Delivered);
            Tree(closing).OfType<Entry>().Single().Text = "15";
            Assert.True(model.IsDifict);
            Press(closing, AppResources.Done);
            Assert.Same(delivery, AppStart.WaitFor(() => Host.Launcher.ShownPage() as DeliveryOrdersManagementPage));
            Assert.NotNull(AppStart.WaitFor(() => (int)Order(backOffice, ticket)["State"] == (int)TicketState.Paid ? delivery : null));
            var shortfall = AppStart.WaitFor(() => Operations(backOffice).SingleOrDefault(o => (int)o["Type"] == (int)ExternalOperationType.RemainingDriverPayment));
            Assert.Equal((5.0, true, "a0000000-0000-0000-0000-000000000008"), ((double)shortfall["Amount"], (bool)shortfall["IsPayment"], (string)shortfall["DebitAccountGUID"]));
        }

        [Fact]
        public void ATripClosingOpenedWithoutTheBackOfficeHasNoOrdersToDeliver()
        {
            var backOffice = new BackOffice(seed.Value);
            using var printer = new NetworkPrinter();
            LoggedIn(backOffice, printer);
            var sale = Assert.IsType<MaterialView>(Host.Launcher.ShownPage());
            OrderInDelivery(backOffice, out _);
            var trips = Trips(sale);
            backOffice.Dispose();
            var closing = TripClosing(trips);
            Press(closing, AppResources.Delivered);
            Assert.Null(((DeliveryTripClosingOutOrdersPageViewModel)closing.BindingContext).Orders);
        }

        [Fact]
        public void AnOrderTheBackOfficeRefusesStopsTheTripClosingOnItsPage()
        {
            using var backOffice = new BackOffice(seed.Value);
            using var printer = new NetworkPrinter();
            LoggedIn(backOffice, printer);
            var sale = Assert.IsType<MaterialView>(Host.Launcher.ShownPage());
            OrderInDelivery(backOffice, out var ticket);
            var closing = TripClosing(Trips(sale));
            var model = (DeliveryTripClosingOutOrdersPageViewModel)closing.BindingContext;
            Assert.NotNull(AppStart.WaitFor(() => model.OrdersEvents?.Count == 1 ? model.Orders.SingleOrDefault() : null));
            Press(closing, AppResources.Delivered);
            // The shift is closed at the back office meanwhile, which then refuses its tickets.
            backOffice.Post("api/POSShifts/CloseShift", $"{{ \"GUID\": \"{InMemoryDataRepository.GetInMemoryDataRepository().CurrentShift.GUID}\", \"IsForcedClose\": true, \"CurrencyItems\": [] }}");
            int shown = Acr.UserDialogs.UserDialogs.Shown.Count;
            Press(closing, AppResources.Done);
            Assert.NotNull(AppStart.WaitFor(() => Acr.UserDialogs.UserDialogs.Shown.Skip(shown).FirstOrDefault(d => d.Message == AppResources.OrderSaveFailedTxt)));
            Assert.Same(closing, Host.Launcher.ShownPage());
            Assert.Equal((int)TicketState.InDelivery, (int)Order(backOffice, ticket)["State"]);
        }
    }
}

/*
 * Tests that open reports and special offers through the app's menus and check their figures
 * against a BackOffice built from an extended seed file. The lazy seed writes that file once per
 * run, adding report permissions, the inventory option, a compound material and a buy-2-get-1
 * offer. Synced syncs a station through the full journey the first time and backs up the resulting
 * database; later calls restore that backup and repoint the stored port at the current BackOffice,
 * so each test starts from the same synced state. Sale posts tickets straight to the back office,
 * and AfterASaleInTheFormerShift builds a previous shift with sales, so the reports have a shift,
 * a month and best sellers to compare.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using PosSmartDevices.Common;
using PosSmartDevices.Controls;
using PosSmartDevices.Controls.CustomControls;
using PosSmartDevices.Controls.ExpandableContentView;
using PosSmartDevices.Controls.Reports;
using PosSmartDevices.Data;
using PosSmartDevices.Enum;
using PosSmartDevices.Extenstions;
using PosSmartDevices.Models;
using PosSmartDevices.PageModels.GridViewModels;
using PosSmartDevices.PageModels.OrdersViewModels;
using PosSmartDevices.PageModels.Reports;
using PosSmartDevices.PageModels.SpecialOfferViewModels;
using PosSmartDevices.Pages;
using PosSmartDevices.Pages.Orders;
using PosSmartDevices.Pages.ReportViews;
using PosSmartDevices.Pages.SpecialOffers;
using PosSmartDevices.Resources;
using PosSmartDevices.SqlLite;
using Rg.Plugins.Popup.Services;
using SQLite;
using Syncfusion.ListView.XForms;
using Syncfusion.SfDataGrid.XForms;
using Xamarin.Forms;
using Xunit;

namespace PosSmartDevices.Tests
{
    public class ReportTests
    {
        /// <summary>
        /// Fixed identifiers that the added seed rows and the posted tickets refer to; the asserted
        /// names Tea and Cake come from the seed's records for Tea and Cake.
        /// </summary>
        private static readonly Guid Tea = new Guid("c1000000-0000-0000-0000-000000000001");
        private static readonly Guid Cake = new Guid("c1000000-0000-0000-0000-000000000003");
        private const string ClosedShift = "c7000000-0000-0000-0000-000000000001";
        private const string Station = "11111111-0000-0000-0000-000000000001", Cashier = "e0000000-0000-0000-0000-000000000001";
        private const string Driver = "5d000000-0000-0000-0000-000000000001";
        private const string Offer = "c6000000-0000-0000-0000-0000000000f1", TeaBox = "c1000000-0000-0000-0000-0000000000f1", GreenTeaBox = "c1000000-0000-0000-0000-0000000000f2";

        /// <summary>
        /// The tests' seed with the cashier's report permissions, the station's inventory report,
        /// and a buy-2-get-1 offer (5 uses) on tea and on a compound material (a tea box in colours), in a
        /// file of its own; its station is synced apart (Synced below), so other tests' stations
        /// stay as the shared seed makes them.
        /// </summary>
        private static readonly Lazy<string> seed = new Lazy<string>(() =>
        {
            // The shared seed is read from the test output directory; each top-level key holds an
            // array of records of one entity.
            var root = JsonNode.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "seed.json"))).AsObject();
            // Appends to an entity's existing array; a key missing from seed.json makes
            // root[entity] null and AsArray throws.
            void Add(string entity, string json) => root[entity].AsArray().Add(JsonNode.Parse(json));
            // These grants for the cashier make both reports appear and open here, whereas the
            // shared seed's cashier lacks them, as the last test relies on.
            foreach (string permission in new[] { "ViewSalesAnalysisReport", "ViewInventoryMaterials", "ManageDeliveryOrder", "ShowDriverOrdersReport" })
                Add("EmployeePermission", $"{{ \"GUID\": \"{Guid.NewGuid()}\", \"EmployeeGUID\": \"{Cashier}\", \"Name\": \"{permission}\", \"HasPermission\": true }}");
            // The option, set to 1 for this station, is what adds the inventory report to the
            // reports list; it is absent from the shared seed.
            Add("Options", $"{{ \"GUID\": \"{Guid.NewGuid()}\", \"StationGUID\": \"{Station}\", \"Name\": \"POSSD_Station_Inventory_Materials\", \"Value\": \"1\" }}");
            // The tea box has segments; the green tea box is its child through Parent.
            Add("Material", $"{{ \"GUID\": \"{TeaBox}\", \"Code\": \"f1\", \"Name\": \"Tea box\", \"DefUnit\": 1, \"GroupGUID\": \"c0000000-0000-0000-0000-000000000001\", \"EndUser\": 9, \"HasSegments\": true }}");
            Add("Material", $"{{ \"GUID\": \"{GreenTeaBox}\", \"Code\": \"f2\", \"Name\": \"Green tea box\", \"DefUnit\": 1, \"GroupGUID\": \"c0000000-0000-0000-0000-000000000001\", \"EndUser\": 9, \"Parent\": \"{TeaBox}\" }}");
            // The segment Colour with its element Green is linked to the tea box by
            // MaterialSegment and to the green box by MaterialElement, which yields the compound
            // grid of Colour and Green that the browsing test expects.
            Add("Segment", "{ \"Id\": \"c9000000-0000-0000-0000-0000000000f1\", \"Name\": \"Colour\", \"Number\": 1 }");
            Add("SegmentElement", "{ \"Id\": \"c9100000-0000-0000-0000-0000000000f1\", \"SegmentId\": \"c9000000-0000-0000-0000-0000000000f1\", \"Name\": \"Green\", \"Number\": 1 }");
            Add("MaterialSegment", $"{{ \"Id\": \"c9200000-0000-0000-0000-0000000000f1\", \"MaterialId\": \"{TeaBox}\", \"SegmentId\": \"c9000000-0000-0000-0000-0000000000f1\", \"Number\": 1 }}");
            Add("MaterialElement", $"{{ \"Id\": \"c9300000-0000-0000-0000-0000000000f1\", \"MaterialId\": \"{GreenTeaBox}\", \"ElementId\": \"c9100000-0000-0000-0000-0000000000f1\", \"Order\": 1 }}");
            // The seed's offer, with the dates every offer carries (its date range stays off).
            foreach (string date in new[] { "StartDate", "EndDate" })
                root["SpecialOffer"][0][date] = "2020-01-01T00:00:00";
            // Builds one offer group; the tea group has an empty parent, while the green tea box
            // group carries the tea box as its parent and a different group type.
            string Group(string item, int type, string parent) => $"{{ \"GUID\": \"{Guid.NewGuid()}\", \"SpecialOfferGUID\": \"{Offer}\", \"ItemGUID\": \"{item}\", \"ParentItemGUID\": \"{parent}\", " +
                $"\"IsOfferGroup\": true, \"SpecialOfferGrpType\": {type}, \"UnitType\": 4, \"PriceType\": 252, \"Qty\": 1, \"RelatedMaterials\": [], \"RelatedGroups\": [] }}";
            // Numbered 2 and named Tea 2+1, so it lists after the seed's Offer. OfferQty 2 with
            // GrantQty 1 makes it buy two and get one, and IsNotifyWhenclosetoOffer is what lets a
            // single tea show it as close to applying.
            Add("SpecialOffer", $"{{ \"GUID\": \"{Offer}\", \"StationGUID\": \"{Station}\", \"Number\": 2, \"Name\": \"Tea 2+1\", \"Type\": 2, \"State\": 0, \"MaxQty\": 100, \"ExpireQty\": 5, " +
                "\"OfferQty\": 2, \"GrantQty\": 1, \"IsNotifyWhenclosetoOffer\": true, \"IsDateRange\": true, \"StartDate\": \"2020-01-01T00:00:00\", \"EndDate\": \"2099-12-31T00:00:00\", \"Saturday\": true, \"Sunday\": true, \"Monday\": true, \"Tuesday\": true, \"Wednesday\": true, \"Thursday\": true, \"Friday\": true, " +
                $"\"SpecialOfferGroups\": [ {Group(Tea.ToString(), 2, Guid.Empty.ToString())}, {Group(GreenTeaBox, 3, TeaBox)} ], \"SpecialOfferMaterialConditions\": [], \"SpecialOfferSlides\": [] }}");
            // A fresh file name under the temp folder; the Lazy makes it built once and shared by
            // every test in the class.
            string path = Path.Combine(Path.GetTempPath(), "pos-tests", "reports-seed-" + Guid.NewGuid().ToString("N") + ".json");
            File.WriteAllText(path, root.ToJsonString());
            return path;
        });

        /// <summary>A copy of the database just after the first sync from that seed.</summary>
        private static string synced;

        /// <summary>
        /// The Online station synced from that seed: LaunchPage shown. The first time through
        /// ConnectionSettings, later on the database it left, as Journey.SyncedStation does.
        /// </summary>
        private static LaunchPage Synced(BackOffice backOffice)
        {
            var connection = SqlLiteDatabase.GetSqlLiteDataBase().Connection;
            // The first call syncs through ConnectionSettings and saves a copy of the database;
            // the assignment inside the argument also sets synced, so later calls take the restore
            // path.
            if (synced == null)
            {
                var page = Journey.Synced(backOffice, Journey.OnlineStation);
                connection.Backup(synced = Path.Combine(Path.GetTempPath(), "pos-tests", "reports-synced-" + Guid.NewGuid().ToString("N") + ".db3"));
                return page;
            }
            // The saved copy is written over the live database file, which returns it to its state
            // just after the first sync without syncing again.
            using (var saved = new SQLiteConnection(synced))
                saved.Backup(connection.DatabasePath);
            // The copy holds the port of the first test's BackOffice, and each test creates its
            // own, so the stored port is overwritten before starting.
            connection.Update(new Properties { Key = Constants.Port, Value = backOffice.Port.ToString() });
            // Starting on the restored database must land on LaunchPage, as after a sync.
            return Assert.IsType<LaunchPage>(AppStart.Start());
        }

        /// <summary>The cashier logged in on the Online station synced from that seed, a shift open, MaterialView shown.</summary>
        private static RootPage LoggedIn(BackOffice backOffice)
        {
            var launch = Synced(backOffice);
            // The shift is opened on the back office before login, so the login finds it open.
            Journey.ShiftOpenOnBackOffice(backOffice);
            return Journey.LoggedIn(launch);
        }

        /// <summary>A paid sale of a shift, as the app posts it to the back office: (material, qty, value) rows.</summary>
        private static void Sale(BackOffice backOffice, object shift, params (Guid mat, double qty, double value)[] items)
        {
            var ticket = Guid.NewGuid();
            // One row per (material, qty, value) tuple, all tied to the same new ticket.
            string rows = string.Join(",", items.Select(i => $"{{ \"Guid\": \"{Guid.NewGuid()}\", \"TicketGUID\": \"{ticket}\", \"MatGUID\": \"{i.mat}\", \"Qty\": {i.qty}, \"Value\": {i.value} }}"));
            // The back office must reply with exactly 2. OpenDate is set a minute back and
            // formatted without a zone.
            Assert.Equal("2", backOffice.Post("api/Tickets/Save", $"{{ \"Guid\": \"{ticket}\", \"ShiftGUID\": \"{shift}\", \"Type\": 0, \"State\": 0, " +
                $"\"OpenDate\": \"{DateTime.Now.AddMinutes(-1):yyyy-MM-ddTHH:mm:ss}\", \"TicketItems\": [ {rows} ] }}"));
        }

        /// <summary>The cashier logged in on the Online station with a shift open, after a sale in the station's former shift.</summary>
        private static RootPage AfterASaleInTheFormerShift(BackOffice backOffice)
        {
            var launch = Synced(backOffice);
            // The closed shift is reopened, given a sale of 2 teas for 4, and force-closed, so the
            // current shift has a former one to compare with: value 4, quantity 2.
            backOffice.Post("api/POSShifts/UnCloseShift?shiftGuid=" + ClosedShift, "{}");
            Sale(backOffice, ClosedShift, (Tea, 2, 4));
            backOffice.Post("api/POSShifts/CloseShift", $"{{ \"GUID\": \"{ClosedShift}\", \"IsForcedClose\": true, \"CurrencyItems\": [] }}");
            Journey.ShiftOpenOnBackOffice(backOffice);
            return Journey.LoggedIn(launch);
        }

        private static IEnumerable<Element> Tree(Element element) => new[] { element }.Concat(((IElementController)element).LogicalChildren.SelectMany(Tree));

        /// <summary>Taps a report in ReportsPage's list, as the user does, and returns the page then shown.</summary>
        private static Page Tap(ReportsPage page, ReportMenuItem report)
        {
            // The page must contain exactly one ListView; the row is tapped at section 0 by its
            // index in ReportsList.
            var list = Tree(page).OfType<ListView>().Single();
            var item = page.ViewModel.ReportsList.Single(r => r.MenuItem == report);
            list.NotifyRowTapped(0, page.ViewModel.ReportsList.IndexOf(item), null);
            // The lambda yields null while ReportsPage is still shown, so a tap that opens nothing
            // leads to null, which the last test asserts.
            return AppStart.WaitFor(() => Host.Launcher.ShownPage() is ReportsPage ? null : Host.Launcher.ShownPage(), 5);
        }

        [Fact]
        public void SalesAnalysisShowsTheShiftAndMonthFiguresTheBackOfficeComputes()
        {
            using var backOffice = new BackOffice(seed.Value);
            var root = AfterASaleInTheFormerShift(backOffice);
            // The current shift sells 3 teas for 6 and a cake for 5: value 11, quantity 4.
            Sale(backOffice, InMemoryDataRepository.GetInMemoryDataRepository().CurrentShift.GUID, (Tea, 3, 6), (Cake, 1, 5));
            var reports = Assert.IsType<ReportsPage>(Journey.Menu(root, MenuType.Reports));
            // With the seed's grants and option, both reports are listed in this order.
            Assert.Equal(new[] { ReportMenuItem.SalesAnalysis, ReportMenuItem.MaterialsInventory }, reports.ViewModel.ReportsList.Select(r => r.MenuItem));

            var page = Assert.IsType<SalesAnalysisReportPage>(Tap(reports, ReportMenuItem.SalesAnalysis));
            var model = page.ViewModel;
            // Loaded: the last figure the page model reads.
            Assert.NotNull(AppStart.WaitFor(() => model.MaxProfitPercentLocale));
            // The shift against the former one (11 against 4: +175%), the month so far (15, none the month before).
            Assert.Equal("Local " + 11.0.ToPrice(), model.CurrentShiftSalesValue);
            Assert.Equal(string.Format(AppResources.SalesAnalysisRptCurrentShiftSalesValueVarianceDescription, 175.0.ToPrice(), 4.0.ToPrice()), model.PreviousShiftSalesValue);
            // Green, as the shift is up on the former one.
            Assert.Equal(Color.Green, model.CurrentShiftSalesColor);
            // Quantity 4 against 2: (4 - 2) / 2 = +100%.
            Assert.Equal(string.Format(AppResources.SalesAnalysisRptCurrentShiftSalesValueVarianceDescription, 100.0.ToPrice(), 2.0.ToPrice()), model.PreviousShiftSalesQty);
            // The month adds both shifts: 4 + 11 = 15 in value and 2 + 4 = 6 in quantity.
            Assert.Equal(("Local " + 15.0.ToPrice(), 6.0.ToQty()), (model.CurrentMonthSalesValue, model.CurrentMonthSalesQty));
            var tile = Tree(page).OfType<AnalysisCompare>().First();
            // The first comparison tile shows the same strings as the model.
            Assert.Equal((model.CurrentShiftSalesValue, model.PreviousShiftSalesValue), (tile.FindByName<Label>("lblCurrentValue").Text, tile.FindByName<Label>("lblPreviousValue").Text));
            // Best sellers by quantity and by value; profit over cost (average price) in the chart and its grid.
            Assert.Equal(new[] { ("Tea", 5.0.ToQty()), ("Cake", 1.0.ToQty()) }, model.TopProductSaleByQtyList.Select(t => (t.MatNameLocale, t.TopSaleText)));
            Assert.Equal(new[] { ("Tea", 10.0.ToPrice()), ("Cake", 5.0.ToPrice()) }, model.TopProductSaleByValueList.Select(t => (t.MatNameLocale, t.TopSaleText)));
            Assert.Equal(new[] { ("Tea", 5.0), ("Cake", 2.5) }, model.BestProfitMaterials.Select(m => (m.LocalizedName, m.Profit)));
            // The chart's only series is bound to the very same list instance.
            Assert.Same(model.BestProfitMaterials, Tree(page).OfType<CustomSfChart>().Single().Series.Single().ItemsSource);
            // The highest profit in the list, Tea's 5.
            Assert.Equal(5.0.ToPrice(), model.MaxProfitLocale);
        }

        [Fact]
        public void MaterialsInventoryShowsTheStationStoresStockLessWhatWasSold()
        {
            using var backOffice = new BackOffice(seed.Value);
            var root = LoggedIn(backOffice);
            // Three teas sold in the current shift.
            Sale(backOffice, InMemoryDataRepository.GetInMemoryDataRepository().CurrentShift.GUID, (Tea, 3, 6));
            var reports = Assert.IsType<ReportsPage>(Journey.Menu(root, MenuType.Reports));

            var page = Assert.IsType<MaterialsInventoryReport>(Tap(reports, ReportMenuItem.MaterialsInventory));
            var model = (MaterialsInventoryViewModel)page.BindingContext;
            // Waits until the model enables its filter, taken as the sign that loading is done.
            Assert.NotNull(AppStart.WaitFor(() => model.FilterIsEnabled ? model : null));
            // The seed's 50 cups of tea in the station's store, less the 3 sold.
            var row = Assert.Single(model.DynamicCollection).Values;
            // Assert.Single also requires the station to have exactly one store.
            Assert.Equal(("Tea", 47.0.ToQty(), "Store"), (row["MatNameLocale"], row["DefQty"], Assert.Single(model.Stores).StoreNameLocale));
            var grid = page.FindByName<SfDataGrid>("MaterialsInventoryDataGrid");
            Assert.Contains(grid.Columns, c => c.MappingName.Contains("DefQty"));
            Assert.NotNull(grid.ItemsSource);
            // Refresh opens the report anew; Close returns to the reports.
            ((IButtonController)Tree(page).OfType<Button>().Single(b => b.Text == AppResources.Refresh)).SendClicked();
            // Waits for a different report instance; the modal stack holding only it shows that
            // Refresh replaced the report rather than stacking a second one.
            var again = AppStart.WaitFor(() => Host.Launcher.ShownPage() is MaterialsInventoryReport shown && shown != page ? shown : null, 5);
            Assert.Single(Assert.IsType<MaterialsInventoryReport>(again).Navigation.ModalStack);
            ((IButtonController)Tree(again).OfType<Button>().Single(b => b.Text == AppResources.Close)).SendClicked();
            // Close must bring ReportsPage back within the wait.
            Assert.NotNull(AppStart.WaitFor(() => Host.Launcher.ShownPage() as ReportsPage, 5));
        }

        [Fact]
        public void SpecialOffersPageBrowsesTheOffersTheirMaterialsAndCompounds()
        {
            using var backOffice = new BackOffice(seed.Value);
            var page = Assert.IsType<SpecialOffersPage>(Journey.Menu(LoggedIn(backOffice), MenuType.SpecialOffers));
            var offers = page.FindByName<ExpandableContentView>("Main").DataSource;
            // The seed's own offer comes first, then the one added here.
            Assert.Equal(new[] { "Offer", "Tea 2+1" }, offers.Select(o => o.Name));

            // The offer's materials: tea, and the tea box whose green one is in the offer.
            var details = offers[1].ContentItems;
            var label = details.FindByName<Label>("purchaseMaterialLabel");
            Assert.Equal(AppResources.DiscountAndOfferMaterials, label.Text);
            // Tapping the label opens the offer's materials popup.
            label.GestureRecognizers.OfType<TapGestureRecognizer>().Single().SendTapped(label);
            var materials = AppStart.WaitFor(() => PopupNavigation.Instance.PopupStack.OfType<SpecialOffersMaterialsPage>().LastOrDefault());
            var list = Tree(materials).OfType<SfListView>().Single();
            var cells = Assert.IsType<List<CellViewModel>>(AppStart.WaitFor(() => list.ItemsSource));
            // Sorted, so the check ignores the list's order.
            Assert.Equal(new[] { "Tea", "Tea box" }, cells.Select(c => c.Name).OrderBy(n => n));

            // Tapping the compound parent opens its compound popup.
            list.Tap(cells.Single(c => c.Name == "Tea box"));
            var compound = AppStart.WaitFor(() => PopupNavigation.Instance.PopupStack.OfType<MaterialCompoundPage>().LastOrDefault());
            var model = (MaterialCompoundPageViewModel)compound.BindingContext;
            // The grid's rows are the segment names, then the element names.
            Assert.Equal(new[] { new List<string> { "Colour" }, new List<string> { "Green" } }, model.CompundMatGrid);
            // The popup stack is shared by every test, so it is emptied before the next test.
            PopupNavigation.Instance.PopAllAsync().Wait();
        }

        [Fact]
        public void OffersCloseToApplyingShowWhenTheSaleIsPaid()
        {
            using var backOffice = new BackOffice(seed.Value);
            LoggedIn(backOffice);
            var view = Assert.IsType<MaterialView>(Host.Launcher.ShownPage());
            // The new ticket ready (numbered by the back office); one tea of the buy-2-get-1 offer;
            // then what Pay runs: the ticket's offers, and, once the payment page is up (the sale's
            // part, tested with the sale), the offers close to applying.
            var ticket = view.ViewModel.CurrentTicket;
            // Items are added only once the new ticket has its number and customer discount.
            Assert.NotNull(AppStart.WaitFor(() => ticket.Number > 0 && ticket.CustomerDiscount != null ? ticket : null));
            // One tea is one short of the offer's two, so the offer is close to applying rather
            // than applied.
            view.ViewModel.AddItem(Tea);
            view.ViewModel.HandleTicketSpecialOffers().Wait();
            view.ViewModel.ShowSpecialOfferPageCloseToApplied().Wait();
            var popup = AppStart.WaitFor(() => PopupNavigation.Instance.PopupStack.OfType<SpecialOffersCloseToApplyPage>().LastOrDefault());
            // Only the tea offer is listed; the seed's Offer is not.
            Assert.Equal(new[] { "Tea 2+1" }, popup.FindByName<ExpandableContentView>("Main").DataSource.Select(o => o.Name));
            PopupNavigation.Instance.PopAllAsync().Wait();
        }

        [Fact]
        public void DriverOrdersReportShowsTheDriversOrdersOfTheDayFromDeliveryManagement()
        {
            using var backOffice = new BackOffice(seed.Value);
            var root = LoggedIn(backOffice);
            // A delivery order of 25 (10 teas, and 5 the fee), assigned to the driver, who then starts the trip.
            Guid shift = InMemoryDataRepository.GetInMemoryDataRepository().CurrentShift.GUID, ticket = Guid.NewGuid();
            // Net 25 is the items' 20 plus the 5 fee; OrderInfo carries the order number 7 and
            // assigns the driver.
            Assert.Equal("2", backOffice.Post("api/Tickets/Save", $"{{ \"Guid\": \"{ticket}\", \"ShiftGUID\": \"{shift}\", \"Type\": 4, \"State\": 6, \"OrderType\": 2, \"Net\": 25, " +
                $"\"TicketItems\": [ {{ \"Guid\": \"{Guid.NewGuid()}\", \"TicketGUID\": \"{ticket}\", \"MatGUID\": \"{Tea}\", \"Qty\": 10, \"Value\": 20 }} ], " +
                $"\"CustomerGUID\": \"70000000-0000-0000-0000-000000000001\", \"OrderInfo\": {{ \"GUID\": \"{Guid.NewGuid()}\", \"TicketGUID\": \"{ticket}\", \"StationGUID\": \"{Station}\", " +
                $"\"CustomerAddressGUID\": \"71000000-0000-0000-0000-000000000001\", \"DriverGUID\": \"{Driver}\", \"Number\": 7, \"DeliveryFee\": 5 }} }}"));
            // The reply must carry Result 1 for the driver's state change; the report counts it as
            // one trip.
            Assert.Contains("\"Result\":1", backOffice.Post("api/OrderEvent/ChangeState", $"{{ \"ChangeStateType\": 3, \"DriverGuid\": \"{Driver}\", \"ShiftGuid\": \"{shift}\", \"UserGuid\": \"{Cashier}\" }}"));

            // Delivery management, pushed as the Orders page's Manage Delivery tap pushes it.
            Assert.IsType<OrdersManagementPage>(Journey.Menu(root, MenuType.Orders));
            var delivery = new DeliveryOrdersManagementPage(() => { });
            AppStart.StopAtNextStart(delivery.BindingContext, "RefreshDriverListTimer");
            // Pushed modally on the app's navigator, as the Orders page pushes it.
            App.Navigator.Navigation.PushModalAsync(delivery).Wait();
            // A right swipe on the driver shows the report action.
            var list = Tree(delivery).OfType<CustomListView>().Single(l => l.ItemsSource is IEnumerable<DriverTabItemModel>);
            // Waits until the driver appears in the list's items.
            var driver = AppStart.WaitFor(() => ((IEnumerable<DriverTabItemModel>)list.ItemsSource).FirstOrDefault(d => d.Guid == new Guid(Driver)));
            list.Swipe(driver, Syncfusion.ListView.XForms.SwipeDirection.Right, 100);
            var action = Tree(list.SwipedView).OfType<BoxView>().Single();
            // The swiped row must show exactly one BoxView action, which is tapped.
            action.GestureRecognizers.OfType<TapGestureRecognizer>().Single().SendTapped(action);

            var report = AppStart.WaitFor(() => Host.Launcher.ShownPage() as DriverOrdersReport);
            var model = (DriverOrdersReportViewModel)report.BindingContext;
            var order = AppStart.WaitFor(() => model.Orders.SingleOrDefault());
            // One order: number 7, value 20, fee 5, total 25.
            Assert.Equal((7, "Customer", 20.0, 5.0, 25.0), (order.OrderNumber, order.CustomerName, order.OrderValue, order.OrderDeliveryFeeValue, order.TotalOrderValue));
            // One trip from the state change, one order, fees 5 and total 25, all as display text.
            Assert.Equal((1.ToString(), 1.ToString(), 5.0.ToPrice(), 25.0.ToPrice()), (model.NumberOfTripsText, model.NumberOfOrdersText, model.TotalDeliveryFeesText, model.TotalOrdersValueText));
            // Close brings delivery management back.
            ((IButtonController)Tree(report).OfType<Button>().Single(b => b.Text == AppResources.Close)).SendClicked();
            // The very same delivery page instance is shown again.
            Assert.Same(delivery, AppStart.WaitFor(() => Host.Launcher.ShownPage() as DeliveryOrdersManagementPage, 5));
        }

        [Fact]
        public void AReportTheCashierMayNotSeeSaysSoAndOpensNothing()
        {
            // The shared seed: the station shows sales analysis, but the cashier lacks its
            // permission; the station doesn't show the inventory.
            using var backOffice = new BackOffice();
            var reports = Assert.IsType<ReportsPage>(Journey.Menu(Journey.LoggedIn(backOffice), MenuType.Reports));
            var item = Assert.Single(reports.ViewModel.ReportsList);
            // Listed but disabled, with the no-access text as its preview.
            Assert.Equal((ReportMenuItem.SalesAnalysis, false, AppResources.YouDoNotHaveAccessReport), (item.MenuItem, item.IsEnabled, item.PreviewAccess));
            // Tapping it leaves ReportsPage shown, so Tap returns null.
            Assert.Null(Tap(reports, ReportMenuItem.SalesAnalysis));
        }
    }
}

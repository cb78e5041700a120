/*
 * Drives the app's sale screen through its real views and popups to check how a ticket is built:
 * units, the ticket menu, serial numbers, salesman, offers, compound items, up-sale and
 * cross-sale. The lazy seed writes one extended copy of seed.json per test run, and each test
 * starts a back office on it. SaleScreen then wipes the app and logs the cashier in with the shift
 * open. The first SaleScreen call syncs for real and backs the database up into the static synced
 * path; later calls restore that copy instead of syncing again. Small helpers find controls in the
 * logical tree, raise their taps, clicks and completions, wait for popups, and read the ticket's
 * lines as tuples.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using PosSmartDevices.Common;
using PosSmartDevices.Controls;
using PosSmartDevices.Controls.CustomControls.CustomRadioButton;
using PosSmartDevices.Controls.CustomControls.ExtendEntry;
using PosSmartDevices.Data;
using PosSmartDevices.Effects;
using PosSmartDevices.Effects.TouchTracking;
using PosSmartDevices.Enum;
using PosSmartDevices.Extenstions;
using PosSmartDevices.Models;
using PosSmartDevices.PageModels.GridViewModels;
using PosSmartDevices.Pages;
using PosSmartDevices.SqlLite;
using Rg.Plugins.Popup.Services;
using SQLite;
using Xamarin.Forms;
using Xunit;

namespace PosSmartDevices.Tests
{
    /// <summary>
    /// Building a ticket on the sale screen beyond a plain tile: units, the ticket menu, serial
    /// numbers, salesman, offers, compound items, up-sale and cross-sale.
    /// </summary>
    public class TicketBuildTests
    {
        /// <summary>
        /// Group every material added below is placed in; kept as a string because it only ever
        /// goes into JSON text.
        /// </summary>
        private const string Drinks = "c0000000-0000-0000-0000-000000000001";
        /// <summary>
        /// Fixed GUIDs let the tests find seeded records and assert on them. Coffee and Salesman
        /// are not added below, so the coffee offer and the salesman checks rely on seed.json
        /// already holding those records.
        /// </summary>
        private static readonly Guid Water = new Guid("c1000000-0000-0000-0000-0000000000b1");
        private static readonly Guid Phone = new Guid("c1000000-0000-0000-0000-0000000000b2");
        private static readonly Guid Sandwich = new Guid("c1000000-0000-0000-0000-0000000000b3");
        private static readonly Guid Juice = new Guid("c1000000-0000-0000-0000-0000000000b4");
        private static readonly Guid LargeJuice = new Guid("c1000000-0000-0000-0000-0000000000b5");
        private static readonly Guid TeaBox = new Guid("c1000000-0000-0000-0000-0000000000b6");
        private static readonly Guid Coffee = new Guid("c1000000-0000-0000-0000-000000000002");
        private static readonly Guid Salesman = new Guid("60000000-0000-0000-0000-000000000001");

        /// <summary>
        /// The tests' seed with what these jobs need, in a file of its own: the cashier may change
        /// units and buy, the supervisor change units and give a manual price; water sold by the
        /// bottle (1) or by the pack of six (5, its own barcode); phones (100) sold by serial number, which the station checks with
        /// the back office; a salesman on every sale; water offered with a sandwich (4), a large
        /// juice (3) instead of a small one (2); a tea box in colours, green (10) or black (12),
        /// and a gift box with no colours yet; half off coffee, and 10% off a ticket of 10 or
        /// more (half off large juice ended today); purchases (not their returns) at the station.
        /// </summary>
        private static readonly Lazy<string> seed = new Lazy<string>(() =>
        {
            // Each top-level property of the seed is expected to name an entity whose value is an
            // array of records.
            var root = JsonNode.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "seed.json"))).AsObject();
            // Appends one parsed record to the named entity's array; an entity the seed lacks
            // makes root[entity] null and throws, rather than being created.
            void Add(string entity, string json) => root[entity].AsArray().Add(JsonNode.Parse(json));
            string supervisor = "e0000000-0000-0000-0000-000000000002";
            // Four grants: the cashier may change units and buy, the supervisor may change units
            // and give a manual price. The cashier lacking ChangeManualPrice is why the
            // manual-price test needs the supervisor's PIN. SaleScreen can remove one cashier
            // grant again through its withheld argument.
            foreach (var (employee, permission) in new[] { (Journey.Cashier.ToString(), "ChagneUnit"), (Journey.Cashier.ToString(), "Purchase"), (supervisor, "ChagneUnit"), (supervisor, "ChangeManualPrice") })
                Add("EmployeePermission", $"{{ \"GUID\": \"{Guid.NewGuid()}\", \"EmployeeGUID\": \"{employee}\", \"Name\": \"{permission}\", \"HasPermission\": true }}");
            // Unit 1 is the bottle at 1, unit 2 the pack of 6 at 5; the unit tests expect exactly
            // these prices on Unit1 and Unit2 lines.
            Add("Material", $"{{ \"GUID\": \"{Water}\", \"Code\": \"b1\", \"Name\": \"Water\", \"LatinName\": \"Water\", \"GroupGUID\": \"{Drinks}\", \"DefUnit\": 1, \"SNFlag\": false, " +
                "\"Unity\": \"Bottle\", \"Whole\": 1, \"Retail\": 1, \"EndUser\": 1, \"Unit2\": \"Pack\", \"Unit2Fact\": 6, \"Whole2\": 5, \"Retail2\": 5, \"EndUser2\": 5 }");
            // Scanning this barcode in the units test puts a Unit2 (pack) line on the ticket.
            Add("MatExBarcode", $"{{ \"Guid\": \"{Guid.NewGuid()}\", \"MatGuid\": \"{Water}\", \"MatUnit\": 1, \"Barcode\": \"3000000000002\", \"IsDefault\": 0 }}");
            // SNFlag true makes every phone ask for serial numbers; at 100 each, two phones give a
            // net of 200.
            Add("Material", $"{{ \"GUID\": \"{Phone}\", \"Code\": \"b2\", \"Name\": \"Phone\", \"LatinName\": \"Phone\", \"GroupGUID\": \"{Drinks}\", \"DefUnit\": 1, \"SNFlag\": true, " +
                "\"Unity\": \"Piece\", \"Whole\": 100, \"Retail\": 100, \"EndUser\": 100 }");
            // Builds a one-unit material whose three price levels all equal price. The more text
            // is pasted raw after EndUser, so it must start with a comma.
            string Plain(Guid guid, string name, double price, string more = "") => $"{{ \"GUID\": \"{guid}\", \"Code\": \"{name}\", \"Name\": \"{name}\", \"LatinName\": \"{name}\", \"GroupGUID\": \"{Drinks}\", " +
                $"\"DefUnit\": 1, \"SNFlag\": false, \"Unity\": \"Piece\", \"Whole\": {price}, \"Retail\": {price}, \"EndUser\": {price}{more} }}";
            // The question text is what the cross-sale popup shows as its title.
            Add("Material", Plain(Sandwich, "Sandwich", 4, ", \"HasCrossSaleMaterials\": true, \"CrossSaleLatinQuestion\": \"A drink with it?\""));
            // Sold at 2, this is the item the up-sale popup replaces with the large juice.
            Add("Material", Plain(Juice, "Juice", 2, ", \"HasUpSaleMaterials\": true, \"CrossSaleLatinQuestion\": \"A large one?\""));
            // At 3 this is both the up-sale target and the item of the expired offer below, so its
            // full price on the ticket shows that offer is not applied.
            Add("Material", Plain(LargeJuice, "Large juice", 3));
            // The ParentGuid material is the one tapped; MaterialGuid is the one offered with it.
            Add("CrossSaleMaterial", $"{{ \"Guid\": \"{Guid.NewGuid()}\", \"Number\": 1, \"ParentGuid\": \"{Sandwich}\", \"MaterialGuid\": \"{Water}\" }}");
            Add("UpSaleMaterial", $"{{ \"Guid\": \"{Guid.NewGuid()}\", \"Number\": 1, \"ParentGuid\": \"{Juice}\", \"MaterialGuid\": \"{LargeJuice}\" }}");
            // The box itself costs 0: the ticket line takes the chosen sub-item and its price, so
            // two green boxes net 2 × 10 = 20.
            Add("Material", Plain(TeaBox, "Tea box", 0, ", \"HasSegments\": true"));
            // Has the segments flag but no MaterialSegment rows, which the compound test expects
            // to end in the CompoundItemHasNoSubItems warning.
            Add("Material", Plain(Guid.NewGuid(), "Gift box", 0, ", \"HasSegments\": true"));
            // New GUIDs on each build; they are only used to link the records below to each other.
            string colour = Guid.NewGuid().ToString(), teaBoxColour = Guid.NewGuid().ToString();
            Add("Segment", $"{{ \"Id\": \"{colour}\", \"Name\": \"Colour\", \"LatinName\": \"Colour\", \"Number\": 1 }}");
            Add("MaterialSegment", $"{{ \"Id\": \"{teaBoxColour}\", \"MaterialId\": \"{TeaBox}\", \"SegmentId\": \"{colour}\", \"Number\": 1 }}");
            // For each colour: a segment element, its link to the tea box's colour segment, a
            // sub-item material whose Parent is the tea box, and a MaterialElement tying that
            // sub-item to the element. Green is number 1 at 10, black number 2 at 12.
            foreach (var (name, price, number) in new[] { ("Green", 10, 1), ("Black", 12, 2) })
            {
                Guid element = Guid.NewGuid(), box = Guid.NewGuid();
                Add("SegmentElement", $"{{ \"Id\": \"{element}\", \"SegmentId\": \"{colour}\", \"Name\": \"{name}\", \"LatinName\": \"{name}\", \"Number\": {number} }}");
                Add("MaterialSegmentElement", $"{{ \"Id\": \"{Guid.NewGuid()}\", \"MaterialSegmentId\": \"{teaBoxColour}\", \"ElementId\": \"{element}\", \"Number\": {number} }}");
                Add("Material", Plain(box, name + " tea box", price, $", \"Parent\": \"{TeaBox}\""));
                Add("MaterialElement", $"{{ \"Id\": \"{Guid.NewGuid()}\", \"MaterialId\": \"{box}\", \"ElementId\": \"{element}\", \"Order\": 1 }}");
            }
            // A percentage offer for the Online station, active on every weekday within a wide
            // date range. The more text becomes the last properties, so it must not start with a
            // comma.
            string Offer(Guid guid, int number, int type, double discount, string more) => $"{{ \"GUID\": \"{guid}\", \"StationGUID\": \"{Journey.OnlineStation}\", \"Number\": {number}, " +
                $"\"Name\": \"Offer {number}\", \"LatinName\": \"Offer {number}\", \"Type\": {type}, \"Discount\": {discount}, \"IsDiscountPercentage\": true, \"State\": 0, \"MaxQty\": 0, \"ExpireQty\": 0, \"IsNotifyWhenclosetoOffer\": false, " +
                "\"IsDateRange\": true, \"StartDate\": \"2020-01-01T00:00:00\", \"EndDate\": \"2099-12-31T00:00:00\", \"Saturday\": true, \"Sunday\": true, \"Monday\": true, \"Tuesday\": true, " +
                $"\"Wednesday\": true, \"Thursday\": true, \"Friday\": true, \"SpecialOfferMaterialConditions\": [], \"SpecialOfferSlides\": [], {more} }}";
            // Half off each coffee, so two coffees at 3 each lose 3 in total.
            Guid halfOff = Guid.NewGuid();
            Add("SpecialOffer", Offer(halfOff, 3, (int)SpecialOfferType.Discount, 50, $"\"SpecialOfferGroups\": [ {{ \"GUID\": \"{Guid.NewGuid()}\", \"SpecialOfferGUID\": \"{halfOff}\", \"ItemGUID\": \"{Coffee}\", \"ParentItemGUID\": \"{Guid.Empty}\", " +
                "\"IsOfferGroup\": true, \"SpecialOfferGrpType\": 2, \"UnitType\": 4, \"PriceType\": 252, \"Qty\": 1, \"RelatedMaterials\": [], \"RelatedGroups\": [] } ]"));
            // 10% off once the ticket reaches an OfferSpentAmount of 10, and compound with other
            // offers, so it stacks on the coffee discount: 15 − 3 = 12, and 12 × 0.9 = 10.8.
            Add("SpecialOffer", Offer(Guid.NewGuid(), 4, (int)SpecialOfferType.SXGD, 10, "\"OfferSpentAmount\": 10, \"IsCompoundWithOffers\": true, \"SpecialOfferGroups\": []"));
            // Half off large juice today from midnight to a minute past: over by now.
            Guid over = Guid.NewGuid();
            // Sortable "s" text has the same shape as the date strings Offer writes, so the
            // Replace calls below can set both ends of the range to today.
            string today = DateTime.Today.ToString("s");
            // With the whole date range narrowed to today and a one-minute time window, the offer
            // has already ended whenever the suite runs later in the day, so large juice keeps its
            // price of 3.
            Add("SpecialOffer", Offer(over, 5, (int)SpecialOfferType.Discount, 50, $"\"IsTimeRange\": true, \"IsTimeLinkedToDate\": true, \"StartTime\": \"{today}\", \"EndTime\": \"{DateTime.Today.AddMinutes(1):s}\", " +
                $"\"SpecialOfferGroups\": [ {{ \"GUID\": \"{Guid.NewGuid()}\", \"SpecialOfferGUID\": \"{over}\", \"ItemGUID\": \"{LargeJuice}\", \"ParentItemGUID\": \"{Guid.Empty}\", " +
                "\"IsOfferGroup\": true, \"SpecialOfferGrpType\": 2, \"UnitType\": 4, \"PriceType\": 252, \"Qty\": 1, \"RelatedMaterials\": [], \"RelatedGroups\": [] } ]").Replace("2020-01-01T00:00:00", today).Replace("2099-12-31T00:00:00", today));
            // The bill type the station's purchases use; a PosCard naming it is what puts
            // Purchases on the ticket menu.
            Add("BillType", "{ \"GUID\": \"b0000000-0000-0000-0000-000000000003\", \"TaxType\": 0 }");
            // The station's first PosCard gets the purchase bill type, serial number checks with
            // the back office, and a required salesman.
            root["PosCard"][0]["PurchaseBillTypeGUID"] = "b0000000-0000-0000-0000-000000000003";
            root["PosCard"][0]["CheckSerialNumbers"] = true;
            root["PosCard"][0]["bForceSalesman"] = true;
            // The Lazy runs this builder once per test process, so every test in the class shares
            // this file through seed.Value.
            string path = Path.Combine(Path.GetTempPath(), "pos-tests", "ticket-build-seed-" + Guid.NewGuid().ToString("N") + ".json");
            File.WriteAllText(path, root.ToJsonString());
            return path;
        });

        /// <summary>A copy of the database just after the first sync from that seed.</summary>
        private static string synced;

        /// <summary>
        /// The cashier logged in on the Online station synced from that seed, the shift open: the
        /// sale screen with its ticket numbered. The first time through ConnectionSettings, later
        /// on the database it left, as Journey.SyncedStation does; the permission named is withheld.
        /// </summary>
        private static MaterialView SaleScreen(BackOffice backOffice, string withheld = null)
        {
            // Each test starts from a wiped app with no popups left over from the test before it.
            AppStart.Wipe();
            PopupNavigation.Instance.PopAllAsync().Wait();
            // This connection's DatabasePath is also where a restored copy is written.
            var connection = SqlLiteDatabase.GetSqlLiteDataBase().Connection;
            LaunchPage launch;
            // First call in the process: a full sync, then a backup taken before any permission is
            // removed, so the copy keeps every grant.
            if (synced == null)
            {
                launch = Journey.Synced(backOffice, Journey.OnlineStation);
                // The assignment inside the call sets the static path that every later call
                // restores from.
                connection.Backup(synced = Path.Combine(Path.GetTempPath(), "pos-tests", "ticket-build-synced-" + Guid.NewGuid().ToString("N") + ".db3"));
            }
            else
            {
                // SQLiteConnection.Backup copies the saved database over the live file the app
                // uses.
                using (var saved = new SQLiteConnection(synced))
                    saved.Backup(connection.DatabasePath);
                // The copy holds the port of the back office that first synced it; each test runs
                // its own back office, so the stored port is pointed at this one.
                connection.Update(new Properties { Key = Constants.Port, Value = backOffice.Port.ToString() });
                // On an already synced database the app is expected to start on LaunchPage, with
                // no connection settings step.
                launch = Assert.IsType<LaunchPage>(AppStart.Start());
            }
            // A permission the back office has not granted the cashier this time.
            connection.Execute("DELETE FROM EmployeePermission WHERE Name = ? AND EmployeeGUID = ?", withheld, Journey.Cashier);
            // When withheld is null the delete above removes nothing, because Name = NULL matches
            // no row in SQL.
            Journey.ShiftOpenOnBackOffice(backOffice);
            Journey.LoggedIn(launch);
            // Logging in with the shift open on the back office is expected to land on the sale
            // screen.
            var view = Assert.IsType<MaterialView>(Host.Launcher.ShownPage());
            Numbered(view);
            return view;
        }

        /// <summary>Waits for the ticket's number, then lets the calls the sale screen starts unawaited come back.</summary>
        private static void Numbered(MaterialView view)
        {
            // A ticket gets a number above 0 once the sale screen has set it up.
            AppStart.WaitFor(() => view.ViewModel.CurrentTicket?.Number > 0 ? view : null);
            // The sale screen gives no signal when its unawaited calls finish, so a fixed half
            // second lets them finish before the next wipe.
            System.Threading.Tasks.Task.Delay(500).Wait();
        }

        /// <summary>
        /// Depth-first over the logical tree, parent first; used to reach controls that have no
        /// x:Name.
        /// </summary>
        private static IEnumerable<Element> Tree(Element element) =>
            new[] { element }.Concat(((IElementController)element).LogicalChildren.SelectMany(Tree));

        /// <summary>
        /// Single throws if no tile, or more than one, shows that name; Tea and Coffee come from
        /// seed.json.
        /// </summary>
        private static MaterialCellViewModel Tile(MaterialView view, string name) =>
            ((IEnumerable<MaterialCellViewModel>)view.listView.ItemsSource).Single(m => m.LocalizedName == name);

        /// <summary>
        /// Waits until a popup of type T is on the stack and returns the topmost one.
        /// </summary>
        private static T Popup<T>() where T : class => AppStart.WaitFor(() => PopupNavigation.Instance.PopupStack.OfType<T>().LastOrDefault());

        private static void Scan(MaterialView view, string barcode)
        {
            // The first ExtendedEntry in the tree is taken as the barcode entry; SendCompleted
            // acts as pressing Enter on it.
            var entry = Tree(view).OfType<ExtendedEntry>().First();
            entry.Text = barcode;
            entry.SendCompleted();
        }

        /// <summary>
        /// One tuple per ticket item in ticket order: name, unit, quantity as a float and price as
        /// a double, hence literals such as 2f and 1.0 in the expected arrays.
        /// </summary>
        private static (string, MaterialUnit, float, double)[] Lines(MaterialView view) =>
            view.ViewModel.CurrentTicket.TicketItems.Select(i => (i.Material.LatinName, i.UnitType, i.Qty, i.Price)).ToArray();

        /// <summary>
        /// Opens the ticket menu (the sale screen's options icon, once its last fade is over, as a
        /// hand does) and taps one of its entries.
        /// </summary>
        private static void TicketMenu(MaterialView view, string entry)
        {
            // The options icon is found by its AutomationId.
            var more = Tree(view).OfType<FancyImage>().Single(i => i.AutomationId == "FancyImage_MoreInfo");
            // A touch while FadeTo is still running is not relied on, so the helper waits until no
            // fade runs.
            AppStart.WaitFor(() => more.AnimationIsRunning("FadeTo") ? null : more);
            // Released is the touch action raised when the finger lifts.
            more.Effects.OfType<TouchEffect>().Single().OnTouchAction(more, new TouchActionEventArgs(TouchActionType.Released));
            // The entry is found by its x:Name on the popup the icon opens.
            var image = Popup<ExtraInfoPage>().FindByName<View>(entry);
            image.GestureRecognizers.OfType<TapGestureRecognizer>().Single().SendTapped(image);
        }

        /// <summary>Types a serial number on the serial numbers page and taps Insert; returns the message it shows.</summary>
        private static string Insert(SerialNumbersPage page, string sn)
        {
            // Clearing the entry clears the last refusal, as typing anew does.
            page.FindByName<Entry>("InsertEntry").Text = string.Empty;
            // A changed Text is what the page reacts to, hence the clear before the new value.
            page.FindByName<Entry>("InsertEntry").Text = sn;
            ((IButtonController)page.FindByName<Button>("InsertButton")).SendClicked();
            // Waits until the entry is emptied (the serial was accepted) or IsDuplicate is set,
            // then returns ErrorMessage, which the tests expect to be empty on acceptance.
            return AppStart.WaitFor(() => page.FindByName<Entry>("InsertEntry").Text == "" || page.ViewModel.IsDuplicate ? page.ViewModel.ErrorMessage : null);
        }

        /// <summary>
        /// The Done button has no name here and is found as the only button in grid row 6.
        /// </summary>
        private static void Done(SerialNumbersPage page) => ((IButtonController)Tree(page).OfType<Button>().Single(b => Grid.GetRow(b) == 6)).SendClicked();

        [Fact]
        public void AMaterialSoldBySerialNumberAsksForOneEachRefusesRepeatsAndSoldOnesAndGoesWithTheLast()
        {
            using var backOffice = new BackOffice(seed.Value);
            var view = SaleScreen(backOffice);
            // A phone sold earlier in the shift, as the back office holds the paid sale.
            string sold = Guid.NewGuid().ToString();
            // Stores a paid sale of the shift holding a phone with serial sold-1; the back
            // office's reply to a save is expected to be "2".
            Assert.Equal("2", backOffice.Post("api/Tickets/Save", $"{{ \"Guid\": \"{sold}\", \"ShiftGUID\": \"{InMemoryDataRepository.GetInMemoryDataRepository().CurrentShift.GUID}\", \"Type\": 0, \"State\": 0, \"TicketItems\": [ {{ \"Guid\": \"{Guid.NewGuid()}\", \"TicketGUID\": \"{sold}\", " +
                $"\"MatGUID\": \"{Phone}\", \"Qty\": 1, \"SerialNumbers\": [ {{ \"SN\": \"sold-1\" }} ] }} ] }}"));

            // A phone is sold by serial number, so the tap opens the serial numbers page instead
            // of adding a line.
            view.listView.Tap(Tile(view, "Phone"));
            var page = Popup<SerialNumbersPage>();
            Assert.Equal(string.Empty, Insert(page, "SN-1"));
            // sn-1 differs from SN-1 only in case yet counts as a repeat.
            Assert.Equal(Resources.AppResources.SerialNumberAlreadyInserted, Insert(page, "sn-1"));
            // SOLD-1, a case variant of the serial already sold, is refused as not existing.
            Assert.Equal(Resources.AppResources.SerialNumberNotExist, Insert(page, "SOLD-1"));
            // Done is enabled once the entry is empty again: one phone.
            page.FindByName<Entry>("InsertEntry").Text = string.Empty;
            // One accepted serial, so Done adds one phone.
            Done(page);
            Assert.NotNull(AppStart.WaitFor(() => view.ViewModel.CurrentTicket.TicketItems.FirstOrDefault()));
            Assert.NotNull(AppStart.WaitFor(() => PopupNavigation.Instance.PopupStack.Count == 0 ? view : null, 5));
            // The phone again: the page opens on its line, one more serial makes two phones.
            view.listView.Tap(Tile(view, "Phone"));
            page = Popup<SerialNumbersPage>();
            // Tapping a phone already on the ticket opens the page on that line rather than a new
            // one.
            Assert.NotNull(page.ViewModel.TicketItem);
            Assert.Equal(string.Empty, Insert(page, "sn-2"));
            Done(page);

            var phone = AppStart.WaitFor(() => view.ViewModel.CurrentTicket.TicketItems.SingleOrDefault(i => i.Qty == 2));
            // The first serial, typed as SN-1, is expected back as sn-1, followed by the second
            // one.
            Assert.Equal(new[] { "sn-1", "sn-2" }, phone.SerialNumbers.Select(n => n.SN));
            // 2 × 100 = 200, compared to 6 decimal places.
            Assert.Equal(200, view.ViewModel.CurrentTicket.Net, 6);
            Assert.NotNull(AppStart.WaitFor(() => PopupNavigation.Instance.PopupStack.Count == 0 ? view : null, 5));

            // Both serials deleted: the line goes, once the cashier confirms.
            view.listView.Tap(Tile(view, "Phone"));
            page = Popup<SerialNumbersPage>();
            // Iterates over a copy, so deletions from SerialNumbers during the loop cannot break
            // the enumeration.
            foreach (var serial in page.ViewModel.SerialNumbers.ToList())
                serial.RaiseOnSerialNumberDeleted(serial.SerialNumber.SN);
            int shown = Acr.UserDialogs.UserDialogs.Shown.Count;
            Done(page);
            // Done with no serials left asks whether to delete the line; Yes removes it.
            AppStart.WaitFor(() => Acr.UserDialogs.UserDialogs.Shown.Skip(shown).FirstOrDefault(d => d.Message == Resources.AppResources.DeleteItemForLackSerialNumber)).Press(Resources.AppResources.Yes);
            Assert.NotNull(AppStart.WaitFor(() => view.ViewModel.CurrentTicket.TicketItems.Count == 0 ? view : null, 5));
            Numbered(view);
        }

        /// <summary>Keys a value on the cash page's pad, then Enter.</summary>
        private static void Cash(CashPage cash, params string[] keys)
        {
            // Keys are found by their text on this pad only, so other buttons on the cash page
            // cannot match.
            var pad = cash.FindByName<KeyboardNumbersPad>("NumbersPad");
            // Enter is always pressed after the given keys.
            foreach (string key in keys.Append(Resources.AppResources.Enter))
                ((IButtonController)Tree(pad).OfType<Button>().First(b => b.Text == key)).SendClicked();
        }

        [Fact]
        public void TheStationWantsASalesmanOnEverySale()
        {
            using var backOffice = new BackOffice(seed.Value);
            var view = SaleScreen(backOffice);
            // Tea comes from seed.json at 2. Payment is started by invoking the view's private
            // OnPayment(true) through reflection and waiting on its task; the cash page must then
            // be shown.
            view.listView.Tap(Tile(view, "Tea"));
            ((System.Threading.Tasks.Task)typeof(MaterialView).GetMethod("OnPayment", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(view, new object[] { true })).Wait();
            var cash = Assert.IsType<CashPage>(Host.Launcher.ShownPage());

            // Paid without a salesman: refused.
            int shown = Acr.UserDialogs.UserDialogs.Shown.Count;
            // Paying 2 covers the 2 tea.
            Cash(cash, "2");
            Assert.NotNull(AppStart.WaitFor(() => Acr.UserDialogs.UserDialogs.Shown.Skip(shown).FirstOrDefault(d => d.Message == Resources.AppResources.MustSpecifySalesman)));
            // The salesman button lists the station's salesmen; the one tapped is the ticket's.
            var column = (StackLayout)cash.FindByName<KeyboardNumbersPad>("NumbersPad").Parent;
            // The salesman row is the StackLayout beside the pad that holds both a label reading
            // Salesman and a button.
            var row = column.Children.OfType<StackLayout>().Single(r => r.Children.OfType<Label>().Any(l => l.Text == Resources.AppResources.Salesman) && r.Children.OfType<Button>().Any());
            ((IButtonController)row.Children.OfType<Button>().Single()).SendClicked();
            var list = Popup<SalesmanListPage>().FindByName<SalesmanListView>("salesmanListView");
            var salesmen = Tree(list).OfType<Syncfusion.ListView.XForms.SfListView>().Single();
            // Waits until the filtered salesmen have loaded, then taps the one with the seeded
            // GUID.
            salesmen.Tap(AppStart.WaitFor(() => list.ViewModel.FilterdSalesmen?.SingleOrDefault(s => s.GUID == Salesman)));
            Assert.Equal(Salesman, view.ViewModel.CurrentTicket.SalesmanGuid);
            // The ticket takes both the GUID and the name of the salesman tapped.
            Assert.Equal("Salesman", view.ViewModel.CurrentTicket.SalesmanName);
            Cash(cash, "2");
            // Starting a new ticket from the print settings closes the paid sale and goes back to
            // the sale screen.
            cash.FindByName<PrinterSettingView>("printSettingView").ViewModel.NewTicketComand.Execute(null);

            Assert.NotNull(AppStart.WaitFor(() => Host.Launcher.ShownPage() as MaterialView));
            Numbered(view);
            // The shift's only paid ticket, as stored, carries the salesman.
            var saved = DataRepository.TicketsService.GetShiftTickets(TicketState.Paid).Result.Single();
            Assert.Equal(Salesman, saved.SalesmanGUID);
        }

        /// <summary>Gives a quantity to a material the related-sale popup offers, and taps Done.</summary>
        private static void Take(Element page, PageModels.MaterialsListViewModel offered, string name, int qty)
        {
            // Single throws unless the popup offers exactly one material of that name.
            var item = offered.Materials.Single(m => m.LocalizedName == name);
            item.Quantity = qty;
            // Setting Quantity alone is not relied on; the number-changed command is run as the
            // number control would run it.
            item.OnNumberChanged.Execute(null);
            ((IButtonController)page.FindByName<MaterialsListView>("materialsList").FindByName<Button>("doneButton")).SendClicked();
        }

        [Fact]
        public void ACrossSaleIsAddedAndAnUpSaleReplacesTheItemOnce()
        {
            using var backOffice = new BackOffice(seed.Value);
            var view = SaleScreen(backOffice);

            // A sandwich asks for a drink: two waters come with it.
            view.listView.Tap(Tile(view, "Sandwich"));
            // A sandwich has cross-sale materials, so tapping it opens this popup.
            var cross = Popup<CrossSaleMaterialPage>();
            Assert.Equal("A drink with it?", cross.ViewModel.Title);
            // Two waters come as a line of their own beside the sandwich.
            Take(cross, cross.ViewModel, "Water", 2);
            // A small juice offers the large one, which replaces it.
            AppStart.WaitFor(() => PopupNavigation.Instance.PopupStack.Count == 0 ? view : null, 5);
            view.listView.Tap(Tile(view, "Juice"));
            // Juice has up-sale materials, so it opens this popup instead.
            var up = Popup<UpSaleMaterialPage>();
            // The large juice is expected to replace the juice, leaving no juice line.
            Take(up, up.ViewModel, "Large juice", 1);
            AppStart.WaitFor(() => PopupNavigation.Instance.PopupStack.Count == 0 ? view : null, 5);
            // Once on the ticket, the sandwich asks no more.
            view.listView.Tap(Tile(view, "Sandwich"));

            // The second sandwich tap opened no popup, since a sandwich was already on the ticket.
            Assert.Empty(PopupNavigation.Instance.PopupStack);
            // Two sandwiches at 4, two waters at 1 and one large juice at 3: 8 + 2 + 3 = 13.
            Assert.Equal(new[] { ("Sandwich", MaterialUnit.Unit1, 2f, 4.0), ("Water", MaterialUnit.Unit1, 2f, 1.0), ("Large juice", MaterialUnit.Unit1, 1f, 3.0) }, Lines(view));
            Assert.Equal(13, view.ViewModel.CurrentTicket.Net, 6);
            Numbered(view);
        }

        [Fact]
        public void ACompoundItemAsksForItsSegmentsOnceAndSellsTheSubItem()
        {
            using var backOffice = new BackOffice(seed.Value);
            var view = SaleScreen(backOffice);

            // The picker starts on the middle colour, black; the cashier turns it to green.
            view.listView.Tap(Tile(view, "Tea box"));
            // The tea box has segments, so the tap opens the sub-item picker.
            var picker = Popup<CompoundSubItemPickerPage>();
            var colours = picker.FindByName<SegmentElementPicker>("subItemPicker");
            // The picker is expected to start on Black, element number 2 of the colour's two.
            Assert.Equal("Black", colours.SelectedItem);
            colours.SelectedItem = "Green";
            ((IButtonController)picker.FindByName<Button>("InsertSubItemBtn")).SendClicked();
            Assert.NotNull(AppStart.WaitFor(() => PopupNavigation.Instance.PopupStack.Count == 0 ? view : null, 5));
            // Once on the ticket, the box adds the same colour without asking.
            view.listView.Tap(Tile(view, "Tea box"));
            Assert.Empty(PopupNavigation.Instance.PopupStack);
            // The line is the green sub-item rather than the box, its quantity raised by the
            // second tap: 2 × 10 = 20.
            Assert.Equal(new[] { ("Green tea box", MaterialUnit.Unit1, 2f, 10.0) }, Lines(view));
            Assert.Equal(20, view.ViewModel.CurrentTicket.Net, 6);

            // A compound item with no sub-items only warns.
            int shown = Acr.UserDialogs.UserDialogs.Shown.Count;
            // The gift box has segments but none of them is linked to it.
            view.listView.Tap(Tile(view, "Gift box"));
            Assert.NotNull(AppStart.WaitFor(() => Acr.UserDialogs.UserDialogs.Shown.Skip(shown).FirstOrDefault(d => d.Message == Resources.AppResources.CompoundItemHasNoSubItems)));
            // The warning added nothing, so the green line is still the only one.
            Assert.Single(view.ViewModel.CurrentTicket.TicketItems);
            Numbered(view);
        }

        [Fact]
        public void TheStationsOffersAreAppliedAsTheTicketGoesToPaymentAndTakenOffByAChange()
        {
            using var backOffice = new BackOffice(seed.Value);
            var view = SaleScreen(backOffice);
            // Two coffees at 3 and three large juices at 3 make 15; the expired large juice offer
            // leaves them at full price.
            foreach (string name in new[] { "Coffee", "Coffee", "Large juice", "Large juice", "Large juice" })
                view.listView.Tap(Tile(view, name));
            var ticket = view.ViewModel.CurrentTicket;
            Assert.Equal(15, ticket.Net, 6);

            // Toasts shown before payment are skipped, so only the ones payment raises are
            // checked.
            int toasts = Plugin.Toasts.ToastNotificatorImplementation.Shown.Count;
            ((System.Threading.Tasks.Task)typeof(MaterialView).GetMethod("OnPayment", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(view, new object[] { true })).Wait();
            // The cash page appears through its own navigation, so the test waits for it.
            var cash = Assert.IsType<CashPage>(AppStart.WaitFor(() => Host.Launcher.ShownPage() as CashPage));
            // Half off the coffees (3), then 10% off the 12 left: 10.8.
            var coffee = ticket.TicketItems.Single(i => i.MatGuid == Coffee);
            Assert.Equal(3, coffee.ValueToDiscount, 6);
            // The ticket records the SXGD offer at ticket level, while the coffee line holds its
            // own discount.
            Assert.Equal(SpecialOfferType.SXGD, ticket.SpecialOfferType);
            Assert.Equal(10.8, ticket.Net, 6);
            Assert.Contains(Plugin.Toasts.ToastNotificatorImplementation.Shown.Skip(toasts), t => t.Description == Resources.AppResources.TransactionSpecialOffersApplied);

            // Back to the sale screen, one more coffee: the offers are taken off, and the cashier told.
            int shown = Acr.UserDialogs.UserDialogs.Shown.Count;
            // The transaction view's back handler is called directly, with no sender.
            Tree(cash).OfType<TransactionView>().Single().OnBackButton(null, EventArgs.Empty);
            Assert.NotNull(AppStart.WaitFor(() => Host.Launcher.ShownPage() as MaterialView));
            view.listView.Tap(Tile(view, "Coffee"));
            // Adding an item to a ticket whose offers were applied brings up the
            // CancelSpecialOffers dialog.
            Assert.NotNull(AppStart.WaitFor(() => Acr.UserDialogs.UserDialogs.Shown.Skip(shown).FirstOrDefault(d => d.Message == Resources.AppResources.CancelSpecialOffers)));
            Assert.Equal(0, coffee.ValueToDiscount, 6);
            Assert.True(ticket.SpecialOfferGUID.IsNullOrEmpty());
            // Three coffees and three large juices at 3 each, with no discount: 18.
            Assert.Equal(18, ticket.Net, 6);
            Numbered(view);
        }

        [Fact]
        public void TheTicketMenuWritesANoteShowsTheDigestAndTogglesTheBarcodeEntry()
        {
            using var backOffice = new BackOffice(seed.Value);
            var view = SaleScreen(backOffice);
            // One tea at 2 gives the digest's net below.
            view.listView.Tap(Tile(view, "Tea"));
            var ticket = view.ViewModel.CurrentTicket;

            TicketMenu(view, "TicketNoteImage");
            var note = Popup<TicketNotePage>();
            // The note page's only editor and only button.
            Tree(note).OfType<Editor>().Single().Text = "no sugar";
            ((IButtonController)Tree(note).OfType<Button>().Single()).SendClicked();
            Assert.Equal("no sugar", ticket.Note);
            Assert.NotNull(AppStart.WaitFor(() => PopupNavigation.Instance.PopupStack.Count == 0 ? view : null, 5));

            TicketMenu(view, "TicketDigestImage");
            var digest = Popup<TicketDigestPage>();
            // Compared with 2.0.ToPrice(), so the number formatting matches what the page shows.
            Assert.Equal(2.0.ToPrice(), ((PageModels.TicketDigestPageViewModel)digest.BindingContext).NetText);
            PopupNavigation.Instance.PopAllAsync().Wait();

            Assert.False(view.ViewModel.BarcodeEntryVisible);
            TicketMenu(view, "BarcodeImage");
            // The barcode entry starts hidden and the menu entry shows it.
            Assert.True(view.ViewModel.BarcodeEntryVisible);
            // A ticket with items keeps its type: Sales is refused and the menu stays open.
            TicketMenu(view, "SalesImage");
            // The same ticket object stays current.
            Assert.Same(ticket, view.ViewModel.CurrentTicket);
            // The menu is still open after the refused entry.
            Assert.Single(PopupNavigation.Instance.PopupStack.OfType<ExtraInfoPage>());
            PopupNavigation.Instance.PopAllAsync().Wait();
            Numbered(view);
        }

        [Fact]
        public void PurchasesAndTheMemoryViewThatTheTicketMenuListsAreReached()
        {
            using var backOffice = new BackOffice(seed.Value);
            var view = SaleScreen(backOffice);
            var sale = view.ViewModel.CurrentTicket;

            // The station buys but takes no purchase returns: that entry is neither listed nor taken.
            TicketMenu(view, "ReturnedPurchasesImage");
            // The menu lists Purchases but no purchase returns, matching a station with a purchase
            // bill type only.
            var menu = Popup<ExtraInfoPage>();
            Assert.Equal(new[] { TicketMenuItem.Sales, TicketMenuItem.Purchases, TicketMenuItem.ReturnedSales, TicketMenuItem.ExchangeSales, TicketMenuItem.TicketDigest,
                TicketMenuItem.Barcode, TicketMenuItem.TicketNote, TicketMenuItem.MemoryView }, menu.ViewModel.ExtraInfoList.Select(e => e.MenuItems));
            // Tapping the unlisted entry left the sale ticket in place.
            Assert.Same(sale, view.ViewModel.CurrentTicket);
            PopupNavigation.Instance.PopAllAsync().Wait();

            TicketMenu(view, "PurchasesImage");
            // The Purchases entry makes the current ticket a purchase ticket.
            var purchase = AppStart.WaitFor(() => view.ViewModel.CurrentTicket.Type == (int)TicketType.Purchases ? view.ViewModel.CurrentTicket : null);
            Assert.NotNull(purchase);
            view.listView.Tap(Tile(view, "Tea"));
            // Tea goes onto the purchase ticket at 2.0, the same price as on a sale.
            Assert.Equal(new[] { ("Tea", MaterialUnit.Unit1, 1f, 2.0) }, Lines(view));

            TicketMenu(view, "MemoryLabel");
            // The MemoryLabel entry opens the diagnose popup.
            Assert.NotNull(Popup<Diagnose.DiagnosePage>());
            PopupNavigation.Instance.PopAllAsync().Wait();
            Numbered(view);
        }

        [Fact]
        public void AMaterialWithSeveralUnitsAsksWhichSellsAtThatUnitsPriceAndKeepsItsLinesInUnitOrder()
        {
            using var backOffice = new BackOffice(seed.Value);
            var view = SaleScreen(backOffice);

            // The pack's barcode adds a pack; a tap sells the default unit, the bottle, which goes
            // before it; holding the tile asks for another unit.
            Scan(view, "3000000000002");
            // A tap adds the default unit, one bottle.
            view.listView.Tap(Tile(view, "Water"));
            // Holding the tile opens the units page instead of adding an item.
            view.listView.Hold(Tile(view, "Water"));
            var units = Popup<MaterialUnitsPage>();
            // Only the pack is offered, so it is the single radio button.
            var pack = Tree(units).OfType<SFCustomRadioButton>().Single();
            Assert.Equal(MaterialUnit.Unit2, (MaterialUnit)pack.Value);
            pack.IsChecked = true;
            // The pack picked joins the scanned pack's line, making a quantity of 2.
            AppStart.WaitFor(() => view.ViewModel.CurrentTicket.TicketItems.Any(i => i.Qty == 2) ? view : null);
            Assert.Empty(PopupNavigation.Instance.PopupStack);

            // The bottle line comes first even though the pack was added first.
            Assert.Equal(new[] { ("Water", MaterialUnit.Unit1, 1f, 1.0), ("Water", MaterialUnit.Unit2, 2f, 5.0) }, Lines(view));
            // A material in two units keeps each line's unit.
            Assert.All(view.ViewModel.CurrentTicket.TicketItems, i => Assert.False(i.CanChangeUnit));
            // 1 bottle at 1 plus 2 packs at 5: 1 + 10 = 11.
            Assert.Equal(11, view.ViewModel.CurrentTicket.Net, 6);
            Numbered(view);
        }

        [Fact]
        public void WithoutTheUnitPermissionTheSupervisorLetsTheCashierPickAnotherUnit()
        {
            using var backOffice = new BackOffice(seed.Value);
            // ChagneUnit is removed from the cashier's grants in the local database for this test.
            var view = SaleScreen(backOffice, "ChagneUnit");
            view.listView.Hold(Tile(view, "Water"));
            // Without the grant, holding the tile asks for a supervisor first.
            var approval = Popup<SuperVisorApprovalPage>();
            // One digit of the supervisor's password goes into each of the four PIN boxes, in
            // order.
            foreach (var (box, digit) in new[] { "firstPinEntry", "secondPinEntry", "thirdPinEntry", "fourthPinEntry" }.Zip(Journey.SupervisorPassword, (b, d) => (b, d)))
                approval.FindByName<Entry>(box).Text = digit.ToString();
            approval.ViewModel.DoneCommand.Execute(null);
            // After approval the units page opens, with the pack as its only choice.
            Tree(Popup<MaterialUnitsPage>()).OfType<SFCustomRadioButton>().Single().IsChecked = true;

            Assert.NotNull(AppStart.WaitFor(() => view.ViewModel.CurrentTicket.TicketItems.FirstOrDefault()));
            // The pack line is added directly at its own price.
            Assert.Equal(new[] { ("Water", MaterialUnit.Unit2, 1f, 5.0) }, Lines(view));
            Numbered(view);
        }

        [Fact]
        public void ALinesUnitAndPriceAreChangedOnItsUnitAndPricePage()
        {
            using var backOffice = new BackOffice(seed.Value);
            var view = SaleScreen(backOffice);
            view.listView.Tap(Tile(view, "Water"));
            view.listView.Tap(Tile(view, "Water"));
            // Two taps on water merge into one line with a quantity of 2.
            var water = view.ViewModel.CurrentTicket.TicketItems.Single();

            // The line tapped opens its operations; its unit and price open the unit page.
            var list = Tree(view).OfType<ListView>().Single(l => l.ItemsSource == view.ViewModel.CurrentTicket.TicketItems);
            // The first templated cell of the ticket list is the water line.
            var cell = (ViewCell)((ITemplatedItemsView<Cell>)list).TemplatedItems[0];
            // The line's operations are opened by a tappable CachedImage that has no Source set.
            var row = Tree(cell.View).OfType<FFImageLoading.Forms.CachedImage>().Single(i => i.GestureRecognizers.Count > 0 && !i.IsSet(FFImageLoading.Forms.CachedImage.SourceProperty));
            row.GestureRecognizers.OfType<TapGestureRecognizer>().Single().SendTapped(row);
            var operations = Popup<Pages.TicketItemsOperations.TicketItemOperations>();
            var unitPrice = operations.FindByName<StackLayout>("UnitPriceView");
            // The unit-price view's tap command is run directly rather than through a tap.
            unitPrice.GestureRecognizers.OfType<TapGestureRecognizer>().Single().Command.Execute(null);
            var page = Popup<Pages.TicketItemsOperations.UnitPricePage>();
            var units = page.FindByName<SFBindableRadioGroup>("unitRadioGroup");
            // The pack is picked on the unit page.
            Tree(units).OfType<SFCustomRadioButton>().Single(r => (MaterialUnit)r.Value == MaterialUnit.Unit2).IsChecked = true;
            ((IButtonController)Tree(page).OfType<Button>().Single(b => b.Text == Resources.AppResources.Done)).SendClicked();

            // After Done the operations popup is still the top one of its kind.
            Assert.Same(operations, Popup<Pages.TicketItemsOperations.TicketItemOperations>());
            // The line keeps its quantity of 2 and takes the pack price: 2 × 5 = 10.
            Assert.Equal(new[] { ("Water", MaterialUnit.Unit2, 2f, 5.0) }, Lines(view));
            Assert.Equal(10, view.ViewModel.CurrentTicket.Net, 6);

            // A manual price of 4 a pack, which the cashier may not give: the supervisor approves it.
            unitPrice.GestureRecognizers.OfType<TapGestureRecognizer>().Single().Command.Execute(null);
            // Waits for a new unit-price page, not the one closed before.
            page = AppStart.WaitFor(() => PopupNavigation.Instance.PopupStack.OfType<Pages.TicketItemsOperations.UnitPricePage>().LastOrDefault(p => p != page));
            // The second segment is selected before the price is typed.
            Tree(page).OfType<Syncfusion.XForms.Buttons.SfSegmentedControl>().Single().SelectedIndex = 1;
            page.FindByName<Entry>("priceEntry").Text = "4";
            ((IButtonController)Tree(page).OfType<Button>().Single(b => b.Text == Resources.AppResources.Done)).SendClicked();
            // The cashier lacks ChangeManualPrice, so a supervisor is asked.
            var approval = Popup<SuperVisorApprovalPage>();
            foreach (var (box, digit) in new[] { "firstPinEntry", "secondPinEntry", "thirdPinEntry", "fourthPinEntry" }.Zip(Journey.SupervisorPassword, (b, d) => (b, d)))
                approval.FindByName<Entry>(box).Text = digit.ToString();
            approval.ViewModel.DoneCommand.Execute(null);
            // The line is flagged with IsManualPrice equal to 1 once approval comes back.
            Assert.NotNull(AppStart.WaitFor(() => water.IsManualPrice == 1 ? water : null));
            Assert.Equal(new[] { ("Water", MaterialUnit.Unit2, 2f, 4.0) }, Lines(view));
            // Two packs at the manual price of 4: 8.
            Assert.Equal(8, view.ViewModel.CurrentTicket.Net, 6);
            PopupNavigation.Instance.PopAllAsync().Wait();
            Numbered(view);
        }
    }
}

/*
 * Runs syncs between the app and a local BackOffice seeded from seed.json, then reads the device's
 * SQLite store directly to check the results. It checks row counts per group, the
 * SynchronizationPatch rows that record each group's success, and the stored customer name.
 * Failures are made in two ways: a customer the app can't read is written at the back office, or
 * the back office is disposed. The tests then check that only the failed group syncs again at the
 * next login and that an unreachable server leaves no sync state. They also check that unsent
 * tickets on Offline and Mix stations block a change of server.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text.Json.Nodes;
using Acr.UserDialogs;
using PosSmartDevices.Common;
using PosSmartDevices.Controls.Progress;
using PosSmartDevices.Data;
using PosSmartDevices.Enum;
using PosSmartDevices.Models;
using PosSmartDevices.Models.AddressModels;
using PosSmartDevices.Models.Orders;
using PosSmartDevices.Models.PrintDesigns;
using PosSmartDevices.Models.ShopModels;
using PosSmartDevices.Models.SpecialOffers;
using PosSmartDevices.PageModels;
using PosSmartDevices.Pages;
using PosSmartDevices.Pages.SettingViews;
using PosSmartDevices.Resources;
using PosSmartDevices.SqlLite;
using Rg.Plugins.Popup.Services;
using Syncfusion.XForms.Buttons;
using Xamarin.Forms;
using Xunit;

namespace PosSmartDevices.Tests
{
    public class SyncTests
    {
        /// <summary>
        /// Counts one table's rows in the device store; the new() constraint is what sqlite-net's
        /// Table&lt;T&gt; requires.
        /// </summary>
        private static int Count<T>() where T : new() => SqlLiteDatabase.GetSqlLiteDataBase().Connection.Table<T>().Count();

        [Fact]
        public void FullSyncStoresEachGroupOfTheStation()
        {
            using var backOffice = new BackOffice();
            // The sync is started from connection settings; its progress popup must appear, then
            // LaunchPage within the longer wait given as WaitFor's second argument.
            Journey.ChooseStationAndSync(Journey.ConnectionSettings(backOffice), Journey.OnlineStation);
            Assert.NotNull(AppStart.WaitFor(() => PopupNavigation.Instance.PopupStack.OfType<SyncProgress>().FirstOrDefault()));
            Assert.NotNull(AppStart.WaitFor(() => Host.Launcher.ShownPage() as LaunchPage, 60));
            // Closed on completion with no group failed.
            Assert.Empty(PopupNavigation.Instance.PopupStack);

            // The chosen station is the only PosCard row stored.
            Assert.Equal(Journey.OnlineStation, SqlLiteDatabase.GetSqlLiteDataBase().Connection.Table<PosCard>().Single().Guid);
            // Each patch group, with the seed's rows for station 1.
            Assert.Equal(new[] { 1, 3 }, new[] { Count<ShopInfo>(), Count<Options>() });
            Assert.Equal(new[] { 2, 6 }, new[] { Count<PosEmployee>(), Count<EmployeePermission>() });
            Assert.Equal(new[] { 2, 1, 1 }, new[] { Count<BillType>(), Count<ReturenedSalesOptions>(), Count<StationReturnCouponSetting>() });
            Assert.Equal(new[] { 1, 1, 1 }, new[] { Count<OrdersOptions>(), Count<Driver>(), Count<DeliveryArea>() });
            Assert.Equal(new[] { 1, 1, 1 }, new[] { Count<CodingInfoModel>(), Count<BankCard>(), Count<Salesman>() });
            Assert.Equal(new[] { 2, 2, 14, 1 }, new[] { Count<Customer>(), Count<CustomerAddressModel>(), Count<LocalTableField>(), Count<AreaModel>() });
            Assert.Equal(new[] { 2, 3, 2 }, new[] { Count<Group>(), Count<Material>(), Count<MatExBarcode>() });
            Assert.Equal(2, Count<CurrencyItem>());
            Assert.Equal(new[] { 1, 1 }, new[] { Count<RelatedPrintDesign>(), Count<PrintDesign>() });
            Assert.Equal(1, Count<SpecialOffer>());
            // Every patch row must be marked successful; the assertion message is the patch's
            // name, so a failure names its group.
            Assert.All(Patches(), p => Assert.True(p.IsSuccess, p.PatchName));
        }

        /// <summary>
        /// The first customer of the unmodified seed.json as JSON text, read once; each change
        /// parses a fresh copy, so changes never build on one another.
        /// </summary>
        private static readonly string Customer = JsonNode.Parse(File.ReadAllText("seed.json"))["Customer"][0].ToJsonString();

        /// <summary>The back office's customer 1 changed there, as its own users change it.</summary>
        private static void ChangeCustomer(BackOffice backOffice, string name, string discRatio = null)
        {
            var customer = JsonNode.Parse(Customer);
            customer["CustomerName"] = name;
            // Without discRatio the seed's value stays, so this call also makes a customer
            // readable again at a back office whose seed broke it.
            if (discRatio != null)
                customer["DiscRatio"] = discRatio;
            // The back office must reply "1"; the station's GUID is sent with the customer.
            Assert.Equal("1", backOffice.Post("api/Customers/AddOrUpdateCustomer", new JsonObject { ["Customer"] = customer, ["StationGuid"] = Journey.OnlineStation.ToString() }.ToJsonString()));
        }

        /// <summary>
        /// Single throws unless exactly one named row carries that GUID; rows without a name are
        /// skipped.
        /// </summary>
        private static string StoredCustomerName() => SqlLiteDatabase.GetSqlLiteDataBase().Connection.Table<Customer>().Single(c => c.CustomerName != null && c.GUID == new Guid("70000000-0000-0000-0000-000000000001")).CustomerName;

        private static List<SynchronizationPatch> Patches() => SqlLiteDatabase.GetSqlLiteDataBase().Connection.Table<SynchronizationPatch>().ToList();

        [Fact]
        public void CheckedGroupSyncsAgainFromSettings()
        {
            using var backOffice = new BackOffice();
            var root = Journey.LoggedIn(backOffice);
            ChangeCustomer(backOffice, "Customer B");
            // Only the customers group is ticked, so this sync is what brings the changed name to
            // the device.
            Journey.SyncFromSettings(root, "SynchronizeCustomers");
            Assert.Equal("Customer B", StoredCustomerName());
            Assert.True(Patches().All(p => p.IsSuccess));
        }

        [Fact]
        public void FailedGroupLogsOutAndSyncsAgainAtTheNextLogin()
        {
            // The back office holds a customer the app can't read: the Customer group fails.
            string seed = Path.GetTempFileName();
            // Each Debit and Credit pair in the seed becomes a DiscRatio of "none", which the app
            // can't read as a number.
            File.WriteAllText(seed, File.ReadAllText("seed.json").Replace("\"Debit\": 0, \"Credit\": 0", "\"DiscRatio\": \"none\""));
            using var backOffice = new BackOffice(seed);
            File.Delete(seed);
            Journey.Synced(backOffice, Journey.OnlineStation);
            // Exactly one patch failed, and it must be the Customer group's.
            var customerPatch = Patches().Single(p => !p.IsSuccess);
            Assert.Equal((int)SyncPatchType.Customer, customerPatch.PatchType);
            // The progress popup is still on the stack after the failed sync, and it counts one
            // failure.
            var progress = (SyncProgressViewModel)PopupNavigation.Instance.PopupStack.OfType<SyncProgress>().Single().BindingContext;
            Assert.Equal(1, progress.TotalFailedSyncCount);

            // Mended at the back office; the app started again: the login syncs the failed group first.
            ChangeCustomer(backOffice, "Customer");
            // The next Start lands on LaunchPage, and logging in from it runs the pending sync of
            // the failed group.
            var launch = Assert.IsType<LaunchPage>(AppStart.Start());
            Journey.LoggedIn(launch);
            Assert.Equal("Customer", StoredCustomerName());
            Assert.True(Patches().All(p => p.IsSuccess));
        }

        /// <summary>
        /// Settings › Synchronization with a customer the app can't read at the back office: the
        /// Customer group fails, its progress stays shown with the error and the cashier is logged
        /// out; once mended there, the next login syncs that group alone.
        /// </summary>
        [Fact]
        public void FailedGroupFromSettingsIsTheOnlyOneSyncedAtTheNextLogin()
        {
            using var backOffice = new BackOffice();
            var root = Journey.LoggedIn(backOffice);
            // The customer is renamed and made unreadable in one change, so the settings sync
            // fails on the Customer group.
            ChangeCustomer(backOffice, "Customer B", "none");
            var settings = Assert.IsType<SettingsPage>(Journey.Menu(root, MenuType.Settings));
            var view = settings.FindByName<SynchronizationSettingsView>("_synchronizationSettingsView");
            // The checkbox is found by StyleId in the view's logical tree; Done then starts the
            // sync.
            Tree(view).OfType<SfCheckBox>().Single(c => c.StyleId == "SynchronizeCustomers").IsChecked = true;
            view.ViewModel.DoneCommand.Execute(null);
            // A failed settings sync logs the cashier out, so LaunchPage is what appears.
            var launch = AppStart.WaitFor(() => Host.Launcher.ShownPage() as LaunchPage, 60);
            var failed = PopupNavigation.Instance.PopupStack.OfType<SyncProgress>().Single();
            // The failed popup stays with the error text and Done enabled, so the user has to
            // dismiss it.
            Assert.Equal((1, AppResources.SyncErrorMsg, true), (Progress(failed).TotalFailedSyncCount, Progress(failed).SyncErrorMsg, Progress(failed).IsDoneButtonEnable));
            Assert.Equal((int)SyncPatchType.Customer, Patches().Single(p => !p.IsSuccess).PatchType);
            ((IButtonController)failed.FindByName<Button>("Done")).SendClicked();
            Assert.Empty(PopupNavigation.Instance.PopupStack);

            ChangeCustomer(backOffice, "Customer");
            Journey.TypePassword(launch, Journey.CashierPassword);
            // The login sync's popup is captured to read which options it was given.
            var again = Progress(AppStart.WaitFor(() => PopupNavigation.Instance.PopupStack.OfType<SyncProgress>().FirstOrDefault()));
            Assert.NotNull(AppStart.WaitFor(() => Host.Launcher.ShownPage() as RegisterPage, 60));
            // Only the customer option and its two checked flags, in this order, make up the login
            // sync: not the full set.
            Assert.Equal(new[] { SynchronizationOptionType.SyncCustomerOptions, SynchronizationOptionType.IsCustomersChecked, SynchronizationOptionType.IsAccountsChecked },
                again.SynchronizationOptionCollection.Select(o => o.Type));
            Assert.Equal("Customer", StoredCustomerName());
            Assert.True(Patches().All(p => p.IsSuccess));
        }

        private static SyncProgressViewModel Progress(SyncProgress popup) => (SyncProgressViewModel)popup.BindingContext;

        /// <summary>
        /// Lists an element and its logical descendants depth first, so controls nested in layouts
        /// are found by type.
        /// </summary>
        private static IEnumerable<Element> Tree(Element element) => new[] { element }.Concat(((IElementController)element).LogicalChildren.SelectMany(Tree));

        [Fact]
        public void UnreachableServerGivesTheMessageAndWritesNoSyncState()
        {
            // Not using-scoped, because it is disposed before the sync so that its server can't be
            // reached.
            var backOffice = new BackOffice();
            var page = Journey.ConnectionSettings(backOffice);
            backOffice.Dispose();
            int shown = UserDialogs.Shown.Count;
            Journey.ChooseStationAndSync(page, Journey.OnlineStation);

            // Only dialogs shown after this sync started count.
            Assert.NotNull(AppStart.WaitFor(() => UserDialogs.Shown.Skip(shown).FirstOrDefault(d => d.Message == AppResources.NoInternetConnectionMsg)));
            Assert.Same(page, Host.Launcher.ShownPage());
            var connection = SqlLiteDatabase.GetSqlLiteDataBase().Connection;
            // Nothing from the failed attempt is kept: the sync-completed flag stays false, the
            // station, employee and material tables are empty and no patch rows exist.
            Assert.False(SqlLiteDataRepository.DeviceInfoService.Get().IsDataSyncCompleted);
            Assert.Equal(new[] { 0, 0, 0 }, new[] { Count<PosCard>(), Count<PosEmployee>(), Count<Material>() });
            Assert.Empty(connection.Table<SynchronizationPatch>().ToList());
        }

        [Fact]
        public void UnreachableServerAfterACleanSyncFailsTheNextSync()
        {
            var backOffice = new BackOffice();
            Journey.Synced(backOffice, Journey.OnlineStation);
            Assert.True(Patches().All(p => p.IsSuccess));
            backOffice.Dispose();
            // Synced again as the app does, with its stored server and port.
            Assert.False(InMemoryDataRepository.GetInMemoryDataRepository().FetchPosCardInfo(Configuration.DeviceId, Configuration.ServerName, Configuration.Port, new SynchronizationOptions()).Result);
        }

        /// <summary>
        /// An Offline or Mix station with a ticket not yet sent (Mix: sold while its back office
        /// didn't answer): the supervisor opens ConnectionSettings from LaunchPage after the
        /// cashier logs out, points it at another back office and taps Sync; the app refuses with
        /// the mode's message and keeps its station, its server and the ticket unsent.
        /// </summary>
        [Theory]
        [InlineData("Offline")]
        [InlineData("Mix")]
        public void UnsentTicketsRefuseAServerChange(string mode)
        {
            using var backOffice = new BackOffice();
            using var other = new BackOffice();
            var station = mode == "Offline" ? Journey.OfflineStation : Journey.MixStation;
            var launch = Journey.SyncedStation(backOffice, station);
            // The shift is opened at the back office before login, so the login finds it open.
            Journey.ShiftOpenOnBackOffice(backOffice, station);
            var root = Journey.LoggedIn(launch);
            // Synced again with the shift open: the device keeps it, as one opened here leaves it.
            Journey.SyncFromSettings(root, "SynchronizeCustomers");
            var sale = Assert.IsType<MaterialView>(Journey.Menu(root, MenuType.Products));
            // Requests still running from opening the sale screen finish here, before the port
            // changes.
            HttpRequests.WaitUntilQuiet();
            if (mode == "Mix")
                Configuration.Port = ClosedPort();
            sale.ViewModel.AddItem(new Guid("c1000000-0000-0000-0000-000000000001"), qty: 1);
            var ticket = sale.ViewModel.CurrentTicket;
            // The sale screen writes the ticket and its item to the device as they change; Pay comes after.
            Assert.NotNull(AppStart.WaitFor(() => SqlLiteDatabase.GetSqlLiteDataBase().Connection.Table<TicketItemModel>().FirstOrDefault(i => i.TicketGUID == ticket.Guid)));
            Assert.NotNull(AppStart.WaitFor(() => SqlLiteDataRepository.TicketsService.GetTicketByTicketGuid(ticket.Guid)));
            Assert.Equal(ReturnCouponResultStatus.Success, sale.ViewModel.PayCurrentTicket(false).Result);
            // The real port comes back right after paying, so only the sale met the closed port;
            // the server-change check later meets a live server.
            Configuration.Port = backOffice.Port.ToString();
            Assert.Equal((int)TransferTicketState.NotTransferred, SqlLiteDataRepository.TicketsService.GetTicketByTicketGuid(ticket.Guid).TransferState);

            // Logging out shows LaunchPage; its back arrow asks for supervisor approval before
            // connection settings open.
            var back = Assert.IsType<LaunchPage>(Journey.Menu(root, MenuType.LogOut)).FindByName<View>("BackArrowImage");
            back.GestureRecognizers.OfType<TapGestureRecognizer>().Single().SendTapped(back);
            var approval = AppStart.WaitFor(() => PopupNavigation.Instance.PopupStack.OfType<SuperVisorApprovalPage>().LastOrDefault());
            // Zip pairs each entry box, first to fourth, with one digit of the supervisor
            // password.
            foreach (var (box, digit) in new[] { "firstPinEntry", "secondPinEntry", "thirdPinEntry", "fourthPinEntry" }.Zip(Journey.SupervisorPassword))
                approval.FindByName<Entry>(box).Text = digit.ToString();
            approval.ViewModel.DoneCommand.Execute(null);
            var page = AppStart.WaitFor(() => Host.Launcher.ShownPage() as ConnectionSettings);
            // The station data has to load and requests settle before Done, so the refusal comes
            // from the server change alone.
            AppStart.WaitFor(() => page.ViewModel.POSStationData);
            HttpRequests.WaitUntilQuiet();

            int shown = UserDialogs.Shown.Count;
            // Only the port changes, which points the page at the other back office on the same
            // host.
            page.ViewModel.Port = other.Port.ToString();
            page.ViewModel.DoneCommand.Execute(null);
            string message = mode == "Offline" ? AppResources.OfflineInvalidSyncInfo : AppResources.MixModeInvalidSyncInfo;
            Assert.NotNull(AppStart.WaitFor(() => UserDialogs.Shown.Skip(shown).FirstOrDefault(d => d.Message == message)));
            HttpRequests.WaitUntilQuiet();
            Assert.Same(page, Host.Launcher.ShownPage());
            // The stored Port property, the station and the ticket's unsent state must all be as
            // before the refused change.
            Assert.Equal(backOffice.Port.ToString(), SqlLiteDatabase.GetSqlLiteDataBase().Connection.Find<Properties>(Constants.Port).Value);
            Assert.Equal(station, SqlLiteDatabase.GetSqlLiteDataBase().Connection.Table<PosCard>().Single().Guid);
            Assert.Equal((int)TransferTicketState.NotTransferred, SqlLiteDataRepository.TicketsService.GetTicketByTicketGuid(ticket.Guid).TransferState);
        }

        /// <summary>A port on 127.0.0.1 that nothing listens on.</summary>
        private static string ClosedPort()
        {
            // Port 0 lets the system pick a free port; after Stop, LocalEndpoint still reports the
            // port the listener had bound, which is then returned.
            var closed = new TcpListener(IPAddress.Loopback, 0);
            closed.Start();
            closed.Stop();
            return ((IPEndPoint)closed.LocalEndpoint).Port.ToString();
        }
    }
}

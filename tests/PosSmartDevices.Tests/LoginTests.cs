/*
 * Drives the app's login against a BackOffice stub and asserts which page Host.Launcher shows
 * afterwards, for Online, Offline and Mix stations, refused passwords, auto-lock, the menu and a
 * second login. Each test builds its own BackOffice; all but the offline test dispose it through
 * using, while that test disposes it between two logins. The tests share process-wide state
 * through singletons: InMemoryDataRepository, SqlLiteDatabase, UserDialogs.Shown,
 * AutoLockTimer.Timer and App.Navigator.
 */
using System.Linq;
using System.Threading;
using Acr.UserDialogs;
using PosSmartDevices.Common;
using PosSmartDevices.Data;
using PosSmartDevices.Models;
using PosSmartDevices.SqlLite;
using PosSmartDevices.Enum;
using PosSmartDevices.Pages;
using PosSmartDevices.Pages.Base;
using PosSmartDevices.Pages.Orders;
using PosSmartDevices.Pages.SpecialOffers;
using PosSmartDevices.Resources;
using Xunit;

namespace PosSmartDevices.Tests
{
    public class LoginTests
    {
        [Fact]
        public void CashierLogsInToTheSaleScreenOfTheOpenShift()
        {
            using var backOffice = new BackOffice();
            var launch = Journey.SyncedStation(backOffice);
            // The shift is opened only after the station's sync and before the login, so the login
            // finds it and opens the sale screen rather than the register page.
            Journey.ShiftOpenOnBackOffice(backOffice);
            var root = Journey.LoggedIn(launch);
            Assert.IsType<MenuPage>(root.Master);
            Assert.IsType<MaterialView>(Host.Launcher.ShownPage());
        }

        [Fact]
        public void CashierWithNoShiftLogsInToTheShiftsPage()
        {
            using var backOffice = new BackOffice();
            // With no shift opened, the login lands on RegisterPage instead of MaterialView.
            Journey.LoggedIn(backOffice);
            Assert.IsType<RegisterPage>(Host.Launcher.ShownPage());
        }

        [Fact]
        public void OfflineStationLogsInToItsLocalShiftWithNoServer()
        {
            // Not declared with using, because the server must stop partway through, before the
            // second login, rather than at the end of the test.
            var backOffice = new BackOffice();
            var root = Journey.LoggedIn(backOffice, Journey.OfflineStation);
            Journey.ShiftOpenOnBackOffice(backOffice, Journey.OfflineStation);
            // A sync brings the station's open shift into SQLite.
            Journey.SyncFromSettings(root, "SynchronizeCustomers");
            var launch = Assert.IsType<LaunchPage>(Journey.Menu(root, MenuType.LogOut));
            // From here on nothing answers on the back office's port, so the login below can only
            // use what the sync stored in SQLite.
            backOffice.Dispose();

            Journey.TypePassword(launch, Journey.CashierPassword);
            Assert.NotNull(AppStart.WaitFor(() => Host.Launcher.ShownPage() as MaterialView));
        }

        [Fact]
        public void MixStationLoginKeepsItsShiftCountersLocally()
        {
            using var backOffice = new BackOffice();
            var launch = Journey.SyncedStation(backOffice, Journey.MixStation);
            Journey.ShiftOpenOnBackOffice(backOffice, Journey.MixStation);
            Journey.LoggedIn(launch);
            Assert.IsType<MaterialView>(Host.Launcher.ShownPage());
            var shift = InMemoryDataRepository.GetInMemoryDataRepository().CurrentShift;
            // Single() also requires that the Mix login wrote exactly one MixModeInfo row, keyed
            // to the shift now held in memory.
            Assert.Equal(shift.GUID, SqlLiteDatabase.GetSqlLiteDataBase().Connection.Table<MixModeInfo>().Single().ShiftGuid);
        }

        [Fact]
        public void WrongOrNonNumericPasswordIsRefused()
        {
            using var backOffice = new BackOffice();
            var launch = Journey.SyncedStation(backOffice);
            // One password is wrong and one is not numeric; the loop checks that both are refused
            // in the same way.
            foreach (string password in new[] { "4321", "12a4" })
            {
                // Only dialogs shown after this count are searched, so the first password's
                // failure message cannot satisfy the second password's check.
                int shown = UserDialogs.Shown.Count;
                Journey.TypePassword(launch, password);
                Assert.NotNull(AppStart.WaitFor(() => UserDialogs.Shown.Skip(shown).FirstOrDefault(d => d.Message == AppResources.LoginFailedMsg)));
                // A refused login leaves the same LaunchPage instance on screen.
                Assert.Same(launch, Host.Launcher.ShownPage());
            }
        }

        [Fact]
        public void AutoLockReturnsToLaunchPageAfterItsInterval()
        {
            using var backOffice = new BackOffice();
            Journey.LoggedIn(backOffice);
            Assert.IsType<RegisterPage>(Host.Launcher.ShownPage());
            // The interval is whole minutes in Properties (2 by default); the timer the login
            // started is shortened on the app's own timer.
            Assert.Equal(2 * 60000, AutoLockTimer.Timer.Interval);
            // The test shortens the interval to one second so the lock happens quickly.
            AutoLockTimer.Timer.Interval = 1000;
            // Taps on the page restart the count: two seconds of taps keep it unlocked.
            var page = (ContentPageBase)Host.Launcher.ShownPage();
            // Twenty taps, 100 ms apart, span two seconds, and each tap comes well inside the
            // one-second interval, so the lock never fires during the loop.
            for (int i = 0; i < 20; i++)
            {
                Thread.Sleep(100);
                page.TappedCommand.Execute(null);
            }
            Assert.Same(page, Host.Launcher.ShownPage());
            // With no more taps, the one-second interval runs out and the launch page returns.
            Assert.NotNull(AppStart.WaitFor(() => Host.Launcher.ShownPage() as LaunchPage));
        }

        [Fact]
        public void EachMenuEntryOpensItsPageAndLogOutReturnsToLaunchPage()
        {
            using var backOffice = new BackOffice();
            var launch = Journey.SyncedStation(backOffice);
            Journey.ShiftOpenOnBackOffice(backOffice);
            var root = Journey.LoggedIn(launch);
            Assert.IsType<MaterialView>(Journey.Menu(root, MenuType.Products));
            Assert.IsType<OrdersManagementPage>(Journey.Menu(root, MenuType.Orders));
            Assert.IsType<SpecialOffersPage>(Journey.Menu(root, MenuType.SpecialOffers));
            Assert.IsType<RegisterPage>(Journey.Menu(root, MenuType.Register));
            Assert.IsType<ReportsPage>(Journey.Menu(root, MenuType.Reports));
            Assert.IsType<SettingsPage>(Journey.Menu(root, MenuType.Settings));
            // LogOut is checked last, because it leaves the menu and returns to the launch page.
            Assert.IsType<LaunchPage>(Journey.Menu(root, MenuType.LogOut));
        }

        [Fact]
        public void LoggedOutAndInAgainWithNoShiftAMenuEntryLeavesOnlyItsPage()
        {
            using var backOffice = new BackOffice();
            var root = Journey.LoggedIn(backOffice);
            // The login shows the register page over the log-out's LaunchPage, itself over the first register page.
            Assert.Same(root, Journey.LoggedIn(Assert.IsType<LaunchPage>(Journey.Menu(root, MenuType.LogOut))));
            Assert.IsType<SettingsPage>(Journey.Menu(root, MenuType.Settings));
            // After the second login and a menu choice, only the root page and SettingsPage remain
            // on the stack; the earlier register and launch pages are gone.
            Assert.Equal(new[] { typeof(ContentPageBase), typeof(SettingsPage) }, App.Navigator.Navigation.NavigationStack.Select(p => p.GetType()));
        }
    }
}

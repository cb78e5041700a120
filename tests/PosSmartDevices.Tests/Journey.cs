using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using PosSmartDevices.Common;
using PosSmartDevices.Data;
using PosSmartDevices.Enum;
using PosSmartDevices.Models;
using PosSmartDevices.Pages;
using PosSmartDevices.Pages.SettingViews;
using PosSmartDevices.SqlLite;
using SQLite;
using Syncfusion.XForms.Buttons;
using Syncfusion.XForms.ComboBox;
using Xamarin.Forms;
using Xunit;

namespace PosSmartDevices.Tests
{
    /// <summary>
    /// The start path as the program joins it, one step a method, each through the app's own
    /// pages and page models: behind registration → ConnectionSettings → station chosen and synced
    /// → LaunchPage → logged in (RootPage with MaterialView or RegisterPage).
    /// </summary>
    public static class Journey
    {
        /// <summary>The test run's own data folder is set before the database is first opened.</summary>
        static Journey() => RuntimeHelpers.RunClassConstructor(typeof(AppStart).TypeHandle);

        /// <summary>The seed's stations (DataTransferMode Online, Offline, Mix), its cashier's password and its supervisor's.</summary>
        public static readonly Guid OnlineStation = new Guid("11111111-0000-0000-0000-000000000001");
        public static readonly Guid OfflineStation = new Guid("11111111-0000-0000-0000-000000000002");
        public static readonly Guid MixStation = new Guid("11111111-0000-0000-0000-000000000003");
        public const string CashierPassword = "1234";
        public const string SupervisorPassword = "9999";
        public static readonly Guid Cashier = new Guid("e0000000-0000-0000-0000-000000000001");

        /// <summary>A fresh install behind registration, pointed at the back office: ConnectionSettings with its station list loaded.</summary>
        public static ConnectionSettings ConnectionSettings(BackOffice backOffice)
        {
            AppStart.Wipe();
            AppStart.Start();
            AppStart.StoreRegistration(backOffice.Port);
            var page = Assert.IsType<ConnectionSettings>(AppStart.Start());
            Assert.NotNull(AppStart.WaitFor(() => page.ViewModel.POSStationData));
            return page;
        }

        /// <summary>Picks the station on ConnectionSettings and taps Sync, as the user does.</summary>
        public static void ChooseStationAndSync(ConnectionSettings page, Guid station)
        {
            page.FindByName<SfComboBox>("posStationComboBox").Pick(page.ViewModel.POSStationData.Single(p => p.Guid == station));
            page.ViewModel.DoneCommand.Execute(null);
        }

        /// <summary>A fresh install behind registration, the station chosen and synced through ConnectionSettings: LaunchPage shown.</summary>
        public static LaunchPage Synced(BackOffice backOffice, Guid station)
        {
            ChooseStationAndSync(ConnectionSettings(backOffice), station);
            return AppStart.WaitFor(() => Host.Launcher.ShownPage() as LaunchPage, 60) ?? throw new Xunit.Sdk.XunitException("no LaunchPage after sync");
        }

        /// <summary>Copies of the database just after a station's first full sync in this test run.</summary>
        private static readonly Dictionary<Guid, string> synced = new Dictionary<Guid, string>();

        /// <summary>
        /// The station bound and fully synced: LaunchPage shown. The first time a station is asked
        /// for, the sync runs through ConnectionSettings; later, the database it left is put back
        /// and the app started again on it, pointed at this back office (a sync paces its steps
        /// for the eye, half a second each).
        /// </summary>
        public static LaunchPage SyncedStation(BackOffice backOffice, Guid? station = null)
        {
            var guid = station ?? OnlineStation;
            var connection = SqlLiteDatabase.GetSqlLiteDataBase().Connection;
            if (synced.TryGetValue(guid, out string copy))
            {
                using (var saved = new SQLiteConnection(copy))
                    saved.Backup(connection.DatabasePath);
                connection.Update(new Properties { Key = Constants.Port, Value = backOffice.Port.ToString() });
                return Assert.IsType<LaunchPage>(AppStart.Start());
            }
            var page = Synced(backOffice, guid);
            connection.Backup(synced[guid] = Path.Combine(Path.GetTempPath(), "pos-tests", "synced-" + guid + "-" + Guid.NewGuid().ToString("N") + ".db3"));
            return page;
        }

        /// <summary>Types the password on LaunchPage and taps Login, as the user does.</summary>
        public static void TypePassword(LaunchPage page, string password)
        {
            page.ViewModel.Password = password;
            page.ViewModel.LoginCommand.Execute(null);
        }

        /// <summary>Logs in on LaunchPage: RootPage shown, with MaterialView when the employee's shift is open, else RegisterPage.</summary>
        public static RootPage LoggedIn(LaunchPage page, string password = CashierPassword)
        {
            TypePassword(page, password);
            var root = AppStart.WaitFor(() => Application.Current.MainPage as RootPage) ?? throw new Xunit.Sdk.XunitException("no RootPage after login");
            AppStart.WaitFor(() => Host.Launcher.ShownPage() is MaterialView || Host.Launcher.ShownPage() is RegisterPage ? root : null);
            Settled();
            return root;
        }

        /// <summary>The page shown, once the sale screen has its ticket's number (asked of the back office as it opens).</summary>
        private static Page Settled()
        {
            var page = Host.Launcher.ShownPage();
            if (page is MaterialView sale)
                AppStart.WaitFor(() => sale.ViewModel.CurrentTicket?.Number > 0 ? sale : null);
            return page;
        }

        /// <summary>
        /// Opens the cashier's shift on the station for this device at the back office, as an
        /// earlier open-shift on this device leaves it (the next login then finds it).
        /// </summary>
        public static void ShiftOpenOnBackOffice(BackOffice backOffice, Guid? station = null)
        {
            var card = SqlLiteDatabase.GetSqlLiteDataBase().Connection.Table<PosCard>().Single();
            string reply = backOffice.Post("api/POSShifts/OpenShift", $"{{ \"PosGuid\": \"{station ?? OnlineStation}\", \"EmployeeId\": \"{Cashier}\", " +
                $"\"DeviceId\": \"{InMemoryDataRepository.GetInMemoryDataRepository().DeviceId}\", \"SaleBillType\": \"{card.SaleBillTypeGUID}\" }}");
            Assert.Equal("4", reply);
        }

        /// <summary>Picks a menu entry in RootPage's menu, as the user does, and returns the page then shown.</summary>
        public static Page Menu(RootPage root, MenuType entry)
        {
            root.IsPresented = true;
            var list = ((MenuPage)root.Master).FindByName<ListView>("ListViewMenu");
            list.SelectedItem = ((MenuPage)root.Master).Menu.Single(m => m.MenuType == entry);
            AppStart.WaitFor(() => root.IsPresented ? null : root);
            return Settled();
        }

        /// <summary>
        /// Settings › Synchronization from the menu: the box (its StyleId, e.g. "SynchronizeCustomers")
        /// checked and Sync tapped, as the user does; returns once the sync is over (Done unchecks the boxes).
        /// </summary>
        public static void SyncFromSettings(RootPage root, string box)
        {
            var view = ((SettingsPage)Menu(root, MenuType.Settings)).FindByName<SynchronizationSettingsView>("_synchronizationSettingsView");
            var checkBox = Descendants(view).OfType<SfCheckBox>().Single(c => c.StyleId == box);
            checkBox.IsChecked = true;
            view.ViewModel.DoneCommand.Execute(null);
            Assert.NotNull(AppStart.WaitFor(() => checkBox.IsChecked == false ? checkBox : null, 60));
        }

        /// <summary>
        /// Does what takes the user back to the page and waits until it has come on screen (its
        /// appearing done) and shows what is expected, as the user sees it before touching it.
        /// </summary>
        public static void BackOnScreen(Page page, Action action, Func<bool> expected)
        {
            bool appeared = false;
            EventHandler handler = (sender, e) => appeared = true;
            page.Appearing += handler;
            action();
            Assert.NotNull(AppStart.WaitFor(() => appeared && expected() ? page : null));
            page.Appearing -= handler;
        }

        private static IEnumerable<Element> Descendants(Element element) =>
            ((IElementController)element).LogicalChildren.SelectMany(c => new[] { c }.Concat(Descendants(c)));

        /// <summary>A synced station and its cashier logged in.</summary>
        public static RootPage LoggedIn(BackOffice backOffice, Guid? station = null, string password = CashierPassword) => LoggedIn(SyncedStation(backOffice, station), password);
    }
}

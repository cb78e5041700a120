using System;
using System.Linq;
using PosSmartDevices.Data;
using PosSmartDevices.Models;
using PosSmartDevices.Pages;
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
        /// <summary>The seed's Online station, its cashier's password and its supervisor's.</summary>
        public static readonly Guid OnlineStation = new Guid("11111111-0000-0000-0000-000000000001");
        public const string CashierPassword = "1234";
        public const string SupervisorPassword = "9999";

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

        /// <summary>The station bound and fully synced: LaunchPage shown.</summary>
        public static LaunchPage SyncedStation(BackOffice backOffice, Guid? station = null)
        {
            ChooseStationAndSync(ConnectionSettings(backOffice), station ?? OnlineStation);
            return AppStart.WaitFor(() => Host.Launcher.ShownPage() as LaunchPage, 60) ?? throw new Xunit.Sdk.XunitException("no LaunchPage after sync");
        }
    }
}

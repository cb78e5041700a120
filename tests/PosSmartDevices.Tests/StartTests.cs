/*
 * Drives the app from a wiped store through its start-up paths and checks which page each one
 * lands on. A fresh start shows device registration. There the subscription service's plans fail
 * to load, and a filled-in registration is refused, so the stored status stays short of
 * registered. A start after a stored registration shows connection settings instead. One more
 * start leaves every static service property of the two repositories set, along with two services
 * resolved through DependencyService.
 */
using System.Linq;
using Acr.UserDialogs;
using PosSmartDevices.Common;
using PosSmartDevices.Data;
using PosSmartDevices.Pages;
using PosSmartDevices.Pages.SettingViews;
using PosSmartDevices.Resources;
using PosSmartDevices.Utilities;
using Xunit;

namespace PosSmartDevices.Tests
{
    public class StartTests
    {
        /// <summary>
        /// Waits for the newest recorded alert with exactly this text; because the dialog list
        /// isn't skipped past a count, a matching alert shown earlier in the test also satisfies
        /// it.
        /// </summary>
        private static ShownDialog WaitForAlert(string message)
        {
            return AppStart.WaitFor(() => UserDialogs.Shown.LastOrDefault(d => d.Kind == DialogKind.Alert && d.Message == message));
        }

        [Fact]
        public void FreshStartShowsRegistrationAndTheSubscriptionServiceRefusesIt()
        {
            AppStart.Wipe();
            // On a wiped store, Start must return the registration page before any field is
            // filled.
            var page = Assert.IsType<DeviceRegistration>(AppStart.Start());
            // The product plans can't be had from the subscription service.
            Assert.NotNull(WaitForAlert(AppResources.DeviceRegistrationLoadSubscriptionPlanDataError));

            var deviceInfo = page.ViewModel.CurrentDeviceInfo;
            deviceInfo.ClientName = "Client";
            deviceInfo.BussinessUnit = "Shop";
            deviceInfo.ProductPlanId = 1;
            deviceInfo.ServerIP = "127.0.0.1";
            page.ViewModel.DoneCommand.Execute(null);

            Assert.NotNull(WaitForAlert(AppResources.DeviceRegisterMsgError));
            Assert.IsType<DeviceRegistration>(Host.Launcher.ShownPage());
            // The ?. makes a missing device-info row count as unregistered too, since null differs
            // from DeviceRegistered.
            Assert.NotEqual(AuthenticationCode.DeviceRegistered, SqlLiteDataRepository.DeviceInfoService.Get()?.RegistrationStatus);
        }

        [Fact]
        public void StartBehindRegistrationShowsConnectionSettings()
        {
            AppStart.Wipe();
            AppStart.Start();
            // The registration is stored between two starts, so only the second Start has to
            // choose ConnectionSettings.
            AppStart.StoreRegistration(5080);
            Assert.IsType<ConnectionSettings>(AppStart.Start());
        }

        [Fact]
        public void EveryServiceTheRepositoriesResolveIsRegistered()
        {
            AppStart.Start();
            // Each static property is read with a null target; every one left null yields
            // "Class.Property", so a failure names all missing services at once.
            var missing = typeof(DataRepository).GetProperties().Concat(typeof(SqlLiteDataRepository).GetProperties())
                .Where(property => property.GetValue(null) == null).Select(property => property.DeclaringType.Name + "." + property.Name);
            Assert.Empty(missing);
            Assert.NotNull(Xamarin.Forms.DependencyService.Get<DataSynchronizer>());
            Assert.NotNull(Xamarin.Forms.DependencyService.Get<PosSmartDevices.Services.SqlLiteServices.SqlLiteMixModeService>());
        }
    }
}

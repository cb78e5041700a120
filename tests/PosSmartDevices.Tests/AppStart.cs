using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Host;
using PosSmartDevices.Common;
using PosSmartDevices.Data;
using PosSmartDevices.Enum;
using PosSmartDevices.Interfaces;
using PosSmartDevices.SqlLite;
using Xamarin.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PosSmartDevices.Tests
{
    /// <summary>
    /// Starts the app as examples/Host does, in a data folder of the test run's own. The app's
    /// services keep the database they first opened for the life of the process, so a fresh
    /// install is played by emptying that database.
    /// </summary>
    public static class AppStart
    {
        static AppStart()
        {
            string folder = Path.Combine(Path.GetTempPath(), "pos-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", folder);
        }

        /// <summary>
        /// The data folder is set as the test assembly loads: a test may open the database before
        /// it meets AppStart, and would then use the one in the user's home that other runs share.
        /// </summary>
        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void DataFolder() => System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(AppStart).TypeHandle);

        /// <summary>
        /// Empties the database, as a new install finds it.
        /// </summary>
        public static void Wipe()
        {
            var connection = SqlLiteDatabase.GetSqlLiteDataBase().Connection;
            foreach (string table in connection.QueryScalars<string>("SELECT name FROM sqlite_master WHERE type = 'table' AND name NOT LIKE 'sqlite_%'"))
                connection.Execute("DROP TABLE \"" + table + "\"");
        }

        /// <summary>
        /// Timers that tests saw the app start and that run until its process ends (the delivery
        /// board's driver refresh); Start stops them with the old process.
        /// </summary>
        private static readonly List<IAdvancedTimer> Timers = new List<IAdvancedTimer>();

        public static void StopAtNextStart(object model, string timerField) => Timers.Add((IAdvancedTimer)model.GetType().GetField(timerField).GetValue(model));

        /// <summary>
        /// Starts the app and returns the page it shows. A start is a new process on the device:
        /// the app's in-memory state begins empty.
        /// </summary>
        public static Page Start()
        {
            Timers.ForEach(timer => timer.StopTimer());
            Timers.Clear();
            Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopAllAsync(false).Wait();
            // The one repository begins as a new one (the services keep the instance they first met).
            var repository = InMemoryDataRepository.GetInMemoryDataRepository();
            var fresh = new InMemoryDataRepository();
            foreach (var field in typeof(InMemoryDataRepository).GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                field.SetValue(repository, field.GetValue(fresh));
            typeof(App).GetProperty(nameof(App.Master)).SetValue(null, null);
            typeof(App).GetProperty(nameof(App.Navigator)).SetValue(null, null);
            Configuration.ServerName = Configuration.ServiceConnectionType = Configuration.DeviceId = null;
            Launcher.Start();
            return Launcher.ShownPage();
        }

        /// <summary>
        /// Leaves in the database what a successful registration with the subscription service
        /// leaves, through the app's own services (the service itself can't be reached here), with
        /// the back office at 127.0.0.1 and the given port. The next start goes on behind the
        /// licence check.
        /// </summary>
        public static void StoreRegistration(int port)
        {
            var repository = InMemoryDataRepository.GetInMemoryDataRepository();
            var deviceInfo = repository.CurrentDeviceInfo;
            deviceInfo.RegistrationStatus = AuthenticationCode.DeviceRegistered;
            deviceInfo.ServerIP = "127.0.0.1";
            deviceInfo.Port = port.ToString();
            SqlLiteDataRepository.DeviceInfoService.InsertOrReplace(deviceInfo).Wait();
            repository.InitializePropertiesTable(deviceInfo.DeviceIdentifier, deviceInfo.ServerIP, deviceInfo.Port, ServiceConnectionType.http);
        }

        /// <summary>
        /// Lets awaited calls finish until the value is there.
        /// </summary>
        public static T WaitFor<T>(Func<T> value, int seconds = 20) where T : class
        {
            var until = DateTime.UtcNow.AddSeconds(seconds);
            T result;
            while ((result = Read(value)) == null && DateTime.UtcNow < until)
                Task.Delay(20).Wait();
            return result;
        }

        /// <summary>
        /// The app goes on in the thread pool after an await, so a page being changed there may
        /// not be readable yet: that read counts as no value.
        /// </summary>
        private static T Read<T>(Func<T> value) where T : class
        {
            try
            {
                return value();
            }
            catch (NullReferenceException)
            {
                return null;
            }
        }
    }
}

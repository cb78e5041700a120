/*
 * Chooses the first page from the device's registration and sync state, and switches session state
 * on login and logoff. Before the first page is picked, the constructor records the platform
 * language code, initializes the SQLite database and loads device info from the in-memory
 * repository. Login initializes the data services and starts the auto-lock timer, and LogOff stops
 * that timer. The static properties hold the screen size, navigation and root pages, a timer, and
 * a flag for returning from native printing, which LaunchPage reads.
 */
using Syncfusion.Licensing;
using System;
using System.Globalization;
using PosSmartDevices.Common;
using PosSmartDevices.Data;
using PosSmartDevices.Interfaces;
using PosSmartDevices.PageModels;
using PosSmartDevices.Pages;
using PosSmartDevices.Pages.SettingViews;
using PosSmartDevices.Resources;
using PosSmartDevices.SqlLite;
using PosSmartDevices.Utilities;
using Xamarin.Forms;

namespace PosSmartDevices
{
	public partial class App
	{
		public static int ScreenWidth { get; set; }
		public static int ScreenHeight { get; set; }
		public static NavigationPage Navigator { get; internal set; }
		public static RootPage Master { get; internal set; }
		public static IAdvancedTimer Timer { get; set; }

		public bool IsLoggedIn { get; private set; }

		public static bool IsNavigateBackFromNativePrint { get; set; }
		public App()
		{
			SyncfusionLicenseProvider.RegisterLicense("YOUR_SYNCFUSION_LICENSE_KEY");
			InitializeComponent();
			IsLoggedIn = false;

			// Built from the two-letter ISO name of the current UI culture, for example "en".
			Common.Configuration.PlatformCultureLangCode = new PlatformCulture(System.Globalization.CultureInfo.CurrentUICulture.TwoLetterISOLanguageName).LanguageCode;
			// The database is initialized before any repository call below.
			SqlLiteDatabase.GetSqlLiteDataBase().InitializeSqlLiteDataBase();

			NavigationPage navPage = null;
			var inMemoryDataRepository = InMemoryDataRepository.GetInMemoryDataRepository();
			inMemoryDataRepository.InitDeviceInfo();
			// An unregistered device goes to registration. A registered device whose data sync is
			// not finished goes to connection settings. Every other device goes to the launch
			// page.
			if (inMemoryDataRepository.CurrentDeviceInfo.RegistrationStatus != AuthenticationCode.DeviceRegistered)
			{
				navPage = new NavigationPage(new DeviceRegistration());
			}
			else
			{
				if (!inMemoryDataRepository.CurrentDeviceInfo.IsDataSyncCompleted)
				{
					navPage = new NavigationPage(new ConnectionSettings(null));
				}
				else
				{
                    // Both branches open LaunchPage. LaunchPage itself checks
                    // IsNavigateBackFromNativePrint and logs in automatically when it is set.
                    if (IsNavigateBackFromNativePrint)
					{
                       navPage = new NavigationPage(new LaunchPage());
                    }
					else
					{
                       navPage = new NavigationPage(new LaunchPage());
                    }
				}
			}
			MainPage = navPage;
		}

		/// <summary>
		/// Null when Application.Current is not an App, because of the as cast.
		/// </summary>
		public static App CurrentApp { get { return Application.Current as App; } }

		public static string Version { get; set; }

		public static string Name
		{
			get { return AppResources.AppName; }
		}

		/// <summary>
		/// The auto-lock interval is read from AutoLockDuration only here, so a changed duration
		/// applies from the next Login.
		/// </summary>
		public void Login()
		{
			IsLoggedIn = true;
			DataRepository.ExternalOperationService.Initialize();
			SqlLiteDataRepository.ExternalOperationService.Initialize();
			SqlLiteDataRepository.MaterialsService.Initialize();
			Common.AutoLockTimer.SetInterval(InMemoryDataRepository.GetInMemoryDataRepository().Properties.AutoLockDuration);
			Common.AutoLockTimer.Start();
		}

		/// <summary>
		/// LaunchPage calls this in its constructor, so building the login page ends any running
		/// session.
		/// </summary>
		public void LogOff()
		{
			IsLoggedIn = false;
			Common.AutoLockTimer.Stop();
		}

		protected override void OnStart()
		{
			// Handle when your app starts
		}

		protected override void OnSleep()
		{
			// Handle when your app sleeps
		}

		protected override void OnResume()
		{
			// Handle when your app resumes
		}
	}
}

/*
 * This Android entry activity sets up the UI and image libraries, starts the shared Forms
 * application, then records the screen size for shared code. Orientation, screen size and locale
 * changes are declared as handled, so rotation does not recreate the activity or rerun OnCreate.
 * On every resume the UI culture is reset from the language stored in the SQLite properties.
 * Permission results are forwarded to Xamarin.Essentials, and back presses go to the popup library
 * first. CustomLogger routes the image loader's messages to the console.
 */
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using System.Reflection;
using Xamarin.Essentials;
using System.Globalization;
using PosSmartDevices.Common;
using Rg.Plugins.Popup;
using Syncfusion.Licensing;
using Acr.UserDialogs;
using POSSmartDevices.Droid.Services;
using ImageCircle.Forms.Plugin.Droid;
using PosSmartDevices.SqlLite;
using PosSmartDevices.Utilities;
using Plugin.Toasts;
using Xamarin.Forms;
using PosSmartDevices.Controls;

namespace PosSmartDevices.Droid
{
    [Activity(Label = "altero POS Pro", Icon = "@drawable/poslogo", Theme = "@style/MainTheme", MainLauncher = true, ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation | ConfigChanges.Locale, ScreenOrientation = ScreenOrientation.SensorLandscape)]
    public class MainActivity : global::Xamarin.Forms.Platform.Android.FormsAppCompatActivity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            // These are set before base.OnCreate, which uses these layouts for the tab bar and
            // toolbar.
            TabLayoutResource = Resource.Layout.Tabbar;
            ToolbarResource = Resource.Layout.Toolbar;

            SyncfusionLicenseProvider.RegisterLicense("YOUR_SYNCFUSION_LICENSE_KEY");
            base.OnCreate(savedInstanceState);
            FFImageLoading.Forms.Platform.CachedImageRenderer.Init(enableFastRenderer: false);
            var config = new FFImageLoading.Config.Configuration()
            {
                VerboseLogging = false,
                VerbosePerformanceLogging = false,
                VerboseMemoryCacheLogging = false,
                VerboseLoadingCancelledLogging = false,
                Logger = new CustomLogger()
            };
            FFImageLoading.ImageService.Instance.Initialize(config);
            Xamarin.Forms.Forms.SetFlags("FastRenderers_Experimental");
            Popup.Init(this, savedInstanceState);
            DependencyService.Register<ToastNotificatorImplementation>();
            ToastNotificatorImplementation.Init(this);
            ImageCircleRenderer.Init();
            UserDialogs.Init(this);
            App.Version = Assembly.GetExecutingAssembly().GetName().Version.ToString();
            MR.Gestures.Android.Settings.LicenseKey = "YOUR_MR_GESTURES_LICENSE_KEY";
            Platform.Init(this, savedInstanceState);
            // Forms must be initialised before LoadApplication builds App. Forms.Context is read
            // only after that, and it is cast to this activity.
            Xamarin.Forms.Forms.Init(this, savedInstanceState);
            LoadApplication(new App());
            var activity = (Android.App.Activity)Xamarin.Forms.Forms.Context;
            var window = activity.Window;
            // AdjustPan moves the window to keep the focused field visible when the keyboard
            // opens, instead of resizing the layout.
            window.SetSoftInputMode(Android.Views.SoftInput.AdjustPan);
            // These are raw pixels, not density-independent units: a device reporting 1920 by 1080
            // stores exactly those values.
            App.ScreenWidth = Resources.DisplayMetrics.WidthPixels;
            App.ScreenHeight = Resources.DisplayMetrics.HeightPixels;
        }
        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Android.Content.PM.Permission[] grantResults)
        {
            Xamarin.Essentials.Platform.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
        }
        protected override void OnResume()
        {
            base.OnResume();
            PropertiesDictionary propertiesDictionary = new PropertiesDictionary(SqlLiteDatabase.GetSqlLiteDataBase().Connection);
            // This runs on each resume, so a language saved in settings takes effect when the app
            // returns to the foreground. It sets the default UI culture for threads that have not
            // set their own. An unknown language code makes the CultureInfo constructor throw.
            CultureInfo.DefaultThreadCurrentUICulture = propertiesDictionary != null ? new CultureInfo(propertiesDictionary.GetAppLanguage()) : new CultureInfo(Common.Constants.DefaultLanguageCode);
        }
        public override void OnBackPressed()
        {
            // base.OnBackPressed is passed as the fallback for when no open popup handles the key.
            Popup.SendBackPressed(base.OnBackPressed);
        }
    }
    public class CustomLogger : FFImageLoading.Helpers.IMiniLogger
    {
        public void Debug(string message)
        {
            System.Console.WriteLine(message);
        }

        public void Error(string errorMessage)
        {
            System.Console.WriteLine(errorMessage);
        }

        public void Error(string errorMessage, System.Exception ex)
        {
            // Appends the exception, with its stack trace from ToString, on a new line after the
            // message and logs both through the single-argument overload.
            Error(errorMessage + System.Environment.NewLine + ex.ToString());
        }
    }
}

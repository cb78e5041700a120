// Stand-in for Android.App, Android.Content, Android.OS, Android.Runtime, Android.Util and
// Android.Provider: the activity lifecycle, the context and its services, and the device's
// display (a landscape tablet), log and settings.
using System;
using System.Collections.Generic;
using System.IO;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.OS;
using Android.Views;

namespace Android.Runtime
{
    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
    public sealed class GeneratedEnumAttribute : Attribute
    {
    }
}

namespace Android.OS
{
    public class Bundle : Java.Lang.Object
    {
    }

    public interface IBinder
    {
    }

    internal class Binder : Java.Lang.Object, IBinder
    {
    }

    public class CancellationSignal : Java.Lang.Object
    {
        public bool IsCanceled { get; private set; }

        public void Cancel()
        {
            IsCanceled = true;
        }
    }

    public class ParcelFileDescriptor : Java.Lang.Object
    {
        internal ParcelFileDescriptor(Java.IO.FileDescriptor fileDescriptor)
        {
            FileDescriptor = fileDescriptor;
        }

        public Java.IO.FileDescriptor FileDescriptor { get; }
    }
}

namespace Android.Content.PM
{
    [Flags]
    public enum ConfigChanges
    {
        Locale = 0x4,
        Orientation = 0x80,
        ScreenSize = 0x400
    }

    public enum ScreenOrientation
    {
        SensorLandscape = 6
    }

    public enum Permission
    {
        Denied = -1,
        Granted = 0
    }
}

namespace Android.Util
{
    public class DisplayMetrics : Java.Lang.Object
    {
        public int WidthPixels { get; set; }
        public int HeightPixels { get; set; }
        public float Density { get; set; }
    }

    public enum ComplexUnitType
    {
        Px = 0
    }

    /// <summary>
    /// The device log goes to the standard error stream.
    /// </summary>
    public static class Log
    {
        /// <summary>
        /// Always returns 0 here, whereas Android's Log.i returns the number of bytes written.
        /// </summary>
        public static int Info(string tag, string msg)
        {
            Console.Error.WriteLine("I/" + tag + ": " + msg);
            return 0;
        }
    }
}

namespace Android.Content.Res
{
    public class Resources : Java.Lang.Object
    {
        /// <summary>
        /// These are fixed values. On a device they come from the actual display and its density.
        /// </summary>
        public Android.Util.DisplayMetrics DisplayMetrics { get; } = new Android.Util.DisplayMetrics
        {
            WidthPixels = 1280,
            HeightPixels = 800,
            Density = 1f
        };
    }
}

namespace Android.Content
{
    public class Context : Java.Lang.Object
    {
        public const string InputMethodService = "input_method";
        public const string PrintService = "print";

        private static readonly Resources resources = new Resources();
        private static readonly ContentResolver contentResolver = new ContentResolver();
        private static readonly List<Intent> startedActivities = new List<Intent>();

        public Resources Resources => resources;

        public ContentResolver ContentResolver => contentResolver;

        public Java.Lang.Object GetSystemService(string name)
        {
            switch (name)
            {
                case InputMethodService:
                    return new Android.Views.InputMethods.InputMethodManager();
                case PrintService:
                    return new Android.Print.PrintManager();
                default:
                    return null;
            }
        }

        /// <summary>
        /// No other app is installed on the device, so a started activity is only recorded.
        /// </summary>
        public virtual void StartActivity(Intent intent)
        {
            lock (startedActivities)
                startedActivities.Add(intent);
        }

        /// <summary>
        /// The intents handed to StartActivity, oldest first.
        /// </summary>
        public static IReadOnlyList<Intent> StartedActivities
        {
            get
            {
                lock (startedActivities)
                    return startedActivities.ToArray();
            }
        }
    }

    public class ContentResolver : Java.Lang.Object
    {
    }

    public class Intent : Java.Lang.Object
    {
        public const string ActionSendto = "android.intent.action.SENDTO";
        public const string ExtraSubject = "android.intent.extra.SUBJECT";

        public Intent(string action, Android.Net.Uri uri)
        {
            Action = action;
            Data = uri;
        }

        public string Action { get; }

        public Android.Net.Uri Data { get; }

        public IDictionary<string, string> Extras { get; } = new Dictionary<string, string>();

        public Intent PutExtra(string name, string value)
        {
            Extras[name] = value;
            return this;
        }
    }
}

namespace Android.Net
{
    public class Uri : Java.Lang.Object
    {
        private readonly string uriString;

        private Uri(string uriString)
        {
            this.uriString = uriString;
        }

        public static Uri Parse(string uriString)
        {
            return new Uri(uriString);
        }

        public override string ToString()
        {
            return uriString;
        }
    }
}

namespace Android.Provider
{
    public static class Settings
    {
        public static class Secure
        {
            public const string AndroidId = "android_id";

            /// <summary>
            /// The device's id is made once, at random, and kept in the device's storage.
            /// </summary>
            public static string GetString(ContentResolver resolver, string name)
            {
                // In this stub every name but AndroidId gives null. Android instead looks up the
                // named secure setting.
                if (name != AndroidId)
                    return null;

                string folder = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
                string path = Path.Combine(folder, ".android_id");
                if (!File.Exists(path))
                {
                    Directory.CreateDirectory(folder);
                    File.WriteAllText(path, Convert.ToHexString(Guid.NewGuid().ToByteArray(), 0, 8).ToLowerInvariant());
                }
                return File.ReadAllText(path).Trim();
            }
        }
    }
}

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public string Icon { get; set; }
        public string Theme { get; set; }
        public bool MainLauncher { get; set; }
        public ConfigChanges ConfigurationChanges { get; set; }
        public ScreenOrientation ScreenOrientation { get; set; }
    }

    /// <summary>
    /// The application context, there before any activity.
    /// </summary>
    public class Application : Context
    {
        public static Context Context { get; } = new Application();
    }

    public class Activity : Context
    {
        public Window Window { get; } = new Window();

        /// <summary>
        /// Set once the activity (and the task it runs in) is finished.
        /// </summary>
        public bool IsFinishing { get; private set; }

        protected virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        protected virtual void OnResume()
        {
        }

        public virtual void OnBackPressed()
        {
            Finish();
        }

        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, [Android.Runtime.GeneratedEnum] Permission[] grantResults)
        {
        }

        /// <summary>
        /// Only the flag is set here, and no lifecycle callbacks follow. On Android, finishing goes
        /// on to pause, stop and destroy the activity.
        /// </summary>
        public void Finish()
        {
            IsFinishing = true;
        }

        /// <summary>
        /// Sets the same flag as Finish and affects no other activity. On Android it also finishes
        /// the activities below this one in the task that share its affinity.
        /// </summary>
        public void FinishAffinity()
        {
            IsFinishing = true;
        }
    }
}

using PosSmartDevices.Droid.Services;
using PosSmartDevices.Interfaces;

[assembly: Xamarin.Forms.Dependency(typeof(CloseApplication))]
namespace PosSmartDevices.Droid.Services
{
    /// <summary>
    /// Closes the app by finishing the activity and the task it runs in.
    /// </summary>
    public class CloseApplication : ICloseApplication
    {
        public void Close()
        {
            (Xamarin.Forms.Forms.Context as Android.App.Activity)?.FinishAffinity();
        }
    }
}

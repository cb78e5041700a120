using Android.Content;
using PosSmartDevices.Droid.Services;
using PosSmartDevices.Interfaces;

[assembly: Xamarin.Forms.Dependency(typeof(Feedback))]
namespace PosSmartDevices.Droid.Services
{
    /// <summary>
    /// Opens the device's mail app on a new message about the app, for the user to write the
    /// feedback and choose where it goes.
    /// </summary>
    public class Feedback : IFeedback
    {
        public void ShowFedback()
        {
            var intent = new Intent(Intent.ActionSendto, Android.Net.Uri.Parse("mailto:"));
            intent.PutExtra(Intent.ExtraSubject, "Feedback " + App.Version);
            Xamarin.Forms.Forms.Context.StartActivity(intent);
        }
    }
}

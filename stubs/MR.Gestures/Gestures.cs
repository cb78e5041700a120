// Stand-in for MR.Gestures: Xamarin.Forms elements that report taps, swipes and long presses.
// A tap on the Image goes through Xamarin.Forms' own TapGestureRecognizer; a long press, which
// Xamarin.Forms has no recognizer for, is sent with Button.SendLongPressing.
using System;
using System.Windows.Input;

namespace MR.Gestures
{
    public class ContentPage : Xamarin.Forms.ContentPage
    {
        /// <summary>
        /// Runs on a tap anywhere on the page.
        /// </summary>
        public ICommand TappedCommand { get; set; }

        /// <summary>
        /// Runs on a swipe anywhere on the page.
        /// </summary>
        public ICommand SwipedCommand { get; set; }
    }

    public class LongPressEventArgs : EventArgs
    {
    }

    public class Button : Xamarin.Forms.Button
    {
        public event EventHandler<LongPressEventArgs> LongPressing;

        /// <summary>
        /// The user holds the button down.
        /// </summary>
        public void SendLongPressing()
        {
            if (IsEnabled)
                LongPressing?.Invoke(this, new LongPressEventArgs());
        }
    }

    public class Image : Xamarin.Forms.Image
    {
        public event EventHandler Tapped;

        public Image()
        {
            var tap = new Xamarin.Forms.TapGestureRecognizer();
            tap.Tapped += (sender, e) => Tapped?.Invoke(this, e);
            GestureRecognizers.Add(tap);
        }
    }
}

namespace MR.Gestures.Android
{
    public static class Settings
    {
        public static string LicenseKey { get; set; }
    }
}

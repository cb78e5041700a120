// Stand-in for the Android part of Rg.Plugins.Popup: its start, the back button, and the
// renderer that a popup page's touches reach.
using System;
using System.Linq;
using Android.Content;
using Android.OS;
using Android.Views;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms.Platform.Android;

namespace Rg.Plugins.Popup
{
    public static class Popup
    {
        public static bool IsInitialized { get; private set; }

        public static void Init(Context context, Bundle bundle)
        {
            IsInitialized = true;
        }

        /// <summary>
        /// Back goes to the popup on top, which closes unless it handles back itself; with no
        /// popup open, the given handler runs. Returns whether a popup took it.
        /// </summary>
        public static bool SendBackPressed(Action backPressedHandler = null)
        {
            PopupPage top = PopupNavigation.Instance.PopupStack.LastOrDefault();
            if (top == null)
            {
                backPressedHandler?.Invoke();
                return false;
            }
            if (!top.SendBackButtonPressed())
                PopupNavigation.Instance.RemovePageAsync(top);
            return true;
        }
    }
}

namespace Rg.Plugins.Popup.Droid.Renderers
{
    public class PopupPageRenderer : VisualElementRenderer<PopupPage>
    {
        public PopupPageRenderer(Context context) : base(context)
        {
        }

        /// <summary>
        /// A touch that no content took is a tap on the popup's background.
        /// </summary>
        public override bool OnTouchEvent(MotionEvent e)
        {
            if (e.ActionMasked == MotionEventActions.Up)
                Element?.SendBackgroundClick();
            return true;
        }
    }
}

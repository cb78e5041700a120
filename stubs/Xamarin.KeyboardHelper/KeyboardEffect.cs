// Stand-in for Xamarin.KeyboardHelper: attached settings on an Entry for the soft keyboard, read
// by the platform's effect. Nothing here shows a keyboard.
using Xamarin.Forms;

namespace Xamarin.KeyboardHelper
{
    public static class KeyboardEffect
    {
        public static readonly BindableProperty EnableKeyboardProperty =
            BindableProperty.CreateAttached("EnableKeyboard", typeof(bool), typeof(KeyboardEffect), true);

        public static readonly BindableProperty RequestFocusProperty =
            BindableProperty.CreateAttached("RequestFocus", typeof(bool), typeof(KeyboardEffect), false);

        public static void SetEnableKeyboard(BindableObject view, bool value) => view.SetValue(EnableKeyboardProperty, value);

        public static void SetRequestFocus(BindableObject view, bool value) => view.SetValue(RequestFocusProperty, value);
    }

    public class KeyboardEnableEffect : RoutingEffect
    {
        public KeyboardEnableEffect() : base("KeyboardHelper.KeyboardEnableEffect")
        {
        }
    }
}

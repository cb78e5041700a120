/*
 * Exposes the app's theme colors, font names, styles and font sizes as static properties, so
 * callers need no resource keys. Most getters look up an ApplicationResourceKeys entry in
 * Application.Current.Resources on every read and cast it to Color, string or Style. Nothing is
 * cached, so a resource replaced at runtime shows up on the next read. A few colors are fixed
 * constants instead. Font sizes come from Device.GetNamedSize and are shifted one named step
 * smaller when the runtime platform is UWP.
 */
using Xamarin.Forms;
using PosSmartDevices.Common;

namespace PosSmartDevices.Utilities
{
    /// <summary>
    /// Inherits Dictionary&lt;string, object&gt;, yet every member here is static, so an instance
    /// adds no entries or behavior of its own and the type is used only through its static
    /// properties.
    /// </summary>
    public class ApplicationResourceDictionary
    : System.Collections.Generic.Dictionary<string, object>
    {
        public static Color DarkBlue
        {
            get
            {
                // Application.Current must be set and its Resources must hold a Color under this
                // key. A null Application.Current throws, and the unboxing cast throws if the
                // stored value is not a Color. The same holds for every other getter here that
                // lacks a null check.
                return (Color)Application.Current.Resources[ApplicationResourceKeys.DarkBlue];
            }
        }

        public static Color LightBlue
        {
            get { return (Color)Application.Current.Resources[ApplicationResourceKeys.LightBlue]; }
        }
        public static Color MediumLightBlue
        {
            get { return (Color)Application.Current.Resources[ApplicationResourceKeys.MediumLightBlue]; }
        }

        public static Color ExtraDarkBlue
        {
            get { return (Color)Application.Current.Resources[ApplicationResourceKeys.ExtraDarkBlue]; }
        }

        public static Color OrangeTheme
        {
            get { return (Color)Application.Current.Resources[ApplicationResourceKeys.OrangeTheme]; }
        }

        public static Color GrayBackground
        {
            get { return (Color)Application.Current.Resources[ApplicationResourceKeys.GrayBackground]; }
        }

        public static Color ExtraGrayBackground
        {
            get
            {
                return (Color)Application.Current.Resources[ApplicationResourceKeys.ExtraGrayBackground];
            }
        }
        public static Color DisableEntryBackgroundColor
        {
            get
            {
                return (Color)Application.Current.Resources[ApplicationResourceKeys.DisableEntryBackgroundColor];
            }
        }

        public static Color LightGrayBorder
        {
            get
            {
                // Reads the GrayBackground key rather than a key of its own, so editing that
                // resource changes this border color and GrayBackground together.
                return (Color)Application.Current.Resources[ApplicationResourceKeys.GrayBackground];
            }
        }

        public static Color ExtraLightGrayBackground
        {
            get
            {
                return (Color)Application.Current.Resources[ApplicationResourceKeys.ExtraLightGrayBackground];
            }
        }

        public static Color GrayBorder
        {
            get
            {
                return (Color)Application.Current.Resources[ApplicationResourceKeys.GrayBorder];
            }
        }

        public static Color GreenTextLabel
        {
            get
            {
                // This is one of only four color getters, with GrayTextLabel, ListItemTextColor
                // and ListItemBackgroundColor, that handle a null Application.Current. They return
                // Color.Default instead of throwing.
                if (Application.Current == null)
                {
                    return Color.Default;
                }
                return (Color)Application.Current.Resources[ApplicationResourceKeys.GreenTextLabel];
            }
        }

        public static Color GrayTextLabel
        {
            get
            {
                if (Application.Current == null)
                {
                    return Color.Default;
                }
                return (Color)Application.Current.Resources[ApplicationResourceKeys.GrayTextLabel];
            }
        }

        public static Color LightGray
        {
            get
            {
                return (Color)Application.Current.Resources[ApplicationResourceKeys.LightGray];
            }
        }

        public static Color LightOrange
        {
            get { return (Color)Application.Current.Resources[ApplicationResourceKeys.LightOrange]; }
        }

        public static Color ListItemTextColor
        {
            get
            {
                if (Application.Current == null)
                {
                    return Color.Default;
                }
                return (Color)Application.Current.Resources[ApplicationResourceKeys.ListItemTextColor];
            }
        }

        public static Color ListItemBackgroundColor
        {
            get
            {
                if (Application.Current == null)
                {
                    return Color.Default;
                }
                return (Color)Application.Current.Resources[ApplicationResourceKeys.ListItemBackgroundColor];
            }
        }

        public static Color SelectedListItemTextColor
        {
            get
            {
                // Unlike the unselected list item colors above, the selected ones have no null
                // check and throw when Application.Current is null.
                return (Color)Application.Current.Resources[ApplicationResourceKeys.SelectedListItemTextColor];
            }
        }

        public static Color SelectedListItemBackgroundColor
        {
            get
            {
                return (Color)Application.Current.Resources[ApplicationResourceKeys.SelectedListItemBackgroundColor];
            }
        }

        public static Color ListViewSeparatorColor
        {
            get
            {
                return (Color)Application.Current.Resources[ApplicationResourceKeys.ListViewSeparatorColor];
            }
        }

        public static Color ExtraLightBlue
        {
            get { return (Color)Application.Current.Resources[ApplicationResourceKeys.ExtraLightBlue]; }
        }

        public static Color ActiveLabelTextColor
        {
            // Reuses the DarkBlue resource, so active labels follow any change to DarkBlue.
            get { return (Color)Application.Current.Resources[ApplicationResourceKeys.DarkBlue]; }
        }

        public static Color DoubleExtraLightGray
        {
            get { return (Color)Application.Current.Resources[ApplicationResourceKeys.DoubleExtraLightGray]; }
        }

        public static Color CircleLableColor
        {
            // Also bound to DarkBlue, the same resource as ActiveLabelTextColor.
            get { return (Color)Application.Current.Resources[ApplicationResourceKeys.DarkBlue]; }
        }

        public static Color CircleLableTextColor
        {
            // Fixed to white rather than read from resources, so editing the resource dictionary
            // does not affect it.
            get { return Color.White; }
        }

        public static Color DisableLabelTextColor
        {
            // Likewise a constant, Color.DarkGray, outside the resource dictionary.
            get { return Color.DarkGray; }
        }

        public static Color DarkGrayTextColor
        {
            get { return (Color)Application.Current.Resources[ApplicationResourceKeys.DarkGrayTextColor]; }
        }

        public static Color RadioButtonCheckedColor
        {
            get { return (Color)Application.Current.Resources[ApplicationResourceKeys.RadioButtonCheckedColor]; }
        }

        public static Color RadioButtonUnCheckedColor
        {
            get { return (Color)Application.Current.Resources[ApplicationResourceKeys.RadioButtonUnCheckedColor]; }
        }

        public static Color SyncSuccessBacgroundColor
        {
            get
            {
                return (Color)Application.Current.Resources[ApplicationResourceKeys.SyncSuccessBacgroundColor];
            }
        }

        public static Color SyncSuccessTextColor
        {
            get
            {
                return (Color)Application.Current.Resources[ApplicationResourceKeys.SyncSuccessTextColor];
            }
        }

        public static Color SyncErrorBacgroundColor
        {
            get
            {
                return (Color)Application.Current.Resources[ApplicationResourceKeys.SyncErrorBacgroundColor];
            }
        }

        public static Color SyncErrorTextColor
        {
            get
            {
                return (Color)Application.Current.Resources[ApplicationResourceKeys.SyncErrorTextColor];
            }
        }

        public static string SegoeFont
        {
            // Font family names are stored as strings, and the cast throws if the entry holds any
            // other type.
            get { return (string)Application.Current.Resources[ApplicationResourceKeys.SegoeFont]; }
        }

        public static string HelveticaNeueMediumFont
        {
            get { return (string)Application.Current.Resources[ApplicationResourceKeys.HelveticaNeueMedium]; }
        }

        public static string DefaultFont
        {
            // Alias for SegoeFont, so the default family changes only through this getter or the
            // SegoeFont resource.
            get { return SegoeFont; }
        }

        public static double ListItemFontSize
        {
            // Delegates to getters that already shift on UWP. Off UWP it returns MediumFontSize,
            // the Medium named size. On UWP it returns SmallFontSize, which on UWP resolves to
            // Micro, two steps below other platforms.
            get { return Device.RuntimePlatform != "UWP" ? MediumFontSize : SmallFontSize; }
        }

        public static double LargeFontSize
        {
            // Every platform-dependent size here uses the same check. Any RuntimePlatform other
            // than "UWP" gets the size in the property name, and UWP gets the next smaller one,
            // here Medium instead of Large.
            get { return Device.RuntimePlatform != "UWP" ? Device.GetNamedSize(NamedSize.Large, typeof(Label)) : Device.GetNamedSize(NamedSize.Medium, typeof(Label)); }
        }

        public static double XLargeFontSize
        {
            // Derived from LargeFontSize, so it inherits the UWP shift; if Large resolved to 20,
            // this returns 40.
            get { return LargeFontSize * 2; }
        }

        public static double XXLargeFontSize
        {
            // Doubles XLargeFontSize, giving four times LargeFontSize: 20 becomes 80.
            get { return XLargeFontSize * 2; }
        }

        public static double MediumFontSize
        {
            get { return Device.RuntimePlatform != "UWP" ? Device.GetNamedSize(NamedSize.Medium, typeof(Label)) : Device.GetNamedSize(NamedSize.Small, typeof(Label)); }
        }

        public static double DefaultFontSize
        {
            // Falls back to Small on UWP, the same value SmallFontSize gives off UWP.
            get { return Device.RuntimePlatform != "UWP" ? Device.GetNamedSize(NamedSize.Default, typeof(Label)) : Device.GetNamedSize(NamedSize.Small, typeof(Label)); }
        }

        public static double SmallFontSize
        {
            get { return Device.RuntimePlatform != "UWP" ? Device.GetNamedSize(NamedSize.Small, typeof(Label)) : Device.GetNamedSize(NamedSize.Micro, typeof(Label)); }
        }

        public static double NormalFontSize
        {
            // Equals MediumFontSize off UWP, but on UWP it drops to Micro, two steps lower rather
            // than one.
            get { return Device.RuntimePlatform != "UWP" ? Device.GetNamedSize(NamedSize.Medium, typeof(Label)) : Device.GetNamedSize(NamedSize.Micro, typeof(Label)); }
        }

        public static double MicroFontSize
        {
            // Has no platform check, so UWP and every other platform get the same Micro named
            // size.
            get { return Device.GetNamedSize(NamedSize.Micro, typeof(Label)); }
        }

        public static Style MediumButtonTextStyle
        {
            // Returns the Style object held in the resources, so changes made to it affect every
            // control using that style. The cast throws if the entry is not a Style.
            get { return (Style)Application.Current.Resources[ApplicationResourceKeys.MediumButtonTextStyle]; }
        }

        public static Style WhiteBackgroundButtonStyle
        {
            get { return (Style)Application.Current.Resources[ApplicationResourceKeys.WhiteBackgroundButtonStyle]; }
        }

        public static Style DarkBlueButtonStyle
        {
            get { return (Style)Application.Current.Resources[ApplicationResourceKeys.DarkBlueButtonStyle]; }
        }

        public static Style syncFusionCheckboxTextStyle
        {
            get { return (Style)Application.Current.Resources[ApplicationResourceKeys.syncFusionCheckboxTextStyle]; }
        }

        public static Color PopupPageBackgroundColor
        {
            get
            {
                return (Color)Application.Current.Resources[ApplicationResourceKeys.PopupPageBackgroundColor];
            }
        }
        public static Color PopupFrameBackgroundColor
        {
            get
            {
                return (Color)Application.Current.Resources[ApplicationResourceKeys.PopupFrameBackgroundColor];
            }
        }
        public static Color EntryBorderColor
        {
            get
            {
                return (Color)Application.Current.Resources[ApplicationResourceKeys.EntryBorderColor];
            }
        }
        public static Color EntryBackgroundColor
        {
            get
            {
                return (Color)Application.Current.Resources[ApplicationResourceKeys.EntryBackgroundColor];
            }
        }
        public static Color OkButtonBackgroundColor
        {
            get
            {
                return (Color)Application.Current.Resources[ApplicationResourceKeys.OkButtonBackgroundColor];
            }
        }
        public static Color CloseButtonBackgroundColor
        {
            get
            {
                return (Color)Application.Current.Resources[ApplicationResourceKeys.CloseButtonBackgroundColor];
            }
        }
        public static Color CloseButtonTextColor
        {
            get
            {
                return (Color)Application.Current.Resources[ApplicationResourceKeys.CloseButtonTextColor];
            }
        }

        public static Color LabelTextColor
        {
            get
            {
                return (Color)Application.Current.Resources[ApplicationResourceKeys.LabelTextColor];
            }
        }
        public static Color ValueLabelTextColor
        {
            get
            {
                return (Color)Application.Current.Resources[ApplicationResourceKeys.ValueLabelTextColor];
            }
        }

        public static Style OkButtonStyle
        {
            get { return (Style)Application.Current.Resources[ApplicationResourceKeys.OkButtonStyle]; }
        }
        public static Style CloseButtonStyle
        {
            get { return (Style)Application.Current.Resources[ApplicationResourceKeys.CloseButtonStyle]; }
        }
    }
}

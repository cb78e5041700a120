// The ids of the resources in Resources/, as aapt numbers them for this package:
//   aapt package -m -M AndroidManifest.xml -S <Resources, file names lower-cased>
//                -I /usr/share/android-framework-res/framework-res.apk -J <out>
// (Debian's aapt and android-framework-res), named as the Android build names them here.

namespace PosSmartDevices.Droid
{
    public partial class Resource
    {
        public partial class Drawable
        {
            public const int poslogo = 0x7f020000;
        }

        public partial class Layout
        {
            public const int Tabbar = 0x7f030000;
            public const int Toolbar = 0x7f030001;
        }

        public partial class Style
        {
            public const int MainTheme = 0x7f040000;
        }
    }
}

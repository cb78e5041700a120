/*
 * Empty Entry subclass; Preserve(AllMembers) keeps its members from linker stripping.
 */
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace PosSmartDevices.Controls
{
    [Preserve(AllMembers = true)]
    public class BorderlessEntry : Entry
    {
    }
}

// Stand-in for Android namespaces that the Android head's files import and use no type from.
// Each needs one type to exist for the import to resolve.
namespace Android.Graphics.Drawables
{
    internal static class NamespacePlaceholder
    {
    }
}

namespace Android.Print.Pdf
{
    internal static class NamespacePlaceholder
    {
    }
}

namespace Android.Text.Method
{
    internal static class NamespacePlaceholder
    {
    }
}

namespace Java.Text
{
    internal static class NamespacePlaceholder
    {
    }
}

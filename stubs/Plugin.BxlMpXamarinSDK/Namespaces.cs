// Stand-in for namespaces of the Bixolon mPOS SDK that the project imports (or aliases) and uses
// nothing from.
namespace Plugin.BxlMpXamarinSDK.Helpers
{
    internal static class NamespacePlaceholder
    {
    }
}

namespace Plugin.BxlMpXamarinSDK.Enums
{
    internal static class NamespacePlaceholder
    {
    }
}

namespace Plugin.BxlMpXamarinSDK.Bitmap
{
    internal static class NamespacePlaceholder
    {
    }
}

namespace BxlMp.XamarinSDK.Abstractions
{
    internal static class NamespacePlaceholder
    {
    }
}

namespace BxlMp.XamarinSDK.Abstractions.DataEntities
{
    internal static class NamespacePlaceholder
    {
    }
}

namespace BxlMpXamarinSDK.Abstractions
{
    internal static class NamespacePlaceholder
    {
    }
}

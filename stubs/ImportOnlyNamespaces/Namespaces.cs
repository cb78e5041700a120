// Stand-in for namespaces that the project's files import and use no type from: the Windows
// head's utilities, a services namespace, a SignalR client wrapper, an events namespace, shared
// data models and a gestures library. Each needs one type to exist for the import to resolve.
namespace MobilePOS.UWP.Utilities
{
    internal static class NamespacePlaceholder
    {
    }
}

namespace POS_SmartDevice.Services
{
    internal static class NamespacePlaceholder
    {
    }
}

namespace SignalRClient
{
    internal static class NamespacePlaceholder
    {
    }
}

namespace Interface.Events
{
    internal static class NamespacePlaceholder
    {
    }
}

namespace Xamarin.CommonDataModels.ReceivesDataModels
{
    internal static class NamespacePlaceholder
    {
    }
}

namespace Xamarin.CommonDataModels.Responses.VoucherAgent
{
    internal static class NamespacePlaceholder
    {
    }
}

namespace XFormsControl.Gestures
{
    internal static class NamespacePlaceholder
    {
    }
}

// Stand-in for namespaces of the vendor's data libraries that the app imports but names no type
// from (Syncfusion.DataSource, Syncfusion.DataSource.Extensions). A C# namespace exists only when it
// holds a type, so each holds one marker type; nothing calls them.
namespace Syncfusion.DataSource
{
    public sealed class DataSourceNamespace
    {
        private DataSourceNamespace() { }
    }
}

namespace Syncfusion.DataSource.Extensions
{
    public static class DataSourceExtensionsNamespace
    {
    }
}

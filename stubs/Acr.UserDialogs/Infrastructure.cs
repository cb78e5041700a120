// Stand-in for the Acr.UserDialogs.Infrastructure namespace, which the project only imports.
namespace Acr.UserDialogs.Infrastructure
{
    internal static class NamespacePlaceholder
    {
    }
}

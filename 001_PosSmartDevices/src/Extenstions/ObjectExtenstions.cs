/*
 * Reads a public property of an object by name through reflection, returning null when the runtime
 * type has no such property.
 */
namespace PosSmartDevices.Extenstions
{
    using System.Reflection;

    public static class ObjectExtenstions
    {
        public static object GetPropertyValue(this object T, string PropName)
        {
            // for example PropName = "Name";
            return (T.GetType().GetProperty(PropName) == null) ? null : T.GetType().GetProperty(PropName).GetValue(T, null);
        }
    }
}

/*
 * Adds a typed GetValue that reads a bindable property and casts the stored object to T.
 */
namespace PosSmartDevices.Extenstions
{
    using Xamarin.Forms;

    public static class BindableObjectExtensions
    {
        public static T GetValue<T>(this BindableObject bindableObject, BindableProperty property)
        {
            return (T)bindableObject.GetValue(property);
        }
    }
}

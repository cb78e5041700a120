using Xamarin.Forms;
using POSSmartDevices.Droid.Services;

[assembly: Xamarin.Forms.Dependency(typeof(SqLiteAndroid))]
namespace POSSmartDevices.Droid.Services
{
    /// <summary>
    /// Registered with the Xamarin.Forms DependencyService by the assembly attribute above, so
    /// shared code can resolve it by type.
    /// </summary>
    public class SqLiteAndroid
    {
       public SqLiteAndroid() { }
    }
}

using System.IO;
using Xamarin.Forms;
using Android.Content;
using Android.OS;
using Android.Print;
using Android.Print.Pdf;
using Android.Graphics.Pdf;
using Android.Graphics;
using PrintContentType = Android.Print.PrintContentType;
using PosSmartDevices.PageModels.Printing;

[assembly: Xamarin.Forms.Dependency(typeof(PosSmartDevices.Droid.PrintPMService))]
namespace PosSmartDevices.Droid
{
    /// <summary>
    /// Resolved by shared code through IPrintPMService.
    /// </summary>
    public class PrintPMService : IPrintPMService
	{
		public void PrintPDFWithPrintManager(Stream inputStream, string fileName)
		{
            
        }
	}
}

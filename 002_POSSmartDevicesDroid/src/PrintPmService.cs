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
    /// Resolved by shared code through IPrintPMService. The PDF is kept in the app's folder and
    /// handed to the Android print manager.
    /// </summary>
    public class PrintPMService : IPrintPMService
	{
		public void PrintPDFWithPrintManager(Stream inputStream, string fileName)
		{
            string path = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData), fileName);
            using (FileStream file = File.Create(path))
                inputStream.CopyTo(file);
            var printManager = (Android.Print.PrintManager)Forms.Context.GetSystemService(Context.PrintService);
            printManager.Print(fileName, new CustomPrintDocumentAdapter(path), null);
        }
	}
}

/*
 * Code-behind for a XAML options view that only loads its markup.
 */
using Xamarin.Forms;

namespace PosSmartDevices.Pages.ReportViews
{
    public partial class PreviousShiftDigestOptionsView : ContentView
	{
		public PreviousShiftDigestOptionsView ()
		{
			InitializeComponent ();
		}
	}
}

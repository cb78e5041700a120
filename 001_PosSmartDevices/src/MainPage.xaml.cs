/*
 * Page whose content comes entirely from its XAML, loaded by InitializeComponent.
 */
using Xamarin.Forms;

namespace PosSmartDevices
{

	public partial class MainPage : ContentPage
	{
		public MainPage()
		{
			InitializeComponent();
		}
	}
}

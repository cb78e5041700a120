/*
 * Lets the page find printers over a connection type chosen in a picker. The picker index selects
 * Bluetooth, Wi-Fi or Ethernet, and the lookup refreshes its device list while a busy indicator
 * runs. The list view is then bound to the found devices, or cleared with an alert when the
 * refresh returns nonzero. Exceptions show in an error label.
 */
using System;
using Plugin.BxlMpXamarinSDK;
using Plugin.BxlMpXamarinSDK.Abstractions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PosSmartDevices
{
	[XamlCompilation(XamlCompilationOptions.Compile)]

	public partial class TestPrint : ContentPage
	{
		public TestPrint()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Being async void, callers cannot await it, so exceptions are caught here and shown in
		/// the page.
		/// </summary>
		public async void GetConnectionInfo(int selectedIndex)
		{
			try
			{
				MposLookup mPosLookup = MPosLookupUtil.Current;
				MPosInterfaceType interfaceType = MPosInterfaceType.Bluetooth;
				// Any index other than 0, 1 or 2 keeps the Bluetooth default.
				switch (selectedIndex)
				{
					case 0:
						interfaceType = MPosInterfaceType.Bluetooth;
						break;
					case 1:
						interfaceType = MPosInterfaceType.Wifi;
						break;
					case 2:
						interfaceType = MPosInterfaceType.Ethernet;
						break;
				}
				activityIndicator.IsVisible = true;
				activityIndicator.IsRunning = true;
				var retValue = await mPosLookup.refreshDeivcesList((int)interfaceType, 1);
				activityIndicator.IsVisible = false;
				activityIndicator.IsRunning = false;
				if (retValue == 0)
				{
					var devices = mPosLookup.getDeviceList((int)interfaceType);
					lstView.ItemsSource = devices;
				}
				else
				{
					lstView.ItemsSource = null;
					await DisplayAlert("No Items", "No Device found", "OK");
				}
			}
			catch (Exception ex)
			{
				errorMsg.Text = "Exception:" + ex.Message;
			}	

		}
		
		void Picker_OnSelectedIndexChanged(object sender, EventArgs e)
		{
			if (PickerCtl == null)
				return;
			// A SelectedIndex of -1 (nothing selected) also passes this check and scans over
			// Bluetooth.
			if (PickerCtl.SelectedIndex <= PickerCtl.Items.Count)
				GetConnectionInfo(PickerCtl.SelectedIndex);
		}
	}
}

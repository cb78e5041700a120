/*
 * Holds the editable fields of a printer form and mirrors them into a DeviceConnectionInformation
 * object that callers read from CurrentDeviceInfo. The setters of IpAddress, PortNumber and
 * PrinterName store the value, raise change notification through SetProperty, then call
 * UpdateDeviceInfo, which copies all three current values into CurrentDeviceInfo. One constructor
 * starts a blank Ethernet entry with socket printing on. The other copies an existing entry into a
 * new object, so later edits leave the passed object unchanged.
 */
using PosSmartDevices.Controls;
using PosSmartDevices.Data;
using PosSmartDevices.PageModels.Base;
using PosSmartDevices.Pages;
using Xamarin.Forms;
using PosSmartDevices.Common;
using PosSmartDevices.Interfaces;
using PosSmartDevices.Utilities;
using PosSmartDevices.Enum;
using PosSmartDevices.Models.PrintDesigns;

namespace PosSmartDevices.PageModels.SettingViewModels
{
	public class AddPrinterViewModel : ViewModelBase
	{
		string ipAddress;
		string portNumber;
		string printerName;
		#region Properties
		public double EntryFontSize { get; set; }
		public double LabelFontSize { get; set; }

		public string IpAddress
		{
			set { SetProperty(ref ipAddress, value); UpdateDeviceInfo(); }
			get{ return ipAddress; }
		}
		public string PortNumber
		{
			set { SetProperty(ref portNumber, value); UpdateDeviceInfo(); }
			get { return portNumber; }
		}
		public string PrinterName
		{
			set { SetProperty(ref printerName, value); UpdateDeviceInfo(); }
			get { return printerName; }
		}
		DeviceConnectionInformation _CurrentDeviceInfo;

		public DeviceConnectionInformation CurrentDeviceInfo
		{
			get { return _CurrentDeviceInfo; }
			set { SetProperty(ref _CurrentDeviceInfo, value); }
		}
	
		
		#endregion
		public AddPrinterViewModel()
		{
			CurrentDeviceInfo = new DeviceConnectionInformation();
			CurrentDeviceInfo.IntefaceType = DeviceConnectionType.CONNECTION_ETHERNET;
			CurrentDeviceInfo.SocketPrintingEnabled = true;
			PrinterName = string.Empty;
			PortNumber = string.Empty;
			// The field is set directly, so UpdateDeviceInfo does not run here.
			// CurrentDeviceInfo.IpAddress keeps what the earlier setters copied from the unset
			// field until one of the three setters runs again.
			ipAddress = string.Empty;
			EntryFontSize = ApplicationResourceDictionary.SmallFontSize;
			LabelFontSize = ApplicationResourceDictionary.SmallFontSize;
		}
		public AddPrinterViewModel(DeviceConnectionInformation deviceConnectionInformation)
		{
			CurrentDeviceInfo = new DeviceConnectionInformation();
			CurrentDeviceInfo.IntefaceType = deviceConnectionInformation.IntefaceType;
			CurrentDeviceInfo.SocketPrintingEnabled = deviceConnectionInformation.SocketPrintingEnabled;
			CurrentDeviceInfo.Name = deviceConnectionInformation.Name;
			CurrentDeviceInfo.PortNumber = deviceConnectionInformation.PortNumber;
			CurrentDeviceInfo.IpAddress = deviceConnectionInformation.IpAddress;
			PortNumber = deviceConnectionInformation.PortNumber;
			ipAddress = deviceConnectionInformation.IpAddress;
			// Order matters here. The PortNumber setter above copied the still-unset ipAddress
			// field over the IpAddress assigned just before it. This setter runs after the field
			// is assigned, so UpdateDeviceInfo puts the passed address back.
			PrinterName = deviceConnectionInformation.Name;
			EntryFontSize = ApplicationResourceDictionary.SmallFontSize;
			LabelFontSize = ApplicationResourceDictionary.SmallFontSize;
		}

		private void UpdateDeviceInfo()
		{
			CurrentDeviceInfo.PortNumber = PortNumber;
			CurrentDeviceInfo.IpAddress = IpAddress;
			CurrentDeviceInfo.Name = PrinterName;
		}
	}
}

/*
 * Describes one printer connection, stored in the SQLite table named Printer and keyed by Id, with
 * its address, interface type, IP, MAC and port details.
 */
using System;
using SQLite;

namespace PosSmartDevices.Models.PrintDesigns
{
    [Table("Printer")]
    public class DeviceConnectionInformation
    {
        /// <summary>
        /// StationPrinterSetting copies this Id into its PrinterId.
        /// </summary>
        [PrimaryKey]
        public int Id { get; set; }

        public string Address { get; set; }

        public string BluetoohDeviceId { get; set; }

        public Enum.DeviceConnectionType IntefaceType { get; set; }

        public string IpAddress { get; set; }

        public string MacAddress { get; set; }

        public string Name { get; set; }

        public string PortNumber { get; set; }

        public bool SocketPrintingEnabled { get; set; }
    }
}

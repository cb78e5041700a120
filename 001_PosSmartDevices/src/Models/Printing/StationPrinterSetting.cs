/*
 * Holds one printer's settings for a station: main copy counts and flags per ticket type, plus the
 * additional copies it prints. The constructor taking connection information fills a new setting,
 * links it to the current POS card, and creates one additional copy per header fetched from the
 * in-memory repository, each pointing back to this setting's GUID. The parameterless constructor
 * sets nothing, leaving the counts at zero and AdditionalCopies null.
 */
using PosSmartDevices.Data;
using static PosSmartDevices.Data.SqlLiteDataRepository;
using PosSmartDevices.Common;
using PosSmartDevices.Enum;
using PosSmartDevices.Models.PrintDesigns;
using PosSmartDevices.Resources;
using Rg.Plugins.Popup.Services;
using SQLite;
using System;
using System.Collections.Generic;

namespace PosSmartDevices.Models.Printing
{
    [Table("StationPrinterSetting")]
    public class StationPrinterSetting :BindableBase
    {
        [PrimaryKey]
        public Guid GUID { get; set; }
        public Guid StationGUID { get; set; }
        public int PrinterId { get; set; }
        public bool IsDefault { get; set; }
        public string PrinterName { get; set; }

        /// <summary>
        /// Gives 1 for the default printer and 2 for any other, so an ascending sort lists the
        /// default first; Ignore keeps it out of the table.
        /// </summary>
        [Ignore]
        public int PrinterOrderBy { get { return (IsDefault ? 1 : 2); } }
        public bool IsUsed { get; set; }
        public Guid? SalesMainCopyGUID { get; set; }
        public int SalesMainCopyCount { get; set; }
        public Guid? RSalesMainCopyGUID { get; set; }
        public int RSalesMainCopyCount { get; set; }
        public int SalesOrderDeliveryMainCopyCount { get; set; }
        public int SalesOrderPickupMainCopyCount { get; set; }
        public int DriverOrdersSummaryMainCopyCount { get; set; }
        public bool IsExistMainCopyForSalesType { get; set; }
        public bool IsExistMainCopyForReturnSalesType { get; set; }
        public bool IsExistMainCopyForSalesOrderDeliveryType { get; set; }
        public bool IsExistMainCopyForSalesOrderPickupType { get; set; }
        public bool IsExistMainCopyForDriverOrdersSummaryType { get; set; }
        public bool IsExistMainCopyForPurchaseSalesType { get; set; }
        public bool IsExistMainCopyForReturnPurchaseSalesType { get; set; }


        public DeviceConnectionInformation deviceConnectionInfo;

        public List<StationPrinterAdditionalCopy> AdditionalCopies;

        /// <summary>
        /// The connection information must not be null, since its Id is read, and the repository
        /// must have a current POS card.
        /// </summary>
        public StationPrinterSetting(DeviceConnectionInformation _deviceConnectionInfo)
        {
            SalesMainCopyCount = 1;
            RSalesMainCopyCount = 1;
            SalesOrderDeliveryMainCopyCount = 1;
            SalesOrderPickupMainCopyCount = 1;
            DriverOrdersSummaryMainCopyCount = 1;
            IsUsed = true;
            deviceConnectionInfo = _deviceConnectionInfo;
            // GUID is set before the loop because every additional copy stores it as
            // StationPrinterSettingsGUID.
            GUID = Guid.NewGuid();
            PrinterId = _deviceConnectionInfo.Id;
            StationGUID = InMemoryDataRepository.GetInMemoryDataRepository().CurrentPosCard.Guid;
            AdditionalCopies = new List<StationPrinterAdditionalCopy>();

            var additionalHeaders = InMemoryDataRepository.GetInMemoryDataRepository().FetchAdditionalCopyPrintHeader();
            // A null or empty header list leaves AdditionalCopies empty.
            if (additionalHeaders != null && additionalHeaders.Count > 0)
            {
                foreach (var item in additionalHeaders)
                {
                    AdditionalCopies.Add(new StationPrinterAdditionalCopy()
                    {
                        GUID = Guid.NewGuid(),
                        CopyPrintSettingHeaderCount = 1,
                        StationPrinterSettingsGUID = GUID,
                        AdditionalCopyPrintSettingHeaderGUID = item.GUID
                    });
                }
            }
        }

        public StationPrinterSetting()
        {
        }

    }
}

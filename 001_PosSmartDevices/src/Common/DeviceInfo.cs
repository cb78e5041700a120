/*
 * Describes one registered device: its identity, hardware details, registration keys, product plan
 * and current POS station state. It is stored as a row of the SQLite table DeviceInfo and is also
 * serialized to JSON. The attributes divide the members: [JsonIgnore] members are stored but not
 * serialized, members marked with both [Ignore] and [JsonIgnore] live only in memory, and the rest
 * are both stored and serialized.
 */
using Newtonsoft.Json;
using PosSmartDevices.Models;
using SQLite;
using System;

namespace PosSmartDevices.Common
{
    [Table("DeviceInfo")]
    public class DeviceInfo
    {
        /// <summary>
        /// Each new instance gets a fresh GUID, which is the table's primary key.
        /// </summary>
        public DeviceInfo()
        {
            GUID = Guid.NewGuid();
        }
        /// <summary>
        /// The primary key maps to the column "Guid" and is left out of the JSON.
        /// </summary>
        [PrimaryKey, Column("Guid")]
        [JsonIgnore]
        public Guid GUID { get; set; }
        public Guid PosStationGuid { get; set; }
        [JsonIgnore]
        public string PosStationName { get; set; }

        [JsonIgnore]
        public string PosStationLatinName { get; set; }

        [JsonIgnore]
        public bool OnlineMode { get; set; }

        [JsonIgnore]
        public bool IsDataSyncCompleted { get; set; }

        [JsonIgnore]
        public int OpenShiftCount { get; set; }

        [JsonIgnore]
        public int OpenShiftSameDeviceCount { get; set; }

        public string DeviceIdentifier { get; set; }

        public string VariableCode { get; set; }

        public string DeviceModel { get; set; }

        public string Manufacturer { get; set; }

        public string DeviceName { get; set; }

        public string DeviceVersion { get; set; }

        public string DevicePlatform { get; set; }

        public string DeviceIdiom { get; set; }

        public DateTime RegisterDate { get; set; }

        public DateTime LastConnectedOn { get; set; }

        public string AppKey { get; set; }

        public string PasswordKey { get; set; }

        [JsonIgnore]
        public string AppSecurityKey { get; set; }

        [JsonIgnore]
        public string DeviceAuthenticationURL { get; set; }

        public string ClientName { get; set; }

        public string BussinessUnit { get; set; }

        public long ProductPlanId { get; set; }

        /// <summary>
        /// ServerIP and Port are neither persisted nor serialized, so they must be set at runtime.
        /// </summary>
        [JsonIgnore]
        [Ignore]
        public string ServerIP { get; set; }

        [JsonIgnore]
        [Ignore]
        public string Port { get; set; }

        [JsonIgnore]
        public string ProductPlanCode { get; set; }

        [JsonIgnore]
        public string ProductPlanName { get; set; }

        [JsonIgnore]
        public AuthenticationCode RegistrationStatus { get; set; }
    }
}

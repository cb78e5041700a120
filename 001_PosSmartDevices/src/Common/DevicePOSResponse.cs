/*
 * Defines the response shapes for device authentication, product plan lookup, device registration
 * and POS station registration. Each response derives from BaseDeviceResponse, which carries a
 * status code and text, an error number and a description. Each one adds a Data payload of its own
 * type.
 */
using System;
using System.Collections.Generic;

namespace PosSmartDevices.Common
{
    public class BaseDeviceResponse
    {
        public string StatusCode { get; set; }
        public string statusText { get; set; }
        public int ErrorNo { get; set; }
        public string Description { get; set; }
    }

    public class DeviceAuthData
    {
        public AuthenticationCode AuthenticationStatus { get; set; }
        public string Url { get; set; }
    }

    public class DeviceAuthResponse : BaseDeviceResponse
    {
        public DeviceAuthData Data { get; set; }
    }

    public class ProductPlanResponse : BaseDeviceResponse
    {
        public List<ProductPlan> Data { get; set; }
    }

    public class RegisterDevicePOSStationResponse : BaseDeviceResponse
    {
        /// <summary>
        /// The payload is a plain boolean result.
        /// </summary>
        public Boolean Data { get; set; }
    }

    public class RegisterDeviceInfo
    {
        public string AppKey { get; set; }
        public string PasswordKey { get; set; }
        public string SecuirtyKey { get; set; }
        public AuthenticationCode RegistrationStatus { get; set; }
    }

    public class RegisterDeviceResponse : BaseDeviceResponse
    {
        /// <summary>
        /// Data is a public field, not a property like the other members.
        /// </summary>
        public RegisterDeviceInfo Data;
    }
}

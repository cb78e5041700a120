/*
 * Wraps HttpClient for JSON calls. Each client asks for JSON responses and uses the configured
 * timeout. The GET and POST helpers build a request, optionally add session headers taken from the
 * in-memory repository, and send it.
 */
using PosSmartDevices.Data;
using PosSmartDevices.Models;
using System;
using System.Net.Http;

namespace PosSmartDevices.Common
{
    public class HttpJsonClient : HttpClient
    {
        public HttpJsonClient() : base()
        {
            this.DefaultRequestHeaders.Accept.Add(new System.Net.Http.Headers.MediaTypeWithQualityHeaderValue("application/json"));
            // The timeout comes from Configuration.TimeoutInSeconds and applies to every request
            // this client sends.
            this.Timeout = new TimeSpan(0, 0, Configuration.TimeoutInSeconds);
        }

        public System.Threading.Tasks.Task<HttpResponseMessage> GetAsynchronous(string requestUri, bool addCustomHeader = true)
        {
            // new Uri(string) needs an absolute URI and throws UriFormatException on a relative
            // one.
            var request = new HttpRequestMessage()
            {
                RequestUri = new Uri(requestUri),
                Method = HttpMethod.Get,
            };
            if (addCustomHeader)
                AddCustomHeaders(request);
            return this.SendAsync(request);
        }

        public System.Threading.Tasks.Task<HttpResponseMessage> PostAsynchronous(string requestUri, HttpContent content, bool addCustomHeader = true)
        {
            var request = new HttpRequestMessage()
            {
                RequestUri = new Uri(requestUri),
                Method = HttpMethod.Post,
                Content = content
            };
            if (addCustomHeader)
                AddCustomHeaders(request);
            return this.SendAsync(request);
        }

        /// <summary>
        /// ClientAPIVersion is always sent. ShiftGuid, PosEmployeeGuid and DeviceId are added only
        /// when both a POS card and a shift are loaded. Within that, PosEmployeeGuid also needs a
        /// current user, and DeviceId needs a non-blank device id.
        /// </summary>
        private void AddCustomHeaders(HttpRequestMessage request)
        {
            var dataRepository = InMemoryDataRepository.GetInMemoryDataRepository();
            string deviceId = null;
            if (dataRepository.Properties != null)
                deviceId = dataRepository.Properties.DeviceId;
            request.Headers.Add("ClientAPIVersion", "1.0");
            if (dataRepository.CurrentPosCard != null && dataRepository.CurrentShift != null)
            {
                if (dataRepository.CurrentShift != null)
                {
                    request.Headers.Add("ShiftGuid", dataRepository.CurrentShift.GUID.ToString());
                }
                if (dataRepository.CurrentUser != null)
                {
                    request.Headers.Add("PosEmployeeGuid", dataRepository.CurrentUser.Guid.ToString());
                }
                if (!string.IsNullOrWhiteSpace(deviceId))
                {
                    request.Headers.Add("DeviceId", deviceId);
                }
            }

        }
    }
}

/*
 * String content whose Content-Type is always application/json. The header is replaced after the
 * base constructor runs, so the charset and any media type given to StringContent are dropped.
 */
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using PosSmartDevices.Models;

namespace PosSmartDevices.Common
{
    public class HttpJsonContent : StringContent
    {
        public HttpJsonContent(string content) : base(content)
        {
            this.Headers.ContentType = new MediaTypeHeaderValue("application/json");
        }

        public HttpJsonContent(string content, Encoding encoding) : base(content, encoding)
        {
            this.Headers.ContentType = new MediaTypeHeaderValue("application/json");
        }

        public HttpJsonContent(string content, Encoding encoding, string mediaType) : base(content, encoding, mediaType)
        {
            this.Headers.ContentType = new MediaTypeHeaderValue("application/json");
        }
    }
}

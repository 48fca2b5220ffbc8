/*
 * Extends WebClient so that every request it sends shares one cookie container, which lets cookies
 * set by a server go back on later calls. It also asks servers for gzip or deflate compressed
 * replies and unpacks them before the caller sees them.
 */
using System;
using System.Net;

namespace WpfApplication
{
    public class CookieAwareWebClient : WebClient
    {
        public CookieContainer CookieContainer { get; set; }
        public Uri Uri { get; set; }

        /// <summary>
        /// Starts with an empty container; passing a container to the other constructor lets
        /// several clients share cookies.
        /// </summary>
        public CookieAwareWebClient()
            : this(new CookieContainer())
        {
        }

        public CookieAwareWebClient(CookieContainer cookies)
        {
            this.CookieContainer = cookies;
        }

        protected override WebRequest GetWebRequest(Uri address)
        {
            WebRequest request = base.GetWebRequest(address);
            if (request is HttpWebRequest)
            {
                (request as HttpWebRequest).CookieContainer = this.CookieContainer;
            }

            // Only HTTP and HTTPS addresses work here, since any other request type makes this
            // cast throw InvalidCastException.
            HttpWebRequest webRequest = (HttpWebRequest)request;
            webRequest.AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate;

            return webRequest;
        }

        protected override WebResponse GetWebResponse(WebRequest request)
        {
            WebResponse response = base.GetWebResponse(request);
            String setCookieHeader = response.Headers[HttpResponseHeader.SetCookie];

            if (setCookieHeader != null)
            {
                this.CookieContainer.SetCookies(response.ResponseUri, setCookieHeader);
            }
            return response;
        }
    }
}

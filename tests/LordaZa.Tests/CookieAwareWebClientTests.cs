/*
 * Checks that CookieAwareWebClient keeps a cookie from a Set-Cookie reply: a one-connection local
 * server answers with sid=42, and the client's container must then return that cookie for the same
 * url.
 */
using System;
using System.Threading.Tasks;
using WpfApplication;
using Xunit;

namespace LordaZa.Tests
{
    public class CookieAwareWebClientTests
    {
        [Fact]
        public async Task SetCookieReplyKeepsTheServersCookie()
        {
            (string url, Task<string> req) = EngineTests.Serve(EngineTests.Bytes("HTTP/1.0 200 OK\r\nSet-Cookie: sid=42; Path=/\r\nContent-Type: text/plain\r\n\r\nok"));
#pragma warning disable SYSLIB0014
            CookieAwareWebClient client = new CookieAwareWebClient();
#pragma warning restore SYSLIB0014

            Assert.Equal("ok", client.DownloadString(url));
            // Awaiting the request task lets the server finish sending the reply before the
            // container is read.
            await req;
            Assert.Equal("42", client.CookieContainer.GetCookies(new Uri(url))["sid"]?.Value);
        }
    }
}

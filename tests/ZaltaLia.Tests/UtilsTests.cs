/*
 * Tests Utils against a small TCP server that records raw request lines and replies with a chosen
 * status line, so the heartbeat's URL, retries and proxy use can be checked exactly. It also tests
 * user name rewriting, with the organization domain set in the registry through Settings.
 */
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Xunit;

namespace ZaltaLia.Tests
{
    public class UtilsTests
    {
        [Theory]
        [InlineData("HTTP/1.1 200 OK", true)]
        [InlineData("HTTP/1.1 500 Internal Server Error", false)]
        public async Task HeartbeatTellsWhetherTheServerIsUp(string statusLine, bool up)
        {
            var server = Listen();
            var requests = Serve(server, statusLine);

            // From base/ppm the heartbeat goes to /base/heartbeat: the last path segment is
            // replaced. A 200 reply counts as up and a 500 reply does not.
            Assert.Equal(up, Utils.NorraTorServerIsUpAndReady(new AuthenticationData { AuthenticatorBaseAddress = Address(server) + "base/ppm" }));
            Assert.Equal(new[] { "GET /base/heartbeat HTTP/1.1" }, await requests);
        }

        [Fact]
        public async Task HeartbeatIsTriedAgainAfterATimeout()
        {
            var server = Listen();
            // The first connection is never answered, so the heartbeat must time out and connect
            // again. The second connection gets 200, which gives two request lines.
            var requests = Serve(server, null, "HTTP/1.1 200 OK");

            Assert.True(Utils.NorraTorServerIsUpAndReady(new AuthenticationData { AuthenticatorBaseAddress = Address(server) + "ppm" }));
            Assert.Equal(2, (await requests).Count);
        }

        [Fact]
        public async Task HeartbeatGoesThroughTheProxyWhenOneIsSet()
        {
            // The proxy receives the absolute URI in the request line. The host uses the reserved
            // .test domain, so no real server is reached.
            var proxy = Listen();
            var requests = Serve(proxy, "HTTP/1.1 200 OK");

            Assert.True(Utils.NorraTorServerIsUpAndReady(new AuthenticationData
            {
                AuthenticatorBaseAddress = "http://norrator.test/base/ppm",
                ProxyAddress = Address(proxy)
            }));
            Assert.Equal(new[] { "GET http://norrator.test/base/heartbeat HTTP/1.1" }, await requests);
        }

        [Theory]
        [InlineData(@"CORP\alice", true, "", "alice")]
        [InlineData("alice@corp.local", true, "", "alice")]
        [InlineData(@"CORP\alice", false, "", @"CORP\alice")]
        [InlineData(@"CORP\alice", true, " @corp.example ", "alice@corp.example")]
        public void UserNameLosesItsDomainAndGetsTheOrganizationDomain(string qualifiedUserName, bool removeDomain, string organizationDomain, string userName)
        {
            using (new Settings("OrganizationDomain", organizationDomain))
            {
                Assert.Equal(userName, Utils.GetUserNameFromFullName(qualifiedUserName, removeDomain));
            }
        }

        internal static TcpListener Listen()
        {
            // Binding to port 0 on loopback lets the OS pick a free local port.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            return listener;
        }

        internal static string Address(TcpListener listener)
        {
            // The address ends with "/", so callers append paths directly.
            return "http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port + "/";
        }

        /// <summary>
        /// Takes one connection for each status line and answers it with that line; a null line
        /// leaves the request unanswered. Gives the request lines received.
        /// </summary>
        private static Task<List<string>> Serve(TcpListener listener, params string[] statusLines)
        {
            return Task.Run(() =>
            {
                var requestLines = new List<string>();
                var clients = new List<TcpClient>();
                foreach (var statusLine in statusLines)
                {
                    // Connections are accepted one at a time, in the order of the status lines.
                    var client = listener.AcceptTcpClient();
                    clients.Add(client);
                    var reader = new StreamReader(client.GetStream());
                    requestLines.Add(reader.ReadLine());
                    // This skips the headers up to the blank line that ends them.
                    while (!string.IsNullOrEmpty(reader.ReadLine()))
                    {
                    }
                    if (statusLine != null)
                    {
                        // Content-Length 0 and Connection: close stop the client from waiting for
                        // a body or reusing the connection.
                        var response = Encoding.ASCII.GetBytes(statusLine + "\r\nContent-Length: 0\r\nConnection: close\r\n\r\n");
                        client.GetStream().Write(response, 0, response.Length);
                    }
                }
                // Clients are closed only after every status line has been used, so an unanswered
                // connection stays open until the caller's timeout fires.
                listener.Stop();
                clients.ForEach(c => c.Close());
                return requestLines;
            });
        }
    }
}

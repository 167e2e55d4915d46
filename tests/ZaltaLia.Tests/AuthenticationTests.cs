/*
 * Tests request building and answer checking in NorraTorAuthentication, and the SSH client lookup
 * in PPMAttributesCollector. Request tests parse the posted form and verify its JWT with the
 * shared key. Answer tests sign JSON with JwtHmacUtil and pass it back as a ppm_response field.
 * Inputs that show a message box run under CloseMessageBoxes so the modal box cannot block the
 * test. Parallel runs are off for the whole assembly, so tests that set environment variables,
 * registry keys or the pointer never overlap.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Web;
using System.Windows.Forms;
using Jose;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ZaltaLia.Tests
{
    public class AuthenticationTests
    {
        /// <summary>
        /// Each key is 32 ASCII bytes (256 bits), base64-encoded in the same form as the Base64Key
        /// setting. SignInTests also uses Key.
        /// </summary>
        internal static readonly string Key = Convert.ToBase64String(Encoding.ASCII.GetBytes("a shared key of thirty-two bytes"));
        /// <summary>
        /// It differs from Key, so anything signed with it fails verification under Key.
        /// </summary>
        private static readonly string OtherKey = Convert.ToBase64String(Encoding.ASCII.GetBytes("another key, also 32 bytes long."));

        [Fact]
        public void PostDataCarriesTheSignedRequestWithTheDeviceAttributes()
        {
            var form = HttpUtility.ParseQueryString(NorraTorAuthentication.GetAuthenticationPostData("alice", "corp-alias", Key));

            Assert.Equal("corp-alias", form["idp_account_id"]);
            var request = PPMRequest.fromJson(JWT.Decode(form["ppm_request"], Convert.FromBase64String(Key), JwsAlgorithm.HS256));
            Assert.Equal("alice", request.sub);
            Assert.Equal("corp-alias", request.idpAccountId);
            Assert.Equal("pingidauthenticator", request.aud);
            Assert.Matches("^[0-9a-zA-Z]{20}$", request.nonce);
            // The server stub compares exp with Unix time in milliseconds, so 120000 is a
            // two-minute lifetime.
            Assert.Equal(120000, request.exp - request.iat);

            // Assert.Equal on sequences checks the order of the names as well as which names are
            // present.
            Assert.Equal(new[] { "isUserAuthenticated", "norratorIsRemote", "norratorIp", "norratorHostName", "norratorOpSystem", "norratorInstallVer", "norratorSpAlias" },
                request.attributes.Select(a => a.name));
            var values = request.attributes.ToDictionary(a => a.name, a => a.value);
            Assert.Equal("true", values["isUserAuthenticated"]);
            Assert.Equal("false", values["norratorIsRemote"]);
            Assert.Matches(@"^\d+\.\d+\.\d+\.\d+$", values["norratorIp"]);
            Assert.Equal(Environment.MachineName, values["norratorHostName"]);
            // This mirrors how the System.Management stub answers Caption: Substring(12) drops the
            // 12 characters of PRETTY_NAME=. The test therefore needs /etc/os-release to exist.
            var osName = File.ReadAllLines("/etc/os-release").First(l => l.StartsWith("PRETTY_NAME=")).Substring(12).Trim('"');
            // The OS name is carried as "base64:" followed by the base64 of its UTF-8 bytes.
            Assert.Equal("base64:" + Convert.ToBase64String(Encoding.UTF8.GetBytes(osName)), values["norratorOpSystem"]);
            Assert.Equal("1.0.0", values["norratorInstallVer"]);
            Assert.Equal("winLocal", values["norratorSpAlias"]);
        }

        [Theory]
        [InlineData("success", true)]
        [InlineData("denied", false)]
        public void SignedAnswerIsApprovedOnlyOnSuccess(string status, bool approved)
        {
            // The answer copies the server's form, ppm_response=<JWT>. Only the status field
            // decides the result.
            var response = "ppm_response=" + JwtHmacUtil.Sign("{\"status\":\"" + status + "\",\"sub\":\"alice\"}", Key);

            Assert.Equal(approved, NorraTorAuthentication.IsUserSuccessfullyAuthenticatedWithNorraTor(response, Key));
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void UnreadableOrMissingAnswerShowsAMessageAndFails(bool signedWithAnotherKey)
        {
            // There are two failure inputs: a well-formed answer signed with the wrong key, and a
            // body with no ppm_response field. Each must return false and show exactly one box.
            var response = signedWithAnotherKey ? "ppm_response=" + JwtHmacUtil.Sign("{\"status\":\"success\"}", OtherKey) : "iss=x";

            var boxes = CloseMessageBoxes(() => Assert.False(NorraTorAuthentication.IsUserSuccessfullyAuthenticatedWithNorraTor(response, Key)));

            Assert.Equal(1, boxes);
        }

        [Theory]
        [InlineData("203.0.113.9 50022 22", "203.0.113.9")]
        [InlineData(null, null)]
        public void ClientAddressIsTheSessionsSshClient(string sshClient, string clientAddress)
        {
            // SSH_CLIENT holds "address port port", and only the address is expected; when the
            // variable is unset, null is expected.
            Environment.SetEnvironmentVariable("SSH_CLIENT", sshClient);
            try
            {
                Assert.Equal(clientAddress, PPMAttributesCollector.GetClientAddress());
            }
            finally
            {
                // Clearing the variable in finally keeps later tests from seeing a session.
                Environment.SetEnvironmentVariable("SSH_CLIENT", null);
            }
        }

        /// <summary>
        /// Runs the action with a timer on this thread that closes every open form and counts
        /// them: under Mono it fires inside a message box's own loop.
        /// </summary>
        internal static int CloseMessageBoxes(Action action)
        {
            var closed = 0;
            // A Windows Forms timer ticks on this thread's message loop, so its handler runs only
            // while something pumps messages, such as a modal box.
            using (var timer = new Timer { Interval = 200 })
            {
                timer.Tick += (sender, e) =>
                {
                    // ToList copies OpenForms first, because closing a form changes that
                    // collection during enumeration.
                    foreach (var form in Application.OpenForms.Cast<Form>().ToList())
                    {
                        form.Close();
                        closed++;
                    }
                };
                timer.Start();
                action();
            }
            // The timer is disposed before the count is returned, so a form that opens after the
            // action has finished is not counted.
            return closed;
        }
    }
}

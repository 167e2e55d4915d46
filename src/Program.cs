/*
 * Reads the authenticator address, proxy settings, organization alias and key from the registry,
 * checks the server's heartbeat, then posts a signed request for the user named in the first
 * argument and turns the verified answer into the exit code. When the heartbeat check fails it
 * returns 1 before any request is built.
 */
using System;
using System.Net;
using log4net;
using log4net.Config;

namespace ZaltaLia
{
    /// <summary>
    /// The start: the credential provider runs it with the user's qualified name; it exits with 0
    /// when the NorraTor server approves the sign-in, else with 1.
    /// </summary>
    public static class Program
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(Program));

        [STAThread]
        public static int Main(string[] args)
        {
            // BasicConfigurator sends log4net output to the console, so it must run before the
            // first log call.
            BasicConfigurator.Configure();

            var authenticationData = new AuthenticationData
            {
                AuthenticatorBaseAddress = RegistryUtils.ReadFromRegistry("AuthenticatorBaseAddress"),
                ProxyAddress = RegistryUtils.ReadFromRegistry("ProxyAddress"),
                ProxyUserName = RegistryUtils.ReadFromRegistry("ProxyUserName"),
                ProxyPassword = RegistryUtils.ReadFromRegistry("ProxyPassword")
            };
            var orgAlias = RegistryUtils.ReadFromRegistry("OrgAlias");
            var base64Key = RegistryUtils.ReadFromRegistry("Base64Key");

            if (!Utils.NorraTorServerIsUpAndReady(authenticationData))
            {
                log.Error("The NorraTor server is not up and ready");
                return 1;
            }

            // With no argument the user name is empty; true strips the domain, so CORP\x becomes x
            // when no organization domain is set.
            var userName = Utils.GetUserNameFromFullName(args.Length > 0 ? args[0] : string.Empty, true);
            var postData = NorraTorAuthentication.GetAuthenticationPostData(userName, orgAlias, base64Key);

            string response;
            using (var client = new WebClient())
            {
                // The body from GetAuthenticationPostData is a URL-encoded form, and the server
                // reads its ppm_request field from it.
                client.Headers[HttpRequestHeader.ContentType] = "application/x-www-form-urlencoded";
                // The POST goes to the configured address itself; the heartbeat derives its own
                // path from the same address.
                response = client.UploadString(authenticationData.AuthenticatorBaseAddress, postData);
            }

            // The same key verifies the answer's signature; any answer that is not approved
            // becomes exit code 1.
            return NorraTorAuthentication.IsUserSuccessfullyAuthenticatedWithNorraTor(response, base64Key) ? 0 : 1;
        }
    }
}

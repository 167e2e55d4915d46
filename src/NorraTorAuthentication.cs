/*
 * Builds the signed sign-in request sent to the NorraTor authenticator and checks the signed
 * reply. GetAuthenticationPostData creates a PPMRequest with a random nonce and a two-minute
 * validity window, adds device attributes from PPMAttributesCollector, signs its JSON with
 * JwtHmacUtil and wraps the token in form data. IsUserSuccessfullyAuthenticatedWithNorraTor parses
 * the reply as a query string, verifies its ppm_response token with the same kind of base64 key,
 * and reads the status.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Security.Cryptography;
using System.Web;
using System.Windows.Forms;
using log4net;

namespace ZaltaLia
{
    /// <summary>
    /// This class represents the norrator authentication components
    /// </summary>
    public static class NorraTorAuthentication
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(NorraTorAuthentication));
        /// <summary>
        /// Both timestamps are Unix epoch milliseconds taken from local time converted to UTC, so
        /// the values do not depend on the machine's time zone; jti and iss stay empty.
        /// </summary>
        private static PPMRequest GeneratePPMRequest(string userName, string orgAlias)
        {
            var requestId = GenerateRequestId();

            var now = DateTime.Now;
            var unixEpoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

            var epochTimeSpanFromLocalTime = (now.ToUniversalTime() - unixEpoch).TotalMilliseconds;

            // exp is 2 minutes after iat (2 * 60 seconds); for example iat 1,000,000 ms gives exp
            // 1,120,000 ms.
            var epochTimeSpanFromLocalTimePlusTwoMins = (now.AddSeconds(2 * 60).ToUniversalTime() - unixEpoch).TotalMilliseconds;

            var ppmRequest = new PPMRequest
            {
                idpAccountId = orgAlias,
                returnUrl = "http://rdp.authenticator.example",
                sub = userName,
                jti = string.Empty,
                nonce = requestId,
                iss = string.Empty,
                aud = "pingidauthenticator",
                iat = (long)epochTimeSpanFromLocalTime,
                exp = (long)epochTimeSpanFromLocalTimePlusTwoMins
            };

            return ppmRequest;
        }

        /// <summary>
        /// isUserAuthenticated comes first, then the collector's attributes; true.ToString() gives
        /// "True", lowered to "true". Exceptions from the collector, such as a missing local IPv4
        /// address, are not caught here and reach the caller.
        /// </summary>
        public static string GetAuthenticationPostData(string userName, string orgAlias, string base64Key)
        {
            log.Debug("before creating the PPM request");
            var ppmRequest = GeneratePPMRequest(userName, orgAlias);
            log.Debug("after creating the PPM request");

            List<PPMAttribute> attributes = new List<PPMAttribute>();
            attributes.Add(new PPMAttribute("isUserAuthenticated", true.ToString().ToLower()));
            attributes.AddRange(PPMAttributesCollector.GetPPMAttributes());

            ppmRequest.attributes = attributes;

            var jwt = JwtHmacUtil.Sign(ppmRequest.toJson(), base64Key);

            // The result has the form iss=""&idp_account_id=<orgAlias>&ppm_request=<token>, where
            // the iss value is two literal quote characters.
            var postData = "iss=\"\"&idp_account_id=" + orgAlias + "&ppm_request=" + jwt;

            log.Debug(string.Format("Sending the following data to the server: {0}", postData));

            return postData;
        }



        /// <summary>
        /// Returns true only when ppm_response is present, verifies, parses, and has status exactly
        /// "success" (case-sensitive). A missing parameter, a null parsed response or any exception
        /// shows the failure box and returns false. A verified reply with another status returns
        /// false without a box.
        /// </summary>
        public static bool IsUserSuccessfullyAuthenticatedWithNorraTor(string response, string base64Key)
        {
            try
            {
                log.Debug("Start verifing authentication response");
                // For example "ppm_response=abc&x=1" gives parameters["ppm_response"] == "abc"; an
                // absent name yields null.
                NameValueCollection parameters = HttpUtility.ParseQueryString(response);
                log.Debug("after parsing the query string");

                var ppmResp = parameters["ppm_response"];
                
                if (ppmResp == null)
                {
                    log.Debug("The PPM Response doesn't appear in the query string");
                    MessageBox.Show(Messages.FAILED_TO_GET_AUTHENTICATION_RESPONSE);
                    
                    return false;
                }

                log.Debug("Before the JWT verification");

                // If verification throws, control goes to the catch below and the method returns
                // false.
                var ppmResponseJson = JwtHmacUtil.Verify(ppmResp, base64Key);
                log.Debug("After the JWT verification");

                var ppmResponse = PPMResponse.fromJson(ppmResponseJson);

                if (ppmResponse == null)
                {
                    log.Debug("Failed to create the ppmResponse class from the given JSON");
                    MessageBox.Show(Messages.FAILED_TO_GET_AUTHENTICATION_RESPONSE);

                    return false;
                }

                // The null check keeps a reply without a status from throwing; such a reply counts
                // as not authenticated.
                var result = ppmResponse.status != null && ppmResponse.status.Equals("success");
                if (ppmResponse.message != null)
                {
                    log.Debug(string.Format("Get the following message for the authenticator: {0}", ppmResponse.message));
                }

                log.Debug(string.Format("The norraTor authentication response is: {0}", result));

                return result;
            }
            catch (Exception e)
            {
                log.Error(string.Format("Exception occured while verifing NorraTor authentication response: {0}", e));
                MessageBox.Show(Messages.FAILED_TO_GET_AUTHENTICATION_RESPONSE);

                return false;
            }
        }

        /// <summary>
        /// 62 characters in total: ten digits, then lowercase letters, then uppercase letters.
        /// </summary>
        private static readonly char[] REQUEST_ID_ALLOWED_CHARACTERS = "1234567890abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ".ToCharArray();

        /// <summary>
        /// Maps each of 20 random bytes to a character by modulo 62. For example, byte 200 gives
        /// 200 % 62 = 14, which is 'e'.
        /// </summary>
        private static string GenerateRequestId()
        {
            int idLength = 20;
            char[] ret = new char[idLength];
            byte[] bytes = new byte[idLength];
            using (RNGCryptoServiceProvider rng = new RNGCryptoServiceProvider())
            {
                rng.GetBytes(bytes);
            }

            for (int i = 0; i < ret.Length; i++)
            {
                int idx = bytes[i] % REQUEST_ID_ALLOWED_CHARACTERS.Length;
                ret[i] = REQUEST_ID_ALLOWED_CHARACTERS[idx];
            }
            return new string(ret);
        }
    }
}

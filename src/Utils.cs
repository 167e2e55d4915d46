using log4net;
using System;
using System.IO;
using System.Management;
using System.Net;

namespace ZaltaLia
{
    /// <summary>
    /// helper class with varios methods
    /// </summary>
    public static class Utils
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(Utils));
        
        /// <summary>
        /// this method cjecks if the authenticator server is accesible 
        /// </summary>
        public static bool NorraTorServerIsUpAndReady(AuthenticationData authenticationData)
        {
            try
            {
                for (int i = 0; i < 3; i ++)
                {
                    HttpWebRequest request = CreateHeartBeatRequest(authenticationData);
                    try
                    {
                        using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                        {
                            var httpStatusCode = response.StatusCode;
                            log.Debug(string.Format("The Http code: {0}", httpStatusCode));
                            if (httpStatusCode == HttpStatusCode.OK)
                            {
                                return true;
                            }
                            else if (httpStatusCode == HttpStatusCode.RequestTimeout)
                            {
                                continue;
                            }
                            else
                            {
                                return false;
                            }
                        }
                    }
                    catch (WebException we)
                    {
                        log.Error(string.Format("Failed to connect with NorraTor: {0}", we));
                        // An error status such as 408 comes as the exception's response.
                        using (HttpWebResponse errorResponse = we.Response as HttpWebResponse)
                        {
                            if (we.Status == WebExceptionStatus.Timeout || (errorResponse != null && errorResponse.StatusCode == HttpStatusCode.RequestTimeout))
                            {
                                continue;
                            }
                            else
                            {
                                return false;
                            }
                        }
                    }
                } 

                return false;
            }
            catch (Exception ex)
            {
                log.Error(string.Format("Cannot connect to the NorraTor server. Error: {0}", ex));
                return false;
            }
        }
        
        /// <summary>
        /// this method removes the domain name and the .LOCAL suffix that exists in some of it
        /// in the case of the userName.
        /// </summary>
        public static string GetUserNameFromFullName(string qualifiedUserName, bool removeDomainfromName)
        {
            if (!string.IsNullOrWhiteSpace(qualifiedUserName))
            {
                if (removeDomainfromName)
                {
                    if (qualifiedUserName.Contains(@"\"))
                    {
                        qualifiedUserName = qualifiedUserName.Substring(qualifiedUserName.IndexOf(@"\") + 1);
                    }
                    //in some systems the username is something like "cn@ad domain" so it is cleaned
                    if (qualifiedUserName.Contains("@"))
                    {
                        qualifiedUserName = qualifiedUserName.Substring(0, qualifiedUserName.IndexOf("@"));
                    }
                }
            }

            var organizationDomain = RegistryUtils.ReadFromRegistry("OrganizationDomain");

            if (!string.IsNullOrWhiteSpace(organizationDomain))
            {
                // Plain concatenation, so the stored value must include its own separator such as
                // "@".
                qualifiedUserName += organizationDomain.Trim();
            }

            log.Debug(string.Format("The user name after removing domain is: {0}", qualifiedUserName));

            return qualifiedUserName;
        }
        
        /// <summary>
        /// returns the heartbeat server address.
        /// the heartbeat server address must end in /ppm we simply replace it with /heartbeat in order to check if the service is up.
        /// </summary>
        private static string GetAuthenticatorHeartBeatAddress(AuthenticationData authenticationData)
        {
            string result = authenticationData.AuthenticatorBaseAddress;
            if (!result.EndsWith("/ppm"))
            {
                log.Warn(string.Format("the url might be invalid: {0}", result));

                return result;
            }
            else 
            {
                return result.Substring(0, result.Length - "/ppm".Length) + "/heartbeat";
            }         
        }
        
        /// <summary>
        /// creates a request to the authenticator heart beat address with all the needed settings except the read / write streams
        /// </summary>
        private static HttpWebRequest CreateHeartBeatRequest(AuthenticationData authenticationData)
        {
            string authenticatorHeartBeatAddress = GetAuthenticatorHeartBeatAddress(authenticationData);
            log.Debug(string.Format("sending heartbeat request to the following address: {0}", authenticatorHeartBeatAddress));

            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(authenticatorHeartBeatAddress);
            // Milliseconds; also bounds each retry in NorraTorServerIsUpAndReady.
            request.Timeout = 5000;
            
            if (!string.IsNullOrWhiteSpace(authenticationData.ProxyAddress))
            {
                WebProxy proxy = new WebProxy();
                proxy.Address = new Uri(authenticationData.ProxyAddress);

                // Credentials are attached only when a proxy user name is set; the password alone
                // is ignored.
                if (!string.IsNullOrWhiteSpace(authenticationData.ProxyUserName))
                {
                    proxy.Credentials = new NetworkCredential(authenticationData.ProxyUserName, authenticationData.ProxyPassword);
                }

                request.Proxy = proxy;

                log.Debug(string.Format("the proxy is:{0}", request.Proxy.GetProxy(request.RequestUri)));
            }
            else 
            {
                log.Debug("No proxy is defined");
            }

            return request;
        }
    }
}

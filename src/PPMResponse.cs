/*
 * Holds the claims from the authenticator's reply. fromJson fills it by matching JSON keys to
 * property names, and the sign-in check reads its status and message.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace ZaltaLia
{
    public class PPMResponse
    {
        public string iss { get; set; }
        public string sub { get; set; }
        public string aud { get; set; }
        public string nonce { get; set; }
        public long exp { get; set; }
        public long iat { get; set; }
        public string jti { get; set; }
        public string status { get; set; }
        public string idpAccountId { get; set; }
        public string inResponseTo { get; set; }
        public int assuranceLevel { get; set; }
        public string errorCode { get; set; }
        public string message { get; set; }
        public List<PPMAttribute> attributes { get; set; }

        /// <summary>
        /// Creates the list on first use, as in PPMRequest.
        /// </summary>
        public void addAttribute(PPMAttribute attribute)
        {
            if (attributes == null)
            {
                attributes = new List<PPMAttribute>();
            }
            attributes.Add(attribute);
        }

        public string toJson()
        {
            var json = JsonConvert.SerializeObject(this);
            return json;
        }

        /// <summary>
        /// Blank input returns null. Keys missing from the JSON keep their defaults: null for
        /// strings and lists, 0 for exp, iat and assuranceLevel.
        /// </summary>
        public static PPMResponse fromJson(string json)
        {
            if (String.IsNullOrWhiteSpace(json))
            {
                return null;
            }

            var response = JsonConvert.DeserializeObject<PPMResponse>(json);

            return response;
        }
    }
}

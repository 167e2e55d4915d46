/*
 * Holds the claims of the sign-in request. Newtonsoft serializes each property under its own name,
 * so renaming a property changes the JSON key the server receives.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace ZaltaLia
{
    public class PPMRequest
    {
        public string iss { get; set; }
        public string sub { get; set; }
        public string aud { get; set; }
        public string nonce { get; set; }
        public long exp { get; set; }
        public long iat { get; set; }
        public string jti { get; set; }
        public string idpAccountId { get; set; }
        public List<PPMAttribute> attributes { get; set; }
        public string returnUrl { get; set; } 

        /// <summary>
        /// Creates the list on first use, so attributes never needs setting up beforehand.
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
        /// Null, empty or whitespace input returns null without parsing; malformed JSON makes
        /// Newtonsoft throw.
        /// </summary>
        public static PPMRequest fromJson(string json)
        {
            if (String.IsNullOrWhiteSpace(json))
            {
                return null;
            }

            var request = JsonConvert.DeserializeObject<PPMRequest>(json);
            return request;
        }
    }
}

using System;
using Jose;

namespace ZaltaLia
{
    /// <summary>
    /// Signs and verifies compact HS256 JWTs with the shared base64 key.
    /// </summary>
    public static class JwtHmacUtil
    {
        public static string Sign(string json, string base64Key)
        {
            return JWT.Encode(json, Convert.FromBase64String(base64Key), JwsAlgorithm.HS256);
        }

        /// <summary>
        /// Returns the payload JSON; throws when the signature does not match the key.
        /// </summary>
        public static string Verify(string jwt, string base64Key)
        {
            return JWT.Decode(jwt, Convert.FromBase64String(base64Key), JwsAlgorithm.HS256);
        }
    }
}

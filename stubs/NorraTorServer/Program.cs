// Stand-in for the NorraTor authenticator server, a sign-in service that can't be had here.
// Usage: NorraTorServer.exe <prefix, e.g. http://127.0.0.1:8080/> <base64 key> <approved user>...
// GET <prefix>heartbeat answers 200; POST <prefix>ppm verifies the signed ppm_request and answers
// ppm_response, a JWT signed with the same key whose status is "success" only for an approved
// user whose request has not expired.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Web;
using Jose;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace NorraTorServer
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            var prefix = args[0];
            var key = Convert.FromBase64String(args[1]);
            var approvedUsers = args.Skip(2).ToArray();

            var listener = new HttpListener();
            listener.Prefixes.Add(prefix);
            listener.Start();
            Console.WriteLine("Listening on " + prefix);

            while (true)
            {
                var context = listener.GetContext();
                var path = context.Request.Url.AbsolutePath.Substring(new Uri(prefix).AbsolutePath.Length);
                var answer = string.Empty;
                if (context.Request.HttpMethod == "GET" && path == "heartbeat")
                {
                    context.Response.StatusCode = 200;
                }
                else if (context.Request.HttpMethod == "POST" && path == "ppm")
                {
                    string body;
                    using (var reader = new StreamReader(context.Request.InputStream))
                    {
                        body = reader.ReadToEnd();
                    }
                    var response = Answer(HttpUtility.ParseQueryString(body)["ppm_request"], key, approvedUsers).ToString(Formatting.None);
                    answer = " " + response;
                    context.Response.StatusCode = 200;
                    var bytes = Encoding.UTF8.GetBytes("ppm_response=" + JWT.Encode(response, key, JwsAlgorithm.HS256));
                    context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                }
                else
                {
                    context.Response.StatusCode = 404;
                }
                Console.WriteLine("{0} {1} -> {2}{3}", context.Request.HttpMethod, context.Request.Url.AbsolutePath, context.Response.StatusCode, answer);
                context.Response.Close();
            }
        }

        private static JObject Answer(string ppmRequest, byte[] key, string[] approvedUsers)
        {
            JObject request;
            try
            {
                request = JObject.Parse(JWT.Decode(ppmRequest, key, JwsAlgorithm.HS256));
            }
            catch (Exception e)
            {
                return new JObject { ["status"] = "failure", ["message"] = "The request's signature does not verify: " + e.Message };
            }

            var sub = (string)request["sub"];
            var nowMs = (long)(DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalMilliseconds;
            var response = new JObject
            {
                ["status"] = "denied",
                ["inResponseTo"] = request["nonce"],
                ["sub"] = sub,
                ["idpAccountId"] = request["idpAccountId"]
            };
            if (((long?)request["exp"] ?? 0) < nowMs)
            {
                response["message"] = "The request has expired.";
            }
            else if (!approvedUsers.Contains(sub))
            {
                response["message"] = "The user is not approved.";
            }
            else
            {
                response["status"] = "success";
            }
            return response;
        }
    }
}

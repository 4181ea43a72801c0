// Stands in for Reddit's sign-in server (authorize, access_token, revoke_token), which cannot be
// reached here. The user named on the command line is the one signed in in the browser, and always
// allows; the code it is given then yields that user's refreshToken from the world file named by
// REDDIT_STANDIN_DATA. Start it as `SignIn.exe PORT USER` and point the program at it with
// REDDIT_SIGNIN_URL=http://localhost:PORT/api/v1/.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Web;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace SignIn
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            var address = $"http://localhost:{args[0]}/api/v1/";
            var user = args[1];
            var issued = new HashSet<string>();
            using (var listener = new HttpListener())
            {
                listener.Prefixes.Add(address);
                listener.Start();
                Console.WriteLine($"Signing in {user} at {address}");
                while (true)
                {
                    var context = listener.GetContext();
                    var request = context.Request;
                    var response = context.Response;
                    var body = "";
                    switch (request.Url.Segments.Last().TrimEnd('/'))
                    {
                        case "authorize":
                            // The user allows: back to the program with its state and a fresh code.
                            var code = Guid.NewGuid().ToString("N");
                            issued.Add(code);
                            response.Redirect($"{request.QueryString["redirect_uri"]}?state={HttpUtility.UrlEncode(request.QueryString["state"])}&code={code}");
                            break;
                        case "access_token":
                            var form = HttpUtility.ParseQueryString(new StreamReader(request.InputStream).ReadToEnd());
                            var token = form["grant_type"] == "authorization_code" && issued.Remove(form["code"] ?? "") ? RefreshToken(user) : null;
                            if (token == null)
                            {
                                response.StatusCode = 400;
                                body = JsonConvert.SerializeObject(new { error = "invalid_grant" });
                            }
                            else
                            {
                                body = JsonConvert.SerializeObject(new { refresh_token = token });
                            }
                            break;
                        case "revoke_token":
                            break;
                        default:
                            response.StatusCode = 404;
                            break;
                    }
                    var bytes = Encoding.UTF8.GetBytes(body);
                    response.ContentType = "application/json";
                    response.OutputStream.Write(bytes, 0, bytes.Length);
                    response.Close();
                }
            }
        }

        /// <summary>
        /// The refresh token the world file holds for the user, or null where it has none.
        /// </summary>
        private static string RefreshToken(string user)
        {
            var world = JObject.Parse(File.ReadAllText(Environment.GetEnvironmentVariable("REDDIT_STANDIN_DATA")));
            return (string)world["users"]?.FirstOrDefault(u => (string)u["name"] == user)?["refreshToken"];
        }
    }
}

/*
 * Runs Reddit's OAuth authorization-code sign-in for a desktop app and revokes tokens.
 * GenerateToken listens on RedirectUri and opens the authorize page in the browser. It waits for
 * the redirect that carries its state, trades the code at access_token and returns the refresh
 * token. RevokeToken posts to revoke_token and then deletes the local token file. Both calls
 * authenticate as AppId with an empty secret using HTTP Basic, and both block on the async calls.
 */
using System;
using System.Collections.Generic;
using System.Text;

using Reddit;
using System.Diagnostics;
using System.Net;

namespace reddit_for_blind
{
    public class RefreshTokenHelper
    {
        public RefreshTokenHelper()
        {
        }

        public void RevokeToken(string token)
        {
            using (System.Net.Http.HttpClient client = new System.Net.Http.HttpClient())
            {
                // The Basic credentials are "AppId:", meaning the client ID with an empty
                // password.
                client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("basic", System.Convert.ToBase64String(Encoding.UTF8.GetBytes(RedditAppConstants.AppId + ":")));

                Dictionary<string, string> content = new Dictionary<string, string>();
                content.Add("token", token);
                content.Add("token_type_hint", "refresh_token");
                var x = client.PostAsync(RedditAppConstants.SignInUrl + "revoke_token", new System.Net.Http.FormUrlEncodedContent(content)).Result;
                // This throws on a non-success status, which skips the file deletion below, so the
                // local file stays when revocation fails.
                x.EnsureSuccessStatusCode();
            }

            System.IO.File.Delete(TokenPath);
        }

        public string GenerateToken(string scopes)
        {
            var state = Guid.NewGuid().ToString();
            // duration=permanent asks for a refresh token, and redirect_uri here must equal the
            // one posted when the code is exchanged.
            var authorizationUrl = $"{RedditAppConstants.SignInUrl}authorize?client_id={RedditAppConstants.AppId}&response_type=code&state={state}&redirect_uri={System.Web.HttpUtility.UrlEncode(RedditAppConstants.RedirectUri)}&duration=permanent&scope={System.Web.HttpUtility.UrlEncode(scopes)}";

            using (var listener = new System.Net.HttpListener())
            {
                // The listener starts before the browser opens, so the redirect cannot arrive
                // while nothing is listening.
                listener.Prefixes.Add(RedditAppConstants.RedirectUri);
                listener.Start();

                // cmd treats a bare & as a command separator, so without the ^ escapes the browser
                // would get the URL cut off after client_id.
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("cmd", $"/c start {authorizationUrl.Replace("&", "^&")}") { CreateNoWindow = true });

                // Blocks with no timeout until a request reaches the prefix.
                HttpListenerContext context = listener.GetContext();

                // Requests whose state differs or is missing are answered empty and the listener
                // keeps waiting.
                while (context.Request.QueryString["state"] != state)
                {
                    context.Response.Close();
                    context = listener.GetContext();
                }

                string refreshToken;
                using (System.Net.Http.HttpClient client = new System.Net.Http.HttpClient())
                {
                    client.DefaultRequestHeaders.Add("User-Agent", "RedditForBlind");
                    client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("basic", System.Convert.ToBase64String(Encoding.UTF8.GetBytes(RedditAppConstants.AppId + ":")));

                    Dictionary<string, string> content = new Dictionary<string, string>();
                    content.Add("grant_type", "authorization_code");
                    // If the user denied access there is no code, and the reply then carries no
                    // refresh_token, so refreshToken ends up null.
                    content.Add("code", context.Request.QueryString["code"]);
                    content.Add("redirect_uri", RedditAppConstants.RedirectUri);
                    dynamic result = Newtonsoft.Json.JsonConvert.DeserializeObject(client.PostAsync(RedditAppConstants.SignInUrl + "access_token", new System.Net.Http.FormUrlEncodedContent(content)).Result.Content.ReadAsStringAsync().Result);
                    
                    refreshToken = result.refresh_token;
                }

                context.Response.StatusCode = 200;
                // Without a refresh token (access denied or the code refused) the page says so.
                byte[] msg = Encoding.UTF8.GetBytes(refreshToken == null
                    ? "<html><h1>Failed</h1><br />No refresh token was granted. Go back to reddit for blind and press enter to try again.</html>"
                    : "<html><h1>Success</h1><br />It worked. Your refresh token is now stored locally on your computer next to reddit for blind executable. You can close this window.</html>");
                context.Response.ContentLength64 = msg.Length;
                context.Response.OutputStream.Write(msg, 0, msg.Length);
                context.Response.OutputStream.Close();
                // Stops after this single response, so only one sign-in is handled per call.
                listener.Stop();

                return refreshToken;
            }
        }

        private static string TokenPath = "token.rt";
    }
}

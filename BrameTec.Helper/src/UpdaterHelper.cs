/*
 * Asks an update service whether a newer add-in build exists by POSTing the current version as
 * JSON, going through the system default proxy when one is set, and hands out the base URL for
 * downloading builds. CheckForUpdates creates and disposes its own HttpClient on each call and
 * returns the parsed reply, or null when the request fails or the status is not a success.
 */
using Newtonsoft.Json;
using System;
using System.Configuration;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace BrameTec.Helper
{
    public static class UpdaterHelper
    {
        private static readonly string SoltarexBinsURL = "https://downloads.example/word-bins/";
        /// <summary>
        /// Read once when the class is first used; the fallback applies only when the app setting
        /// is absent.
        /// </summary>
        private static readonly Uri CheckForUpdatesURL = new Uri(ConfigurationManager.AppSettings["CheckForUpdatesURL"] ?? "https://updates.example/check-update");

        /// <summary>
        /// Property names match the reply's JSON keys; ToString gives the object back as JSON.
        /// </summary>
        public class CheckUpdateResponse
        {
            public string latest { get; set; }
            public string version { get; set; }
            public bool required { get; set; }

            public override string ToString()
            {
                return JsonConvert.SerializeObject(this);
            }
        }

        private static HttpClient GetHttpClientWithProxy()
        {
            var proxy = WebRequest.DefaultWebProxy;
            if (proxy == null) // no proxy
            {
                return new HttpClient();
            }

            // Sets credentials on the shared default proxy object, so other users of that proxy
            // get them too.
            proxy.Credentials = CredentialCache.DefaultCredentials;

            return new HttpClient(new HttpClientHandler
            {
                Proxy = proxy,
                PreAuthenticate = true,
                UseProxy = true,
                UseDefaultCredentials = true
            });
        }

        public async static Task<CheckUpdateResponse> CheckForUpdates(string currentVersion)
        {
            try
            {
                using (var client = GetHttpClientWithProxy())
                {
                    // Process-wide setting, assigned before the request so the POST uses TLS 1.2.
                    ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                    var json = "{\"client\": \"word-addin-vsto\",\"version\": \"" + currentVersion + "\"}";
                    var response = await client.PostAsync(CheckForUpdatesURL, new StringContent(json, Encoding.UTF8, "application/json"));
                    if (response.IsSuccessStatusCode)
                    {
                        // A success reply whose body is JSON null also yields null.
                        return JsonConvert.DeserializeObject<CheckUpdateResponse>(await response.Content.ReadAsStringAsync());
                    }
                }
            }
            catch (ArgumentNullException)
            {
                
            }
            catch (HttpRequestException)
            {

            }
            return null;
        }

        public static string GetSoltarexBinsURL()
        {
            return SoltarexBinsURL;
        }
    }
}

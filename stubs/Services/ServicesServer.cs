// Stand-in for the product's update server (POST /check-update) and account server (POST /ispremium),
// which can't be had here. Listens on 127.0.0.1; answers from the versions it was started with.
// Every token is unpaid; only a test's own call to MarkPremium makes one premium.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace BrameTec.Services
{
    /// <summary>
    /// Serves HTTP on a background thread that the constructor starts, sending each request to
    /// Answer, which builds the JSON body and may change the status. Malformed JSON, or a missing
    /// or unparsable version, gives 400, and any other path or method gives 404. The set of premium
    /// tokens is locked because MarkPremium and the listener thread both use it, and isPaid is
    /// always the same as isPremium. Dispose closes the listener, which ends the loop.
    /// </summary>
    public class ServicesServer : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();
        private readonly Version latest;
        private readonly Version minimum;
        private readonly HashSet<string> premiumTokens = new HashSet<string>();

        public ServicesServer(int port, string latest, string minimum)
        {
            this.latest = new Version(latest);
            this.minimum = new Version(minimum);
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            new Thread(Listen) { IsBackground = true }.Start();
        }

        public void MarkPremium(string token)
        {
            lock (premiumTokens)
            {
                premiumTokens.Add(token);
            }
        }

        private void Listen()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (HttpListenerException)
                {
                    return;
                }
                catch (ObjectDisposedException)
                {
                    return;
                }
                var status = 200;
                var body = "";
                try
                {
                    body = Answer(context.Request, ref status);
                }
                catch (Exception ex) when (ex is JsonException || ex is ArgumentException || ex is FormatException)
                {
                    status = 400;
                    body = "{\"error\": \"bad request\"}";
                }
                try
                {
                    var bytes = Encoding.UTF8.GetBytes(body);
                    context.Response.StatusCode = status;
                    context.Response.ContentType = "application/json";
                    context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                    context.Response.Close();
                }
                catch (Exception ex) when (ex is ObjectDisposedException || ex is HttpListenerException)
                {
                    // The listener already answered this request itself, or the client went away.
                }
            }
        }

        private string Answer(HttpListenerRequest request, ref int status)
        {
            if (request.HttpMethod == "POST" && request.Url.AbsolutePath == "/check-update")
            {
                var client = JObject.Parse(new StreamReader(request.InputStream).ReadToEnd());
                var version = new Version((string)client["version"]);
                return JsonConvert.SerializeObject(new { latest = latest.ToString(), version = version.ToString(), required = version < minimum });
            }
            if (request.HttpMethod == "POST" && request.Url.AbsolutePath == "/ispremium")
            {
                var token = request.Headers["firebase-token"];
                if (string.IsNullOrEmpty(token))
                {
                    status = 401;
                    return "{\"error\": \"unauthorized\"}";
                }
                bool premium;
                lock (premiumTokens)
                {
                    premium = premiumTokens.Contains(token);
                }
                return JsonConvert.SerializeObject(new { isPremium = premium, isPaid = premium });
            }
            status = 404;
            return "{\"error\": \"not found\"}";
        }

        public void Dispose()
        {
            listener.Close();
        }

        // Usage: BrameTec.Services.exe <port> <latest version> <minimum version>
        public static void Main(string[] args)
        {
            using (new ServicesServer(int.Parse(args[0]), args[1], args[2]))
            {
                Console.WriteLine("Services listening on 127.0.0.1:" + args[0]);
                Thread.Sleep(Timeout.Infinite);
            }
        }
    }
}

// STAND-IN: Ödeal'in D2D API'si (/api/v1/...) ile merkez callback sunucusunun (/odeal/...) yerine
// geçen küçük bir program. Gerçek servisler değildir; yalnızca bu makinedeki çalıştırmalar ve testler
// içindir ve yalnızca 127.0.0.1 üzerinde dinler. Sepetleri, iptalleri, konfigürasyonu ve ödeme
// durumlarını bellekte tutar; işlediği her isteği konsola yazar.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace fenvilin.odeal.stubs
{
    public class OdealStub
    {
        private static readonly string[] _basketPaths = { "/api/v1/basket", "/api/v1/basket/foodCard", "/api/v1/basket/current-account", "/api/v1/basket/advance" };

        private readonly HttpListener _listener = new HttpListener();
        private readonly string _merchantKey;
        private readonly string _secretKey;
        private readonly string _requestKey;

        /// <summary>Kabul edilen sepetler (referenceCode → gövde) ve geldikleri yol.</summary>
        public readonly Dictionary<string, JObject> Baskets = new Dictionary<string, JObject>();
        public readonly Dictionary<string, string> BasketPaths = new Dictionary<string, string>();
        public readonly HashSet<string> Cancelled = new HashSet<string>();
        public JObject Configuration;
        /// <summary>Merkez sunucuya gelen callback'lerin kaydettiği durumlar (referans → durum).</summary>
        public readonly Dictionary<string, string> Statuses = new Dictionary<string, string>();

        public OdealStub(int port, string merchantKey, string secretKey, string requestKey)
        {
            _listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            _merchantKey = merchantKey;
            _secretKey = secretKey;
            _requestKey = requestKey;
        }

        public void Start()
        {
            _listener.Start();
            new Thread(Loop) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            try { _listener.Close(); } catch { }
        }

        private void Loop()
        {
            while (true)
            {
                HttpListenerContext ctx;
                try { ctx = _listener.GetContext(); } catch { return; }

                int status;
                object reply;
                try
                {
                    string body;
                    using (var sr = new StreamReader(ctx.Request.InputStream, Encoding.UTF8))
                        body = sr.ReadToEnd();
                    lock (this)
                        status = Route(ctx.Request.HttpMethod, ctx.Request.Url.AbsolutePath.TrimEnd('/'), ctx.Request.Headers, body, out reply);
                }
                catch (Exception ex)
                {
                    status = Error(400, 60022, ex.Message, out reply);
                }
                Console.WriteLine(ctx.Request.HttpMethod + " " + ctx.Request.Url.AbsolutePath + " -> " + status);

                byte[] bytes = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(reply));
                ctx.Response.StatusCode = status;
                ctx.Response.KeepAlive = false;
                ctx.Response.ContentType = "application/json";
                ctx.Response.ContentLength64 = bytes.Length;
                ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
                ctx.Response.Close();
            }
        }

        private int Route(string method, string path, NameValueCollection headers, string body, out object reply)
        {
            reply = new { ok = true };
            if (path.StartsWith("/api/v1/"))
            {
                if (headers["X-ODEAL-MERCHANT-KEY"] != _merchantKey || headers["X-ODEAL-SECRET-KEY"] != _secretKey)
                    return Error(401, 60010, "Unauthorized", out reply);

                if (method == "POST" && _basketPaths.Contains(path))
                {
                    JObject basket = JObject.Parse(body);
                    string reference = (string)basket["referenceCode"];
                    if (string.IsNullOrEmpty(reference)) return Error(400, 60046, "referenceCode is missing", out reply);
                    if (Baskets.ContainsKey(reference)) return Error(409, 60016, "Basket already exists", out reply);
                    decimal paid = (basket["paymentOptions"] ?? new JArray()).Sum(o => (decimal)o["amount"]);
                    if (paid != (decimal?)basket["price"]?["grossPrice"]) return Error(400, 60011, "Payment amount mismatch", out reply);
                    Baskets[reference] = basket;
                    BasketPaths[reference] = path;
                    return 200;
                }
                if (method == "DELETE" && path == "/api/v1/basket/delete")
                    return Baskets.Remove(headers["referenceCode"] ?? "") ? 200 : Error(404, 60017, "Basket not found", out reply);
                if (method == "PUT" && path == "/api/v1/payment/cancel")
                {
                    string reference = (string)JObject.Parse(body)["basketReferenceCode"] ?? "";
                    if (!Baskets.ContainsKey(reference)) return Error(404, 60017, "Basket not found", out reply);
                    Cancelled.Add(reference);
                    return 200;
                }
                if (method == "POST" && path == "/api/v1/configuration")
                {
                    Configuration = JObject.Parse(body);
                    return 200;
                }
            }
            else if (method == "GET" && path == "/odeal/health")
            {
                return 200;
            }
            else if (method == "GET" && path.StartsWith("/odeal/odeme-durum/"))
            {
                if (headers["X-ODEAL-REQUEST-KEY"] != _requestKey) return Error(401, 60010, "Unauthorized", out reply);
                string durum;
                if (!Statuses.TryGetValue(Uri.UnescapeDataString(path.Substring("/odeal/odeme-durum/".Length)), out durum))
                    return Error(404, 60017, "Payment not found", out reply);
                reply = new { durum };
                return 200;
            }
            else if (method == "POST" && path.StartsWith("/odeal/"))
            {
                // Kayıtlı callback yolları (odeme-basarili, odeme-iptal, ...): yolun adı sepetin durumu olur.
                Statuses[(string)JObject.Parse(body)["basketReferenceCode"] ?? ""] = path.Substring("/odeal/".Length);
                return 200;
            }
            return Error(404, 59999, "Unknown path", out reply);
        }

        private static int Error(int status, int code, string message, out object reply)
        {
            reply = new { code, message };
            return status;
        }

        /// <summary>
        /// Kullanım: OdealStub.exe [port] [merchantKey] [secretKey] [requestKey]; verilmeyenler App.config'den okunur.
        /// </summary>
        public static void Main(string[] args)
        {
            Func<int, string, string> arg = (i, key) => args.Length > i ? args[i] : ConfigurationManager.AppSettings[key];
            int port = int.Parse(arg(0, "Port"));
            new OdealStub(port, arg(1, "MerchantKey"), arg(2, "SecretKey"), arg(3, "RequestKey")).Start();
            Console.WriteLine("Ödeal stand-in: http://127.0.0.1:" + port + "/");
            Thread.Sleep(Timeout.Infinite);
        }
    }
}

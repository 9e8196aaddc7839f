/*
 * Runs an HttpListener on a background thread that accepts inbound callbacks, reads each body,
 * classifies the request from the end of its URL path, raises OnCallback and answers with a small
 * JSON acknowledgement. Start registers the prefix and spawns the loop. Stop clears the shared
 * _running flag and then stops the listener, which makes the blocking GetContext throw so the loop
 * can end. Handlers run synchronously on the listener thread, so requests are processed one at a
 * time.
 */
using System;
using System.Configuration;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;

namespace fenvilin.odeal
{
    public enum D2DCallbackKind
    {
        Unknown,
        PaymentSuccess,
        PaymentFailed,
        PaymentCancelled,
        BasketCancelled,
        InvoiceCreated,
        InvoiceCancelled,
        Refund
    }

    public enum D2DCallbackSource
    {
        LocalListener // Yerel HttpListener (varsayılan)
    }

    public class D2DCallbackEventArgs : EventArgs
    {
        public D2DCallbackKind Kind { get; set; }
        public string RawBody { get; set; }

        /// <summary>
        /// Callback'in kaynağı.
        /// </summary>
        public D2DCallbackSource Source { get; set; }
    }

    /// <summary>
    /// Basit tek-iş-parçacıklı HttpListener ile D2D Entegrasyonunun gönderdiği callback'leri yakalayıp OnCallback olarak yayar.
    /// </summary>
    public class D2DCallbackServer
    {
        private readonly HttpListener _listener = new HttpListener();
        private System.Threading.Thread _thread;
        /// <summary>
        /// Marked volatile so that the write made by Stop on the caller's thread is seen by the
        /// loop thread without a lock.
        /// </summary>
        private volatile bool _running;

        public event EventHandler<D2DCallbackEventArgs> OnCallback;

        public void Start()
        {
            // When the setting is missing, the listener binds /odeal/ on port 8787 for every host
            // name, which is what the + wildcard means.
            string prefix = ConfigurationManager.AppSettings["Odeal.Callback.ListenPrefix"] ?? "http://+:8787/odeal/";
            if (!prefix.EndsWith("/")) prefix += "/";

            _listener.Prefixes.Clear();
            _listener.Prefixes.Add(prefix);
            _listener.Start();
            _running = true;
            _thread = new Thread(Loop) { IsBackground = true };
            _thread.Start();
        }

        public void Stop()
        {
            // The flag must be cleared before Stop. The GetContext exception that Stop causes is
            // then read as shutdown and ends the loop, instead of being retried forever.
            _running = false;
            try { _listener.Stop(); } catch { }
            try { _listener.Close(); } catch { }
        }

        private void Loop()
        {
            while (_running)
            {
                HttpListenerContext ctx = null;
                try
                {
                    ctx = _listener.GetContext();
                }
                catch
                {
                    // A failure while the server is still running is skipped, and the next request
                    // is awaited.
                    if (!_running) break;
                    continue;
                }

                try
                {
                    string body = "";
                    // Content-Type'ta charset yoksa ContentEncoding sistem kod sayfasına düşer; gövde UTF-8 okunur.
                    bool hasCharset = (ctx.Request.ContentType ?? "").IndexOf("charset=", StringComparison.OrdinalIgnoreCase) >= 0;
                    // For Content-Type "application/json; charset=iso-8859-9" the declared
                    // encoding is used. For plain "application/json" the body is read as UTF-8.
                    using (var sr = new StreamReader(ctx.Request.InputStream, hasCharset ? ctx.Request.ContentEncoding : Encoding.UTF8))
                        body = sr.ReadToEnd();

                    var kind = MapKind(ctx.Request.Url.AbsolutePath);
                    Logger.Log($"D2D callback: {kind} body={body}");

                    // Copying the delegate to a local keeps the null check and the call on the
                    // same list of subscribers if another thread unsubscribes between them.
                    var handler = OnCallback;
                    if (handler != null)
                        handler(this, new D2DCallbackEventArgs { Kind = kind, RawBody = body });

                    // Odeal'den gelen callback'e 200 OK dön
                    byte[] okResponse = Encoding.UTF8.GetBytes("{\"ok\":true}");
                    ctx.Response.StatusCode = 200;
                    ctx.Response.ContentType = "application/json";
                    ctx.Response.ContentLength64 = okResponse.Length;
                    ctx.Response.OutputStream.Write(okResponse, 0, okResponse.Length);
                }
                catch (Exception ex)
                {
                    Logger.Log("Callback işleme hatası", ex);
                    // An exception thrown by a handler or by the body read ends up here. Setting
                    // the status can itself fail once the response has begun, so that failure is
                    // swallowed.
                    try { ctx.Response.StatusCode = 500; } catch { }
                }
                finally
                {
                    try { ctx.Response.Close(); } catch { }
                }
            }
        }

        /// <summary>
        /// Trailing slashes are trimmed and the path is lowercased, then the suffixes are tested
        /// top to bottom and the first hit wins. For example, "/Odeal/Payment-Cancel/" becomes
        /// "/odeal/payment-cancel" and gives PaymentCancelled. Because each suffix starts with "/",
        /// "/payment" matches only a whole last segment, so "/payment-failed" is not taken as
        /// PaymentSuccess.
        /// </summary>
        private static D2DCallbackKind MapKind(string path)
        {
            if (string.IsNullOrEmpty(path)) return D2DCallbackKind.Unknown;
            string normalized = path.TrimEnd('/').ToLowerInvariant();
            if (normalized.EndsWith("/payment-success") || normalized.EndsWith("/payment")) return D2DCallbackKind.PaymentSuccess;
            if (normalized.EndsWith("/payment-failed")) return D2DCallbackKind.PaymentFailed;
            if (normalized.EndsWith("/payment-cancelled") || normalized.EndsWith("/payment-cancel")) return D2DCallbackKind.PaymentCancelled;
            if (normalized.EndsWith("/basket-cancelled") || normalized.EndsWith("/basket-cancel")) return D2DCallbackKind.BasketCancelled;
            if (normalized.EndsWith("/invoice-created") || normalized.EndsWith("/invoice")) return D2DCallbackKind.InvoiceCreated;
            if (normalized.EndsWith("/invoice-cancelled") || normalized.EndsWith("/invoice-cancel")) return D2DCallbackKind.InvoiceCancelled;
            if (normalized.EndsWith("/refund")) return D2DCallbackKind.Refund;
            return D2DCallbackKind.Unknown;
        }
    }
}

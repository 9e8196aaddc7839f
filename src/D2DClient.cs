/*
 * Wraps one shared HttpClient. It posts baskets and configuration, deletes baskets and cancels
 * payments against the configured base URL, and reads health and payment status from a separate
 * callback host. The single instance is created lazily under a lock. It fixes the merchant and
 * secret keys at construction and attaches them as default headers to every request. The device
 * and request keys are instead re-read from OdealSettings each time they are used. Every HTTP
 * method blocks on its async call and catches exceptions instead of throwing, so callers only
 * check a bool with error text, or a null.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using System;
using System.Configuration;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;

namespace fenvilin.odeal
{
    /// <summary>
    /// D2D Entegrasyon API'sine (https://api.odeal.com) HTTP çağrıları yapan istemci.
    /// Singleton olarak instance edinilir.
    /// </summary>
    public class D2DClient
    {
        private static readonly object _lock = new object();
        private static D2DClient _instance;

        /// <summary>
        /// One client is reused for every call. Its default headers carry the credentials, so
        /// requests built as HttpRequestMessage also send them.
        /// </summary>
        private readonly HttpClient _http;

        // --- Odeal merkez ve callback sabitleri ---
        // Odeal merkez URL
        private static readonly string _baseUrl = ConfigurationManager.AppSettings["Odeal.BaseUrl"] ?? "https://api.odeal.com";

        /// <summary>
        /// These values are fixed when the singleton is first built, so later changes in
        /// OdealSettings do not reach them.
        /// </summary>
        private readonly string _merchantKey;
        private readonly string _secretKey;
        private readonly string _externalDeviceKey; // Opsiyonel

        // Merkez callback sunucusuna X-ODEAL-REQUEST-KEY başlığıyla gönderilen anahtar.
        // Ayarlardaki Odeal Request Key boşsa bu sabit kullanılır.
        private const string _odealRequestKey = "YOUR_ODEAL_REQUEST_KEY";

        // --- API yolları (D2D Callback/Yol tanımları) ---
        private const string _pathCartTransfer = "/api/v1/basket";
        private const string _pathFoodCardTransfer = "/api/v1/basket/foodCard";
        private const string _pathCariHesapTransfer = "/api/v1/basket/current-account";
        private const string _pathAvansTransfer = "/api/v1/basket/advance";
        private const string _pathCartDelete = "/api/v1/basket/delete";
        private const string _pathPaymentCancel = "/api/v1/payment/cancel";
        private const string _pathConfiguration = "/api/v1/configuration";

        // === Callback sabitleri (Bizim tarafımız — Callback sunucumuzun URL'leri) ===
        // Odeal panelindeki /configuration kaydında bu adreslerin verilmesi gerekir.
        private static readonly string CbBase = ConfigurationManager.AppSettings["Odeal.Callback.CentralUrl"] ?? "https://callbacks.example";

        /// <summary>
        /// These are fixed literals and do not follow the Odeal.Callback.CentralUrl setting that
        /// CbBase reads. RegisterConfiguration sends them as the callback addresses.
        /// </summary>
        public const string CallbackPaymentSucceeded = "https://callbacks.example/odeal/odeme-basarili";
        public const string CallbackPaymentCancelled = "https://callbacks.example/odeal/odeme-iptal";
        public const string CallbackPaymentFailed = "https://callbacks.example/odeal/odeme-basarisiz";
        public const string CallbackEInvoiceCreated = "https://callbacks.example/odeal/fatura-olusturuldu";
        public const string CallbackEInvoiceCancelled = "https://callbacks.example/odeal/fatura-iptal";
        
        private const string CallbackBasket = "https://callbacks.example/odeal/sepet";
        private const string CallbackCustomerGet = "https://callbacks.example/odeal/musteri";
        private const string CallbackRefund = "https://callbacks.example/odeal/iade";
        private const string CallbackIntentUrl = "https://intent.example"; // Intent üzerinden ödeme başlatma sayfası (cihazda)

        /// <summary>
        /// Stored values win when they are non-blank, and they are trimmed. Config values are used
        /// as they are. For example, a stored MerchantKey of "  abc " gives "abc". A blank stored
        /// value with no config entry gives "", and IsConfigured then stays false.
        /// </summary>
        private D2DClient()
        {
            // Kimlik anahtarları önce ayarlardan, ayar boşsa App.config'den okunur.
            string cfgMerchantKey = ConfigurationManager.AppSettings["Odeal.MerchantKey"] ?? "";
            string cfgSecretKey = ConfigurationManager.AppSettings["Odeal.SecretKey"] ?? "";
            string storeMerchantKey = OdealSettings.Current.MerchantKey;
            string storeSecretKey = OdealSettings.Current.SecretKey;
            _merchantKey = !string.IsNullOrWhiteSpace(storeMerchantKey) ? storeMerchantKey.Trim() : cfgMerchantKey;
            _secretKey = !string.IsNullOrWhiteSpace(storeSecretKey) ? storeSecretKey.Trim() : cfgSecretKey;
            _externalDeviceKey = ConfigurationManager.AppSettings["Odeal.ExternalDeviceKey"] ?? "";

            // Odeal sunucuları TLS 1.2 gerektirebilir.
            System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls12;

            // The 30-second timeout applies to every call. A timeout surfaces as an exception,
            // which each method's catch turns into a failure result.
            _http = new HttpClient();
            _http.Timeout = TimeSpan.FromSeconds(30);
            _http.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));

            // Odeal'in kimlik doğrulama başlıkları
            if (!string.IsNullOrEmpty(_merchantKey))
                _http.DefaultRequestHeaders.Add("X-ODEAL-MERCHANT-KEY", _merchantKey);
            // Headers are added only for non-empty keys, so an unconfigured client sends no
            // credential headers at all rather than empty ones.
            if (!string.IsNullOrEmpty(_secretKey))
                _http.DefaultRequestHeaders.Add("X-ODEAL-SECRET-KEY", _secretKey);
        }

        /// <summary>
        /// Double-checked creation. The outer test skips the lock once the instance exists, and the
        /// inner test stops two threads that both saw null from building two clients.
        /// </summary>
        public static D2DClient Instance
        {
            get
            {
                if (_instance == null)
                {
                    lock (_lock)
                    {
                        if (_instance == null)
                            _instance = new D2DClient();
                    }
                }
                return _instance;
            }
        }

        /// <summary>
        /// Read on every access, so a device key saved in settings takes effect without rebuilding
        /// the singleton. The app.config value is only the fallback.
        /// </summary>
        public string ExternalDeviceKey
        {
            get
            {
                string storeKey = OdealSettings.Current.ExternalDeviceKey;
                if (string.IsNullOrWhiteSpace(storeKey)) return _externalDeviceKey;
                return storeKey.Trim();
            }
        }

        /// <summary>
        /// Uses the same precedence as ExternalDeviceKey, but falls back to the built-in constant
        /// when the stored key is blank.
        /// </summary>
        private string OdealRequestKey
        {
            get
            {
                string storeKey = OdealSettings.Current.OdealRequestKey;
                return string.IsNullOrWhiteSpace(storeKey) ? _odealRequestKey : storeKey.Trim();
            }
        }

        public string MerchantKey => _merchantKey;

        public string SecretKey => _secretKey;

        /// <summary>
        /// Kimlik bilgileri tam dolu mu?
        /// </summary>
        public bool IsConfigured
        {
            // Only checks that the values are non-empty. It makes no request and does not validate
            // the keys.
            get { return !string.IsNullOrEmpty(_baseUrl) && !string.IsNullOrEmpty(_merchantKey) && !string.IsNullOrEmpty(_secretKey); }
        }

        #region API Çağrıları

        /// <summary>
        /// Sepeti Odeal'e iletir. POST /basket
        /// </summary>
        public bool TransferBasket(Basket basket, out string error)
        {
            error = null;
            try
            {
                OdealD2DBasket dto = OdealD2DBasketMapper.FromBasket(basket, ExternalDeviceKey);

                // With this setting, null properties of the mapped basket are left out of the JSON
                // instead of being sent as null.
                var settings = new JsonSerializerSettings
                {
                    NullValueHandling = NullValueHandling.Ignore
                };
                string json = JsonConvert.SerializeObject(dto, settings);

                // Odeal sepet tipine göre farklı uçlara yönlendirir; ilk eşleşen kazanır.
                string path;
                // The comparisons are case-sensitive. A CURRENT_ACCOUNT basket with
                // foodCardBrandId 3 still goes to /api/v1/basket/current-account. An empty type
                // with brand 3 goes to /api/v1/basket/foodCard. An empty type with brand 0, or
                // "current_account", goes to /api/v1/basket.
                if (basket.basketType == "CURRENT_ACCOUNT")
                    path = _pathCariHesapTransfer;
                else if (basket.basketType == "ADVANCE")
                    path = _pathAvansTransfer;
                else if (basket.foodCardBrandId > 0)
                    path = _pathFoodCardTransfer;
                else
                    path = _pathCartTransfer;

                Logger.Log($"Odeal'e gönderilen sepet [{path}]: {json}");
                // Blocks the calling thread until the response arrives. GetAwaiter().GetResult()
                // rethrows the original exception rather than an AggregateException, and the catch
                // below turns it into the error text.
                var response = PostAsync(path, json).GetAwaiter().GetResult();
                if (response.IsSuccessStatusCode)
                    return true;

                string respBody = "";
                // Reading the body is best effort. If it fails, the error is built from the status
                // and reason alone.
                try { respBody = response.Content.ReadAsStringAsync().GetAwaiter().GetResult(); } catch { }
                Logger.Log($"Odeal sepet reddi [HTTP {(int)response.StatusCode}]: {respBody}");
                error = OdealErrorCodes.Describe((int)response.StatusCode, response.ReasonPhrase, respBody);
                return false;
            }
            catch (Exception ex)
            {
                Logger.Log("D2D TransferBasket hatası", ex);
                error = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Yarıda kalan/iptal edilen sepeti DELETE ile Odeal'den siler. headers: referenceCode
        /// </summary>
        public bool DeleteBasket(string referenceCode, out string error)
        {
            error = null;
            try
            {
                // The reference travels in a referenceCode request header, not in the URL or the
                // body.
                var request = new HttpRequestMessage(HttpMethod.Delete, _baseUrl + _pathCartDelete);
                request.Headers.Add("referenceCode", referenceCode);
                var response = _http.SendAsync(request).GetAwaiter().GetResult();
                if (response.IsSuccessStatusCode)
                    return true;

                // Unlike the other calls, this one does not read the body. The error is just
                // "status reason", for example "404 Not Found".
                error = ((int)response.StatusCode) + " " + response.ReasonPhrase;
                return false;
            }
            catch (Exception ex)
            {
                Logger.Log("D2D DeleteBasket hatası", ex);
                error = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Gerçekleşmiş POS ödemesini iptal eder. PUT /payment/cancel, body: { basketReferenceCode }
        /// </summary>
        public bool CancelPayment(string basketReferenceCode, out string error)
        {
            error = null;
            try
            {
                // Produces {"basketReferenceCode":...}. A null reference is written as JSON null,
                // because these default settings keep null values.
                string json = JsonConvert.SerializeObject(new { basketReferenceCode = basketReferenceCode });
                var request = new HttpRequestMessage(HttpMethod.Put, _baseUrl + _pathPaymentCancel);
                request.Content = new StringContent(json, Encoding.UTF8, "application/json");
                var response = _http.SendAsync(request).GetAwaiter().GetResult();
                if (response.IsSuccessStatusCode)
                    return true;

                string respBody = "";
                try { respBody = response.Content.ReadAsStringAsync().GetAwaiter().GetResult(); } catch { }
                error = OdealErrorCodes.Describe((int)response.StatusCode, response.ReasonPhrase, respBody);
                return false;
            }
            catch (Exception ex)
            {
                Logger.Log("D2D CancelPayment hatası", ex);
                error = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// D2D Entegrasyonuna callback adreslerini kaydeder (POST /configuration).
        /// </summary>
        public bool RegisterConfiguration(out string error)
        {
            error = null;
            try
            {
                // The members set to null are still written as JSON nulls under the default
                // settings. The cancel address is sent both as cancel and as
                // notificationReturnUrl. The keyword field carries the current request key.
                string json = JsonConvert.SerializeObject(new
                {
                    originDomain = (string)null,
                    basket = CallbackBasket,
                    customer = CallbackCustomerGet,
                    customerQuery = (string)null,
                    success = CallbackPaymentSucceeded,
                    refund = CallbackRefund,
                    cancel = CallbackPaymentCancelled,
                    fail = CallbackPaymentFailed,
                    pluStatus = (string)null,
                    verifyBasketReferenceCode = (string)null,
                    verifyCurrentAccount = (string)null,
                    intentUri = CallbackIntentUrl,
                    terminalVendorName = "ODEAL",
                    keyword = OdealRequestKey,
                    notificationReturnUrl = CallbackPaymentCancelled
                });
                var response = PostAsync(_pathConfiguration, json).GetAwaiter().GetResult();
                if (response.IsSuccessStatusCode)
                    return true;
                string respBody = "";
                try { respBody = response.Content.ReadAsStringAsync().GetAwaiter().GetResult(); } catch { }
                // The error text is "status reason - body", with the body part dropped when it is
                // empty, for example "400 Bad Request - {...}".
                error = ((int)response.StatusCode) + " " + response.ReasonPhrase + (string.IsNullOrEmpty(respBody) ? "" : " - " + respBody);
                return false;
            }
            catch (Exception ex)
            {
                Logger.Log("D2D RegisterConfiguration hatası", ex);
                error = ex.Message;
                return false;
            }
        }

        #endregion

        /// <summary>
        /// The path is appended to _baseUrl by plain concatenation, so paths start with "/" and the
        /// base should not end with one.
        /// </summary>
        private Task<HttpResponseMessage> PostAsync(string path, string json)
        {
            var content = new StringContent(json, Encoding.UTF8, "application/json");
            return _http.PostAsync(_baseUrl + path, content);
        }

        /// <summary>
        /// Merkez callback sunucusunun sağlık ucuna erişilebiliyor mu (200 dönerse true).
        /// </summary>
        public bool IsCentralReachable()
        {
            try
            {
                // Sent to CbBase, not _baseUrl. Any non-2xx status or any exception counts as
                // unreachable.
                var request = new HttpRequestMessage(HttpMethod.Get, CbBase + "/odeal/health");
                return _http.SendAsync(request).GetAwaiter().GetResult().IsSuccessStatusCode;
            }
            catch (Exception ex)
            {
                Logger.Log("IsCentralReachable hatası", ex);
                return false;
            }
        }

        public string QueryCentralPaymentStatus(string refKod)
        {
            if (string.IsNullOrEmpty(refKod)) return null;
            try
            {
                // The reference is escaped as a single path segment, so "A/1" becomes "A%2F1".
                var request = new HttpRequestMessage(HttpMethod.Get, CbBase + "/odeal/odeme-durum/" + Uri.EscapeDataString(refKod));
                request.Headers.Add("X-ODEAL-REQUEST-KEY", OdealRequestKey);
                var response = _http.SendAsync(request).GetAwaiter().GetResult();
                // A null result covers several cases the caller cannot tell apart: an empty
                // reference, a non-success status, an exception, or a body without durum.
                if (!response.IsSuccessStatusCode) return null;
                var body = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                var obj = JsonConvert.DeserializeObject<OdemeDurumResp>(body);
                return obj?.durum;
            }
            catch (Exception ex)
            {
                Logger.Log("QueryCentralPaymentStatus hatası", ex);
                return null;
            }
        }

        /// <summary>
        /// Only durum is bound from the status response. Other fields are ignored by the
        /// deserializer.
        /// </summary>
        private class OdemeDurumResp { public string durum { get; set; } }
    }
}

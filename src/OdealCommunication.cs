/*
 * Exposes one shared OdealCommunication whose basket operations forward to D2DClient.Instance and
 * log failures through Logger. sendBasket turns basket JSON into a Basket, reports success as 1 or
 * 0 and keeps the failure text in LastError. deleteBasket and cancelPayment return the client's
 * bool and only log the error. Two callbacks stored by the setters are invoked by RaiseDeviceState
 * and RaiseSerialIn.
 */
using System;
using Newtonsoft.Json;

namespace fenvilin.odeal
{
    public delegate void DeviceStateCallback(bool isConnected, string id);
    public delegate void SerialInCallback(int type, string value);

    public class OdealCommunication
    {
        private static OdealCommunication _instance;
        private static readonly object _lock = new object();

        private DeviceStateCallback _deviceStateCallback;
        private SerialInCallback    _serialInCallback;

        private OdealCommunication(string clientName)
        {
            ClientName = clientName;
        }

        public string ClientName { get; }

        /// <summary>
        /// The clientName of the first call fixes ClientName; later calls with another name get the
        /// same instance unchanged.
        /// </summary>
        public static OdealCommunication getInstance(String clientName)
        {
            if (_instance == null)
            {
                lock (_lock)
                {
                    if (_instance == null)
                        _instance = new OdealCommunication(clientName);
                }
            }
            return _instance;
        }

        /// <summary>
        /// Setting a callback replaces any previous one, and passing null turns the matching Raise
        /// method into a no-op.
        /// </summary>
        public void setDeviceStateCallback(DeviceStateCallback cb) { _deviceStateCallback = cb; }
        public void setSerialInCallback(SerialInCallback cb)        { _serialInCallback    = cb; }

        public String getFiscalInfo()        { return null; }
        public Int32  getActiveDeviceIndex() { return 1;    }

        /// <summary>Son hata mesajı (sendBasket başarısız dönerse doldurulur).</summary>
        public String LastError { get; private set; }

        /// <summary>
        /// Basket JSON'ını alır, nesneye deserialize eder ve D2DClient üzerinden gönderir.
        /// Dönüş: başarılıysa 1, değilse 0.
        /// </summary>
        public Int32 sendBasket(String basketJson)
        {
            // Cleared first so an error from an earlier call never survives a later success.
            LastError = null;
            try
            {
                // Malformed JSON throws here and ends in the catch below, which returns 0 with the
                // exception message in LastError.
                Basket basket = JsonConvert.DeserializeObject<Basket>(basketJson);
                String error;
                bool ok = D2DClient.Instance.TransferBasket(basket, out error);
                if (!ok)
                {
                    LastError = error;
                    Logger.Log("D2D sendBasket başarısız: " + error);
                }
                return ok ? 1 : 0;
            }
            catch (Exception ex)
            {
                LastError = ex.Message;
                Logger.Log("sendBasket hatası", ex);
                return 0;
            }
        }

        /// <summary>
        /// Ödeme cihaz üzerinden yürüdüğü için burada işlem yapılmaz.
        /// </summary>
        public void sendPayment(String paymentJson) { }

        public bool deleteBasket(String basketId)
        {
            String error;
            bool ok = D2DClient.Instance.DeleteBasket(basketId, out error);
            // The error text is only logged; callers see false alone.
            if (!ok) Logger.Log("D2D deleteBasket başarısız: " + error);
            return ok;
        }

        public bool cancelPayment(String basketId)
        {
            String error;
            bool ok = D2DClient.Instance.CancelPayment(basketId, out error);
            if (!ok) Logger.Log("D2D cancelPayment başarısız: " + error);
            return ok;
        }

        /// <summary>Cihaz bağlantı durumunu kayıtlı callback'e iletir.</summary>
        internal void RaiseDeviceState(bool isConnected, string id)
        {
            // Invoked synchronously on whichever thread raises it; does nothing when no callback
            // is set.
            _deviceStateCallback?.Invoke(isConnected, id);
        }

        /// <summary>
        /// Gelen veriyi _serialInCallback delegate'i ile RESPOS'a iletir.
        /// </summary>
        internal void RaiseSerialIn(int type, string value)
        {
            _serialInCallback?.Invoke(type, value);
        }
    }
}

/*
 * Holds the Odeal integration keys and persists them as indented JSON in the application's base
 * directory. Current loads the file on first access and caches the result. Save writes an instance
 * and makes it the cached Current only if the write succeeds; otherwise it logs and rethrows.
 */
using System;
using System.IO;
using Newtonsoft.Json;

namespace fenvilin.odeal {
    /// <summary>
    /// Odeal entegrasyon ayarları. Ayarlar programın yanındaki odeal_ayarlar.json
    /// dosyasına JSON olarak kaydedilir.
    /// </summary>
    public class OdealSettings {
        private static OdealSettings _current;
        public static OdealSettings Current {
            get {
                if (_current == null) _current = Load();
                return _current;
            }
        }

        private static readonly string _file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "odeal_ayarlar.json");

        private static OdealSettings Load() {
            try {
                if (File.Exists(_file)) {
                    OdealSettings s = JsonConvert.DeserializeObject<OdealSettings>(File.ReadAllText(_file));
                    // A file containing just null deserializes to null, so that case also falls
                    // through to defaults.
                    if (s != null) return s;
                }
            } catch (Exception ex) { Logger.Log("Ayar dosyası okunamadı", ex); }
            // A missing, unreadable or invalid file gives an instance whose keys are empty
            // strings; read errors are logged, not thrown.
            return new OdealSettings();
        }

        public void Save() {
            try {
                File.WriteAllText(_file, JsonConvert.SerializeObject(this, Formatting.Indented));
                _current = this;
            } catch (Exception ex) { Logger.Log("Ayar dosyası yazılamadı", ex); throw; }
        }

        public string ExternalDeviceKey { get; set; } = "";
        public string OdealRequestKey { get; set; } = "";
        public string MerchantKey { get; set; } = "";
        public string SecretKey { get; set; } = "";
    }
}

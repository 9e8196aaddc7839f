/*
 * Turns an Odeal service error response into one user-facing text. Describe tries to read the body
 * as a JSON object and returns the first non-blank candidate among its fields, consulting the
 * static code table through Message along the way. Any parse or conversion failure falls back to
 * the HTTP status line. The table is private and nothing in the class modifies it after
 * initialization.
 */
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace fenvilin.odeal {
    /// <summary>
    /// Odeal servis hata kodlarını (çeviri tablosundan) kullanıcıya gösterilecek
    /// Türkçe mesaja çevirir. Listede olmayan kodlar için bir eşleme yoktur;
    /// o durumda servisin kendi message alanı gösterilir.
    /// </summary>
    public static class OdealErrorCodes {
        /// <summary>
        /// Several codes share one text (60017 and 60021), so a message cannot be mapped back to a
        /// single code. A code absent here is not an error; Message simply yields null.
        /// </summary>
        private static readonly Dictionary<int, string> _map = new Dictionary<int, string>() {
            { 59999, "Beklenmeyen istek hatası oluştu." },
            { 60000, "Beklenmeyen bir hata oluştu." },
            { 60008, "Geçersiz parametre." },
            { 60010, "Yetkisiz erişim." },
            { 60016, "Böyle bir kayıt zaten mevcut." },
            { 60017, "Girilen değerlerle eşleşen kayıt bulunamadı." },
            { 60022, "Obje map edilirken hata oluştu." },
            { 60046, "Eksik veya geçersiz parametre hatası." },
            { 60001, "Terminal bulunamadı." },
            { 60002, "Terminal aktif değil." },
            { 60014, "Eşleşmeyen kurulum anahtarı." },
            { 60015, "Cihaz hala stokta görünüyor. Lütfen üye işyeri ile ilişkilendirmek üzere Ödeal çağrı merkezini arayın." },
            { 60020, "Terminal daha önce deaktif edilmiştir. Bu işlem tekrarlanamaz." },
            { 60024, "Terminal tedarikçi bilgisi eşleşmedi." },
            { 60025, "Cihaz aktif edilemez. Lütfen üye işyeri ile ilişkilendirmek üzere Ödeal çağrı merkezini arayın." },
            { 60027, "Tekrar kurulum yapılamaz. Terminal kurulum bekliyor statüsünde." },
            { 60028, "Terminal kurulum bekliyor aşamasından en az bir kere geçmelidir." },
            { 60043, "Terminal geçmişi son statüsü kuruluma başlamak için uygun değil." },
            { 60044, "Deaktif işlemi için açık durumda bir iş emri mevcut değil." },
            { 60003, "Organizasyon bulunamadı." },
            { 60004, "Organizasyon aktif değil." },
            { 60005, "Abonelik bulunamadı." },
            { 60006, "Aktif abonelik bulunamadı." },
            { 60007, "Yetersiz limit." },
            { 60011, "Eşleşmeyen ödeme tutarı." },
            { 60012, "Eşleşmeyen ödeme sayısı." },
            { 60026, "Ödeme INITIALIZED durumda değil. İşleme devam edilemez." },
            { 60041, "Eşleşmeyen iptal tutarı." },
            { 60042, "Eşleşmeyen iptal sayısı." },
            { 60009, "Geçersiz tedarikçi servisi." },
            { 60018, "Geçersiz söküm anahtarı." },
            { 60019, "Söküm anahtarı ve VKN eşleşmemektedir. Lütfen tekrar deneyiniz." },
            { 60021, "Girilen değerlerle eşleşen kayıt bulunamadı." },
            { 60023, "Geçersiz dış stok sağlayıcı servisi." },
            { 60029, "Bu seri numarası zaten stokta kayıtlı. Stok kaydının kontrol edilmesi gerekmektedir." },
            { 60038, "Bu cihaz aktif bir terminalde kayıtlı, operasyon merkezini arayın!" },
            { 60013, "Eşleşmeyen vergi numarası." },
            { 60031, "Üye işyeri GMO durumu uygun değil." },
            { 60032, "Üye işyeri GMO başvurusu bulunmamaktadır." },
            { 60045, "Onaylanmış bir GMO başvurunuz bulunmamaktadır." },
            { 60033, "Tanımlı ürün bulunamadı." },
            { 60034, "Slip datası bulunamadı." },
            { 60035, "EInvoice datası bulunamadı." },
            { 60037, "Banka listesi bulunamadı." },
            { 60039, "Fatura entegratörü tanımlı değil." },
            { 60040, "Fatura entegratörü kimlik bilgisi bulunamadı." }
        };

        /// <summary>Kod tablosunda Türkçe karşılığı varsa döndürür.</summary>
        public static string Message(int code) {
            string m;
            // Unknown codes return null instead of throwing, e.g. Message(12345) is null, which
            // Describe treats as having no table entry.
            return _map.TryGetValue(code, out m) ? m : null;
        }

        /// <summary>
        /// Servis hata cevabından kullanıcıya gösterilecek mesajı üretir:
        /// 1) servisin userMessage alanı
        /// 2) yoksa tabloda kod varsa → sabit Türkçe mesaj
        /// 3) o da yoksa message alanı
        /// 4) o da yoksa "Odeal hata kodu: " + kod
        /// 5) hiçbiri yoksa "kod + açıklama"
        /// </summary>
        public static string Describe(int statusCode, string reasonPhrase, string responseBody) {
            // Every failure path returns this, e.g. 404 with "Not Found" gives "404 Not Found"; a
            // null reasonPhrase leaves a trailing space.
            string fallback = statusCode + " " + reasonPhrase;
            // Empty or whitespace-only bodies skip parsing entirely.
            if (string.IsNullOrWhiteSpace(responseBody)) return fallback;

            try {
                // Throws for plain text and for JSON that is not an object, such as an array; the
                // catch turns either into the fallback.
                JObject o = JObject.Parse(responseBody);
                string userMessage = (string)o["userMessage"];
                if (!string.IsNullOrWhiteSpace(userMessage)) return userMessage.Trim();

                // A missing code yields null, but a value that cannot convert to an integer, e.g.
                // "abc", throws and ends in the fallback even when a usable message field exists.
                int? code = (int?)o["code"];
                if (code.HasValue) {
                    string msg = Message(code.Value);
                    // Table text wins over the service's own message, e.g.
                    // {"code":60008,"message":"x"} returns the table text for 60008.
                    if (!string.IsNullOrWhiteSpace(msg)) return msg;
                }

                string message = (string)o["message"];
                if (!string.IsNullOrWhiteSpace(message)) return message.Trim();

                // Reached only when a code is present but unmapped and no message exists, e.g.
                // {"code":12345} gives "Odeal hata kodu: 12345".
                if (code.HasValue) return "Odeal hata kodu: " + code.Value;
            } catch {
                /* JSON değilse (örn. düz metin) fallback'i kullan */
            }
            // Also reached for a JSON object that has none of the three fields.
            return fallback;
        }
    }
}

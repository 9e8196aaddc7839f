using System;
using Newtonsoft.Json;

namespace fenvilin.odeal
{
    /// <summary>
    /// Receipt data for bill payments. Every field is a plain string, and no format is checked
    /// here.
    /// </summary>
    public class InfoReceiptInfo
    {
        /// <summary>
        /// Fatura sırası no
        /// </summary>
        public String documentNo { set; get; }

        /// <summary>
        /// Fatura tarihi
        /// </summary>
        public String documentDate { set; get; }

        /// <summary>
        /// Fatura'nın abonesinin numarası (Elektrik, su, gaz borç ödemesi için kurum tarafından var ise verilmeli)
        /// </summary>
        public String subscriberNo { set; get; }

        /// <summary>
        /// Fatura kesen kurumun uzun adı
        /// </summary>
        public String companyName { set; get; }

        /// <summary>
        /// Fatura'yı elektronik ortamda benzersiz tutmak için serino - TSM numarası kullanılabilir. Optional
        /// </summary>
        public String serialNo { set; get; }
    }
}

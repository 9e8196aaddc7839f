/*
 * Defines the JSON shape of a device-to-device basket and converts the source Basket into it.
 * FromBasket turns kuruş integers into TL decimals with KurusToTl and maps each Item and
 * PaymentItem. It fills the customer from CustomerInfo or a fixed default, and it chooses the
 * receipt info from the basket type and the food card brand. Baskets of type CURRENT_ACCOUNT or
 * ADVANCE carry no items, and a basket with no payment items gets one CASH option for the full
 * total.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace fenvilin.odeal
{
    /// <summary>
    /// Odeal D2D `basket` ile gönderilen sepet nesnesinin C# modeli.
    /// JSON alan adları camelCase özellik adlarıyla birebir eşleşir.
    ///
    /// Birim: TÜM TUTARLAR TL OLARAK gönderilir.
    /// `grossPrice = 300.10` → 300 TL 10 kuruş. RESPOS kuruş gönderir; 
    /// dönüşüm OdealD2DBasketMapper'da yapılır.
    /// </summary>
    public class OdealD2DBasket
    {
        public String referenceCode   { get; set; }   // RESPOS basketID
        public String externalDeviceKey { get; set; } // opsiyonel
        public String basketType      { get; set; }   // CURRENT_ACCOUNT | ADVANCE | boş
        public OdealD2DReceiptInfo    receiptInfo { get; set; }
        public OdealD2DCustomer       customer    { get; set; }
        /// <summary>
        /// Collections start empty, so an OdealD2DBasket built without them serializes empty arrays
        /// instead of null.
        /// </summary>
        public List<OdealD2DItem>     items       { get; set; } = new List<OdealD2DItem>();
        public OdealD2DPrice          price       { get; set; }
        public List<OdealD2DPaymentOption> paymentOptions { get; set; } = new List<OdealD2DPaymentOption>();
    }

    public class OdealD2DReceiptInfo
    {
        public Int32?  foodCardBrandId { get; set; }  // yemek kartı marka ID
        public String  receiptNumber   { get; set; }
        public String  receiptDate     { get; set; }

        /// <summary>
        /// FromBasket never sets these two, and unlike the other properties they are PascalCase,
        /// which is how their JSON keys appear.
        /// </summary>
        public String SiparisNo { get; set; }
        public String Garson    { get; set; }
    }

    public class OdealD2DCustomer
    {
        public String referenceCode   { get; set; }
        public String type            { get; set; }  // INDIVIDUAL | CORPORATE
        public String title           { get; set; }
        public String name            { get; set; }
        public String surname         { get; set; }
        public String identityNumber  { get; set; }
        public String taxNumber       { get; set; }
        public String taxOffice       { get; set; }
        public String gsmNumber       { get; set; }
        public String email           { get; set; }
        public String city            { get; set; }
        public String town            { get; set; }
        public String address         { get; set; }
    }

    public class OdealD2DItem
    {
        /// <summary>
        /// Decimal so weighed items can carry fractions such as 0.250; MapItem replaces zero or
        /// negative values with 1.
        /// </summary>
        public Decimal         quantity { get; set; }
        public OdealD2DProduct product  { get; set; }
    }

    public class OdealD2DProduct
    {
        public String            unitCode     { get; set; }
        public String            name         { get; set; }
        public String            referenceCode { get; set; }
        public OdealD2DItemPrice price        { get; set; }
        public OdealD2DExemption exemption    { get; set; }
    }

    /// <summary>
    /// Filled only for zero-tax items, always with one fixed code.
    /// </summary>
    public class OdealD2DExemption
    {
        public String code        { get; set; }
        public String description { get; set; }
    }

    public class OdealD2DItemPrice
    {
        public Decimal  grossPrice { get; set; }   // TL, birim fiyat
        /// <summary>
        /// MapItem leaves this null when the tax percent is zero, which is exactly when it fills
        /// exemption.
        /// </summary>
        public Decimal? vatRatio   { get; set; }
        public Decimal  sctRatio   { get; set; }
    }

    public class OdealD2DPrice
    {
        public Decimal grossPrice { get; set; }    // TL, sepet toplamı
    }

    public class OdealD2DPaymentOption
    {
        public String  type   { get; set; }        // CASH | CREDITCARD | OPEN_ACCOUNT
        public Decimal amount { get; set; }        // TL
    }

    /// <summary>
    /// RESPOS `Basket` (kuruş) → Odeal D2D `basket` (TL) dönüşüm katmanı.
    /// CURRENT_ACCOUNT ve ADVANCE sepetlerinde items boş gönderilir.
    /// </summary>
    internal static class OdealD2DBasketMapper
    {
        // Kuruşu TL'ye çevirir: 300 kuruş = 3 TL.
        private static Decimal KurusToTl(int kurus)
        {
            // Decimal division is exact to two places: 30010 gives 300.10 and -150 gives -1.50.
            return kurus / 100m;
        }

        public static OdealD2DBasket FromBasket(Basket src, String externalDeviceKey)
        {
            // Exact, case-sensitive comparison: "advance" in lower case is treated as an ordinary
            // item basket.
            bool isRawPayment = src.basketType == "CURRENT_ACCOUNT" || src.basketType == "ADVANCE";

            // A non-empty device key on the basket overrides the parameter and an empty basketType
            // becomes null. The total comes from src.calculatePrice(), not from the mapped lines.
            var odeal = new OdealD2DBasket
            {
                referenceCode    = src.basketID,
                externalDeviceKey = string.IsNullOrEmpty(src.externalDeviceKey) ? externalDeviceKey : src.externalDeviceKey,
                basketType       = string.IsNullOrEmpty(src.basketType) ? null : src.basketType,
                customer         = MapCustomer(src.customerInfo),
                items            = isRawPayment ? new List<OdealD2DItem>() : (src.items ?? new List<Item>()).Select(MapItem).ToList(),
                price            = new OdealD2DPrice { grossPrice = KurusToTl(src.calculatePrice()) },
                paymentOptions   = (src.paymentItems ?? new List<PaymentItem>()).Select(MapPayment).ToList()
            };

            // Ödeme kalemi gelmediyse sepet toplamı kadar nakit ödeme seçeneği eklenir.
            if (odeal.paymentOptions.Count == 0)
            {
                // Runs after the price is set, so the CASH amount equals the converted total, e.g.
                // 30010 kuruş gives 300.10.
                odeal.paymentOptions.Add(new OdealD2DPaymentOption
                {
                    type   = "CASH",
                    amount = odeal.price.grossPrice
                });
            }

            // receiptInfo: yemek kartı marka ID varsa gönder;
            // CURRENT_ACCOUNT / ADVANCE ise fiş numarası olarak sepet ID'si gönder.
            if (src.foodCardBrandId > 0)
            {
                odeal.receiptInfo = new OdealD2DReceiptInfo
                {
                    foodCardBrandId = src.foodCardBrandId
                };
            }
            // Checked after the food-card block, so a CURRENT_ACCOUNT or ADVANCE basket with a
            // brand ID sends only the brand ID and no receipt number.
            if (isRawPayment && odeal.receiptInfo == null)
            {
                odeal.receiptInfo = new OdealD2DReceiptInfo
                {
                    receiptNumber = src.basketID
                };
            }

            return odeal;
        }

        private static OdealD2DItem MapItem(Item it)
        {
            // Zero or negative quantities count as 1, so the division below never divides by zero.
            Decimal qty = it.quantity > 0 ? it.quantity : 1m;
            // it.price is taken as the line total and divided by quantity to give a unit price
            // rounded to six places: 1000 kuruş over 3 gives 3.333333. The barcode is the
            // reference code when present, otherwise pluNo. Zero tax sends no vatRatio and an
            // exemption instead.
            return new OdealD2DItem
            {
                quantity = qty,
                product = new OdealD2DProduct
                {
                    referenceCode = !string.IsNullOrEmpty(it.barcode) ? it.barcode : it.pluNo.ToString(),
                    name          = it.name,
                    unitCode      = MapUnitCode(it.unit),
                    price         = new OdealD2DItemPrice
                    {
                        grossPrice = Decimal.Round(KurusToTl(it.price) / qty, 6, MidpointRounding.AwayFromZero),
                        vatRatio   = it.taxPercent != 0 ? (Decimal?)it.taxPercent : null,
                        sctRatio   = 0m
                    },
                    // KDV'li kalemlerde istisna boş; sıfır KDV'li kalemler 806 (Tütün Mamülleri) olarak gönderilir.
                    exemption = it.taxPercent != 0 ? null : new OdealD2DExemption
                    {
                        code        = "806",
                        description = "Tütün Mamülleri"
                    }
                }
            };
        }

        /// <summary>
        /// Each payment keeps its own amount; nothing here checks that the amounts add up to the
        /// basket total.
        /// </summary>
        private static OdealD2DPaymentOption MapPayment(PaymentItem p)
        {
            return new OdealD2DPaymentOption
            {
                type = MapPaymentType(p),
                amount = KurusToTl(p.amount)
            };
        }

        private static String MapPaymentType(PaymentItem p)
        {
            // Keywords win over the numeric type and are tested in the order cash, card, open
            // account. ToUpperInvariant turns "kredi kartı" into "KREDI KARTI", so that
            // description yields CREDITCARD even with type 0, and "Nakit Kart" yields CASH because
            // cash is tested first. The dotted İ spellings match text that already holds that
            // letter, which ToUpperInvariant leaves as it is.
            string desc = (p.description ?? "").Trim().ToUpperInvariant();
            if (desc.Contains("NAKIT") || desc.Contains("NAKİT") || desc.Contains("CASH")) return "CASH";
            if (desc.Contains("KREDI") || desc.Contains("KREDİ") || desc.Contains("KART") || desc.Contains("CARD") || desc.Contains("CREDIT")) return "CREDITCARD";
            if (desc.Contains("AÇIK") || desc.Contains("ACIK") || desc.Contains("OPEN")) return "OPEN_ACCOUNT";

            switch (p.type)
            {
                case 0: return "CASH";
                case 1: return "CREDITCARD";
                case 2: return "OPEN_ACCOUNT";
                default: return "CASH";
            }
        }

        private static OdealD2DCustomer MapCustomer(CustomerInfo c)
        {
            // A customer whose name, taxID, email and telephone are all blank gets the same fixed
            // individual customer as a null one, even if its address fields are set.
            if (c == null || (string.IsNullOrWhiteSpace(c.name) && string.IsNullOrWhiteSpace(c.taxID)
                              && string.IsNullOrWhiteSpace(c.email) && string.IsNullOrWhiteSpace(c.telephone)))
            {
                return new OdealD2DCustomer
                {
                    referenceCode = "NIHAI_TUKETICI",
                    type = "INDIVIDUAL",
                    title = "Nihai Tüketici",
                    name = "Nihai",
                    surname = "Tüketici",
                    identityNumber = "11111111111",
                    gsmNumber = "5000000000",
                    city = "Belirtilmemis",
                    town = "Belirtilmemis"
                };
            }

            string taxId = (c.taxID ?? "").Trim();
            // Length alone decides the type after trimming. Ten characters means corporate with
            // taxNumber set, and eleven are used as identityNumber. Any other length, e.g.
            // "12345", stays individual with the fixed identity number but still becomes
            // referenceCode.
            bool isCorporate = taxId.Length == 10;

            // Corporate customers get no name or surname, the untrimmed name as title and a
            // default taxOffice. Individuals get "Misafir" for a blank name and "." as surname.
            // Town prefers region, then citySubdivisonName.
            return new OdealD2DCustomer
            {
                referenceCode  = string.IsNullOrWhiteSpace(taxId) ? "MISAFIR" : taxId,
                type           = isCorporate ? "CORPORATE" : "INDIVIDUAL",
                title          = isCorporate ? c.name : (string.IsNullOrWhiteSpace(c.name) ? "Misafir" : c.name.Trim()),
                name           = isCorporate ? null : (string.IsNullOrWhiteSpace(c.name) ? "Misafir" : c.name.Trim()),
                surname        = isCorporate ? null : ".",
                identityNumber = isCorporate ? null : (taxId.Length == 11 ? taxId : "11111111111"),
                taxNumber      = isCorporate ? taxId : null,
                taxOffice      = isCorporate ? (NullIfEmpty(c.taxScheme) ?? "Belirtilmemis") : NullIfEmpty(c.taxScheme),
                gsmNumber      = NormalizeGsm(c.telephone),
                email          = NullIfEmpty(c.email),
                city           = NullIfEmpty(c.cityName) ?? "Belirtilmemis",
                town           = NullIfEmpty(c.region) ?? NullIfEmpty(c.citySubdivisonName) ?? "Belirtilmemis",
                address        = BuildAddress(c)
            };
        }

        private static String BuildAddress(CustomerInfo c)
        {
            // Blank parts are dropped before joining with single spaces; with none left the
            // address is null, not an empty string.
            var parts = new[] { c.street, c.buildingName, c.buildingNumber, c.room }
                .Where(s => !string.IsNullOrWhiteSpace(s));
            var joined = string.Join(" ", parts).Trim();
            return string.IsNullOrEmpty(joined) ? null : joined;
        }

        /// <summary>
        /// Odeal gsmNumber formatı: 10 hane — 11 haneli ve başında 0 varsa sıyır.
        /// Boş/geçersizse 5000000000 döner.
        /// </summary>
        private static String NormalizeGsm(String raw)
        {
            if (string.IsNullOrWhiteSpace(raw)) return "5000000000";
            // Non-digits are dropped first, so "(0) 123-456-7890" becomes 01234567890 and then
            // 1234567890. "+90" plus ten digits leaves 12 digits and gets the fixed fallback.
            var digits = new string(raw.Where(char.IsDigit).ToArray());
            if (digits.Length == 11 && digits.StartsWith("0")) digits = digits.Substring(1);
            if (digits.Length != 10) return "5000000000";
            return digits;
        }

        private static String NullIfEmpty(String s)
        {
            return string.IsNullOrWhiteSpace(s) ? null : s;
        }

        /// <summary>
        /// RESPOS `unit` → UN/ECE Recommendation 20 birim kodu.
        /// Bilinmeyen değerler için C62 (Adet) döner.
        /// </summary>
        private static String MapUnitCode(String unit)
        {
            // Matching is case-insensitive through ToUpperInvariant, so "kg" maps to KGM and
            // "Porsiyon" to C62.
            string normalized = (unit ?? "").Trim().ToUpperInvariant();
            switch (normalized)
            {
                case "ADET":
                case "PORSIYON": return "C62"; // One (Unit)
                case "KG":       return "KGM"; // Kilogram
                case "GRAM":     return "GRM"; // Gram
                case "LT":       return "LTR"; // Litre
                case "MT":       return "MTR"; // Metre
                case "M2":       return "MTK"; // Square metre
                case "M3":       return "MTQ"; // Cubic metre
                case "CM":       return "CMT"; // Centimetre
                case "KWH":      return "KWH"; // Kilowatt-hour
                case "PAKET":    return "PA";  // Packet
                case "KOLI":     return "PK";  // Pack
                case "SET":      return "SET"; // Set
                case "CIFT":     return "PR";  // Pair
                case "BIN":      return "T3";  // Thousand items
                // Değer zaten UN/ECE 20 kodu olarak gelmiş olabilir (T3, PA, vb.)
                case "T3": case "PA": case "PK": case "PR": case "C62":
                case "KGM": case "GRM": case "LTR": case "MTR":
                case "MTK": case "MTQ": case "CMT":
                    // Known codes pass through unchanged; KWH and SET are already returned by
                    // their own cases above.
                    return normalized;
                default:         return "C62";
            }
        }
    }
}

/*
 * Plain property classes that describe a basket: its customer, line items and payments, plus an
 * adjustment shape. Only Basket and Item contain logic: Basket totals its item prices, and Item
 * formats itself for display.
 */
using System.Collections.Generic;
using System.Linq;

namespace fenvilin.odeal
{
    /// <summary>
    /// RESPOS'un JSON olarak gönderdiği sepet. Tutarlar kuruş cinsindendir.
    /// </summary>
    public class Basket
    {
        public string basketID { get; set; }
        public string externalDeviceKey { get; set; }
        public string basketType { get; set; } // CURRENT_ACCOUNT | ADVANCE | boş
        /// <summary>
        /// Any value above 0 sends TransferBasket to the food card path, unless basketType is
        /// CURRENT_ACCOUNT or ADVANCE.
        /// </summary>
        public int foodCardBrandId { get; set; }
        public CustomerInfo customerInfo { get; set; }
        public List<Item> items { get; set; }
        public List<PaymentItem> paymentItems { get; set; }

        /// <summary>Sepet toplamı (kuruş): kalemlerin satır toplamlarının (price) toplamı.</summary>
        public int calculatePrice()
        {
            // price is treated as the line total, so quantity is not multiplied in. Prices 1250
            // and 300 give 1550. A null list gives 0, and a total above int.MaxValue throws
            // OverflowException.
            return (items ?? new List<Item>()).Sum(i => i.price);
        }
    }

    public class CustomerInfo
    {
        public string name { get; set; }
        public string taxID { get; set; }
        public string email { get; set; }
        public string telephone { get; set; }
        public string taxScheme { get; set; }
        public string cityName { get; set; }
        public string region { get; set; }
        public string citySubdivisonName { get; set; }
        public string street { get; set; }
        public string buildingName { get; set; }
        public string buildingNumber { get; set; }
        public string room { get; set; }
    }

    public class Item
    {
        public string barcode { get; set; }
        public string name { get; set; }
        public int pluNo { get; set; }
        public int price { get; set; }
        public int sectionNo { get; set; }
        public int taxPercent { get; set; }
        public int type { get; set; }
        public string unit { get; set; }
        public int vatID { get; set; }   // PLU kaydındaki OPNo (0-based)
        public int limit { get; set; } // 0: yok, 1: alkol, 2: tütün
        public decimal quantity { get; set; }
        public int paymentType { get; set; } = 0; // 0: yemekçeki yok, 1: yemekçeki var

        public override string ToString()
        {
            // Dividing by 100f gives lira as a float, so price 1250 prints as 12.5 or 12,5
            // depending on the current culture.
            return $"{name} - {price / 100f}TL";
        }
    }







    public class PaymentItem
    {
        public int amount { get; set; }
        /// <summary>
        /// These defaults describe a cash payment when only amount is set.
        /// </summary>
        public string description { get; set; } = "NAKIT";
        public int type { get; set; } = 0; // 0: CASH, 1: Açık Hesap, 2: ÖYH, 3: Havale, 4: Diğer, 5: Yemek Kartı, 6: Servis, 7: Seyyar
        public int operatorId { get; set; } = 0;
    }
    public class Adjust
    {
        public string description { get; set; }
        public int discountOrSurcharge { get; set; } // Toplam tutar
        public int type { get; set; } // 0
        public int value { get; set; } // İndirim veya ek ücret
    }



}

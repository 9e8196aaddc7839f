namespace fenvilin.odeal
{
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
            return $"{name} - {price / 100f}TL";
        }
    }







    public class PaymentItem
    {
        public int amount { get; set; }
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

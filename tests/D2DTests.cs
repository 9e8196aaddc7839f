using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Windows.Forms;
using fenvilin.odeal;
using fenvilin.odeal.stubs;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

/// <summary>
/// RESPOS'un çağrıları ve Ödeal işleri, her test için yeniden başlatılan stand-in'e (stubs/OdealStub) karşı.
/// </summary>
public class D2DTests : IDisposable
{
    /// <summary>
    /// The stub answers 401 on /api/v1 paths when the merchant or secret header differs from these
    /// values, and on status queries when the request-key header differs from the third one.
    /// </summary>
    private readonly OdealStub _stub = new OdealStub(18797, "test-merchant", "test-secret", "test-request-key");
    private readonly OdealCommunication _respos = OdealCommunication.getInstance("RESPOS");

    public D2DTests()
    {
        _stub.Start();
    }

    public void Dispose()
    {
        _stub.Stop();
    }

    /// <summary>
    /// Builds an item whose price is the line total in hundredths. For example, Line("Ayran", 1000,
    /// 3) is 10.00 for three units, which is sent as a unit gross price of 3.333333. pluNo is
    /// always 7; quantity 1, unit ADET and 10 percent tax are the defaults.
    /// </summary>
    private static Item Line(string name, int price, decimal quantity = 1, string unit = "ADET", int taxPercent = 10)
    {
        return new Item { name = name, pluNo = 7, price = price, quantity = quantity, unit = unit, taxPercent = taxPercent };
    }

    /// <summary>Sepeti RESPOS gibi JSON olarak gönderir ve stand-in'in aldığı sepeti döndürür.</summary>
    private JObject Send(Basket basket)
    {
        // sendBasket returns 1 on success. The stub keys stored baskets by referenceCode, so this
        // lookup expects that code to equal basketID.
        Assert.Equal(1, _respos.sendBasket(JsonConvert.SerializeObject(basket)));
        return _stub.Baskets[basket.basketID];
    }

    [Fact]
    public void SendBasket_PostsMappedBasketInTl()
    {
        // The gross 310.10 is 30010 + 1000 hundredths. The payments 20000 + 11010 add to the same
        // 31010, which the stub requires; otherwise it answers 400. NAKİT becomes CASH and Kredi
        // Kartı becomes CREDITCARD, with amounts in lira.
        JObject sent = Send(new Basket
        {
            basketID = "S1",
            customerInfo = new CustomerInfo { name = "Ayşe", taxID = "12345678901", telephone = "0 (532) 123 45 67", cityName = "İstanbul", region = "Kadıköy" },
            items = new List<Item> { Line("Köfte", 30010), Line("Ayran", 1000, 3) },
            paymentItems = new List<PaymentItem> { new PaymentItem { amount = 20000, description = "NAKİT" }, new PaymentItem { amount = 11010, description = "Kredi Kartı" } }
        });
        Assert.Equal("/api/v1/basket", _stub.BasketPaths["S1"]);
        Assert.Equal(310.10m, (decimal)sent["price"]["grossPrice"]);
        Assert.Equal(3.333333m, (decimal)sent["items"][1]["product"]["price"]["grossPrice"]);
        Assert.Equal(new[] { "CASH:200", "CREDITCARD:110.1" }, sent["paymentOptions"].Select(o => o["type"] + ":" + o["amount"]));
        // An 11-digit taxID gives an INDIVIDUAL customer with it as identityNumber. The phone
        // keeps only its digits and drops the leading zero, and region becomes town.
        Assert.Equal("INDIVIDUAL", (string)sent["customer"]["type"]);
        Assert.Equal("12345678901", (string)sent["customer"]["identityNumber"]);
        Assert.Equal("5321234567", (string)sent["customer"]["gsmNumber"]);
        Assert.Equal("Kadıköy", (string)sent["customer"]["town"]);
    }

    [Fact]
    public void SendBasket_PathAndReceiptInfoFollowBasketType()
    {
        // A food card brand alone selects the foodCard path and is copied into receiptInfo.
        JObject food = Send(new Basket { basketID = "F1", foodCardBrandId = 3, items = new List<Item> { Line("Tost", 5000) } });
        Assert.Equal("/api/v1/basket/foodCard", _stub.BasketPaths["F1"]);
        Assert.Equal(3, (int)food["receiptInfo"]["foodCardBrandId"]);

        // A CURRENT_ACCOUNT basket is sent with no items and with the basketID as receipt number.
        // Without payment items it carries one CASH option for the 50.00 total.
        JObject account = Send(new Basket { basketID = "C1", basketType = "CURRENT_ACCOUNT", items = new List<Item> { Line("Tost", 5000) } });
        Assert.Equal("/api/v1/basket/current-account", _stub.BasketPaths["C1"]);
        Assert.Empty(account["items"]);
        Assert.Equal("C1", (string)account["receiptInfo"]["receiptNumber"]);
        Assert.Equal(new[] { "CASH:50" }, account["paymentOptions"].Select(o => o["type"] + ":" + o["amount"]));

        // Type ADVANCE decides the path even though a food card brand is set, and no receipt
        // number is sent.
        JObject advance = Send(new Basket { basketID = "A1", basketType = "ADVANCE", foodCardBrandId = 2, items = new List<Item> { Line("Tost", 5000) } });
        Assert.Equal("/api/v1/basket/advance", _stub.BasketPaths["A1"]);
        Assert.Null(advance["receiptInfo"]["receiptNumber"]);
    }

    [Fact]
    public void SendBasket_CustomerRules()
    {
        Func<string, CustomerInfo, JToken> customer = (id, c) =>
            Send(new Basket { basketID = id, customerInfo = c, items = new List<Item> { Line("Çay", 1000) } })["customer"];

        // With no customer info the defaults are used: the NIHAI_TUKETICI reference, INDIVIDUAL
        // type, and fixed filler identity and phone numbers.
        JToken none = customer("K0", null);
        Assert.Equal(new[] { "NIHAI_TUKETICI", "INDIVIDUAL", "11111111111", "5000000000" },
            new[] { none["referenceCode"], none["type"], none["identityNumber"], none["gsmNumber"] }.Select(t => (string)t));

        // A 10-digit taxID gives a CORPORATE customer, and the name moves to title. The tax office
        // and the absent city fall back to Belirtilmemis, and the five-digit phone falls back to
        // the default. citySubdivisonName becomes town, and the blank room is left out of the
        // address.
        JToken corporate = customer("K1", new CustomerInfo { name = "Örnek Ltd", taxID = "1234567890", telephone = "12345",
            citySubdivisonName = "Çankaya", street = "Atatürk Cd.", buildingNumber = "5", room = " " });
        Assert.Equal(new[] { "CORPORATE", "Örnek Ltd", null, "1234567890", "Belirtilmemis", "5000000000", "Belirtilmemis", "Çankaya", "Atatürk Cd. 5" },
            new[] { "type", "title", "name", "taxNumber", "taxOffice", "gsmNumber", "city", "town", "address" }.Select(k => (string)corporate[k]));

        // A blank name falls back to Misafir, with surname ".". A 3-digit taxID is neither tax
        // form, so it only becomes the reference code; the default identity number is used and no
        // address is sent.
        JToken guest = customer("K2", new CustomerInfo { name = " ", email = "misafir@example.com", taxID = "123" });
        Assert.Equal(new[] { "123", "INDIVIDUAL", "Misafir", "Misafir", ".", "11111111111", null },
            new[] { "referenceCode", "type", "title", "name", "surname", "identityNumber", "address" }.Select(k => (string)guest[k]));
    }

    [Fact]
    public void SendBasket_ItemUnitAndPaymentTypeRules()
    {
        // The item totals 2000 + 1000 + 1000 match the four payments of 1000 each, so the stub
        // accepts the basket.
        JObject sent = Send(new Basket
        {
            basketID = "U1",
            items = new List<Item> { Line("Peynir", 2000, 0, " kg "), Line("Su", 1000, 1, "T3"), Line("Sigara", 1000, 1, "kutu", 0) },
            paymentItems = new List<PaymentItem>
            {
                new PaymentItem { amount = 1000, description = "YEMEK KARTI" },
                new PaymentItem { amount = 1000, description = "AÇIK HESAP" },
                new PaymentItem { amount = 1000, description = "", type = 2 },
                new PaymentItem { amount = 1000, description = "", type = 9 }
            }
        });
        JToken items = sent["items"];
        // Units are trimmed, so " kg " gives KGM; T3 is kept as it is and kutu becomes C62.
        Assert.Equal(new[] { "KGM", "T3", "C62" }, items.Select(i => (string)i["product"]["unitCode"]));
        // Quantity 0 is sent as 1, so the 20.00 line total is also the unit price.
        Assert.Equal(1m, (decimal)items[0]["quantity"]);
        Assert.Equal(20m, (decimal)items[0]["product"]["price"]["grossPrice"]);
        // A zero tax rate sends exemption code 806 and omits vatRatio.
        Assert.Equal("806", (string)items[2]["product"]["exemption"]["code"]);
        Assert.Null(items[2]["product"]["price"]["vatRatio"]);
        // YEMEK KARTI maps to CREDITCARD and AÇIK HESAP to OPEN_ACCOUNT. With an empty description
        // the numeric type decides: 2 gives OPEN_ACCOUNT and 9 gives CASH.
        Assert.Equal(new[] { "CREDITCARD", "OPEN_ACCOUNT", "OPEN_ACCOUNT", "CASH" }, sent["paymentOptions"].Select(o => (string)o["type"]));
    }

    [Fact]
    public void SendBasket_ErrorsReachLastError()
    {
        string basket = JsonConvert.SerializeObject(new Basket { basketID = "E1", items = new List<Item> { Line("Çay", 1000) } });
        Assert.Equal(1, _respos.sendBasket(basket));
        Assert.Null(_respos.LastError);
        // Resending the same reference makes the stub answer 409 with code 60016. That reaches
        // LastError as Turkish text instead of the stub's message, and a success in between leaves
        // LastError null.
        Assert.Equal(0, _respos.sendBasket(basket));
        Assert.Equal("Böyle bir kayıt zaten mevcut.", _respos.LastError);

        // Paying 5.00 against a 10.00 basket trips the stub's amount check, code 60011.
        Assert.Equal(0, _respos.sendBasket(JsonConvert.SerializeObject(new Basket { basketID = "E2", items = new List<Item> { Line("Çay", 1000) },
            paymentItems = new List<PaymentItem> { new PaymentItem { amount = 500 } } })));
        Assert.Equal("Eşleşmeyen ödeme tutarı.", _respos.LastError);

        // Malformed JSON gives 0, with the JSON parser's message in LastError.
        Assert.Equal(0, _respos.sendBasket("{\"basketID\": "));
        Assert.Contains("Unexpected end", _respos.LastError);
    }

    [Fact]
    public void DeleteBasket_RemovesItOnce()
    {
        Send(new Basket { basketID = "D1", items = new List<Item> { Line("Çay", 1000) } });
        Assert.True(_respos.deleteBasket("D1"));
        Assert.False(_stub.Baskets.ContainsKey("D1"));
        // The basket is already gone, so the stub answers 404 and deleteBasket returns false.
        Assert.False(_respos.deleteBasket("D1"));
    }

    [Fact]
    public void CancelPayment_MarksBasketCancelled()
    {
        Send(new Basket { basketID = "P1", items = new List<Item> { Line("Çay", 1000) } });
        Assert.True(_respos.cancelPayment("P1"));
        Assert.Contains("P1", _stub.Cancelled);
        // An unknown reference gets 404 from the stub, so cancelPayment returns false.
        Assert.False(_respos.cancelPayment("YOK"));
    }

    [Fact]
    public void RegisterConfiguration_SendsSavedRequestKeyAndShowsResult()
    {
        // Form1's constructor also starts its callback server and the device-state task.
        using (var form = new Form1())
        {
            form.Show();
            Ui.Find<TextBox>(form, "txtRequestKey").Text = "kayitli-anahtar";
            // Saving first stores the typed request key, which RegisterConfiguration then sends as
            // keyword.
            Ui.Click(form, "btnAyarlariKaydet");
            Ui.Click(form, "btnKonfigurasyon");
            Assert.Equal("Ödeal konfigürasyonu kaydedildi.", Ui.Find<Label>(form, "lblDurum").Text);
            Assert.Equal("kayitli-anahtar", (string)_stub.Configuration["keyword"]);
            Assert.Equal(D2DClient.CallbackPaymentSucceeded, (string)_stub.Configuration["success"]);
            // Fatura ve iade adresleri PLU/doğrulama uçlarına kaydedilmez.
            Assert.Equal(new string[] { null, null, null },
                new[] { "pluStatus", "verifyBasketReferenceCode", "verifyCurrentAccount" }.Select(k => (string)_stub.Configuration[k]));

            // With the listener closed the request fails, and the label shows the failure text
            // with the reason after the colon.
            _stub.Stop();
            Ui.Click(form, "btnKonfigurasyon");
            Assert.StartsWith("Ödeal konfigürasyonu kaydedilemedi: ", Ui.Find<Label>(form, "lblDurum").Text);
        }
    }

    [Fact]
    public void QueryCentralPaymentStatus_ReadsRecordedStatusWithRequestKey()
    {
        using (var http = new HttpClient())
            http.PostAsync("http://127.0.0.1:18797/odeal/odeme-basarili", new StringContent("{\"basketReferenceCode\":\"Q1\"}")).Wait();
        // Only the in-memory setting changes. The stub checks it in the X-ODEAL-REQUEST-KEY
        // header, so a wrong key (401) and an unknown reference (404) both give null.
        OdealSettings.Current.OdealRequestKey = "test-request-key";
        Assert.Equal("odeme-basarili", D2DClient.Instance.QueryCentralPaymentStatus("Q1"));
        Assert.Null(D2DClient.Instance.QueryCentralPaymentStatus("YOK"));
        OdealSettings.Current.OdealRequestKey = "baska-anahtar";
        Assert.Null(D2DClient.Instance.QueryCentralPaymentStatus("Q1"));
    }

    [Fact]
    public void DeviceState_IsTrueWhenCentralServerAnswers()
    {
        // Form1's constructor raises the device state from Task.Run, so the test waits up to 10
        // seconds on a BlockingCollection instead of reading the state at once.
        var states = new BlockingCollection<Tuple<bool, string>>();
        _respos.setDeviceStateCallback((isConnected, id) => states.Add(Tuple.Create(isConnected, id)));
        using (new Form1())
        {
            Tuple<bool, string> state;
            Assert.True(states.TryTake(out state, 10000));
            // true means the central server answered while the stub was running, and the id is the
            // configured device key.
            Assert.Equal(Tuple.Create(true, D2DClient.Instance.ExternalDeviceKey), state);
        }
    }

    [Theory]
    [InlineData("{\"userMessage\":\" Servis mesajı \",\"code\":60010,\"message\":\"m\"}", "Servis mesajı")]
    [InlineData("{\"code\":60010,\"message\":\"Unauthorized\"}", "Yetkisiz erişim.")]
    [InlineData("{\"code\":12345,\"message\":\"Servisin metni\"}", "Servisin metni")]
    [InlineData("{\"code\":12345}", "Odeal hata kodu: 12345")]
    [InlineData("düz metin", "400 Bad Request")]
    [InlineData("", "400 Bad Request")]
    public void ErrorCodes_DescribeOrderOfPreference(string body, string expected)
    {
        // Describe prefers the trimmed userMessage, then the Turkish text for a known code, then
        // the service's message, then the bare code. A body that is not JSON, or is empty, falls
        // back to the status code and reason phrase.
        Assert.Equal(expected, OdealErrorCodes.Describe(400, "Bad Request", body));
    }
}

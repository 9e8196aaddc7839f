/*
 * Command-line sample that registers console-printing device-state and serial-in callbacks on the
 * "RESPOS" OdealCommunication instance, then runs the one command named in its arguments. send
 * posts a basket read from a JSON file, delete and cancel act on a reference code, and status asks
 * D2DClient directly for the central payment status. The exit code is 0 on success, 1 on failure
 * and 2 for an unknown or absent command.
 */
using System;
using System.IO;
using fenvilin.odeal;

namespace fenvilin.odeal.example
{
    /// <summary>
    /// RESPOS'un yaptığını yapan kısa örnek: OdealCommunication'a callback'lerini kaydeder, sonra
    /// komuta göre sepet gönderir, siler, ödemeyi iptal eder ya da ödeme durumunu sorar.
    /// Kullanım: Example.exe send DOSYA | delete REF | cancel REF | status REF
    /// </summary>
    internal static class Program
    {
        private static int Main(string[] args)
        {
            OdealCommunication odeal = OdealCommunication.getInstance("RESPOS");
            odeal.setDeviceStateCallback((isConnected, id) => Console.WriteLine("Cihaz durumu: " + isConnected + " " + id));
            odeal.setSerialInCallback((type, data) => Console.WriteLine("Ödeal callback " + type + ": " + data));

            string command = args.Length > 0 ? args[0] : "";
            string value = args.Length > 1 ? args[1] : "";
            switch (command)
            {
                case "send":
                    // With no second argument, value is empty and File.ReadAllText throws
                    // ArgumentException, which nothing here catches.
                    int result = odeal.sendBasket(File.ReadAllText(value));
                    Console.WriteLine(result + (result == 1 ? "" : " " + odeal.LastError));
                    return result == 1 ? 0 : 1;
                case "delete":
                    return Print(odeal.deleteBasket(value));
                case "cancel":
                    return Print(odeal.cancelPayment(value));
                case "status":
                    string durum = D2DClient.Instance.QueryCentralPaymentStatus(value);
                    Console.WriteLine(durum ?? "Durum bulunamadı.");
                    return durum == null ? 1 : 0;
                default:
                    Console.WriteLine("Kullanım: Example.exe send DOSYA | delete REF | cancel REF | status REF");
                    return 2;
            }
        }

        private static int Print(bool ok)
        {
            Console.WriteLine(ok ? 1 : 0);
            return ok ? 0 : 1;
        }
    }
}

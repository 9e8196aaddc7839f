/*
 * Tests that drive the main window as a user would: they find controls by name, click buttons, and
 * answer modal dialogs from a timer so that a blocking ShowDialog can be handled inside the
 * message loop. Some tests also post to the local HTTP listener on port 18787 that the window
 * starts, and check what reaches the shared singleton callbacks. Parallel runs are disabled
 * because all tests share that fixed port, the settings file, the daily log file and the callback
 * singleton. Any modal handler must be registered before the click or Close that opens the dialog.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Windows.Forms;
using fenvilin.odeal;
using Newtonsoft.Json;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Pencereleri kullanıcı gibi kullanır: kontrolleri adlarıyla bulur, butonlara basar.</summary>
internal static class Ui
{
    /// <summary>
    /// Searches child controls recursively. Single throws when the name matches no control or more
    /// than one, and the cast throws on a type mismatch, so a renamed or duplicated control fails
    /// the test at once.
    /// </summary>
    public static T Find<T>(Control parent, string name) where T : Control
    {
        return (T)parent.Controls.Find(name, true).Single();
    }

    /// <summary>
    /// PerformClick runs the Click handler synchronously, so a handler that opens a modal dialog
    /// blocks here until that dialog closes.
    /// </summary>
    public static void Click(Control parent, string name)
    {
        Find<Button>(parent, name).PerformClick();
    }

    /// <summary>
    /// Modal pencere (T) açıldığında onu mesaj döngüsünün içinden işler; test modal kutuda beklemez.
    /// </summary>
    public static void OnModal<T>(Action<T> handle) where T : Form
    {
        // A WinForms timer ticks on the UI thread, and a modal ShowDialog keeps pumping messages,
        // so the handler runs while the caller is still blocked. It polls every 50 ms.
        var timer = new Timer { Interval = 50 };
        timer.Tick += (s, e) =>
        {
            // Only visible forms count, so a dialog that has been created but not yet shown is not
            // handled too early.
            T form = Application.OpenForms.OfType<T>().FirstOrDefault(f => f.Visible);
            if (form == null) return;
            // The timer stops before the handler runs, so each registration handles one dialog
            // once, even if the handler pumps messages.
            timer.Stop();
            handle(form);
        };
        timer.Start();
    }
}

/// <summary>Ana pencerenin işleri; bu sınıfta merkez sunucu (stand-in) çalışmaz.</summary>
public class MainWindowTests
{
    [Fact]
    public void Start_OpensMainWindowWithBothTabs()
    {
        using (var form = new Form1())
        {
            form.Show();
            Assert.Equal("Zenvofen Odeal Gateway", form.Text);
            Assert.Equal(new[] { "ÖDEAL Ayarları", "Init" },
                Ui.Find<TabControl>(form, "tabControl1").TabPages.Cast<TabPage>().Select(p => p.Text));
            Assert.Equal("", Ui.Find<Label>(form, "lblDurum").Text);
        }

        // Dinleyicinin portu doluyken pencere yine açılır ve kullanıcıya söyler.
        var busy = new TcpListener(IPAddress.Loopback, 18787);
        // Holding the port before Form1 is created makes the listener start fail. The window must
        // still open and report the failure in its status label.
        busy.Start();
        try
        {
            using (var form = new Form1())
            {
                form.Show();
                Assert.StartsWith("Callback dinleyicisi başlatılamadı", Ui.Find<Label>(form, "lblDurum").Text);
            }
        }
        finally { busy.Stop(); }
    }

    /// <summary>
    /// The second window is never shown, so the saved device code must already be loaded once the
    /// window is constructed.
    /// </summary>
    [Fact]
    public void SaveSettings_WritesFileThatIsLoadedAgain()
    {
        using (var form = new Form1())
        {
            form.Show();
            Ui.Find<TextBox>(form, "txtCihazKodu").Text = "CIHAZ-42";
            Ui.Find<TextBox>(form, "txtRequestKey").Text = "istek-anahtari";
            Ui.Click(form, "btnAyarlariKaydet");
            Assert.Equal("Ayarlar kaydedildi.", Ui.Find<Label>(form, "lblDurum").Text);
        }
        var saved = JsonConvert.DeserializeObject<OdealSettings>(
            File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "odeal_ayarlar.json")));
        Assert.Equal("CIHAZ-42", saved.ExternalDeviceKey);
        Assert.Equal("istek-anahtari", saved.OdealRequestKey);
        using (var form = new Form1())
            Assert.Equal("CIHAZ-42", Ui.Find<TextBox>(form, "txtCihazKodu").Text);
    }

    [Fact]
    public void Log_LineAppearsInInitTabAndDailyFile()
    {
        using (var form = new Form1())
        {
            form.Show();
            // Logger is static. It writes both to the text box of the open window and to a file in
            // the assembly folder that is named by the current date.
            Logger.Log("Init sekmesi deneme satırı");
            Assert.Contains("Init sekmesi deneme satırı", Ui.Find<TextBox>(form, "txtLog").Text);
        }
        string file = Path.Combine(Path.GetDirectoryName(typeof(Logger).Assembly.Location), "zenvofenOdeal_" + DateTime.Now.ToString("yyyy-MM-dd") + ".txt");
        Assert.Contains("Init sekmesi deneme satırı", File.ReadAllText(file));
    }

    [Fact]
    public void Help_OpensForm3OwnedByMainWindow()
    {
        using (var form = new Form1())
        {
            form.Show();
            Form owner = null;
            string version = null;
            // Registered before the click because btnYardim shows Form3 modally. The owner and
            // version label are captured inside the handler, before the dialog closes.
            Ui.OnModal<Form3>(help =>
            {
                owner = help.Owner;
                version = Ui.Find<Label>(help, "lblVersiyon").Text;
                help.Close();
            });
            Ui.Click(form, "btnYardim");
            Assert.Same(form, owner);
            Assert.False(string.IsNullOrEmpty(version));
        }
    }

    [Fact]
    public void Exit_ClosesOnlyAfterTheRightPassword()
    {
        var form = new Form1();
        form.Show();
        string empty = null, wrong = null;
        // Closing the main window asks for a password in Form2. This handler tries an empty
        // password, then a wrong one, and then closes the dialog without success.
        Ui.OnModal<Form2>(password =>
        {
            var box = Ui.Find<TextBox>(password, "txtSifre");
            box.Text = "";
            Ui.Click(password, "btnTamam");
            empty = Ui.Find<Label>(password, "lblHata").Text;
            box.Text = "0000";
            Ui.Click(password, "btnTamam");
            // Joining the error text and the box text shows that the box is cleared after a wrong
            // password: the expected value ends in "|".
            wrong = Ui.Find<Label>(password, "lblHata").Text + "|" + box.Text;
            password.Close();
        });
        form.Close();
        // The window was not disposed, so the close was cancelled.
        Assert.False(form.IsDisposed);
        Assert.Equal("Lütfen şifrenizi giriniz.", empty);
        Assert.Equal("Girdiğiniz şifre hatalıdır. Lütfen tekrar deneyiniz.|", wrong);

        Ui.OnModal<Form2>(password =>
        {
            Ui.Find<TextBox>(password, "txtSifre").Text = "4321";
            Ui.Click(password, "btnTamam");
        });
        form.Close();
        // A non-modal form that has been shown is disposed by Close, so this proves the correct
        // password let the close go through. The failing POST below shows the listener stopped
        // with it.
        Assert.True(form.IsDisposed);
        // Dinleyici de durdu.
        using (var http = new HttpClient())
            Assert.ThrowsAny<Exception>(() => http.PostAsync("http://127.0.0.1:18787/odeal/payment-success", new StringContent("{}")).Result);
    }

    [Fact]
    public void PaymentCallbacks_ReachRespos()
    {
        var received = new BlockingCollection<Tuple<int, string>>();
        // The callback is registered on the shared instance before the window exists, so it is in
        // place when the listener starts.
        OdealCommunication.getInstance("RESPOS").setSerialInCallback((type, value) => received.Add(Tuple.Create(type, value)));
        using (var form = new Form1())
        using (var http = new HttpClient())
        {
            const string body = "{\"basketReferenceCode\":\"R1\",\"musteri\":\"Şükrü Çağlar\"}";
            // The body is sent as raw UTF-8 bytes, and the callback must receive exactly this
            // string, non-ASCII characters included.
            var content = new ByteArrayContent(Encoding.UTF8.GetBytes(body));
            content.Headers.ContentType = new MediaTypeHeaderValue("application/json");
            var response = http.PostAsync("http://127.0.0.1:18787/odeal/payment-success", content).Result;
            Assert.Equal(200, (int)response.StatusCode);
            Assert.Equal("{\"ok\":true}", response.Content.ReadAsStringAsync().Result);
            Tuple<int, string> callback;
            // Waits up to 5 s, because the callback may arrive after the HTTP response.
            Assert.True(received.TryTake(out callback, 5000));
            Assert.Equal(Tuple.Create((int)D2DCallbackKind.PaymentSuccess, body), callback);

            // The status of an unknown path is not checked. Only the callback kind matters, and it
            // must be Unknown.
            http.PostAsync("http://127.0.0.1:18787/odeal/bilinmeyen-yol", new StringContent("{}")).Wait();
            Assert.True(received.TryTake(out callback, 5000));
            Assert.Equal((int)D2DCallbackKind.Unknown, callback.Item1);
        }
    }

    [Fact]
    public void DeviceState_IsFalseWhenCentralServerIsUnreachable()
    {
        var states = new BlockingCollection<Tuple<bool, string>>();
        OdealCommunication.getInstance("RESPOS").setDeviceStateCallback((isConnected, id) => states.Add(Tuple.Create(isConnected, id)));
        using (new Form1())
        {
            Tuple<bool, string> state;
            // The window is never shown, so the state report is started during construction. It is
            // given up to 10 s to report false with the device key.
            Assert.True(states.TryTake(out state, 10000));
            Assert.Equal(Tuple.Create(false, D2DClient.Instance.ExternalDeviceKey), state);
        }
    }
}

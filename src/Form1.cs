/*
 * Main settings window that fills the key boxes from OdealSettings.Current and lists the fixed
 * D2DClient callback URLs. It starts a D2DCallbackServer and passes each callback to the "RESPOS"
 * OdealCommunication instance as a serial-in event, with the callback kind as an int and the raw
 * body. Logger lines are copied into the Init tab on the UI thread. The save button stores the
 * keys in the shared settings and persists them, and the configuration button registers with
 * D2DClient and shows and logs the result. Closing needs Form2's password check, and Dispose stops
 * the server and detaches from Logger.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace fenvilin.odeal
{
    /// <summary>
    /// Ana pencere: ÖDEAL ayarları ve Init (log) sekmeleri. Açılışta Ödeal callback dinleyicisini
    /// başlatır; kapatmak için yetkili şifresi (Form2) gerekir.
    /// </summary>
    public class Form1 : Form
    {
        /// <summary>
        /// Created with the form, started in the constructor and stopped in Dispose, so it listens
        /// only while the form lives.
        /// </summary>
        private readonly D2DCallbackServer _callbackServer = new D2DCallbackServer();

        #region
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.TabControl tabControl1;
        private System.Windows.Forms.TabPage tabAyarlar;
        private System.Windows.Forms.TabPage tabInit;
        private System.Windows.Forms.Label lblCihazKodu;
        private System.Windows.Forms.TextBox txtCihazKodu;
        private System.Windows.Forms.Label lblRequestKey;
        private System.Windows.Forms.TextBox txtRequestKey;
        private System.Windows.Forms.Label lblCallbacks;
        private System.Windows.Forms.TextBox txtCallbacks;
        private System.Windows.Forms.Button btnAyarlariKaydet;
        private System.Windows.Forms.Button btnKonfigurasyon;
        private System.Windows.Forms.Label lblDurum;
        private System.Windows.Forms.TextBox txtLog;
        private System.Windows.Forms.Button btnYardim;
        #endregion

        /// <summary>
        /// Constructor
        /// </summary>
        public Form1()
        {
            InitializeComponent();
            // LineWritten is a static event, so Dispose must detach this handler; otherwise later
            // log lines would still reach this form's disposed text box.
            Logger.LineWritten += Logger_LineWritten;

            txtCihazKodu.Text = OdealSettings.Current.ExternalDeviceKey;
            txtRequestKey.Text = OdealSettings.Current.OdealRequestKey;
            txtCallbacks.Text = "Ödeme başarılı: " + D2DClient.CallbackPaymentSucceeded + "\r\n"
                + "Ödeme iptal: " + D2DClient.CallbackPaymentCancelled + "\r\n"
                + "Ödeme başarısız: " + D2DClient.CallbackPaymentFailed + "\r\n"
                + "E-Fatura oluşturuldu: " + D2DClient.CallbackEInvoiceCreated + "\r\n"
                + "E-Fatura iptal: " + D2DClient.CallbackEInvoiceCancelled;

            // Ödeal'in callback'leri RESPOS'a iletilir.
            _callbackServer.OnCallback += (s, ev) => OdealCommunication.getInstance("RESPOS").RaiseSerialIn((int)ev.Kind, ev.RawBody);
            // If Start throws, the error is only logged and shown in lblDurum and the window still
            // opens. No device state is reported in that case, since the task is queued only after
            // a successful start.
            try
            {
                // The OnCallback handler is attached before Start, so no incoming callback is
                // raised before it is in place.
                _callbackServer.Start();
                Logger.Log("Callback dinleyicisi başlatıldı.");
                // Cihaz durumu, merkez sunucuya erişim beklenirken pencereyi dondurmadan bildirilir.
                Task.Run(() => OdealCommunication.getInstance("RESPOS").RaiseDeviceState(D2DClient.Instance.IsCentralReachable(), D2DClient.Instance.ExternalDeviceKey));
            }
            catch (Exception ex)
            {
                Logger.Log("Callback dinleyicisi başlatılamadı", ex);
                lblDurum.Text = "Callback dinleyicisi başlatılamadı: " + ex.Message;
            }
        }

        private void Logger_LineWritten(string line)
        {
            // Log başka bir iş parçacığından gelebilir; kutuya UI iş parçacığında yazılır.
            if (txtLog.InvokeRequired)
            {
                // BeginInvoke queues this same method on the UI thread without blocking the
                // logging thread; there InvokeRequired is false and the line is appended.
                txtLog.BeginInvoke(new Action<string>(Logger_LineWritten), line);
                return;
            }
            txtLog.AppendText(DateTime.Now.ToString("HH:mm:ss") + " " + line + Environment.NewLine);
        }

        private void btnAyarlariKaydet_Click(object sender, EventArgs e)
        {
            try
            {
                OdealSettings settings = OdealSettings.Current;
                // The values go into the shared Current object before Save, so if Save throws they
                // stay changed in memory but are not stored.
                settings.ExternalDeviceKey = txtCihazKodu.Text;
                settings.OdealRequestKey = txtRequestKey.Text;
                settings.Save();
                lblDurum.Text = "Ayarlar kaydedildi.";
            }
            catch (Exception ex)
            {
                lblDurum.Text = "Ayarlar kaydedilemedi: " + ex.Message;
            }
        }

        private void btnKonfigurasyon_Click(object sender, EventArgs e)
        {
            string error;
            // The call runs on the UI thread, so the window waits until registration succeeds or
            // fails; on failure, error holds the reason.
            if (D2DClient.Instance.RegisterConfiguration(out error))
                lblDurum.Text = "Ödeal konfigürasyonu kaydedildi.";
            else
                lblDurum.Text = "Ödeal konfigürasyonu kaydedilemedi: " + error;
            Logger.Log(lblDurum.Text);
        }

        private void btnYardim_Click(object sender, EventArgs e)
        {
            using (Form3 form3 = new Form3())
                form3.ShowDialog(this);
        }

        /// <summary>
        /// Kullanıcı pencereyi kapatmak istediğinde yetkili şifresi sorulur.
        /// </summary>
        private void Form1_FormClosing(object sender, FormClosingEventArgs e)
        {
            using (Form2 form2 = new Form2())
            {
                form2.ShowDialog(this);
                // Cancel stays true unless Form2 set isPassword, whatever the close reason, so
                // dismissing the dialog keeps the window open.
                e.Cancel = !form2.isPassword;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Pencere gerçekten kapandığında dinleyici durdurulur.
                _callbackServer.Stop();
                Logger.LineWritten -= Logger_LineWritten;
                if (components != null) components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Form bileşenlerini başlat
        /// </summary>
        private void InitializeComponent()
        {
            this.tabControl1 = new System.Windows.Forms.TabControl();
            this.tabAyarlar = new System.Windows.Forms.TabPage();
            this.tabInit = new System.Windows.Forms.TabPage();
            this.lblCihazKodu = new System.Windows.Forms.Label();
            this.txtCihazKodu = new System.Windows.Forms.TextBox();
            this.lblRequestKey = new System.Windows.Forms.Label();
            this.txtRequestKey = new System.Windows.Forms.TextBox();
            this.lblCallbacks = new System.Windows.Forms.Label();
            this.txtCallbacks = new System.Windows.Forms.TextBox();
            this.btnAyarlariKaydet = new System.Windows.Forms.Button();
            this.btnKonfigurasyon = new System.Windows.Forms.Button();
            this.lblDurum = new System.Windows.Forms.Label();
            this.txtLog = new System.Windows.Forms.TextBox();
            this.btnYardim = new System.Windows.Forms.Button();
            this.tabControl1.SuspendLayout();
            this.tabAyarlar.SuspendLayout();
            this.tabInit.SuspendLayout();
            this.SuspendLayout();
            // 
            // tabControl1
            // 
            this.tabControl1.Controls.Add(this.tabAyarlar);
            this.tabControl1.Controls.Add(this.tabInit);
            this.tabControl1.Location = new System.Drawing.Point(10, 40);
            this.tabControl1.Name = "tabControl1";
            this.tabControl1.SelectedIndex = 0;
            this.tabControl1.Size = new System.Drawing.Size(600, 410);
            this.tabControl1.TabIndex = 0;
            // 
            // tabAyarlar
            // 
            this.tabAyarlar.Controls.Add(this.lblCihazKodu);
            this.tabAyarlar.Controls.Add(this.txtCihazKodu);
            this.tabAyarlar.Controls.Add(this.lblRequestKey);
            this.tabAyarlar.Controls.Add(this.txtRequestKey);
            this.tabAyarlar.Controls.Add(this.lblCallbacks);
            this.tabAyarlar.Controls.Add(this.txtCallbacks);
            this.tabAyarlar.Controls.Add(this.btnAyarlariKaydet);
            this.tabAyarlar.Controls.Add(this.btnKonfigurasyon);
            this.tabAyarlar.Controls.Add(this.lblDurum);
            this.tabAyarlar.Name = "tabAyarlar";
            this.tabAyarlar.Text = "ÖDEAL Ayarları";
            this.tabAyarlar.UseVisualStyleBackColor = true;
            // 
            // lblCihazKodu
            // 
            this.lblCihazKodu.Location = new System.Drawing.Point(15, 18);
            this.lblCihazKodu.Name = "lblCihazKodu";
            this.lblCihazKodu.Size = new System.Drawing.Size(140, 20);
            this.lblCihazKodu.Text = "Cihaz Kodu";
            // 
            // txtCihazKodu
            // 
            this.txtCihazKodu.Location = new System.Drawing.Point(160, 15);
            this.txtCihazKodu.Name = "txtCihazKodu";
            this.txtCihazKodu.Size = new System.Drawing.Size(410, 20);
            this.txtCihazKodu.TabIndex = 0;
            // 
            // lblRequestKey
            // 
            this.lblRequestKey.Location = new System.Drawing.Point(15, 48);
            this.lblRequestKey.Name = "lblRequestKey";
            this.lblRequestKey.Size = new System.Drawing.Size(140, 20);
            this.lblRequestKey.Text = "Odeal Request Key";
            // 
            // txtRequestKey
            // 
            this.txtRequestKey.Location = new System.Drawing.Point(160, 45);
            this.txtRequestKey.Name = "txtRequestKey";
            this.txtRequestKey.Size = new System.Drawing.Size(410, 20);
            this.txtRequestKey.TabIndex = 1;
            // 
            // lblCallbacks
            // 
            this.lblCallbacks.Location = new System.Drawing.Point(15, 80);
            this.lblCallbacks.Name = "lblCallbacks";
            this.lblCallbacks.Size = new System.Drawing.Size(555, 20);
            this.lblCallbacks.Text = "Callback Adresleri (sabit)";
            // 
            // txtCallbacks
            // 
            this.txtCallbacks.Location = new System.Drawing.Point(15, 100);
            this.txtCallbacks.Multiline = true;
            this.txtCallbacks.Name = "txtCallbacks";
            this.txtCallbacks.ReadOnly = true;
            this.txtCallbacks.Size = new System.Drawing.Size(555, 120);
            this.txtCallbacks.TabStop = false;
            // 
            // btnAyarlariKaydet
            // 
            this.btnAyarlariKaydet.BackColor = System.Drawing.Color.FromArgb(59, 176, 113);
            this.btnAyarlariKaydet.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnAyarlariKaydet.Font = new System.Drawing.Font("Segoe UI", 10F, System.Drawing.FontStyle.Bold);
            this.btnAyarlariKaydet.ForeColor = System.Drawing.Color.White;
            this.btnAyarlariKaydet.Location = new System.Drawing.Point(15, 235);
            this.btnAyarlariKaydet.Name = "btnAyarlariKaydet";
            this.btnAyarlariKaydet.Size = new System.Drawing.Size(270, 45);
            this.btnAyarlariKaydet.TabIndex = 2;
            this.btnAyarlariKaydet.Text = "AYARLARI KAYDET";
            this.btnAyarlariKaydet.UseVisualStyleBackColor = false;
            this.btnAyarlariKaydet.Click += new System.EventHandler(this.btnAyarlariKaydet_Click);
            // 
            // btnKonfigurasyon
            // 
            this.btnKonfigurasyon.BackColor = System.Drawing.Color.FromArgb(214, 22, 62);
            this.btnKonfigurasyon.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnKonfigurasyon.Font = new System.Drawing.Font("Segoe UI", 10F, System.Drawing.FontStyle.Bold);
            this.btnKonfigurasyon.ForeColor = System.Drawing.Color.White;
            this.btnKonfigurasyon.Location = new System.Drawing.Point(300, 235);
            this.btnKonfigurasyon.Name = "btnKonfigurasyon";
            this.btnKonfigurasyon.Size = new System.Drawing.Size(270, 45);
            this.btnKonfigurasyon.TabIndex = 3;
            this.btnKonfigurasyon.Text = "ODEAL KONFİGÜRASYONU KAYDET";
            this.btnKonfigurasyon.UseVisualStyleBackColor = false;
            this.btnKonfigurasyon.Click += new System.EventHandler(this.btnKonfigurasyon_Click);
            // 
            // lblDurum
            // 
            this.lblDurum.Location = new System.Drawing.Point(15, 295);
            this.lblDurum.Name = "lblDurum";
            this.lblDurum.Size = new System.Drawing.Size(555, 70);
            this.lblDurum.Text = "";
            // 
            // tabInit
            // 
            this.tabInit.Controls.Add(this.txtLog);
            this.tabInit.Name = "tabInit";
            this.tabInit.Text = "Init";
            this.tabInit.UseVisualStyleBackColor = true;
            // 
            // txtLog
            // 
            this.txtLog.Dock = System.Windows.Forms.DockStyle.Fill;
            this.txtLog.Multiline = true;
            this.txtLog.Name = "txtLog";
            this.txtLog.ReadOnly = true;
            this.txtLog.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            // 
            // btnYardim
            // 
            this.btnYardim.Location = new System.Drawing.Point(510, 8);
            this.btnYardim.Name = "btnYardim";
            this.btnYardim.Size = new System.Drawing.Size(100, 28);
            this.btnYardim.TabIndex = 1;
            this.btnYardim.Text = "Yardım";
            this.btnYardim.Click += new System.EventHandler(this.btnYardim_Click);
            // 
            // Form1
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(620, 460);
            this.Controls.Add(this.tabControl1);
            this.Controls.Add(this.btnYardim);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.Name = "Form1";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Zenvofen Odeal Gateway";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.Form1_FormClosing);
            this.tabControl1.ResumeLayout(false);
            this.tabAyarlar.ResumeLayout(false);
            this.tabAyarlar.PerformLayout();
            this.tabInit.ResumeLayout(false);
            this.tabInit.PerformLayout();
            this.ResumeLayout(false);
        }
    }
}

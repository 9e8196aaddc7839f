/*
 * Shows a fixed-size help dialog with read-only help text and the Program.version string. It
 * closes on the Kapat button or on Escape, which reaches the form's handler before the focused
 * control because KeyPreview is set.
 */
using System;
using System.Windows.Forms;

namespace fenvilin.odeal
{
    public class Form3 : Form
    {
        #region
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Label lblBaslik;
        private System.Windows.Forms.RichTextBox rtbIcerik;
        /// <summary>
        /// Its text is taken from Program.version when InitializeComponent runs, so it stays fixed
        /// for the life of the dialog.
        /// </summary>
        private System.Windows.Forms.Label lblVersiyon;
        private System.Windows.Forms.Button btnKapat;
        #endregion

        /// <summary>
        /// Constructor
        /// </summary>
        public Form3()
        {
            InitializeComponent();
        }

        private void btnKapat_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        private void Form3_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Escape)
            {
                this.Close();
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Form bileşenlerini başlat
        /// </summary>
        private void InitializeComponent()
        {
            this.lblBaslik = new System.Windows.Forms.Label();
            this.rtbIcerik = new System.Windows.Forms.RichTextBox();
            this.lblVersiyon = new System.Windows.Forms.Label();
            this.btnKapat = new System.Windows.Forms.Button();
            this.SuspendLayout();

            // 
            // lblBaslik
            // 
            this.lblBaslik.Font = new System.Drawing.Font("Segoe UI", 14F, System.Drawing.FontStyle.Bold);
            this.lblBaslik.ForeColor = System.Drawing.Color.FromArgb(214, 22, 62);
            this.lblBaslik.Location = new System.Drawing.Point(20, 15);
            this.lblBaslik.Name = "lblBaslik";
            this.lblBaslik.Size = new System.Drawing.Size(400, 30);
            this.lblBaslik.TabIndex = 0;
            this.lblBaslik.Text = "Zenvofen Odeal Gateway";
            // 
            // rtbIcerik
            // 
            this.rtbIcerik.BackColor = System.Drawing.Color.White;
            this.rtbIcerik.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.rtbIcerik.Font = new System.Drawing.Font("Segoe UI", 9.5F);
            this.rtbIcerik.ForeColor = System.Drawing.Color.FromArgb(60, 60, 60);
            this.rtbIcerik.Location = new System.Drawing.Point(20, 55);
            this.rtbIcerik.Name = "rtbIcerik";
            this.rtbIcerik.ReadOnly = true;
            this.rtbIcerik.ScrollBars = System.Windows.Forms.RichTextBoxScrollBars.Vertical;
            this.rtbIcerik.Size = new System.Drawing.Size(400, 260);
            this.rtbIcerik.TabIndex = 1;
            this.rtbIcerik.Text = "Bu uygulama, Zenvofen RESPOS yazılımı ile Ödeal POS cihazları arasında köprü (Device2Device) görevi görür. RESPOS'tan gelen sepet Ödeal sunucusuna iletilir; ödeme Ödeal cihazında tamamlanır.\r\n\r\nKurulum:\r\n\r\n• \"ÖDEAL Ayarları\" sekmesinden Cihaz Kodu'nu giriniz. Bu kod, Ödeal POS cihazındaki \"Cihazlarım\" menüsünden alınır ve sepetin doğru cihaza ulaşması için zorunludur.\r\n\r\n• Odeal Request Key alanını doldurup \"AYARLARI KAYDET\" butonuna basınız. Callback adresleri sabittir (salt okunur).\r\n\r\n• \"ODEAL KONFİGÜRASYONU KAYDET\" ile callback adresleri Ödeal'e bildirilir.\r\n\r\nKullanım:\r\n\r\n• Uygulama başlatıldığında lisans kontrolü yapılır, Ödeal ve SignalR bağlantısı kurulur, ardından sistem tepsisine küçülür.\r\n\r\n• Tepsideki simgeye çift tıklayarak ya da uygulama kısayoluna yeniden tıklayarak pencereyi tekrar açabilirsiniz; uygulama ikinci kez açılmaz, mevcut pencere öne gelir.\r\n\r\n• \"Init\" sekmesinden işlem loglarını takip edebilirsiniz.\r\n\r\n• Ödeme sonucu (başarılı / iptal / başarısız ve e-fatura bilgileri) Ödeal'den callback ile gelir ve RESPOS'a iletilir.\r\n\r\n• Uygulamayı kapatmak için yetkili şifresi gereklidir.";
            // 
            // lblVersiyon
            // 
            this.lblVersiyon.Font = new System.Drawing.Font("Segoe UI", 8.5F, System.Drawing.FontStyle.Italic);
            this.lblVersiyon.ForeColor = System.Drawing.Color.Gray;
            this.lblVersiyon.Location = new System.Drawing.Point(20, 320);
            this.lblVersiyon.Name = "lblVersiyon";
            this.lblVersiyon.Size = new System.Drawing.Size(400, 20);
            this.lblVersiyon.TabIndex = 2;
            this.lblVersiyon.Text = Program.version;
            // 
            // btnKapat
            // 
            this.btnKapat.BackColor = System.Drawing.Color.FromArgb(214, 22, 62);
            this.btnKapat.FlatAppearance.BorderSize = 0;
            this.btnKapat.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnKapat.Font = new System.Drawing.Font("Segoe UI", 10F, System.Drawing.FontStyle.Bold);
            this.btnKapat.ForeColor = System.Drawing.Color.White;
            this.btnKapat.Location = new System.Drawing.Point(150, 350);
            this.btnKapat.Name = "btnKapat";
            this.btnKapat.Size = new System.Drawing.Size(140, 38);
            this.btnKapat.TabIndex = 3;
            this.btnKapat.Text = "Tamam";
            this.btnKapat.UseVisualStyleBackColor = false;
            this.btnKapat.Click += new System.EventHandler(this.btnKapat_Click);
            // 
            // Form3
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.ClientSize = new System.Drawing.Size(440, 405);
            this.Controls.Add(this.lblBaslik);
            this.Controls.Add(this.rtbIcerik);
            this.Controls.Add(this.lblVersiyon);
            this.Controls.Add(this.btnKapat);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.KeyPreview = true;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "Form3";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Yardım";
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.Form3_KeyDown);
            this.ResumeLayout(false);
        }
    }
}

/*
 * Asks for an exit password and reports the result through the public isPassword field, which is
 * true only when SifreKontrol accepts the entry and stays false after Escape or any other close.
 * While the text box is empty and unfocused it shows the Placeholder hint in grey with masking
 * off. The Enter handler swaps the hint for a blank masked field, and Leave restores the hint. The
 * Tamam button and the Enter key both run SifreKontrol; the key reaches the form first because
 * InitializeComponent sets KeyPreview.
 */
using System;
using System.Configuration;
using System.Windows.Forms;

namespace fenvilin.odeal
{
    public class Form2 : Form
    {
        public bool isPassword = false;
        /// <summary>
        /// SifreKontrol treats this exact text as no input, so the hint itself is never accepted as
        /// a password.
        /// </summary>
        private const string Placeholder = "Şifre giriniz";

        #region
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Label lblInfo;
        private System.Windows.Forms.TextBox txtSifre;
        private System.Windows.Forms.Button btnTamam;
        private System.Windows.Forms.Label lblHata;
        #endregion

        /// <summary>
        /// Constructor
        /// </summary>
        public Form2()
        {
            InitializeComponent();

            // Placeholder metnini göster
            txtSifre.Text = Placeholder;
            txtSifre.ForeColor = System.Drawing.Color.Gray;
            // InitializeComponent sets '*', so masking is switched off here to keep the hint
            // readable.
            txtSifre.PasswordChar = '\0';

            // Focus aldığında placeholder'ı kaldır
            txtSifre.Enter += (s, ev) =>
            {
                if (txtSifre.Text == Placeholder)
                {
                    txtSifre.Text = "";
                    txtSifre.ForeColor = System.Drawing.Color.Black;
                    txtSifre.PasswordChar = '*';
                }
            };

            // Focus kaybolduğunda boşsa placeholder göster
            txtSifre.Leave += (s, ev) =>
            {
                // Only a blank box gets the hint back; masking goes off before the text is set so
                // the hint is never drawn as asterisks.
                if (string.IsNullOrEmpty(txtSifre.Text))
                {
                    txtSifre.PasswordChar = '\0';
                    txtSifre.ForeColor = System.Drawing.Color.Gray;
                    txtSifre.Text = Placeholder;
                }
            };
        }

        private void btnTamam_Click(object sender, EventArgs e)
        {
            SifreKontrol();
        }

        private void Form2_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Enter)
            {
                SifreKontrol();
            }

            if (e.KeyCode == Keys.Escape)
            {
                isPassword = false;
                this.Close();
            }
        }

        /// <summary>
        /// Şifre doğrulaması yapar
        /// </summary>
        private void SifreKontrol()
        {
            if (string.IsNullOrEmpty(txtSifre.Text) || txtSifre.Text == Placeholder)
            {
                lblHata.Text = "Lütfen şifrenizi giriniz.";
                txtSifre.Focus();
                return;
            }

            // String == is ordinal and case-sensitive, so "abc" and "ABC" differ; the expected
            // value is read from the CikisSifresi app setting on every attempt.
            if (txtSifre.Text == (ConfigurationManager.AppSettings["CikisSifresi"] ?? "0000"))
            {
                isPassword = true;
                this.Close();
            }
            else
            {
                lblHata.Text = "Girdiğiniz şifre hatalıdır. Lütfen tekrar deneyiniz.";
                txtSifre.Clear();
                txtSifre.Focus();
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
            this.lblInfo = new System.Windows.Forms.Label();
            this.txtSifre = new System.Windows.Forms.TextBox();
            this.btnTamam = new System.Windows.Forms.Button();
            this.lblHata = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // lblInfo
            // 
            this.lblInfo.ForeColor = System.Drawing.Color.FromArgb(80, 80, 80);
            this.lblInfo.Font = new System.Drawing.Font("Segoe UI", 9.0F);
            this.lblInfo.Location = new System.Drawing.Point(20, 15);
            this.lblInfo.Name = "lblInfo";
            this.lblInfo.Size = new System.Drawing.Size(226, 50);
            this.lblInfo.TabIndex = 3;
            this.lblInfo.Text = "Uygulamayı kapatabilmek için yetkili şifresinin girilmesi gerekmektedir.";
            this.lblInfo.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // txtSifre
            // 
            this.txtSifre.Location = new System.Drawing.Point(45, 75);
            this.txtSifre.Name = "txtSifre";
            this.txtSifre.PasswordChar = '*';
            this.txtSifre.Size = new System.Drawing.Size(175, 20);
            this.txtSifre.TabIndex = 0;
            this.txtSifre.Text = "";
            // 
            // lblHata
            // 
            this.lblHata.ForeColor = System.Drawing.Color.Red;
            this.lblHata.Font = new System.Drawing.Font("Segoe UI", 9.0F, System.Drawing.FontStyle.Bold);
            this.lblHata.Location = new System.Drawing.Point(45, 100);
            this.lblHata.Name = "lblHata";
            this.lblHata.Size = new System.Drawing.Size(175, 40);
            this.lblHata.TabIndex = 2;
            this.lblHata.Text = "";
            // 
            // btnTamam
            // 
            this.btnTamam.BackColor = System.Drawing.Color.FromArgb(59, 176, 113);
            this.btnTamam.FlatAppearance.BorderSize = 0;
            this.btnTamam.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnTamam.Font = new System.Drawing.Font("Segoe UI", 18F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(162)));
            this.btnTamam.ForeColor = System.Drawing.Color.White;
            this.btnTamam.Location = new System.Drawing.Point(45, 145);
            this.btnTamam.Name = "btnTamam";
            this.btnTamam.Size = new System.Drawing.Size(175, 48);
            this.btnTamam.TabIndex = 1;
            this.btnTamam.Text = "Tamam";
            this.btnTamam.UseVisualStyleBackColor = false;
            this.btnTamam.Click += new System.EventHandler(this.btnTamam_Click);
            // 
            // Form2
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(266, 220);
            this.Controls.Add(this.lblInfo);
            this.Controls.Add(this.lblHata);
            this.Controls.Add(this.btnTamam);
            this.Controls.Add(this.txtSifre);
            this.KeyPreview = true;
            this.Name = "Form2";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Yetkilendirme";
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.Form2_KeyDown);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}

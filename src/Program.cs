using System;
using System.Windows.Forms;

namespace fenvilin.odeal
{
    internal static class Program
    {
        /// <summary>Yardım penceresinde (Form3) gösterilen sürüm.</summary>
        public static string version = "Versiyon 1.0.0";

        /// <summary>
        /// Uygulamanın giriş noktası: ana pencereyi (Form1) açar.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new Form1());
        }
    }
}

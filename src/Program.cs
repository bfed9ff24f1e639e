using System;
using System.Windows.Forms;

namespace EC_CALI
{
    static class Program
    {
        /// <summary>
        /// The program's entry point: one window, Form1.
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

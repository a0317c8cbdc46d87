using System;
using System.Windows;

using ControlCenter;
using EWalletAsm;

namespace Example
{
    /// <summary>
    /// The start: does the host's part with the stand-in host, and opens the wallet page.
    /// </summary>
    public static class Program
    {
        [STAThread]
        public static void Main()
        {
            Application app = new Application();
            DataSource ds = new DataSource();
            MainWindow window = new MainWindow(ds);
            ds.AddPage(new EWallet());
            ds.AddPage(new EWalletDetails());
            window.Show();
            ds.CurrentPage = ds.GetPage("EWallet");
            app.Run();
        }
    }
}

/*
 * Starts the configurator. After the WinForms setup it calls Integration.Init for this program,
 * and if that fails it shows a critical error and exits. Next it shows the login dialog, and it
 * opens the main window only when login returns OK; any other result ends the process.
 */
using System;
using System.Windows.Forms;
using CALLENOR.IntegrationLibrary;

namespace MobileSchedulerConfigurator
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            if (!Integration.Init(DatabaseList.initPRGKOD.KonfiguratorIntegracji))
            {
                MessageWindow.Show("Błąd krytyczny",
                    "Uwaga! Błąd krytyczny." + "\r\n\r\n" + "Brak zainstalowanych wszystkich składników aplikacji. Proszę o ponowną instalację aplikacji.",
                    MessageBoxButtons.OK, MessageBoxIcon.Stop);
                return;
            }

            using (DlgLogin login = new DlgLogin())
            {
                if (login.ShowDialog() != DialogResult.OK)
                {
                    return;
                }
            }

            Application.Run(new MainForm());
        }
    }
}

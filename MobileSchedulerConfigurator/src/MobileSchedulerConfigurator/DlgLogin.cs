/*
 * A password gate. It compares the trimmed password typed by the user with a value read from the
 * local-machine registry and closes with OK on a match. A mismatch shows a warning and keeps the
 * dialog open, and any failure while reading shows the exception text.
 */
using System;
using System.Windows.Forms;
using System.Text;
using Microsoft.Win32;
using CALLENOR.IntegrationLibrary.Properties;

namespace MobileSchedulerConfigurator
{
    public partial class DlgLogin : Form
    {
        public DlgLogin()
        {
            InitializeComponent();
        }

        private void label1_Click(object sender, EventArgs e)
        {
            
        }

        private void _btnAccept_Click(object sender, EventArgs e)
        {
            string password = _txtPass.Text.Trim();
            try
            {
                byte[] storedPasswordBytes;
                // The key is opened read-only; a missing key or a missing Psw value ends in the
                // catch block.
                using (RegistryKey regKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Syvafen Business Solutions S.A.\MobileSchedulerConf", false))
                {
                    storedPasswordBytes = (byte[])regKey.GetValue("Psw");
                }
                // The stored bytes are decoded as ASCII and compared by exact, case-sensitive
                // equality; only the typed text is trimmed.
                string storedPassword = new ASCIIEncoding().GetString(storedPasswordBytes);
                if (password == storedPassword)
                {
                    DialogResult = DialogResult.OK;
                }
                else
                {
                    MessageWindow.Show("Ostrzeżenie", "Błędne hasło.", MessageBoxButtons.OK, MessageBoxIcon.Warning, this);
                }
            }
            catch (Exception ex)
            {
                // Shows the inner exception when there is one, otherwise the exception itself.
                MessageWindow.Show("Błąd", (ex.InnerException ?? ex).ToString(), MessageBoxButtons.OK, MessageBoxIcon.Hand, this);
            }            
        }
    }
}

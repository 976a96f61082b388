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
            string _txtPass_text = _txtPass.Text.Trim();
            try
            {
                byte[] tmparr;
                using (RegistryKey regKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Syvafen Business Solutions S.A.\MobileSchedulerConf", false))
                {
                    tmparr = (byte[])regKey.GetValue("Psw");
                }
                string txtpsw = new ASCIIEncoding().GetString(tmparr);
                if (_txtPass_text == txtpsw)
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
                MessageWindow.Show("Błąd", (ex.InnerException ?? ex).ToString(), MessageBoxButtons.OK, MessageBoxIcon.Hand, this);
            }            
        }
    }
}

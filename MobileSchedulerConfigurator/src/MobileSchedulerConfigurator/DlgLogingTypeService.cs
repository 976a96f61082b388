/*
 * Lets the user choose how the service logs on, either as the local system or as a Windows account
 * with a user name and password. Callers read the choice through the read-only properties after
 * the dialog returns OK.
 */
using System.Windows.Forms;
using CALLENOR.IntegrationLibrary.Properties;

namespace MobileSchedulerConfigurator
{
    public partial class DlgLogingTypeService : Form
    {
        public CALLENOR.IntegrationLibrary.SQL.AuthType LogingType
        {
            // Anything other than the domain button maps to SQL, including neither button checked;
            // buttonOK keeps that case from closing with OK.
            get { return radioButtonDomain.Checked ? CALLENOR.IntegrationLibrary.SQL.AuthType.Domain : CALLENOR.IntegrationLibrary.SQL.AuthType.SQL; }
        }

        public string UserName
        {
            get { return textBoxUser.Text; }
        }

        public string UserPassword
        {
            get { return textBoxPass.Text; }
        }

        public DlgLogingTypeService()
        {
            InitializeComponent();
        }

        private void radioButton_CheckedChanged(object sender, System.EventArgs e)
        {
            // Both radio buttons share this handler, and the credential fields are enabled only
            // while the Windows-account option is checked.
            labelUser.Enabled = labelPass.Enabled = textBoxPass.Enabled = textBoxUser.Enabled = radioButtonDomain.Checked;
        }

        private void buttonOK_Click(object sender, System.EventArgs e)
        {
            // Checked in order: a choice must be made, then a Windows account needs a user name
            // with at least one non-whitespace character. The password may be empty, and UserName
            // is returned untrimmed.
            if (!radioButtonSQL.Checked && !radioButtonDomain.Checked)
            {
                MessageWindow.Show("Błąd", "Wybierz sposób logowania usługi.", MessageBoxIcon.Hand);
            }
            else if (LogingType == CALLENOR.IntegrationLibrary.SQL.AuthType.Domain && string.IsNullOrWhiteSpace(UserName))
            {
                MessageWindow.Show("Błąd", "Podaj nazwę konta Windows, które ma uruchamiać usługę.", MessageBoxIcon.Hand);
                textBoxUser.Focus();
            }
            else
            {
                this.DialogResult = DialogResult.OK;
            }            
        }
    }
}

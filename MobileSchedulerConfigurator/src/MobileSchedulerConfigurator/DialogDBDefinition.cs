/*
 * Collects database connection settings through an embedded connector control. On accept, it hands
 * those settings to a BeforeAccept handler that runs on a pool thread, while a
 * DevExpressProgressForm is shown. The form implements IProgressUI so the handler can drive that
 * progress window; each progress method moves to the UI thread and makes sure the window exists
 * before forwarding. The dialog closes with OK only when the handler returns true.
 */
using System;
using System.Windows.Forms;
using CALLENOR.IntegrationLibrary.Controls;
using CALLENOR.IntegrationLibrary.Properties;

namespace MobileSchedulerConfigurator
{

    public partial class DialogDBDefinition : Form, IProgressUI
    {
        /// <summary>
        /// Built on demand by ShowProgressBar; HideProgressBar disposes it and sets it back to
        /// null.
        /// </summary>
        private DevExpressProgressForm _progressForm;
        public string ServerName { get { return dataBaseConnecter.ServerName; } }
        public string CentralBase { get { return dataBaseConnecter.CentralBase; } }
        public string MobileBase { get { return dataBaseConnecter.MobileBase; } }
        public bool Encrypt { get { return dataBaseConnecter.Encrypt; } }
        public bool TrustCert { get { return dataBaseConnecter.TrustCert; } }

        /// <summary>
        /// The handler returns true to accept the settings, and it gets this form as its
        /// IProgressUI for reporting.
        /// </summary>
        public delegate bool BeforeAcceptEventHandler(
            string serverName,
            string centralBase,
            string mobileBase,
            bool encrypt,
            bool trustCert,
            CALLENOR.IntegrationLibrary.Controls.IProgressUI progressUI);
        public event BeforeAcceptEventHandler BeforeAccept;

        public DialogDBDefinition(CALLENOR.IntegrationLibrary.SQL.AuthType authType)
        {
            InitializeComponent();
            // The connector exists only after InitializeComponent, so Init must come second.
            dataBaseConnecter.Init(authType);
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
        }

        private async void _btnAccept_Click(object sender, EventArgs e)
        {
            if (!dataBaseConnecter.DataIsValid())
            {
                return;
            }
            // With no subscriber, the accept button does nothing and the dialog stays open.
            if (BeforeAccept == null)
            {
                return;
            }

            // Disabled so that no second check can start while one is awaited, and Cancel cannot
            // close the dialog mid-check.
            _btnAccept.Enabled = false;
            _btnCancel.Enabled = false;
            try
            {
                ShowProgressBar();
                SetProgressText("Sprawdzanie konfiguracji", "Weryfikuję połączenie i wersje struktur...");

                // The values are read into locals on the UI thread, because the handler runs on a
                // pool thread and these properties read control state.
                string serverName = ServerName;
                string centralBase = CentralBase;
                string mobileBase = MobileBase;
                bool encrypt = Encrypt;
                bool trustCert = TrustCert;

                // Awaiting, instead of blocking, leaves the UI thread free to run the Invoke calls
                // the handler makes through IProgressUI. With several subscribers, only the last
                // one's return value counts. An exception thrown by the handler reappears here and
                // goes to the catch block.
                bool result = await System.Threading.Tasks.Task.Run(() => BeforeAccept(serverName, centralBase, mobileBase, encrypt, trustCert, this));

                // A false result keeps the dialog open so the settings can be corrected.
                if (result)
                {
                    DialogResult = DialogResult.OK;
                }
            }
            catch (Exception ex)
            {
                MessageWindow.Show("Błąd krytyczny", "Wystąpił nieoczekiwany błąd: " + ex.Message, MessageBoxButtons.OK, MessageBoxIcon.Hand, this);
            }
            finally
            {
                // Runs on every path, so the progress window is always removed and both buttons
                // come back.
                HideProgressBar();
                _btnAccept.Enabled = true;
                _btnCancel.Enabled = true;
            }
        }

        public void ShowProgressBar()
        {
            if (InvokeRequired)
            {
                Invoke((MethodInvoker)(() => ShowProgressBar()));
                return;
            }

            // A window closed by HideProgressBar has been disposed, so a fresh one is built;
            // otherwise the existing one is reused.
            if (_progressForm == null || _progressForm.IsDisposed)
            {
                _progressForm = new DevExpressProgressForm();
                _progressForm.Text = "Sprawdzanie konfiguracji. Proszę czekać...";
            }

            if (!_progressForm.Visible)
            {
                // Shown with this dialog as its owner, so it stays above the dialog and centres on
                // it in its OnLoad.
                _progressForm.Show(this);
            }
            _progressForm.BringToFront();
            _progressForm.Refresh();
        }

        public void HideProgressBar()
        {
            if (InvokeRequired)
            {
                Invoke((MethodInvoker)(() => HideProgressBar()));
                return;
            }

            if (_progressForm == null || _progressForm.IsDisposed)
            {
                return;
            }

            // Must be set before Close, or the progress form's OnFormClosing cancels the close.
            _progressForm.AllowClose = true;
            _progressForm.Close();
            _progressForm.Dispose();
            _progressForm = null;
        }

        public void SetProgressMax(int max)
        {
            if (InvokeRequired)
            {
                Invoke((MethodInvoker)(() => SetProgressMax(max)));
                return;
            }

            // Makes sure the window exists and is visible, even if the handler reports before any
            // text or after HideProgressBar.
            ShowProgressBar();
            _progressForm.SetProgressMax(max);
        }

        public void SetProgressValue(int value)
        {
            if (InvokeRequired)
            {
                Invoke((MethodInvoker)(() => SetProgressValue(value)));
                return;
            }

            ShowProgressBar();
            _progressForm.SetProgressValue(value);
        }

        private void SetProgressText(string caption, string description)
        {
            if (InvokeRequired)
            {
                Invoke((MethodInvoker)(() => SetProgressText(caption, description)));
                return;
            }

            ShowProgressBar();
            _progressForm.SetProgressText(caption, description);
        }
    }
}

/*
 * A progress window with two modes: a text mode that shows a caption and a description, and a bar
 * mode that shows a clamped batch position out of a maximum. Each public setter first re-runs
 * itself on the UI thread through Invoke, so worker threads can call it directly. SetProgressText
 * hides the bar, while SetProgressMax and SetProgressValue show it and overwrite both texts. The
 * window cancels every close attempt until AllowClose is set, and it centres itself on its owner
 * when it loads.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using DevExpress.XtraWaitForm;

namespace MobileSchedulerConfigurator
{
    public class DevExpressProgressForm : XtraForm
    {
        private readonly ProgressPanel _progressPanel;
        private readonly ProgressBarControl _progressBar;
        /// <summary>
        /// Mirrors the bar's Maximum so the batch description can print it; it starts at 100 to
        /// match the bar.
        /// </summary>
        private int _progressMax = 100;

        /// <summary>
        /// Must be true before Close is called, or OnFormClosing cancels the close; with ControlBox
        /// off, the user has no button to close the window either.
        /// </summary>
        public bool AllowClose { get; set; }

        public DevExpressProgressForm()
        {
            Text = "Przetwarzanie";
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ControlBox = false;
            ClientSize = new Size(560, 150);
            MinimumSize = new Size(520, 150);
            Padding = new Padding(18);

            _progressPanel = new ProgressPanel();
            _progressPanel.Dock = DockStyle.Fill;
            _progressPanel.Caption = "Proszę czekać";
            _progressPanel.Description = "Trwa wykonywanie operacji...";
            _progressPanel.AutoHeight = false;
            _progressPanel.AutoWidth = false;
            _progressPanel.ShowCaption = true;
            _progressPanel.ShowDescription = true;
            _progressPanel.AppearanceCaption.Font = new Font("Segoe UI", 10F, FontStyle.Regular, GraphicsUnit.Point, 238);
            _progressPanel.AppearanceDescription.Font = new Font("Segoe UI", 9F, FontStyle.Regular, GraphicsUnit.Point, 238);

            _progressBar = new ProgressBarControl();
            _progressBar.Dock = DockStyle.Bottom;
            _progressBar.Height = 20;
            // The bar stays hidden until SetProgressMax or SetProgressValue is called; the panel
            // fills the rest of the form.
            _progressBar.Visible = false;
            _progressBar.Properties.Minimum = 0;
            _progressBar.Properties.Maximum = _progressMax;
            _progressBar.Properties.PercentView = true;
            _progressBar.Properties.ShowTitle = true;

            Controls.Add(_progressPanel);
            Controls.Add(_progressBar);
        }

        public void SetProgressText(string caption, string description)
        {
            if (InvokeRequired)
            {
                // Invoke blocks the calling worker thread until the UI thread has applied the
                // update, so updates from one worker arrive in order.
                Invoke((MethodInvoker)(() => SetProgressText(caption, description)));
                return;
            }

            // Any text update switches back to text mode by hiding the bar; a null or empty
            // argument keeps the current text.
            _progressBar.Visible = false;

            if (!string.IsNullOrEmpty(caption))
            {
                _progressPanel.Caption = caption;
            }
            if (!string.IsNullOrEmpty(description))
            {
                _progressPanel.Description = description;
            }

            Refresh();
        }

        public void SetProgressData(ProgressIntegrationData data)
        {
            if (InvokeRequired)
            {
                Invoke((MethodInvoker)(() => SetProgressData(data)));
                return;
            }

            if (data == null)
            {
                return;
            }

            if (!string.IsNullOrEmpty(data.ProgressMainText))
            {
                // The caption is cut to 80 characters and the description to 100.
                _progressPanel.Caption = Shorten(data.ProgressMainText);
            }
            if (!string.IsNullOrEmpty(data.ProgressSecondText))
            {
                _progressPanel.Description = Shorten(data.ProgressSecondText, 100);
            }

            Refresh();
        }

        public void SetProgressMax(int max)
        {
            if (InvokeRequired)
            {
                Invoke((MethodInvoker)(() => SetProgressMax(max)));
                return;
            }

            // Clamped to at least 1, so a max of 0 or below gives a bar with range 0..1; the
            // position also resets to 0.
            _progressMax = Math.Max(max, 1);
            _progressBar.Properties.Maximum = _progressMax;
            _progressBar.Position = 0;
            _progressBar.Visible = true;
            _progressPanel.Caption = "Wgrywanie skryptów";
            _progressPanel.Description = "Wykonuję skrypt aktualizacyjny...";
            Refresh();
        }

        public void SetProgressValue(int value)
        {
            if (InvokeRequired)
            {
                Invoke((MethodInvoker)(() => SetProgressValue(value)));
                return;
            }

            _progressBar.Visible = true;
            // The value is clamped into the range: with Maximum 10, a value of 12 shows 10 and -1
            // shows 0. The description uses the clamped position, for example "3/10".
            _progressBar.Position = Math.Min(Math.Max(value, _progressBar.Properties.Minimum), _progressBar.Properties.Maximum);
            _progressPanel.Caption = "Wgrywanie skryptów";
            _progressPanel.Description = string.Format("Wykonuję partię {0}/{1}.", _progressBar.Position, _progressMax);
            Refresh();
        }

        private string Shorten(string value, int maxLength = 80)
        {
            // A longer string keeps its first maxLength - 3 characters plus "...", so 100
            // characters at a limit of 80 become 77 + 3 = 80.
            if (string.IsNullOrEmpty(value) || value.Length <= maxLength)
            {
                return value;
            }

            return value.Substring(0, maxLength - 3) + "...";
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            if (!AllowClose)
            {
                // Cancels every close, including one started by code, until AllowClose is set.
                e.Cancel = true;
            }

            base.OnFormClosing(e);
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            if (Owner != null)
            {
                // Centres on the owner's bounds: with the owner at X 100 and width 800, and this
                // form 560 wide, X = 100 + 400 - 280 = 220.
                Location = new Point(
                    Owner.Location.X + (Owner.Width / 2) - (Width / 2),
                    Owner.Location.Y + (Owner.Height / 2) - (Height / 2));
            }
        }
    }
}

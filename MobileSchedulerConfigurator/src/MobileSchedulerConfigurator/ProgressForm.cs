/*
 * A fixed dialog without a control box that shows two labelled, custom-painted progress bars and
 * cannot close until AllowClose is true. It centres itself over Owner when loaded. SetProgressData
 * updates each bar and label independently, skipping out-of-range values and empty texts, so a
 * caller can change one line and leave the other as it is.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace MobileSchedulerConfigurator
{
    public class ProgressForm : Form
    {
        public bool AllowClose { get; set; }

        /// <summary>
        /// Paints itself instead of using the system style: a light background, a ForeColor fill
        /// proportional to Value over Maximum, and a grey border.
        /// </summary>
        public class ModernProgressBar : ProgressBar
        {
            public ModernProgressBar()
            {
                SetStyle(ControlStyles.UserPaint, true);
                ForeColor = Color.FromArgb(0, 122, 204); // niebieski Visual Studio/Windows 10
            }

            protected override void OnPaint(PaintEventArgs e)
            {
                Rectangle rect = ClientRectangle;

                // Tło
                using (Brush bgBrush = new SolidBrush(Color.FromArgb(240, 240, 240)))
                {
                    e.Graphics.FillRectangle(bgBrush, rect);
                }

                // Pasek postępu
                rect.Width = (int)(rect.Width * ((double)Value / Maximum));
                using (Brush brush = new SolidBrush(ForeColor))
                {
                    e.Graphics.FillRectangle(brush, 0, 0, rect.Width, rect.Height);
                }

                // Obramowanie
                e.Graphics.DrawRectangle(Pens.Gray, 0, 0, Width - 1, Height - 1);
            }
        }
        public ProgressForm()
        {
            InitializeComponent();
            labelMain.Text = labelSecond.Text = "";
        }
        /// <summary>
        /// Assigns directly, so a value outside Minimum..Maximum throws from ProgressBar, unlike
        /// SetProgressData, which filters.
        /// </summary>
        public void SetMainProgressValue(int value)
        {
            progressBarMain.Value = value;
        }
        public void SetMainLabelText(string txt)
        {
            labelMain.Text = txt;
        }
        /// <summary>
        /// A value of -1 or below, or above Maximum, leaves a bar unchanged, and a null or empty
        /// text leaves a label unchanged. Values from 0 upward pass the lower check, matching the
        /// default Minimum of 0.
        /// </summary>
        public  void SetProgressData(ProgressIntegrationData data)
        {
            if (data != null)
            {
                if (data.ProgressMainValue > -1 && data.ProgressMainValue <= progressBarMain.Maximum)
                {
                    progressBarMain.Value = data.ProgressMainValue;
                }

                if (string.IsNullOrEmpty(data.ProgressMainText) == false)
                {
                    labelMain.Text = data.ProgressMainText;
                }

                if (data.ProgressSecondValue > -1 && data.ProgressSecondValue <= progressBarSecond.Maximum)
                {
                    progressBarSecond.Value = data.ProgressSecondValue;
                }

                if (string.IsNullOrEmpty(data.ProgressSecondText) == false)
                {
                    labelSecond.Text = data.ProgressSecondText;
                }
            }
        }
        /// <summary>
        /// Cancels every close request while AllowClose is false, whatever the reason for closing.
        /// </summary>
        private void ProgressForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (!AllowClose)
                e.Cancel = true;
        }

        /// <summary>
        /// Centres on the owner's bounds: an owner at X 100 and 800 pixels wide puts a form 600
        /// pixels wide at X 200.
        /// </summary>
        private void ProgressForm_Load(object sender, EventArgs e)
        {
            if (Owner != null)
            {
                Location = new System.Drawing.Point(Owner.Location.X + Owner.Width / 2 - this.Width / 2, Owner.Location.Y + Owner.Height / 2 - this.Height / 2);
            }
        }

        #region Windows Form Designer generated code
        private System.ComponentModel.IContainer components = null;
        private ModernProgressBar progressBarMain;
        private Label labelMain;
        private ModernProgressBar progressBarSecond;
        private Label labelSecond;
        

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Each bar is 660 minus two 30-pixel margins, so 600 pixels wide, and starts at the left
        /// margin; each label sits 20 pixels above its bar.
        /// </summary>
        private void InitializeComponent()
        {
            int margin = 30;
            int widthForm = 660;
            int barWidth = widthForm - (margin * 2);

            this.progressBarMain = new ModernProgressBar();
            this.labelMain = new System.Windows.Forms.Label();
            this.progressBarSecond = new ModernProgressBar();
            this.labelSecond = new System.Windows.Forms.Label();
            this.SuspendLayout();

            this.progressBarMain.Location = new System.Drawing.Point(margin, 39);
            this.progressBarMain.Name = "progressBarMain";
            this.progressBarMain.Size = new System.Drawing.Size(barWidth, 20);
            this.progressBarMain.TabIndex = 0;

            this.labelMain.AutoSize = true;
            this.labelMain.Location = new System.Drawing.Point(margin, 19);
            this.labelMain.Name = "labelMain";
            this.labelMain.Size = new System.Drawing.Size(68, 17);
            this.labelMain.TabIndex = 1;
            this.labelMain.Text = "labelMain";

            this.progressBarSecond.Location = new System.Drawing.Point(margin, 109);
            this.progressBarSecond.Name = "progressBarSecond";
            this.progressBarSecond.Size = new System.Drawing.Size(barWidth, 20);
            this.progressBarSecond.TabIndex = 2;

            this.labelSecond.AutoSize = true;
            this.labelSecond.Location = new System.Drawing.Point(margin, 89);
            this.labelSecond.Name = "labelSecond";
            this.labelSecond.Size = new System.Drawing.Size(86, 17);
            this.labelSecond.TabIndex = 3;
            this.labelSecond.Text = "labelSecond";

            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(widthForm, 201);
         
            this.ControlBox = false;
            this.Controls.Add(this.labelSecond);
            this.Controls.Add(this.progressBarSecond);
            this.Controls.Add(this.labelMain);
            this.Controls.Add(this.progressBarMain);
            this.Font = new System.Drawing.Font("Segoe UI", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(238)));           
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = global::CALLENOR.IntegrationLibrary.Properties.Resources.app;
            this.Name = "ProgressForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "ProgressForm";
            FormClosing += new FormClosingEventHandler(ProgressForm_FormClosing);
            Load += new EventHandler(ProgressForm_Load);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion
    }
}

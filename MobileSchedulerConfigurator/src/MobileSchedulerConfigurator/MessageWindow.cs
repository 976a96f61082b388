/*
 * Builds a modal message dialog in steps: SetIcon picks a system icon, AddMessage appends lines of
 * text and AddButton adds buttons to a right-to-left flow panel. The instance Show then sizes the
 * window to fit and runs it. The static Show overloads follow those steps for the standard
 * MessageBoxButtons sets with Polish captions and dispose the window afterwards. A caller building
 * its own dialog must add every button before Show, because the width is measured from the buttons
 * present at that moment.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace MobileSchedulerConfigurator
{
    /// <summary>
    /// The program's message dialog: an icon, the text and the buttons. Buttons stand from the
    /// right in the order they are added; closing the window gives Cancel.
    /// </summary>
    public class MessageWindow : System.Windows.Forms.Form
    {
        private PictureBox _pictureIcon;
        private Label _labelMessage;
        private FlowLayoutPanel _panelButtons;

        public MessageWindow()
        {
            InitializeComponent();
        }

        public static DialogResult Show(string caption, string text, MessageBoxButtons buttons, MessageBoxIcon icon)
        {
            return Show(caption, text, buttons, icon, null);
        }

        public static DialogResult Show(string caption, string text, MessageBoxIcon icon)
        {
            return Show(caption, text, MessageBoxButtons.OK, icon, null);
        }

        public static DialogResult Show(string caption, string text, MessageBoxButtons buttons, MessageBoxIcon icon, IWin32Window owner)
        {
            using (MessageWindow window = new MessageWindow())
            {
                window.SetIcon(icon);
                window.AddMessage(text);
                // Buttons are added from the rightmost inward, so for YesNo "Nie" sits at the far
                // right and "Tak" to its left. Any other value, such as AbortRetryIgnore, falls
                // back to a single OK.
                switch (buttons)
                {
                    case MessageBoxButtons.YesNo:
                        window.AddButton("Nie", DialogResult.No);
                        window.AddButton("Tak", DialogResult.Yes);
                        break;
                    case MessageBoxButtons.YesNoCancel:
                        window.AddButton("Anuluj", DialogResult.Cancel);
                        window.AddButton("Nie", DialogResult.No);
                        window.AddButton("Tak", DialogResult.Yes);
                        break;
                    case MessageBoxButtons.OKCancel:
                        window.AddButton("Anuluj", DialogResult.Cancel);
                        window.AddButton("OK", DialogResult.OK);
                        break;
                    default:
                        window.AddButton("OK", DialogResult.OK);
                        break;
                }
                return window.Show(caption, owner);
            }
        }

        public void SetIcon(MessageBoxIcon icon)
        {
            switch (icon)
            {
                case MessageBoxIcon.Hand:
                    _pictureIcon.Image = SystemIcons.Error.ToBitmap();
                    break;
                case MessageBoxIcon.Question:
                    _pictureIcon.Image = SystemIcons.Question.ToBitmap();
                    break;
                case MessageBoxIcon.Exclamation:
                    _pictureIcon.Image = SystemIcons.Warning.ToBitmap();
                    break;
                case MessageBoxIcon.Asterisk:
                    _pictureIcon.Image = SystemIcons.Information.ToBitmap();
                    break;
                default:
                    _pictureIcon.Image = null;
                    break;
            }
        }

        public void AddMessage(string text)
        {
            _labelMessage.Text = string.IsNullOrEmpty(_labelMessage.Text) ? text : _labelMessage.Text + "\r\n" + text;
        }

        public void AddButton(string text, DialogResult result)
        {
            Button button = new Button();
            button.AutoSize = true;
            button.MinimumSize = new Size(85, 28);
            button.Text = text;
            button.DialogResult = result;
            button.UseVisualStyleBackColor = true;
            _panelButtons.Controls.Add(button);
            // Escape goes to the last Cancel or No button added, or to the first button if there
            // is neither; Enter goes to the first button. For YesNoCancel, "Anuluj" first becomes
            // both the cancel and the accept button, then "Nie" takes over as cancel button, so
            // Escape gives No and Enter gives Cancel.
            if (result == DialogResult.Cancel || result == DialogResult.No || CancelButton == null)
            {
                CancelButton = button;
            }
            if (AcceptButton == null)
            {
                AcceptButton = button;
            }
        }

        /// <summary>
        /// With several matching buttons the last one in the panel wins; with none, nothing
        /// changes.
        /// </summary>
        public void FocusButton(DialogResult result)
        {
            foreach (Button button in _panelButtons.Controls)
            {
                if (button.DialogResult == result)
                {
                    AcceptButton = button;
                    ActiveControl = button;
                }
            }
        }

        public DialogResult Show(string caption, IWin32Window owner)
        {
            Text = caption;
            // The needed width is the panel padding plus each button's preferred width and
            // horizontal margins. For example, padding 6+6 and two buttons 85 wide with margins of
            // 3 on each side give 12+2×(85+6)=194. The window then takes the larger of that and
            // the label's right edge plus 12.
            int buttonsWidth = _panelButtons.Padding.Horizontal;
            foreach (Control button in _panelButtons.Controls)
            {
                buttonsWidth += button.GetPreferredSize(Size.Empty).Width + button.Margin.Horizontal;
            }
            // The height is the lower of the label and icon bottoms, plus a 12-pixel gap and the
            // 44-pixel button panel.
            ClientSize = new Size(Math.Max(_labelMessage.Right + 12, buttonsWidth),
                Math.Max(_labelMessage.Bottom, _pictureIcon.Bottom) + 12 + _panelButtons.Height);
            return owner == null ? ShowDialog() : ShowDialog(owner);
        }

        private void InitializeComponent()
        {
            this._pictureIcon = new System.Windows.Forms.PictureBox();
            this._labelMessage = new System.Windows.Forms.Label();
            this._panelButtons = new System.Windows.Forms.FlowLayoutPanel();
            ((System.ComponentModel.ISupportInitialize)(this._pictureIcon)).BeginInit();
            this.SuspendLayout();
            // 
            // _pictureIcon
            // 
            this._pictureIcon.Location = new System.Drawing.Point(12, 12);
            this._pictureIcon.Name = "_pictureIcon";
            this._pictureIcon.Size = new System.Drawing.Size(32, 32);
            this._pictureIcon.TabIndex = 0;
            this._pictureIcon.TabStop = false;
            // 
            // _labelMessage
            // 
            this._labelMessage.AutoSize = true;
            this._labelMessage.Location = new System.Drawing.Point(56, 14);
            this._labelMessage.MaximumSize = new System.Drawing.Size(460, 0);
            this._labelMessage.MinimumSize = new System.Drawing.Size(260, 32);
            this._labelMessage.Name = "_labelMessage";
            this._labelMessage.TabIndex = 1;
            // 
            // _panelButtons
            // 
            this._panelButtons.Height = 44;
            this._panelButtons.Dock = System.Windows.Forms.DockStyle.Bottom;
            this._panelButtons.FlowDirection = System.Windows.Forms.FlowDirection.RightToLeft;
            this._panelButtons.Name = "_panelButtons";
            this._panelButtons.Padding = new System.Windows.Forms.Padding(6);
            this._panelButtons.TabIndex = 2;
            // 
            // MessageWindow
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this._panelButtons);
            this.Controls.Add(this._labelMessage);
            this.Controls.Add(this._pictureIcon);
            this.Font = new System.Drawing.Font("Segoe UI", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = global::CALLENOR.IntegrationLibrary.Properties.Resources.app;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "MessageWindow";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            ((System.ComponentModel.ISupportInitialize)(this._pictureIcon)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}

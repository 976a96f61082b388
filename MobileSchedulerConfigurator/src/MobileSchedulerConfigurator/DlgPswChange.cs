/*
 * A modal dialog takes a new password twice and, if both trimmed entries match, writes it as ASCII
 * bytes to a local-machine registry value and closes with OK. A mismatch or a failed write shows a
 * message and leaves the dialog open, and Cancel closes it through its DialogResult.
 */
using System;
using System.Windows.Forms;
using Microsoft.Win32;
using System.Text;

namespace MobileSchedulerConfigurator
{
    public class DlgPswChange : System.Windows.Forms.Form
    {
        private System.ComponentModel.IContainer components;
        private Button _btnAccept;
        private Button _btnCancel;
        private TextBox _txtNewPsw;
        private TextBox _txtConfirmPsw;
        private Label _newPswLbl;
        private Label label2;

        public DlgPswChange()
        {
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();

        }

        private void _newPswLbl_Click(object sender, EventArgs e)
        {

        }

        private void _btnAccept_Click(object sender, EventArgs e)
        {
            // Both entries are trimmed, so entries differing only in outer spaces count as equal
            // and the stored value has none.
            string psw1 = this._txtNewPsw.Text.Trim();
            string psw2 = this._txtConfirmPsw.Text.Trim();
            

            if (psw1 != psw2)
            {
                MessageWindow.Show("Ostrzeżenie", "Podane hasła nie są takie same. Proszę poprawić hasła.", MessageBoxButtons.OK, MessageBoxIcon.Warning, this);
                return;
            }

            try
            {
                RegistryKey myReg = Registry.LocalMachine.OpenSubKey("SOFTWARE\\Syvafen Business Solutions S.A.\\MobileSchedulerConf", true);
                // ASCIIEncoding stores one byte per character and turns each non-ASCII character
                // into '?'.
                myReg.SetValue("Psw", new System.Text.ASCIIEncoding().GetBytes(psw1));

                myReg.Close();
                // Reached only after the write succeeds; setting DialogResult closes the modal
                // dialog.
                this.DialogResult = DialogResult.OK;

            }
            catch (Exception exc)
            {
                MessageWindow.Show("Error", (exc.InnerException ?? exc).ToString(), MessageBoxButtons.OK, MessageBoxIcon.Hand, this);

            }


        }

        #region Windows Form Designer generated code
        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        #endregion

        private void InitializeComponent()
        {
            this._btnAccept = new System.Windows.Forms.Button();
            this._btnCancel = new System.Windows.Forms.Button();
            this._txtNewPsw = new System.Windows.Forms.TextBox();
            this._txtConfirmPsw = new System.Windows.Forms.TextBox();
            this._newPswLbl = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // _btnAccept
            // 
            this._btnAccept.Image = global::CALLENOR.IntegrationLibrary.Properties.Resources.check;
            this._btnAccept.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this._btnAccept.Location = new System.Drawing.Point(130, 63);
            this._btnAccept.Name = "_btnAccept";
            this._btnAccept.Size = new System.Drawing.Size(85, 33);
            this._btnAccept.TabIndex = 0;
            this._btnAccept.Text = "Akceptuj";
            this._btnAccept.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            this._btnAccept.UseVisualStyleBackColor = true;
            this._btnAccept.Click += new System.EventHandler(this._btnAccept_Click);
            // 
            // _btnCancel
            // 
            this._btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this._btnCancel.Image = global::CALLENOR.IntegrationLibrary.Properties.Resources.delete;
            this._btnCancel.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this._btnCancel.Location = new System.Drawing.Point(221, 63);
            this._btnCancel.Name = "_btnCancel";
            this._btnCancel.Size = new System.Drawing.Size(85, 33);
            this._btnCancel.TabIndex = 1;
            this._btnCancel.Text = "Anuluj";
            this._btnCancel.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            this._btnCancel.UseVisualStyleBackColor = true;
            // 
            // _txtNewPsw
            // 
            this._txtNewPsw.Location = new System.Drawing.Point(130, 11);
            this._txtNewPsw.MaxLength = 20;
            this._txtNewPsw.Name = "_txtNewPsw";
            this._txtNewPsw.PasswordChar = '*';
            this._txtNewPsw.Size = new System.Drawing.Size(176, 22);
            this._txtNewPsw.TabIndex = 2;
            // 
            // _txtConfirmPsw
            // 
            this._txtConfirmPsw.Location = new System.Drawing.Point(130, 37);
            this._txtConfirmPsw.MaxLength = 20;
            this._txtConfirmPsw.Name = "_txtConfirmPsw";
            this._txtConfirmPsw.PasswordChar = '*';
            this._txtConfirmPsw.Size = new System.Drawing.Size(176, 22);
            this._txtConfirmPsw.TabIndex = 3;
            // 
            // _newPswLbl
            // 
            this._newPswLbl.AutoSize = true;
            this._newPswLbl.Location = new System.Drawing.Point(10, 14);
            this._newPswLbl.Name = "_newPswLbl";
            this._newPswLbl.Size = new System.Drawing.Size(68, 13);
            this._newPswLbl.TabIndex = 4;
            this._newPswLbl.Text = "Nowe hasło";
            this._newPswLbl.Click += new System.EventHandler(this._newPswLbl_Click);
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(10, 40);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(112, 13);
            this.label2.TabIndex = 5;
            this.label2.Text = "Powtórz nowe hasło";
            // 
            // DlgPswChange
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this._btnCancel;
            this.ClientSize = new System.Drawing.Size(318, 108);
            this.ControlBox = false;
            this.Controls.Add(this.label2);
            this.Controls.Add(this._newPswLbl);
            this.Controls.Add(this._txtConfirmPsw);
            this.Controls.Add(this._txtNewPsw);
            this.Controls.Add(this._btnCancel);
            this.Controls.Add(this._btnAccept);
            this.Font = new System.Drawing.Font("Segoe UI", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.Icon = global::CALLENOR.IntegrationLibrary.Properties.Resources.app;
            this.Name = "DlgPswChange";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Zmiana hasła";
            this.ResumeLayout(false);
            this.PerformLayout();

        }
    }
}

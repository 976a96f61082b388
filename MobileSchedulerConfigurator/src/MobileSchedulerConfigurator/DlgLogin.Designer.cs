namespace MobileSchedulerConfigurator
{
    partial class DlgLogin
    {
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.TextBox _txtPass;
        private System.Windows.Forms.Button _btnAccept;
        private System.Windows.Forms.Button _btnCancel;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.label1 = new System.Windows.Forms.Label();
            this._txtPass = new System.Windows.Forms.TextBox();
            this._btnAccept = new System.Windows.Forms.Button();
            this._btnCancel = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(12, 24);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(67, 13);
            this.label1.TabIndex = 0;
            this.label1.Text = "Podaj hasło";
            this.label1.Click += new System.EventHandler(this.label1_Click);
            // 
            // _txtPass
            // 
            this._txtPass.Location = new System.Drawing.Point(85, 21);
            this._txtPass.MaxLength = 20;
            this._txtPass.Name = "_txtPass";
            this._txtPass.PasswordChar = '*';
            this._txtPass.Size = new System.Drawing.Size(211, 22);
            this._txtPass.TabIndex = 1;
            // 
            // _btnAccept
            // 
            this._btnAccept.Image = CALLENOR.IntegrationLibrary.Properties.Resources.check;
            this._btnAccept.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this._btnAccept.Location = new System.Drawing.Point(120, 53);
            this._btnAccept.Name = "_btnAccept";
            this._btnAccept.Size = new System.Drawing.Size(85, 33);
            this._btnAccept.TabIndex = 2;
            this._btnAccept.Text = "Akceptuj";
            this._btnAccept.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            this._btnAccept.UseVisualStyleBackColor = true;
            this._btnAccept.Click += new System.EventHandler(this._btnAccept_Click);
            // 
            // _btnCancel
            // 
            this._btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this._btnCancel.Image = CALLENOR.IntegrationLibrary.Properties.Resources.delete;
            this._btnCancel.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this._btnCancel.Location = new System.Drawing.Point(211, 53);
            this._btnCancel.Name = "_btnCancel";
            this._btnCancel.Size = new System.Drawing.Size(85, 33);
            this._btnCancel.TabIndex = 3;
            this._btnCancel.Text = "Anuluj";
            this._btnCancel.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            this._btnCancel.UseVisualStyleBackColor = true;
            // 
            // DlgLogin
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this._btnCancel;
            this.ClientSize = new System.Drawing.Size(308, 98);
            this.Controls.Add(this._btnCancel);
            this.Controls.Add(this._btnAccept);
            this.Controls.Add(this._txtPass);
            this.Controls.Add(this.label1);
            this.Font = new System.Drawing.Font("Segoe UI", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = CALLENOR.IntegrationLibrary.Properties.Resources.app;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "DlgLogin";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Logowanie...";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}

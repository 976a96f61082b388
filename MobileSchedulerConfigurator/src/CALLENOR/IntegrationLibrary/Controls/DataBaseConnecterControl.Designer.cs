namespace CALLENOR.IntegrationLibrary.Controls
{
    partial class DataBaseConnecterControl
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this._btnDownloadList = new System.Windows.Forms.Button();
            this._cmbDBMobile = new System.Windows.Forms.ComboBox();
            this._cmbDBCentral = new System.Windows.Forms.ComboBox();
            this._cmbServer = new System.Windows.Forms.ComboBox();
            this.label3 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this._checkBoxConnectionEncryption = new System.Windows.Forms.CheckBox();
            this._checkBoxTrustCert = new System.Windows.Forms.CheckBox();
            this._error = new System.Windows.Forms.ErrorProvider(this.components);
            ((System.ComponentModel.ISupportInitialize)(this._error)).BeginInit();
            this.SuspendLayout();
            // 
            // _btnDownloadList
            // 
            this._btnDownloadList.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this._btnDownloadList.BackColor = System.Drawing.Color.White;
            this._btnDownloadList.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this._btnDownloadList.Image = global::CALLENOR.IntegrationLibrary.Properties.Resources.tab;
            this._btnDownloadList.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this._btnDownloadList.Location = new System.Drawing.Point(367, 14);
            this._btnDownloadList.Name = "_btnDownloadList";
            this._btnDownloadList.Size = new System.Drawing.Size(40, 24);
            this._btnDownloadList.TabIndex = 7;
            this._btnDownloadList.Text = " ";
            this._btnDownloadList.UseVisualStyleBackColor = true;
            this._btnDownloadList.Click += new System.EventHandler(this._btnDownloadList_Click);
            // 
            // _cmbDBMobile
            // 
            this._cmbDBMobile.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this._cmbDBMobile.DisplayMember = "DBDisplayName";
            this._cmbDBMobile.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this._cmbDBMobile.FormattingEnabled = true;
            this._cmbDBMobile.Location = new System.Drawing.Point(139, 71);
            this._cmbDBMobile.Name = "_cmbDBMobile";
            this._cmbDBMobile.Size = new System.Drawing.Size(268, 21);
            this._cmbDBMobile.TabIndex = 11;
            this._cmbDBMobile.ValueMember = "DBName";
            this._cmbDBMobile.Enter += new System.EventHandler(this._cmbDBMobile_Enter);
            // 
            // _cmbDBCentral
            // 
            this._cmbDBCentral.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this._cmbDBCentral.DisplayMember = "DBDisplayName";
            this._cmbDBCentral.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this._cmbDBCentral.FormattingEnabled = true;
            this._cmbDBCentral.Location = new System.Drawing.Point(139, 42);
            this._cmbDBCentral.Name = "_cmbDBCentral";
            this._cmbDBCentral.Size = new System.Drawing.Size(268, 21);
            this._cmbDBCentral.TabIndex = 9;
            this._cmbDBCentral.ValueMember = "DBName";
            this._cmbDBCentral.Enter += new System.EventHandler(this._cmbDBCentral_Enter);
            // 
            // _cmbServer
            // 
            this._cmbServer.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this._cmbServer.DisplayMember = "Name";
            this._cmbServer.FormattingEnabled = true;
            this._cmbServer.Location = new System.Drawing.Point(139, 15);
            this._cmbServer.Name = "_cmbServer";
            this._cmbServer.Size = new System.Drawing.Size(222, 21);
            this._cmbServer.TabIndex = 5;
            this._cmbServer.ValueMember = "Name";
            this._cmbServer.DropDown += new System.EventHandler(this._cmbServer_DropDown);
            this._cmbServer.Leave += new System.EventHandler(this._cmbServer_Leave);
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.label3.Location = new System.Drawing.Point(3, 74);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(112, 13);
            this.label3.TabIndex = 10;
            this.label3.Text = "Baza RALSAVEL Mobile";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.label2.Location = new System.Drawing.Point(3, 45);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(99, 13);
            this.label2.TabIndex = 8;
            this.label2.Text = "Baza RALSAVEL Mag";
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.label1.Location = new System.Drawing.Point(3, 18);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(64, 13);
            this.label1.TabIndex = 6;
            this.label1.Text = "Serwer SQL";
            // 
            // _checkBoxConnectionEncryption
            // 
            this._checkBoxConnectionEncryption.Text = "Szyfrowanie połączenia";
            this._checkBoxConnectionEncryption.Name = "connectionEncryption";
            this._checkBoxConnectionEncryption.TabIndex = 12;
            this._checkBoxConnectionEncryption.Location = new System.Drawing.Point(7, 103);
            this._checkBoxConnectionEncryption.Size = new System.Drawing.Size(160, 21);
            // 
            // _checkBoxTrustCert
            // 
            this._checkBoxTrustCert.Text = "Ufaj cert. serwera";
            this._checkBoxTrustCert.Name = "trustCert";
            this._checkBoxTrustCert.TabIndex = 14;
            this._checkBoxTrustCert.Location = new System.Drawing.Point(170, 103);
            this._checkBoxTrustCert.Size = new System.Drawing.Size(160, 21);
            this._checkBoxTrustCert.Enabled = false;
            // 
            // _error
            // 
            this._error.ContainerControl = this;
            this._error.Icon = global::CALLENOR.IntegrationLibrary.Properties.Resources.database_error;
            // 
            // DataBaseConnecterControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoSize = true;
            this.Controls.Add(this._btnDownloadList);
            this.Controls.Add(this._cmbDBMobile);
            this.Controls.Add(this._cmbDBCentral);
            this.Controls.Add(this._cmbServer);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label1);
            this.Controls.Add(this._checkBoxConnectionEncryption);
            this.Controls.Add(this._checkBoxTrustCert);
            this.Font = new System.Drawing.Font("Segoe UI", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
            this.Name = "DataBaseConnecterControl";
            this.Size = new System.Drawing.Size(426, 190);
            ((System.ComponentModel.ISupportInitialize)(this._error)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private System.Windows.Forms.Button _btnDownloadList;
        private System.Windows.Forms.ComboBox _cmbDBMobile;
        private System.Windows.Forms.ComboBox _cmbDBCentral;
        private System.Windows.Forms.ComboBox _cmbServer;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.ErrorProvider _error;
        private System.Windows.Forms.CheckBox _checkBoxConnectionEncryption;
        private System.Windows.Forms.CheckBox _checkBoxTrustCert;
    }
}

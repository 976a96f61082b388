namespace MobileSchedulerConfigurator
{
    partial class DialogDBDefinition
    {
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Panel _panelBottom;
        private System.Windows.Forms.Button _btnCancel;
        private System.Windows.Forms.Button _btnAccept;
        private System.Windows.Forms.ErrorProvider _error;
        private CALLENOR.IntegrationLibrary.Controls.DataBaseConnecterControl dataBaseConnecter;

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
            this.components = new System.ComponentModel.Container();
            this._panelBottom = new System.Windows.Forms.Panel();
            this._btnCancel = new System.Windows.Forms.Button();
            this._btnAccept = new System.Windows.Forms.Button();
            this._error = new System.Windows.Forms.ErrorProvider(this.components);
            this.dataBaseConnecter = new CALLENOR.IntegrationLibrary.Controls.DataBaseConnecterControl();
            this._panelBottom.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this._error)).BeginInit();
            this.SuspendLayout();
            // 
            // _panelBottom
            // 
            this._panelBottom.BackColor = System.Drawing.Color.White;
            this._panelBottom.Controls.Add(this._btnCancel);
            this._panelBottom.Controls.Add(this._btnAccept);
            this._panelBottom.Dock = System.Windows.Forms.DockStyle.Bottom;
            this._panelBottom.Location = new System.Drawing.Point(0, 132);
            this._panelBottom.Name = "_panelBottom";
            this._panelBottom.Size = new System.Drawing.Size(423, 47);
            this._panelBottom.TabIndex = 0;
            // 
            // _btnCancel
            // 
            this._btnCancel.BackColor = System.Drawing.Color.Transparent;
            this._btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this._btnCancel.Image = CALLENOR.IntegrationLibrary.Properties.Resources.delete;
            this._btnCancel.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this._btnCancel.Location = new System.Drawing.Point(322, 6);
            this._btnCancel.Name = "_btnCancel";
            this._btnCancel.Size = new System.Drawing.Size(85, 33);
            this._btnCancel.TabIndex = 6;
            this._btnCancel.Text = "Anuluj";
            this._btnCancel.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            this._btnCancel.UseVisualStyleBackColor = true;
            // 
            // _btnAccept
            // 
            this._btnAccept.BackColor = System.Drawing.Color.Transparent;
            this._btnAccept.Image = CALLENOR.IntegrationLibrary.Properties.Resources.check;
            this._btnAccept.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this._btnAccept.Location = new System.Drawing.Point(231, 6);
            this._btnAccept.Name = "_btnAccept";
            this._btnAccept.Size = new System.Drawing.Size(85, 33);
            this._btnAccept.TabIndex = 5;
            this._btnAccept.Text = "Akceptuj";
            this._btnAccept.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            this._btnAccept.UseVisualStyleBackColor = false;
            this._btnAccept.Click += new System.EventHandler(this._btnAccept_Click);
            // 
            // _error
            // 
            this._error.ContainerControl = this;
            this._error.Icon = CALLENOR.IntegrationLibrary.Properties.Resources.database_error;
            // 
            // dataBaseConnecter
            // 
            this.dataBaseConnecter.Dock = System.Windows.Forms.DockStyle.Fill;
            this.dataBaseConnecter.Location = new System.Drawing.Point(0, 0);
            this.dataBaseConnecter.Name = "dataBaseConnecter";
            this.dataBaseConnecter.Size = new System.Drawing.Size(423, 132);
            this.dataBaseConnecter.TabIndex = 1;
            // 
            // DialogDBDefinition
            // 
            this.AcceptButton = this._btnAccept;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.CancelButton = this._btnCancel;
            this.ClientSize = new System.Drawing.Size(423, 179);
            this.Controls.Add(this.dataBaseConnecter);
            this.Controls.Add(this._panelBottom);
            this.DoubleBuffered = true;
            this.Font = new System.Drawing.Font("Segoe UI", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = CALLENOR.IntegrationLibrary.Properties.Resources.app;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "DialogDBDefinition";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Konfiguracja baz";
            this._panelBottom.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this._error)).EndInit();
            this.ResumeLayout(false);
        }
    }
}

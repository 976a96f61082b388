/*
 * Shows the configurator's main window: the database grid fills the lower area, and the top panel
 * holds the service options beside a read-only log grid. OnLoad wires them in a fixed order. It
 * sets the grid's SQL access type from the KeyServiceLogingType value of the registry Data key,
 * falling back to SQL authentication when that value is absent. It then gives the grid the service
 * panel's restore-settings worker, initialises the service panel with the grid and this form, and
 * only then loads the logs.
 */
using System;
using System.Windows.Forms;
using CALLENOR.IntegrationLibrary.Controls;
using CALLENOR.IntegrationLibrary.SQL;
using MineLix;

namespace MobileSchedulerConfigurator
{
    /// <summary>
    /// Main window: the connection grid, the service panel and the service log.
    /// </summary>
    public class MainForm : System.Windows.Forms.Form
    {
        private System.ComponentModel.IContainer components = null;
        private DatabasesGridControl _gridDatabases;
        private ServiceOptionsControl _serviceOptions;
        private DataGridView _gridLogs;
        private Panel _panelTop;
        private MenuStrip _menu;
        private ToolStripMenuItem _menuPswChange;
        private ToolStripMenuItem _menuRefreshLogs;

        public MainForm()
        {
            InitializeComponent();
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            using (var dataKey = RegConnection.OpenRegistry("Data", false, false))
            {
                _gridDatabases.ChangeSqlAccessType((AuthType)Convert.ToInt32(dataKey.GetValue("KeyServiceLogingType", (int)AuthType.SQL)));
            }
            _gridDatabases.Init(_serviceOptions.RunRestoreSettingsWorker);
            _serviceOptions.Init(_gridDatabases, this);
            RefreshLogs();
        }

        private void RefreshLogs()
        {
            // Each refresh binds the default view of a newly fetched log table, so the grid's rows
            // are replaced, not added to.
            _gridLogs.DataSource = _serviceOptions.GetServiceLogs().DefaultView;
        }

        private void _menuPswChange_Click(object sender, EventArgs e)
        {
            using (DlgPswChange dialog = new DlgPswChange())
            {
                dialog.ShowDialog(this);
            }
        }

        private void _menuRefreshLogs_Click(object sender, EventArgs e)
        {
            RefreshLogs();
        }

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
            this._menu = new System.Windows.Forms.MenuStrip();
            this._menuPswChange = new System.Windows.Forms.ToolStripMenuItem();
            this._menuRefreshLogs = new System.Windows.Forms.ToolStripMenuItem();
            this._gridDatabases = new CALLENOR.IntegrationLibrary.Controls.DatabasesGridControl();
            this._serviceOptions = new CALLENOR.IntegrationLibrary.Controls.ServiceOptionsControl();
            this._gridLogs = new System.Windows.Forms.DataGridView();
            this._panelTop = new System.Windows.Forms.Panel();
            ((System.ComponentModel.ISupportInitialize)(this._gridLogs)).BeginInit();
            this._panelTop.SuspendLayout();
            this.SuspendLayout();
            // 
            // _menu
            // 
            this._menu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] { this._menuPswChange, this._menuRefreshLogs });
            this._menu.Name = "_menu";
            // 
            // _menuPswChange
            // 
            this._menuPswChange.Name = "_menuPswChange";
            this._menuPswChange.Text = "Zmiana hasła";
            this._menuPswChange.Click += new System.EventHandler(this._menuPswChange_Click);
            // 
            // _menuRefreshLogs
            // 
            this._menuRefreshLogs.Name = "_menuRefreshLogs";
            this._menuRefreshLogs.Text = "Odśwież logi";
            this._menuRefreshLogs.Click += new System.EventHandler(this._menuRefreshLogs_Click);
            // 
            // _gridDatabases
            // 
            this._gridDatabases.Dock = System.Windows.Forms.DockStyle.Fill;
            this._gridDatabases.Name = "_gridDatabases";
            // 
            // _serviceOptions
            // 
            this._serviceOptions.Dock = System.Windows.Forms.DockStyle.Fill;
            this._serviceOptions.Name = "_serviceOptions";
            // 
            // _gridLogs
            // 
            this._gridLogs.AllowUserToAddRows = false;
            this._gridLogs.AllowUserToDeleteRows = false;
            this._gridLogs.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.Fill;
            this._gridLogs.Dock = System.Windows.Forms.DockStyle.Right;
            this._gridLogs.Width = 380;
            this._gridLogs.Name = "_gridLogs";
            this._gridLogs.ReadOnly = true;
            this._gridLogs.RowHeadersVisible = false;
            // 
            // _panelTop
            // 
            this._panelTop.Controls.Add(this._serviceOptions);
            this._panelTop.Controls.Add(this._gridLogs);
            this._panelTop.Dock = System.Windows.Forms.DockStyle.Top;
            this._panelTop.Height = 337;
            this._panelTop.Name = "_panelTop";
            // 
            // MainForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1080, 800);
            this.Controls.Add(this._gridDatabases);
            this.Controls.Add(this._panelTop);
            this.Controls.Add(this._menu);
            this.Font = new System.Drawing.Font("Segoe UI", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
            this.Icon = global::CALLENOR.IntegrationLibrary.Properties.Resources.app;
            this.MainMenuStrip = this._menu;
            this.Name = "MainForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Konfigurator integracji";
            ((System.ComponentModel.ISupportInitialize)(this._gridLogs)).EndInit();
            this._panelTop.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}

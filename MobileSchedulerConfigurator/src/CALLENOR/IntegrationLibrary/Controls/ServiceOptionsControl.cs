/*
 * Shows the state of the "MobileScheduler" Windows service and lets the user start, stop or
 * restart it and change its logon account. Init must run first: it wires the databases grid to
 * this control's change flag and service callbacks, creates the ServiceManager and fills the
 * labels. SetUI then works out which buttons are enabled from the installed, running and stopped
 * state and two private flags. Service calls run on a worker thread through
 * RunServiceOperationAsync, and each button handler catches errors, shows a message and refreshes
 * the UI afterwards. Start and stop can first run an IntegrationManager restore or save, whose
 * completion callback then starts or stops the service.
 */
using MobileSchedulerConfigurator;
using System;
using System.Data;
using System.Windows.Forms;
using System.ComponentModel;
using CALLENOR.IntegrationLibrary.Properties;
using CALLENOR.IntegrationLibrary.SQL;
using System.Threading.Tasks;
using MineLix;
using System.Drawing;
using Microsoft.Win32;

namespace CALLENOR.IntegrationLibrary.Controls
{
    public partial class ServiceOptionsControl : UserControl
    {
        private bool _wasChange;
        /// <summary>
        /// The setter also shows or hides the warning picture and label that ask for a service
        /// restart, so setting this flag is what makes that warning appear or disappear.
        /// </summary>
        internal bool WasChange { get => _wasChange; set  {
             _wasChange = value;

            //UI
            _pbWarining.Visible = value;
            _labelWarning.Visible = value;

            } }
        /// <summary>
        /// Created in Init; SetUI, the log getters and every button handler dereference it, so Init
        /// must run before any of them.
        /// </summary>
        private ServiceManager _serviceManager = null;
        /// <summary>
        /// True while a service operation runs on a worker thread; SetUI disables all four buttons
        /// while it is set.
        /// </summary>
        private Boolean _serviceOperationInProgress = false;
        /// <summary>
        /// Set when the logon account was changed but the matching login type could not be written
        /// to the registry; it blocks Start and Restart in SetUI until a later logon change
        /// completes that write.
        /// </summary>
        private Boolean _serviceLogonSettingsIncomplete = false;
        private DatabasesGridControl _databasesGridControl = null;

        public Form MainForm { get; set; } = null;

        /// <summary>
        /// Handed to the grid control in Init, so edits made in the grid raise or clear the restart
        /// warning here.
        /// </summary>
        private void SetWasChangeFlag(bool isChange)
        {
            WasChange = isChange;
        }

        public ServiceOptionsControl()
        {
            InitializeComponent();
            LoadToolTips();

            // Must follow InitializeComponent, because the WasChange setter touches the warning
            // controls.
            WasChange = false;
        }

        void LoadToolTips()
        {
            var toolTipController = new ToolTip();
            toolTipController.SetToolTip(_btnStartService, "Uruchamia usługę integracyjną do pracy w tle.");
            toolTipController.SetToolTip(_btnStopService, "Pozwala zatrzymać usługę integracyjną lub przygotować do aktualizacji.");
            toolTipController.SetToolTip(_btnRestartService, "Zatrzymuje i następnie uruchamia ponownie usługę integracyjną.");
            toolTipController.SetToolTip(_btnLogingTypeService, "Pozwala na zmianę sposobu logowania zatrzymanej usługi integracyjnej.");
        }

        public void Init(DatabasesGridControl databasesGridControl, Form mainForm = null)
        {
            _databasesGridControl = databasesGridControl;
            // The grid also receives IsServiceRunning, StopServiceAsync and StartServiceAsync, so
            // it can query and drive the service through this control.
            _databasesGridControl.SetWasChangeHandler(SetWasChangeFlag);
            _databasesGridControl.SetRepairServiceHandlers(IsServiceRunning, StopServiceAsync, StartServiceAsync);
            MainForm = mainForm;

            _serviceManager = new ServiceManager("MobileScheduler", "MobileScheduler", "Application");

            // Labels are only filled for an installed service; otherwise the designer texts stay.
            // A null start name shows as an empty label.
            if (_serviceManager.Installed)
            {
                _lblServiceName.Text = _serviceManager.ServiceControler.DisplayName;
                _lblServiceInstalled.Text = "Tak";
                _lblLogingAsInfo.Text = _serviceManager.GetServiceStartName("MobileScheduler") ?? String.Empty;
            }
            SetUI();
        }

        /// <summary>
        /// Example: installed, running, no operation in progress and logon settings complete
        /// enables Stop and Restart and disables Start and Logon. A pending state that is neither
        /// running nor stopped disables all buttons and shows "Zmiana stanu". A service that is not
        /// installed disables all buttons and leaves the status label unchanged.
        /// </summary>
        public void SetUI()
        {
            var isInstalled = _serviceManager.Installed;
            var isServiceRunning = isInstalled && _serviceManager.IsRunning();
            var isServiceStopped = isInstalled && _serviceManager.IsStopped();

            
            _btnStartService.Enabled = !_serviceOperationInProgress && !_serviceLogonSettingsIncomplete && isServiceStopped;
            _btnStopService.Enabled = !_serviceOperationInProgress && isServiceRunning;
            _btnRestartService.Enabled = !_serviceOperationInProgress && !_serviceLogonSettingsIncomplete && isServiceRunning;
            _btnLogingTypeService.Enabled = !_serviceOperationInProgress && isServiceStopped;

            if (isInstalled)
            {
                _lblServiceStatus.Text = isServiceRunning ? "Uruchomiona" : isServiceStopped ? "Zatrzymana" : "Zmiana stanu";
            }

            // The grid adjusts its own controls from the installed flag.
            _databasesGridControl.SetUI(isInstalled);
        }

        public bool IsSettingsChanged()
        {
            return WasChange;
        }

        public DataTable GetServiceLogs()
        {
            return _serviceManager.GetServiceLogs();
        }

        public DataTable GetServiceLogs(DateTime? from)
        {
            return _serviceManager.GetServiceLogs(from);
        }

        public DataTable GetServiceLogs(DateTime? from, int maxRows)
        {
            return _serviceManager.GetServiceLogs(from, maxRows);
        }

        /// <summary>
        /// Calls IsRunning directly, without checking Installed first.
        /// </summary>
        public Boolean IsServiceRunning()
        {
            return _serviceManager.IsRunning();
        }

        /// <summary>
        /// The consistency check runs inside the worker before the start, so a mismatch throws
        /// before the service is touched. Exceptions come back through the await to the caller, so
        /// the label and WasChange only change on success; clearing WasChange removes the restart
        /// warning.
        /// </summary>
        async Task StartServiceAsync()
        {
            SetInfoLabel("Trwa uruchamianie usługi...");

            await RunServiceOperationAsync(() =>
            {
                EnsureServiceLogonSettingsConsistent();
                _serviceManager.StartService();
            });
            SetInfoLabel("Usługa uruchomiona...");
            WasChange = false;
        }

        /// <summary>
        /// A false result from StopService is reported as "not stopped" rather than thrown;
        /// exceptions still go to the caller.
        /// </summary>
        async Task<Boolean> StopServiceAsync()
        {
            SetInfoLabel("Trwa zatrzymywanie usługi...");

            var result = await RunServiceOperationAsync(() =>
            {
                return _serviceManager.StopService();
            });

            if (result == false)
            {
                SetInfoLabel("Usługa niezatrzymana. Przyczyną niezatrzymania może być obecny proces integracji");
            }
            else
            {
                SetInfoLabel("Usługa zatrzymana poprawnie...");
            }

            return result;
        }

        /// <summary>
        /// Same pattern as StartServiceAsync: logon check first, then restart, and the warning is
        /// cleared only if no exception was thrown.
        /// </summary>
        async Task RestartServiceAsync()
        {
            SetInfoLabel("Trwa restartowanie usługi...");
            await RunServiceOperationAsync(() =>
            {
                EnsureServiceLogonSettingsConsistent();
                _serviceManager.RestartService();
            });
            SetInfoLabel("Usługa zrestartowana poprawnie...");
            WasChange = false;
        }

        /// <summary>
        /// Adapts an Action to the generic overload by returning a dummy true that is discarded.
        /// </summary>
        async Task RunServiceOperationAsync(Action operation)
        {
            await RunServiceOperationAsync(() =>
            {
                operation();
                return true;
            });
        }

        /// <summary>
        /// The flag is set and SetUI called before the work starts, so the buttons are disabled
        /// while it runs. The await resumes on the UI thread, and exceptions from the operation are
        /// rethrown there. The finally block only clears the flag; callers call SetUI afterwards to
        /// re-enable the buttons.
        /// </summary>
        async Task<T> RunServiceOperationAsync<T>(Func<T> operation)
        {
            _serviceOperationInProgress = true;

            try
            {
                SetUI();
                return await Task.Run(operation);
            }
            finally
            {
                _serviceOperationInProgress = false;
            }
        }

        /// <summary>
        /// Runs on the worker thread. It rejects an empty account name or the literal "Brak nazwy".
        /// "LocalSystem" (any case) maps to AuthType.SQL and any other account to Domain. A missing
        /// registry value counts as SQL. Example: account "DOMAIN\svc" with the stored value SQL
        /// gives 0 vs Domain, so it throws and the service is not started.
        /// </summary>
        private void EnsureServiceLogonSettingsConsistent()
        {
            var accountName = _serviceManager.GetServiceStartName("MobileScheduler");

            if (String.IsNullOrEmpty(accountName) || accountName == "Brak nazwy")
            {
                throw new InvalidOperationException("Nie można odczytać konta logowania usługi.");
            }

            using (var dataKey = RegConnection.OpenRegistry("Data", false, false))
            {
                var configuredLoginType = Convert.ToInt32(dataKey.GetValue("KeyServiceLogingType", (int)AuthType.SQL));
                var loginTypeFromAccount = String.Equals(accountName, "LocalSystem", StringComparison.OrdinalIgnoreCase)
                    ? (int)AuthType.SQL
                    : (int)AuthType.Domain;

                if (configuredLoginType != loginTypeFromAccount)
                {
                    throw new InvalidOperationException("Konto logowania usługi i sposób logowania do bazy danych są niespójne. Popraw ustawienia logowania przed uruchomieniem usługi.");
                }
            }
        }
        /// <summary>
        /// A true result tells the start handler to stop there. On Yes the restore worker starts
        /// the service itself when it completes, and Cancel also returns true. No, or any other
        /// result, returns false so the caller starts the service directly.
        /// </summary>
        private bool AskForRestoreConfigSettings()
        {
            var message = "Czy chcesz przywrócić konfigurację integracji?";
            var win = new MessageWindow();
            win.SetIcon(MessageBoxIcon.Question);
            win.AddMessage(message);
            win.AddButton("Nie, tylko uruchom usługę", DialogResult.No);
            win.AddButton("Tak, zalecane", DialogResult.Yes);
            win.FocusButton(DialogResult.Yes);
            var dialogResult = win.Show("UWAGA Uruchamianie usługi", this);

            switch (dialogResult)
            {
                case DialogResult.Yes:
                    RunRestoreSettingsWorker();
                    return true;
                case DialogResult.Cancel:
                    return true;
                case DialogResult.No:
                    return false;
            }
            return false;
        }

        /// <summary>
        /// Runs the Restore operation over the grid's database collection; on completion
        /// RefreshAndStartService reloads the grid and, unless told only to refresh, starts the
        /// service.
        /// </summary>
        public void RunRestoreSettingsWorker()
        {
            var worker = new IntegrationManager(_databasesGridControl.DataBasesCollection);
            worker.Owner = MainForm;
            worker.SetAfterCompleteEvent(RefreshAndStartService);
            worker.execute(IntegrationManager.Operation.Restore);
        }
        /// <summary>
        /// Yes runs the save worker, which stops the service when it completes. Cancel leaves the
        /// service running. Both return true so the stop handler returns. No returns false, and the
        /// caller stops the service immediately.
        /// </summary>
        private bool AskForSaveConfigSettings()
        {
            var message = "Zatrzymaj i przygotuj do aktualizacji - zatrzymanie usługi, wykonanie Wyślij/Pobierz oraz rozłączenie baz danych.\r\nUstawienia zostaną odtworzone podczas ponownego uruchomienia usługi.\r\nWybierz tę opcję, jeśli chcesz przeprowadzić instalację lub aktualizację programów Ralsavel Mag i Ralsavel Mobile.";
            message += "\r\n\r\nTylko zatrzymaj - zatrzymanie usługi z innych powodów niż instalacja nowej wersji programów.";
            message += "\r\n\r\nWybierz ANULUJ, jeżeli usługa ma pozostać nadal uruchomiona.";

            var win = new MessageWindow();
            win.SetIcon(MessageBoxIcon.Question);
            win.AddMessage(message);
            win.AddButton("Anuluj", DialogResult.Cancel);
            win.AddButton("Tylko zatrzymaj", DialogResult.No);
            win.AddButton("Zatrzymaj i przygotuj do aktualizacji", DialogResult.Yes);
            var dialogResult = win.Show("UWAGA Zatrzymywanie usługi", this);

            switch (dialogResult)
            {
                case DialogResult.Yes:
                    RunSaveSettingsWorker();
                    return true;
                case DialogResult.No:
                    return false;
                case DialogResult.Cancel:
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Runs the Destroy operation; its completion callback RefreshAndStopService reloads the
        /// grid and then stops the service.
        /// </summary>
        private void RunSaveSettingsWorker()
        {
            var worker = new IntegrationManager(_databasesGridControl.DataBasesCollection);
            worker.Owner = MainForm;
            worker.SetAfterCompleteEvent(RefreshAndStopService);
            worker.execute(IntegrationManager.Operation.Destroy);
        }
        /// <summary>
        /// Completion callback of the save worker. When onlyRefresh is true it only reloads the
        /// grid; only InvalidOperationException from the stop is caught and reported here.
        /// </summary>
        async void RefreshAndStopService(Boolean onlyRefresh)
        {
            RefreshDBInformation();
            if (onlyRefresh)
            {
                return;
            }

            try
            {
                await StopServiceAsync();
            }
            catch (InvalidOperationException)
            {
                SetInfoLabel("Błąd podczas zatrzymywania usługi!");
                MessageWindow.Show("Błąd", "Błąd podczas zatrzymywania usługi.\r\n\r\nSprawdź szczegóły w logach usługi.", MessageBoxIcon.Error);
            }
            SetUI();
        }

        /// <summary>
        /// Completion callback of the restore worker; it catches any exception from the start,
        /// including a failed logon consistency check, and shows its message.
        /// </summary>
        async void RefreshAndStartService(Boolean onlyRefresh)
        {
            RefreshDBInformation();
            if (onlyRefresh)
            {
                return;
            }

            try
            {
                await StartServiceAsync();
            }
            catch (Exception e)
            {
                SetInfoLabel("Błąd podczas uruchamiania usługi!");
                MessageWindow.Show("Błąd", $"Błąd podczas uruchamiania usługi.\r\n\r\nSprawdź szczegóły w logach usługi.\r\n{e.Message}", MessageBoxButtons.OK, MessageBoxIcon.Error, this.FindForm());
            }
            SetUI();
        }

        /// <summary>
        /// Reloads the grid's database list and recomputes the buttons.
        /// </summary>
        private void RefreshDBInformation()
        {
            _databasesGridControl.Init(null);
            SetUI();
        }

        /// <summary>
        /// The restore prompt is shown only when the grid reports a temporary settings file. An
        /// empty grid blocks the start with a warning. A return inside the try skips the final
        /// SetUI.
        /// </summary>
        private async void _btnStartService_Click(object sender, EventArgs e)
        {
            try
            {
                if (_databasesGridControl.TempSettingsFileExists() && AskForRestoreConfigSettings())
                {
                    return;
                }

                // Starting with no integration processes defined is refused here, before any
                // service call.
                if (_databasesGridControl.IsEmpty())
                {
                    const string message = "Uwaga!" + "\r\n\r\n" + "Nie zdefiniowano żadnych procesów integracyjnych." + "\r\n" +
                             "Operacja uruchamiania usługi została anulowana.";

                    var win = new MessageWindow();
                    win.SetIcon(MessageBoxIcon.Warning);
                    win.AddMessage(message);
                    win.AddButton("OK", DialogResult.OK);
                    win.Show("Ostrzeżenie", this);

                    return;

                }
                await StartServiceAsync();
            }
            catch (Exception ex)
            {
                SetInfoLabel("Błąd podczas uruchamiania usługi!");
                MessageWindow.Show("Błąd", $"Błąd podczas uruchamiania usługi.\r\n\r\nSprawdź szczegóły w logach usługi.\r\n{ex.Message}", MessageBoxButtons.OK, MessageBoxIcon.Error, this.FindForm());
            }
            SetUI();
        }

        /// <summary>
        /// With data in the grid the user gets the three-way stop-and-prepare choice; without data,
        /// a plain yes/no confirmation. Only InvalidOperationException is caught here.
        /// </summary>
        private async void _btnStopService_Click(object sender, EventArgs e)
        {
            try
            {
               
                if (_databasesGridControl.HasData())
                {
                    if (AskForSaveConfigSettings())
                    {
                        return;
                    }
                }
                else
                {
                    var result = MessageWindow.Show("Zatrzymywanie usługi", "Czy chcesz zatrzymać usługę?\r\n\r\nUwaga!\r\nZatrzymanie usługi uniemożliwi wykonywanie procesów integracyjnych.",  MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                    if (result == DialogResult.No)
                    {
                        return;
                    }
                }
                await StopServiceAsync();
            }
            catch (InvalidOperationException)
            {
                SetInfoLabel("Błąd podczas zatrzymywania usługi!");
                MessageWindow.Show("Błąd", "Błąd podczas zatrzymywania usługi.\r\n\r\nSprawdź szczegóły w logach usługi.", MessageBoxIcon.Error);
            }
            SetUI();
        }

        /// <summary>
        /// Restart asks no questions; any exception, including a failed logon consistency check, is
        /// shown with its message.
        /// </summary>
        private async void _btnRestartService_Click(object sender, EventArgs e)
        {
            try
            {
                await RestartServiceAsync();
            }
            catch (Exception exc)
            {
                SetInfoLabel("Błąd podczas restartowania usługi!");
                MessageWindow.Show("Błąd", $"Błąd podczas restartowania usługi.\r\n\r\n{exc.Message}", MessageBoxIcon.Error);
            }
            SetUI();
        }

        /// <summary>
        /// Returns true only for a stopped service. Otherwise it warns the user, or reports a
        /// failure to read the state, and returns false.
        /// </summary>
        private bool CanChangeServiceAccount()
        {
            try
            {
                if (_serviceManager.IsStopped())
                {
                    return true;
                }

                MessageWindow.Show("Zmiana logowania", "Zatrzymaj usługę przed zmianą konta logowania.\r\nNowe konto będzie używane przy następnym uruchomieniu usługi.", MessageBoxIcon.Warning);
            }
            catch (Exception exc)
            {
                MessageWindow.Show("Błąd", $"Nie udało się sprawdzić stanu usługi.\r\n\r\nSzczegóły: {exc.Message}", MessageBoxIcon.Error);
            }

            return false;
        }

        /// <summary>
        /// Steps: confirm the service is stopped, get the login type and credentials, open the
        /// registry for writing, check the state again, change the account on a worker thread, then
        /// store the login type. Any failure before the account change leaves the service
        /// untouched.
        /// </summary>
        private async void _btnLogingTypeService_Click(object sender, EventArgs e)
        {
            if (!CanChangeServiceAccount())
            {
                return;
            }

            // Wybór rodzaju logowania
            AuthType logingType;
            String username;
            String password;
            using (var logingTypeForm = new DlgLogingTypeService())
            {
                if (logingTypeForm.ShowDialog(this) != DialogResult.OK)
                {
                    return;
                }

                logingType = logingTypeForm.LogingType;
                // SQL login maps to "LocalSystem" with an empty password, any other type to the
                // trimmed user name. This is the mapping EnsureServiceLogonSettingsConsistent
                // checks later.
                username = logingType == AuthType.SQL ? "LocalSystem" : logingTypeForm.UserName.Trim();
                password = logingType == AuthType.SQL ? string.Empty : logingTypeForm.UserPassword;
            }

            RegistryKey settingsKey;
            try
            {
                // Opened for writing before the account change, so if the registry cannot be
                // written the service account is never changed.
                settingsKey = RegConnection.OpenRegistry("Data", true, true);
                if (settingsKey == null)
                {
                    throw new InvalidOperationException("Nie można otworzyć ustawień integracji.");
                }
            }
            catch (Exception exc)
            {
                MessageWindow.Show("Błąd", $"Nie udało się otworzyć ustawień integracji do zapisu.\r\nKonto usługi nie zostało zmienione.\r\n\r\nSzczegóły: {exc.Message}", MessageBoxIcon.Error);
                return;
            }

            using (settingsKey)
            {
                try
                {
                    // Checked again because the service may have started while the dialog was
                    // open.
                    if (!CanChangeServiceAccount())
                    {
                        return;
                    }

                    int changeResult;
                    try
                    {
                        changeResult = await RunServiceOperationAsync(() =>
                        {
                            // Final check on the worker thread right before the change; throwing
                            // here ends up in the catch below.
                            if (!_serviceManager.IsStopped())
                            {
                                throw new InvalidOperationException("Usługa musi być zatrzymana przed zmianą konta logowania.");
                            }

                            return _serviceManager.ChangeServiceAccountInformation(
                                "MobileScheduler",
                                username,
                                password
                            );
                        });
                    }
                    catch (Exception exc)
                    {
                        MessageWindow.Show("Błąd", $"Nie udało się zmienić konta logowania usługi.\r\nSprawdź stan usługi, nazwę konta, hasło oraz uprawnienia do zmiany konfiguracji usługi.\r\n\r\nSzczegóły: {exc.Message}", MessageBoxIcon.Error);
                        return;
                    }

                    // Zero means success; any other value is shown to the user as the error code.
                    if (changeResult != 0)
                    {
                        MessageWindow.Show("Błąd", $"System Windows nie zmienił konta logowania usługi.\r\nSprawdź nazwę konta, hasło i uprawnienie do logowania jako usługa.\r\nKod błędu: {changeResult}", MessageBoxIcon.Error);
                        return;
                    }

                    // Set before the registry write, so if SetValue throws, Start and Restart stay
                    // disabled; it is cleared only after the write succeeds.
                    _serviceLogonSettingsIncomplete = true;
                    _lblLogingAsInfo.Text = username;

                    try
                    {
                        // Stores the login type as a DWORD; EnsureServiceLogonSettingsConsistent
                        // compares this value with the service account before every start and
                        // restart.
                        settingsKey.SetValue("KeyServiceLogingType", (int)logingType, RegistryValueKind.DWord);
                        _serviceLogonSettingsIncomplete = false;
                    }
                    catch (Exception exc)
                    {
                        MessageWindow.Show("Błąd", $"Konto logowania usługi zostało zmienione, ale nie udało się zapisać sposobu logowania do bazy danych.\r\nUruchomienie usługi w tym konfiguratorze jest zablokowane. Popraw ustawienia logowania przed uruchomieniem usługi.\r\n\r\nSzczegóły: {exc.Message}", MessageBoxIcon.Error);
                    }
                }
                finally
                {
                    // Runs on every exit from the block, early returns included, so the buttons
                    // always reflect the new state; it is wrapped because SetUI queries the
                    // service.
                    try
                    {
                        SetUI();
                    }
                    catch (Exception exc)
                    {
                        MessageWindow.Show("Błąd", $"Nie udało się odświeżyć stanu usługi.\r\n\r\nSzczegóły: {exc.Message}", MessageBoxIcon.Error);
                    }
                }
            }
        }

        /// <summary>
        /// Refresh repaints the label at once, so the message is visible before the work that
        /// follows.
        /// </summary>
        private void SetInfoLabel(string message)
        {
            _lblServiceInfo.Text = message;
            _lblServiceInfo.Refresh();
        }

        /// <summary>
        /// Besides the designer components, disposes the ServiceManager created in Init.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
                if (_serviceManager != null)
                {
                    _serviceManager.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private IContainer components = null;

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this._gbServiceInfo = new System.Windows.Forms.GroupBox();
            this._lblLogingAsInfo = new System.Windows.Forms.Label();
            this._lblLogingAs = new System.Windows.Forms.Label();
            this._lblServiceStatus = new System.Windows.Forms.Label();
            this._lblStatus = new System.Windows.Forms.Label();
            this._lblServiceInstalled = new System.Windows.Forms.Label();
            this._lblServiceName = new System.Windows.Forms.Label();
            this._lblInstalled = new System.Windows.Forms.Label();
            this._lblName = new System.Windows.Forms.Label();
            this.panel2 = new System.Windows.Forms.Panel();
            this._labelWarning = new System.Windows.Forms.Label();
            this._panelInfo = new System.Windows.Forms.Panel();
            this._lblServiceInfo = new System.Windows.Forms.Label();
            this._pbWarining = new System.Windows.Forms.PictureBox();
            this._btnLogingTypeService = new System.Windows.Forms.Button();
            this._btnRestartService = new System.Windows.Forms.Button();
            this._btnStopService = new System.Windows.Forms.Button();
            this._btnStartService = new System.Windows.Forms.Button();
            this._gbServiceInfo.SuspendLayout();
            this.panel2.SuspendLayout();
            this._panelInfo.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this._pbWarining)).BeginInit();
            this.SuspendLayout();
            // 
            // _gbServiceInfo
            // 
            this._gbServiceInfo.AutoSize = true;
            this._gbServiceInfo.BackColor = System.Drawing.Color.WhiteSmoke;
            this._gbServiceInfo.Controls.Add(this._btnLogingTypeService);
            this._gbServiceInfo.Controls.Add(this._lblLogingAsInfo);
            this._gbServiceInfo.Controls.Add(this._lblLogingAs);
            this._gbServiceInfo.Controls.Add(this._btnRestartService);
            this._gbServiceInfo.Controls.Add(this._lblServiceStatus);
            this._gbServiceInfo.Controls.Add(this._btnStopService);
            this._gbServiceInfo.Controls.Add(this._btnStartService);
            this._gbServiceInfo.Controls.Add(this._lblStatus);
            this._gbServiceInfo.Controls.Add(this._lblServiceInstalled);
            this._gbServiceInfo.Controls.Add(this._lblServiceName);
            this._gbServiceInfo.Controls.Add(this._lblInstalled);
            this._gbServiceInfo.Controls.Add(this._lblName);
            this._gbServiceInfo.Dock = System.Windows.Forms.DockStyle.Top;
            this._gbServiceInfo.Font = new System.Drawing.Font("Segoe UI", 9.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
            this._gbServiceInfo.Location = new System.Drawing.Point(0, 0);
            this._gbServiceInfo.Name = "_gbServiceInfo";
            this._gbServiceInfo.Size = new System.Drawing.Size(545, 159);
            this._gbServiceInfo.TabIndex = 1;
            this._gbServiceInfo.TabStop = false;
            this._gbServiceInfo.Text = "Informacje";
            // 
            // _lblLogingAsInfo
            // 
            this._lblLogingAsInfo.AutoSize = true;
            this._lblLogingAsInfo.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this._lblLogingAsInfo.Location = new System.Drawing.Point(125, 113);
            this._lblLogingAsInfo.Name = "_lblLogingAsInfo";
            this._lblLogingAsInfo.Size = new System.Drawing.Size(82, 13);
            this._lblLogingAsInfo.TabIndex = 9;
            this._lblLogingAsInfo.Text = "System lokalny";
            // 
            // _lblLogingAs
            // 
            this._lblLogingAs.AutoSize = true;
            this._lblLogingAs.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this._lblLogingAs.Location = new System.Drawing.Point(18, 113);
            this._lblLogingAs.Name = "_lblLogingAs";
            this._lblLogingAs.Size = new System.Drawing.Size(67, 13);
            this._lblLogingAs.TabIndex = 8;
            this._lblLogingAs.Text = "Logowanie:";
            // 
            // _lblServiceStatus
            // 
            this._lblServiceStatus.AutoSize = true;
            this._lblServiceStatus.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this._lblServiceStatus.Location = new System.Drawing.Point(125, 83);
            this._lblServiceStatus.Name = "_lblServiceStatus";
            this._lblServiceStatus.Size = new System.Drawing.Size(46, 13);
            this._lblServiceStatus.TabIndex = 7;
            this._lblServiceStatus.Text = "Inactive";
            // 
            // _lblStatus
            // 
            this._lblStatus.AutoSize = true;
            this._lblStatus.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this._lblStatus.Location = new System.Drawing.Point(18, 83);
            this._lblStatus.Name = "_lblStatus";
            this._lblStatus.Size = new System.Drawing.Size(42, 13);
            this._lblStatus.TabIndex = 6;
            this._lblStatus.Text = "Status:";
            // 
            // _lblServiceInstalled
            // 
            this._lblServiceInstalled.AutoSize = true;
            this._lblServiceInstalled.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this._lblServiceInstalled.Location = new System.Drawing.Point(125, 54);
            this._lblServiceInstalled.Name = "_lblServiceInstalled";
            this._lblServiceInstalled.Size = new System.Drawing.Size(22, 13);
            this._lblServiceInstalled.TabIndex = 5;
            this._lblServiceInstalled.Text = "No";
            // 
            // _lblServiceName
            // 
            this._lblServiceName.AutoSize = true;
            this._lblServiceName.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this._lblServiceName.Location = new System.Drawing.Point(125, 25);
            this._lblServiceName.Name = "_lblServiceName";
            this._lblServiceName.Size = new System.Drawing.Size(58, 13);
            this._lblServiceName.TabIndex = 3;
            this._lblServiceName.Text = "Unknown";
            // 
            // _lblInstalled
            // 
            this._lblInstalled.AutoSize = true;
            this._lblInstalled.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this._lblInstalled.Location = new System.Drawing.Point(18, 54);
            this._lblInstalled.Name = "_lblInstalled";
            this._lblInstalled.Size = new System.Drawing.Size(85, 13);
            this._lblInstalled.TabIndex = 2;
            this._lblInstalled.Text = "Zainstalowana:";
            // 
            // _lblName
            // 
            this._lblName.AutoSize = true;
            this._lblName.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this._lblName.Location = new System.Drawing.Point(18, 25);
            this._lblName.Name = "_lblName";
            this._lblName.Size = new System.Drawing.Size(79, 13);
            this._lblName.TabIndex = 0;
            this._lblName.Text = "Nazwa usługi:";
            // 
            // panel2
            // 
            this.panel2.BackColor = System.Drawing.Color.WhiteSmoke;
            this.panel2.Controls.Add(this._labelWarning);
            this.panel2.Controls.Add(this._pbWarining);
            this.panel2.Controls.Add(this._panelInfo);
            this.panel2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel2.Enabled = false;
            this.panel2.Location = new System.Drawing.Point(0, 159);
            this.panel2.Name = "panel2";
            this.panel2.Size = new System.Drawing.Size(545, 178);
            this.panel2.TabIndex = 3;
            // 
            // _labelWarning
            // 
            this._labelWarning.BackColor = System.Drawing.Color.WhiteSmoke;
            this._labelWarning.Font = new System.Drawing.Font("Segoe UI", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
            this._labelWarning.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this._labelWarning.Location = new System.Drawing.Point(146, 17);
            this._labelWarning.Name = "_labelWarning";
            this._labelWarning.Size = new System.Drawing.Size(370, 98);
            this._labelWarning.TabIndex = 2;
            this._labelWarning.Text = "Uwaga!! \r\nZmienione zostały ustawienia mające wpływ na proces integracyjny.\r\nAby dok" +
    "onane zmiany zostały zastosowane należy zrestartować usługę.";
            // 
            // _panelInfo
            // 
            this._panelInfo.BackColor = System.Drawing.Color.WhiteSmoke;
            this._panelInfo.Controls.Add(this._lblServiceInfo);
            this._panelInfo.Dock = System.Windows.Forms.DockStyle.Bottom;
            this._panelInfo.Location = new System.Drawing.Point(0, 170);
            this._panelInfo.Name = "_panelInfo";
            this._panelInfo.Size = new System.Drawing.Size(545, 8);
            this._panelInfo.TabIndex = 0;
            // 
            // _lblServiceInfo
            // 
            this._lblServiceInfo.AutoSize = true;
            this._lblServiceInfo.ForeColor = System.Drawing.Color.Navy;
            this._lblServiceInfo.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this._lblServiceInfo.Location = new System.Drawing.Point(3, 9);
            this._lblServiceInfo.Name = "_lblServiceInfo";
            this._lblServiceInfo.Size = new System.Drawing.Size(0, 13);
            this._lblServiceInfo.TabIndex = 0;
            // 
            // _pbWarining
            // 
            this._pbWarining.BackgroundImage = global::CALLENOR.IntegrationLibrary.Properties.Resources.warning_big;
            this._pbWarining.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Zoom;
            this._pbWarining.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this._pbWarining.Location = new System.Drawing.Point(7, 6);
            this._pbWarining.Name = "_pbWarining";
            this._pbWarining.Size = new System.Drawing.Size(124, 109);
            this._pbWarining.TabIndex = 1;
            this._pbWarining.TabStop = false;
            // 
            // _btnLogingTypeService
            // 
            this._btnLogingTypeService.Image = global::CALLENOR.IntegrationLibrary.Properties.Resources.add;
            this._btnLogingTypeService.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this._btnLogingTypeService.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this._btnLogingTypeService.Location = new System.Drawing.Point(577, 127);
            this._btnLogingTypeService.Name = "_btnLogingTypeService";
            this._btnLogingTypeService.Size = new System.Drawing.Size(99, 33);
            this._btnLogingTypeService.TabIndex = 10;
            this._btnLogingTypeService.Text = "Logowanie";
            this._btnLogingTypeService.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            this._btnLogingTypeService.UseVisualStyleBackColor = true;
            this._btnLogingTypeService.Click += new System.EventHandler(this._btnLogingTypeService_Click);
            // 
            // _btnRestartService
            // 
            this._btnRestartService.Image = global::CALLENOR.IntegrationLibrary.Properties.Resources.refresh;
            this._btnRestartService.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this._btnRestartService.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this._btnRestartService.Location = new System.Drawing.Point(577, 88);
            this._btnRestartService.Name = "_btnRestartService";
            this._btnRestartService.Size = new System.Drawing.Size(99, 33);
            this._btnRestartService.TabIndex = 2;
            this._btnRestartService.Text = "Zrestartuj";
            this._btnRestartService.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            this._btnRestartService.UseVisualStyleBackColor = true;
            this._btnRestartService.Click += new System.EventHandler(this._btnRestartService_Click);
            // 
            // _btnStopService
            // 
            this._btnStopService.Image = global::CALLENOR.IntegrationLibrary.Properties.Resources.delete;
            this._btnStopService.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this._btnStopService.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this._btnStopService.Location = new System.Drawing.Point(577, 49);
            this._btnStopService.Name = "_btnStopService";
            this._btnStopService.Size = new System.Drawing.Size(99, 33);
            this._btnStopService.TabIndex = 1;
            this._btnStopService.Text = "Zatrzymaj";
            this._btnStopService.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            this._btnStopService.UseVisualStyleBackColor = true;
            this._btnStopService.Click += new System.EventHandler(this._btnStopService_Click);
            // 
            // _btnStartService
            // 
            this._btnStartService.Image = global::CALLENOR.IntegrationLibrary.Properties.Resources.check;
            this._btnStartService.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this._btnStartService.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this._btnStartService.Location = new System.Drawing.Point(577, 10);
            this._btnStartService.Name = "_btnStartService";
            this._btnStartService.Size = new System.Drawing.Size(99, 33);
            this._btnStartService.TabIndex = 0;
            this._btnStartService.Text = "Uruchom";
            this._btnStartService.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            this._btnStartService.UseVisualStyleBackColor = true;
            this._btnStartService.Click += new System.EventHandler(this._btnStartService_Click);
            // 
            // ServiceOptionsControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.panel2);
            this.Controls.Add(this._gbServiceInfo);
            this.Font = new System.Drawing.Font("Segoe UI", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
            this.Name = "ServiceOptionsControl";
            this.Size = new System.Drawing.Size(545, 337);
            this._gbServiceInfo.ResumeLayout(false);
            this._gbServiceInfo.PerformLayout();
            this.panel2.ResumeLayout(false);
            this._panelInfo.ResumeLayout(false);
            this._panelInfo.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this._pbWarining)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion

        private GroupBox _gbServiceInfo;
        private Button _btnLogingTypeService;
        private Label _lblLogingAsInfo;
        private Label _lblLogingAs;
        private Button _btnRestartService;
        private Label _lblServiceStatus;
        private Button _btnStopService;
        private Button _btnStartService;
        private Label _lblStatus;
        private Label _lblServiceInstalled;
        private Label _lblServiceName;
        private Label _lblInstalled;
        private Label _lblName;
        private Panel panel2;
        /// <summary>
        /// The warning label and the picture below are the pair the WasChange setter shows and
        /// hides.
        /// </summary>
        private Label _labelWarning;
        private PictureBox _pbWarining;
        private Panel _panelInfo;
        private Label _lblServiceInfo;

    }
}

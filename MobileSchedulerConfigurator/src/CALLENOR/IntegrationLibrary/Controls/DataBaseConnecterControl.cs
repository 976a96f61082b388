using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Management;
using System.Reflection;
using System.Security.Principal;
using System.ServiceProcess;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using CALLENOR.IntegrationLibrary.SQL;
using Microsoft.Win32;
using Microsoft.SqlServer.Management.Smo;

namespace CALLENOR.IntegrationLibrary.Controls
{
    /// <summary>
    /// Klasa, na podstawie której zbudowano kontrolkę odpowiedzialną za wybór serwera SQL.
    /// Nalezy wywołać metodę <see cref="DataBaseConnecterControl.Init"/> w celu zainicjalizowania kompontentu.
    /// </summary>
    public partial class DataBaseConnecterControl : UserControl
    {
        #region Private_fields
        private string lastServerName = string.Empty;
        private string requestedMobileBase = string.Empty;
        private bool listServersLoaded = false;
        private MobileSchedulerConfigurator.DatabaseManager localDBManager;
        private string databaseListLoadErrorMessage = string.Empty;
        private bool databaseListLoading = false;
        private string loadingServerName = string.Empty;

        /// <summary>
        /// Metoda uwierzytelnienia
        /// </summary>
        private AuthType authType = AuthType.SQL;
        #endregion

        #region Public_properties

        /// <summary>
        /// Nazwa serwera.
        /// </summary>
        public string ServerName
        {
            get
            {
                return this._cmbServer.Text.Trim();
            }
            set
            {
                this._cmbServer.Text = value;

                // Jeżeli serwer ma być ustawiony, powinien być niezmiennry
                this._cmbServer.DropDownStyle = ComboBoxStyle.Simple;
                this._cmbServer.Enabled = false;
                this._btnDownloadList.Visible = false;
                this._cmbServer.Size = this._cmbDBCentral.Size;
            }
        }

        /// <summary>
        /// Nazwa bazy centralnej.
        /// </summary>
        public string CentralBase
        {
            get
            {
                return this._cmbDBCentral.Text.Trim();
            }
        }

        /// <summary>
        /// Nazwa bazy mobilnej.
        /// </summary>
        public string MobileBase
        {
            get
            {
                return _cmbDBMobile.Text.Trim();
            }
            set
            {
                requestedMobileBase = value;
                // This call is not awaited. The selection on the next line only takes effect if
                // the list is already bound, for example when the server has not changed.
                // Otherwise the load applies requestedMobileBase itself once the list arrives.
                LoadListOfDatabasesAsync();
                SelectComboBoxValue(_cmbDBMobile, requestedMobileBase);
            }
        }

        /// <summary>
        /// Zwraca true jeśli checkbox zaznaczony - Szyfrowanie połączenia.
        /// </summary>
        public bool Encrypt
        {
            get
            {
                return this._checkBoxConnectionEncryption.Checked;
            }
        }

        /// <summary>
        /// Zwraca true jeśli checkbox zaznaczony - Ufaj certyfikatowi serwera.
        /// </summary>
        public bool TrustCert
        {
            get
            {
                return this._checkBoxTrustCert.Checked;
            }
        }

        /// <summary>
        /// True, gdy lista baz danych jest aktualnie odczytywana z serwera SQL.
        /// </summary>
        public bool IsDatabaseListLoading
        {
            get
            {
                return databaseListLoading;
            }
        }

        /// <summary>
        /// Komunikat błędu odczytu listy baz danych.
        /// </summary>
        public string DatabaseListLoadErrorMessage
        {
            get
            {
                return databaseListLoadErrorMessage;
            }
        }
        #endregion

        // Tworzy nową instancję DataBaseConnecter.
        public DataBaseConnecterControl()
        {
            this.InitializeComponent();
            this._checkBoxConnectionEncryption.CheckedChanged += _checkBoxConnectionEncryption_CheckedChanged;
            this._checkBoxTrustCert.CheckedChanged += _checkBoxTrustCert_CheckedChanged;
            this.UpdateTrustCertAvailability();
            this.SetDbPrgCodeName();
        }

        /// <summary>
        /// Inicjalizuje kontrolkę
        /// </summary>
        public void Init(AuthType authType)
        {
            lastServerName = string.Empty;
            this.authType = authType;
            localDBManager = new MobileSchedulerConfigurator.DatabaseManager(authType);
            _error.SetIconAlignment(_cmbServer, ErrorIconAlignment.MiddleLeft);
            _error.SetIconAlignment(_cmbDBCentral, ErrorIconAlignment.MiddleLeft);
            _error.SetIconAlignment(_cmbDBMobile, ErrorIconAlignment.MiddleLeft);
        }

        /// <summary>
        /// Ties the message to the parent form when there is one, so the dialog opens in front of
        /// it. Without a form, or with a disposed one, the dialog has no owner.
        /// </summary>
        private DialogResult ShowOwnedMessage(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon)
        {
            Form owner = FindForm();
            if (owner != null && !owner.IsDisposed)
            {
                owner.BringToFront();
                owner.Activate();
                return MobileSchedulerConfigurator.MessageWindow.Show(caption, text, buttons, icon, owner);
            }

            return MobileSchedulerConfigurator.MessageWindow.Show(caption, text, buttons, icon);
        }

        private DialogResult ShowOwnedMessage(string text, string caption)
        {
            return ShowOwnedMessage(text, caption, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
        }

        /// <summary>
        /// Set the name of all RALSAVEL databases. Used in control lAbel texts.
        /// </summary>
        private void SetDbPrgCodeName()
        {
            label2.Text = "Baza RALSAVEL " + MobileSchedulerConfigurator.DataBases.GetMasterDbPrgCodeName();
            label3.Text = "Baza RALSAVEL " + MobileSchedulerConfigurator.DataBases.GetMobileDbPrgCodeName();

            //
            // Hack dla konfiguracji baz ralsavel Best/RALSAVEL Mobile ST
            //
            try
            {
                // Applies only when the entry assembly name contains "mobileconfiguration".
                // GetEntryAssembly can be null when the host is unmanaged; the catch below then
                // shows the error instead of failing the constructor.
                if (Assembly.GetEntryAssembly().FullName.ToLower().IndexOf("mobileconfiguration") > -1)
                {
                    if (label3.Text.IndexOf("Mobile ST") > -1)
                    {
                        label2.Text = "Baza RALSAVEL Best";
                    }

                    // Zmiana mobile ST/best konfigurowana tylko z listy
                    _cmbDBMobile.Enabled = false;
                }
            }
            catch (Exception e)
            {
                ShowOwnedMessage("Błąd odczytu nazwy exe\n" + e.Message, "SetDbPrgCodeName");
            }
        }

        private void _checkBoxConnectionEncryption_CheckedChanged(object sender, EventArgs e)
        {
            this.UpdateTrustCertAvailability();
        }

        /// <summary>
        /// Trusting the certificate only makes sense with an encrypted connection, so ticking it
        /// also turns encryption on.
        /// </summary>
        private void _checkBoxTrustCert_CheckedChanged(object sender, EventArgs e)
        {
            if (this._checkBoxTrustCert.Checked && !this._checkBoxConnectionEncryption.Checked)
                this._checkBoxConnectionEncryption.Checked = true;
        }

        /// <summary>
        /// This keeps the two boxes consistent: turning encryption off also clears and disables
        /// trust. Together with the handler above, trust can never be checked while encryption is
        /// off.
        /// </summary>
        private void UpdateTrustCertAvailability()
        {
            this._checkBoxTrustCert.Enabled = this._checkBoxConnectionEncryption.Checked;
            if (!this._checkBoxConnectionEncryption.Checked)
                this._checkBoxTrustCert.Checked = false;
        }

        /// <summary>
        /// Sprawdza czy podany serwer jest włączony.
        /// Jeżeli nie - próbuje go uruchomić.
        /// </summary>
        /// <param name="serverName">Nazwa serwera</param>
        private async Task WakeUpServerAsync(string serverName)
        {
            bool isServerOn;
            try
            {
                isServerOn = await Task.Run(() => MobileSchedulerConfigurator.SqlServerList.IsServerOn(serverName));
            }
            catch (Exception e)
            {
                ShowOwnedMessage(string.Format("Nie można sprawdzić czy podany serwer jest uruchomiony.\nSprawdź poprawność działania usługi SQL Server.\nWystąpił błąd: {0}", e.Message),
                    "Wystąpił błąd", MessageBoxButtons.OK, MessageBoxIcon.Error);
                // The exception is rethrown after the message so the caller stops loading
                // databases. The caller then shows its own error, so the user sees two dialogs.
                throw;
            }

            // Jeżeli serwer jest włączony, nie będziemy go przywracać funkcją TurnOnServer
            if (isServerOn)
                return;

            // Uruchomienie serwera
            // Jeżeli nie ma zezwolenia przejdź dalej
            DialogResult result = ShowOwnedMessage("Serwer SQL jest wyłączony. Czy chcesz podjąć próbę jego uruchomienia?", "Serwer SQL", MessageBoxButtons.YesNo, MessageBoxIcon.Question);
            // Declining is not an error. The method returns normally, and the database query that
            // follows then fails on its own.
            if (result != DialogResult.Yes)

                // Nacisnięto nie, a więc przechodzimy dalej. Nie można pobrać listy baz danych.
                return;

            try
            {
                // Długie czynności przeniesione do osoblnego wątku
                await Task.Run(() =>
                {
                    MobileSchedulerConfigurator.SqlServerList.TurnOnServer(serverName);
                    // Waits a fixed 5000 ms after the start request, giving the service time to
                    // accept connections before the user permissions are set and the databases are
                    // queried.
                    Thread.Sleep(5000);
                });

                // Serwer uruchomiony
                ShowOwnedMessage("Serwer SQL został uruchomiony.", "Serwer SQL");

                // Ustawienie uprawnień erplite.user
                try
                {
                    // Długie czynności przeniesione do osoblnego wątku
                    await Task.Run(() =>
                    {
                        // A failure here is only reported. The server is already running, so the
                        // database list is still attempted.
                        MobileSchedulerConfigurator.DataBases.SetUserErpliteuser(serverName);
                    });
                }
                catch (Exception ex)
                {
                    ShowOwnedMessage(string.Format("Nie mogę się zalogować.\nSprawdź poprawność ustawień w serwerze SQL Server.\nWystąpił błąd: {0}", ex.Message) + "\n\n" + ex.InnerException?.ToString(),
                        "Wystąpił błąd", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
            catch (Exception e)
            {
                ShowOwnedMessage(string.Format("Próba uruchomienia podanego serwera nie powiodła się.\nSprawdź poprawność działania usługi SQL Server.\nWystąpił błąd: {0}", e.Message),
                    "Wystąpił błąd", MessageBoxButtons.OK, MessageBoxIcon.Error);
                throw;
            }
        }

        /// <summary>
        /// Ładuje listę serwerów w przypadku gdy eksperymentalna lista nie jest
        /// załadowana. 
        /// </summary>
        /// <param name="forceRead">Flaga wymuszająca ponowne wczytanie eksperymentalnej listy serwerów</param>
        private void LoadListOfServers(bool forceRead)
        {
            // This is a non-short-circuit OR; both operands are plain bool values, so the result
            // matches ||. Once loaded, the list is read again only when forced, as by the refresh
            // button.
            if (!this.listServersLoaded | forceRead)
            {
                // sortowanie listy serwerów
                this.Cursor = Cursors.WaitCursor;
                try
                {
                    List<string> instances = LocalSqlInstances.GetLocalSqlInstances();

                    DataTable dataTable = new DataTable();
                    dataTable.Columns.Add("FullName", typeof(string));
                    foreach (var item in instances)
                    {
                        dataTable.Rows.Add(item);
                    }
                    // Sorting the DefaultView changes the order the bound ComboBox shows, but not
                    // the order of the table rows.
                    dataTable.DefaultView.Sort = "FullName";

                    this._cmbServer.DataSource = dataTable;
                    this._cmbServer.DisplayMember = "FullName";
                    this._cmbServer.ValueMember = "FullName";

                    // Nie ustawiamy domyślnej pozycji. dzięki temu możemy wykryć
                    // "zapomnienie" wyboru serwera
                    this._cmbServer.SelectedValue = -1; // Żaden
                    this._cmbServer.Text = "";

                    this.listServersLoaded = true;
                }
                catch (Exception ex)
                {
                    ShowOwnedMessage("Błąd podczas pobierania lokalnych instancji SQL: " + ex.Message, "Błąd", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                finally
                {
                    this.Cursor = Cursors.Default;
                }
            }

            return;
        }

        // Pobiera z serwera bazy danych, sortuje wynik i wyświetla.
        private async Task LoadListOfDatabasesAsync()
        {
            string serverName = this.ServerName;

            // Jeżeli serwer nie został zmieniony
            if (serverName.Equals(lastServerName))
            {
                SelectComboBoxValue(_cmbDBMobile, requestedMobileBase);
                return;
            }

            // A load already running for this server binds the lists and the requested base itself.
            if (databaseListLoading && serverName.Equals(loadingServerName))
                return;

            databaseListLoading = true;
            loadingServerName = serverName;
            databaseListLoadErrorMessage = string.Empty;
            this.Cursor = Cursors.WaitCursor;
            try
            {
                // The old lists are cleared before awaiting, so entries from a previous server are
                // never left on screen under a new server name.
                this._cmbDBCentral.DataSource = null;
                this._cmbDBMobile.DataSource = null;
                this.Refresh();

                // An empty server name leaves both lists empty, and lastServerName keeps its old
                // value. The finally block still clears the loading flag and the cursor.
                if (string.IsNullOrEmpty(serverName))
                    return;

                // This throws only when the on/off check itself fails or the start attempt fails.
                // In that case the general catch below records an error message. If the user
                // declines to start the server, execution goes on and the database query reports
                // the failure.
                await WakeUpServerAsync(serverName);

                DataTable centralDataBases = await Task.Run(() =>
                    localDBManager.GetDatabaseListOrThrow(
                        serverName,
                        MobileSchedulerConfigurator.DatabaseManager.DataBaseType.Central
                    )
                );

                // połączenie z centralą mogła być przerwana po upływie czasu oczekiwania
                // wtedy lista bazy testDB będzie wyświetlona do listy testDB2 i testDB3
                // więc opcja dalej nie jest dostępna
                if (!serverName.Equals(this.ServerName))
                    return;

                // sortowanie bazy centralnej
                centralDataBases.DefaultView.Sort = "DBName";

                // Przypisania źródła danych do ComboBox
                this._cmbDBCentral.DisplayMember = "DBDisplayName";
                this._cmbDBCentral.ValueMember = "DBName";
                this._cmbDBCentral.DataSource = centralDataBases;
                // An invalid value leaves nothing selected, so validation can tell that no choice
                // was made.
                this._cmbDBCentral.SelectedValue = -1; // Żaden

                // Jeżeli baza danych jest tylko jedna, wybieramy ją od razu
                if (centralDataBases.Rows.Count == 1)
                    this._cmbDBCentral.SelectedIndex = 0;


                DataTable mobileDataBases = await Task.Run(() =>
                    localDBManager.GetDatabaseListOrThrow(
                        serverName,
                        MobileSchedulerConfigurator.DatabaseManager.DataBaseType.Mobile
                    )
                );

                // połączenie z centralą mogła być przerwana po upływie czasu oczekiwania
                // wtedy lista bazy testDB będzie wyświetlona do listy testDB2 i testDB3
                // więc opcja dalej nie jest dostępna
                if (!serverName.Equals(this.ServerName))
                    return;

                mobileDataBases.DefaultView.Sort = "DBName";
                this._cmbDBMobile.DisplayMember = "DBDisplayName";
                this._cmbDBMobile.ValueMember = "DBName";
                this._cmbDBMobile.DataSource = mobileDataBases;
                this._cmbDBMobile.SelectedValue = -1; // Żaden
                // Jeżeli baza danych jest tylko jedna, wybieramy ją od razu
                if (mobileDataBases.Rows.Count == 1)
                    this._cmbDBMobile.SelectedIndex = 0;

                // The requested name is applied after the list is bound and after the single-row
                // auto-pick, so it overrides that pick. It is skipped when the name is empty or
                // whitespace.
                SelectComboBoxValue(_cmbDBMobile, requestedMobileBase);

                // When each list has exactly one entry, both are forced to that entry. This also
                // overrides requestedMobileBase, which may be absent from the list.
                if (this._cmbDBCentral.Items.Count == 1 && this._cmbDBMobile.Items.Count == 1)
                {
                    this._cmbDBCentral.SelectedIndex = 0;
                    this._cmbDBMobile.SelectedIndex = 0;
                }

                //zakutalizowanie listy
                lastServerName = serverName;
            }
            catch (Exception ex) when (
                this.authType == AuthType.SQL &&
                MobileSchedulerConfigurator.DatabaseManager.IsSqlAccessPreparationRequired(ex))
            {
                databaseListLoadErrorMessage =
                    "Ta instalacja wymaga jeszcze przygotowania dostępu do baz. Uruchom Konsolę zarządzającą Ralsavel Mobile i zaloguj się do właściwej bazy. Następnie wróć do konfiguratora i ponów próbę.\r\n\r\nJeśli problem się powtórzy, skontaktuj się z serwisem.";
                ShowOwnedMessage(databaseListLoadErrorMessage, "Wymagane logowanie w Konsoli", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            catch (ArgumentNullException)
            {
                databaseListLoadErrorMessage = "Brak zainstalowanych wszystkich składników aplikacji. Proszę o ponowną instalację aplikacji.";
                ShowOwnedMessage("Uwaga! Błąd krytyczny\r\n\r\n" + databaseListLoadErrorMessage,
                    "Błąd krytyczny", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            catch (Exception e)
            {
                databaseListLoadErrorMessage = string.Format("Nie można pobrać listy baz danych z podanego serwera.\nWystąpił błąd: {0}", e.Message);
                ShowOwnedMessage(databaseListLoadErrorMessage + "\n\n" + e.InnerException?.ToString(),
                    "Wystąpił błąd", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                // Runs on every path, including the early returns, so IsDatabaseListLoading never
                // stays true after the last load ends. An older load for another server, still
                // running when the server was changed, leaves the flag to the newer one.
                if (serverName.Equals(loadingServerName))
                {
                    databaseListLoading = false;
                    this.Cursor = Cursors.Default;
                }
            }
        }

        private void SelectComboBoxValue(ComboBox comboBox, string value)
        {
            if (string.IsNullOrWhiteSpace(value) || comboBox.DataSource == null)
                return;

            comboBox.SelectedValue = value;
        }

        /// <summary>
        /// Zdarzenie załadujące listę serwerów gdy ComboBox staje się aktywny
        /// </summary>
        private void _cmbServer_DropDown(object sender, EventArgs e)
        {
            LoadListOfServers(false);
        }

        /// <summary>
        /// Zdarzenie pobierające listę baz danych gdy została wprowadzona
        /// nowa nazwa serwera
        /// </summary>
        private async void _cmbServer_Leave(object sender, EventArgs e)
        {
            await LoadListOfDatabasesAsync();
        }

        #region Operacje na obu listach BD

        private async void _cmbDBCentral_Enter(object sender, EventArgs e)
        {
            await LoadListOfDatabasesAsync();
        }

        private async void _cmbDBMobile_Enter(object sender, EventArgs e)
        {
            await LoadListOfDatabasesAsync();
        }
        #endregion
        /// <summary>
        /// Zdarzenie kliknięcia na button odświeżający listę eksperymentalnych lokalnych SQLi
        /// </summary>
        private void _btnDownloadList_Click(object sender, EventArgs e)
        {
            this.LoadListOfServers(true);
        }

        /// <summary>
        /// Czy wprowadzone dane są poprawne
        /// </summary>
        public bool DataIsValid()
        {
            bool isValid = true;
            if (string.IsNullOrEmpty(this.ServerName))
            {
                isValid = false;
                this._error.SetError(this._cmbServer, "Proszę podać nazwę serwera, na którym będzie odbywała się integracja.");
            }
            else
                this._error.SetError(this._cmbServer, string.Empty);

            if (string.IsNullOrEmpty(this.CentralBase))
            {
                isValid = false;
                this._error.SetError(this._cmbDBCentral, "Proszę podać nazwę bazy centralnej.");
            }
            else
                this._error.SetError(this._cmbDBCentral, string.Empty);

            if (string.IsNullOrEmpty(this.MobileBase))
            {
                isValid = false;
                this._error.SetError(this._cmbDBMobile, "Proszę podać nazwę bazy RALSAVEL Mobile.");
            }
            else
                this._error.SetError(this._cmbDBMobile, string.Empty);

            // The comparison ignores case, so "Db" and "DB" count as the same database. The empty
            // check keeps two empty fields from also raising this message.
            if (this.MobileBase.ToUpper().Equals(this.CentralBase.ToUpper()) && !string.IsNullOrEmpty(this.MobileBase))
            {
                isValid = false;
                this._error.SetError(this._cmbDBMobile, "Proszę podać dwie różne bazy. Baza centralna nie może być jednocześnie bazą mobilną.");
            }
            else if (!string.IsNullOrEmpty(this._cmbDBMobile.Text.Trim()))
                this._error.SetError(this._cmbDBMobile, string.Empty);

            return isValid;
        }

        /// <summary>
        /// W przypadku niepoprawnych danych na zewnętrzny komponent zwracany jest komunikat walidacji.
        /// </summary>
        public string GetValidationMessage()
        {
            // This is checked first, because partly bound lists would otherwise produce misleading
            // "missing field" messages.
            if (IsDatabaseListLoading)
            {
                return "Trwa pobieranie listy baz danych z serwera SQL. Poczekaj na zakończenie odczytu i spróbuj ponownie.";
            }

            // The load error is shown instead of the field messages only while one of the
            // databases is still empty, since the failed load is the likely cause.
            if (!string.IsNullOrEmpty(DatabaseListLoadErrorMessage) &&
                (string.IsNullOrEmpty(CentralBase) || string.IsNullOrEmpty(MobileBase)))
            {
                return DatabaseListLoadErrorMessage;
            }

            System.Text.StringBuilder message = new System.Text.StringBuilder();

            if (string.IsNullOrEmpty(this.ServerName))
                message.AppendLine("Proszę podać nazwę serwera, na którym będzie odbywała się integracja.");

            if (string.IsNullOrEmpty(this.CentralBase))
                message.AppendLine("Proszę podać nazwę bazy centralnej.");

            if (string.IsNullOrEmpty(this.MobileBase))
                message.AppendLine("Proszę podać nazwę bazy RALSAVEL Mobile.");

            if (!string.IsNullOrEmpty(this.MobileBase) && this.MobileBase.ToUpper().Equals(this.CentralBase.ToUpper()))
                message.AppendLine("Proszę podać dwie różne bazy. Baza centralna nie może być jednocześnie bazą mobilną.");

            // Trim removes the final line break left by AppendLine. No problems gives an empty
            // string.
            return message.ToString().Trim();
        }

        public static class LocalSqlInstances
        {
            public static List<string> GetLocalSqlInstances()
            {
                List<string> instances = new List<string>();

                string registryPath = @"SOFTWARE\Microsoft\Microsoft SQL Server\Instance Names\SQL";

                // On a 64-bit OS the 64-bit registry view is read explicitly, so that 64-bit
                // instances are also found from a 32-bit process.
                RegistryView view = Environment.Is64BitOperatingSystem
                    ? RegistryView.Registry64
                    : RegistryView.Default;

                using (RegistryKey baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, view))
                using (RegistryKey key = baseKey.OpenSubKey(registryPath))
                {
                    // A missing key means no SQL Server instances are registered, and the method
                    // returns an empty list rather than throwing.
                    if (key != null)
                    {
                        foreach (string instanceName in key.GetValueNames())
                        {
                            // The default instance is registered as MSSQLSERVER and is reached by
                            // the bare machine name. Named instances use MACHINE\NAME, e.g.
                            // "PC01\SQLEXPRESS".
                            if (instanceName == "MSSQLSERVER")
                            {
                                instances.Add(Environment.MachineName);
                            }
                            else
                            {
                                instances.Add(Environment.MachineName + @"\" + instanceName);
                            }
                        }
                    }
                }

                return instances;
            }
        }
    }
}

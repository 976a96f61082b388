/*
 * Controls one Windows service by name and reads its entries from an event log. The constructor
 * checks once whether the service exists, and only then registers the event source if needed and
 * opens the log. For a missing service the log stays null, and the log methods return false or
 * empty tables. Status checks refresh the ServiceController before reading Status, start and stop
 * wait for the target state with timeouts, and the WMI Win32_Service class reads or changes the
 * service account. Dispose closes and nulls the controller and the log, after which the status
 * methods report false.
 */
using System;
using System.Data;
using System.ServiceProcess;
using System.Threading;
using System.Diagnostics;
using System.Management;

namespace MobileSchedulerConfigurator
{
    class ServiceManager : IDisposable
    {
        private string _serviceName;
        private string _eventLogSourceName;
        private DataTable _dtLogs;
        private ServiceController _serviceControler;
        private EventLog _eventLog;        
        /// <summary>
        /// Set only by IsInstalled, which the constructor calls once; a later install or removal is
        /// not seen.
        /// </summary>
        private bool _isInstalled = false;

        public ServiceManager(string serviceName, string eventLogSourceName, string eventLogLogName)
        {
            _serviceName = serviceName;
            _eventLogSourceName = eventLogSourceName;
            // Creating a ServiceController does not check that the service exists; IsInstalled
            // does that next and must run before Installed is read.
            _serviceControler = new ServiceController(serviceName);

            IsInstalled();
            if (Installed == true)
            {
                if (EventLog.SourceExists(_eventLogSourceName) == false)
                {
                    EventLog.CreateEventSource(_eventLogSourceName, eventLogLogName);
                    System.Threading.Thread.Sleep(1000);
                }

                _eventLog = new EventLog();
                _eventLog.Log = eventLogLogName;
                _eventLog.Source = _eventLogSourceName;
                _eventLog.EntryWritten += _eventlog_EntryWritten;
                _eventLog.EnableRaisingEvents = true;

                _dtLogs = new DataTable();
                _dtLogs.Columns.Add("Type", typeof(string));
                _dtLogs.Columns.Add("Date", typeof(DateTime));
                _dtLogs.Columns.Add("Time", typeof(DateTime));
                _dtLogs.Columns.Add("Message", typeof(string));
                _dtLogs.AcceptChanges();
            }
        }

        private void _eventlog_EntryWritten(object sender, EntryWrittenEventArgs e)
        {
        }

        /// <summary>
        /// Zwraca prawdę, jeżeli usługa jest zainstalowana
        /// </summary>
        public bool Installed
        {
            get
            {
                return _isInstalled;
            }
        }
        public ServiceController ServiceControler
        {
            get { return _serviceControler; }
            set { _serviceControler = value; }
        }
        /// <summary>
        /// Zwraca prawdę, jeżeli logi dla źródła istenieją
        /// </summary>
        public bool LogsExists()
        {
            try
            {
                // Indexing entry 0 throws when the log has no entries or _eventLog is null, and
                // the catch turns either case into false. Entries covers the whole log, so entries
                // from any source count.
                var i = _eventLog.Entries[0];
                return true;
            }
            catch
            {
                return false;
            }
        }
        /// <summary>
        /// Metoda ustawia flagę Installed w zależności od tego
        /// czy usługa istanieje w Services managerze czy nie
        /// </summary>
        private void IsInstalled()
        {
            // Reading ServiceName forces the lookup, and an InvalidOperationException means no
            // such service exists.
            try
            {
                string n = _serviceControler.ServiceName;
            }
            catch (InvalidOperationException)
            {
                _isInstalled = false;
                return;
            }
            _isInstalled = true;
        }
        /// <summary>
        /// Zwraca prawdę, jeżeli usługa jest uruchomiona
        /// </summary>
        public bool IsRunning()
        {
            // Refresh is needed because ServiceController caches Status from its last query.
            if (!Installed || (_serviceControler == null))
            {
                return false;
            }
            _serviceControler.Refresh();
            return _serviceControler.Status == ServiceControllerStatus.Running;
        }
        /// <summary>
        /// Zwraca prawdę, jeżeli usługa jest zatrzymana
        /// </summary>
        public bool IsStopped()
        {
            // Returns false for a missing service, so IsStopped and IsRunning can both be false,
            // as they also are while a start or stop is pending.
            if (!Installed || (_serviceControler == null))
            {
                return false;
            }
            _serviceControler.Refresh();
            return _serviceControler.Status == ServiceControllerStatus.Stopped;
        }
        /// <summary>
        /// Metoda zwraca konto usługi (jeżeli istnieje)
        /// </summary>
        public string GetServiceStartName(string serviceName)
        {
            // Queries WMI for the service named by the argument, which need not be the one this
            // manager controls; StartName is the account the service runs under. A
            // ManagementException, such as for an unknown name, gives the placeholder text.
            try
            {
                ManagementPath pth = new ManagementPath(string.Format("Win32_Service.Name='{0}'", serviceName));
                using (ManagementObject mbo = new ManagementObject(pth))
                {
                    return mbo.GetPropertyValue("StartName") as string;
                }
            }
            catch (ManagementException)
            {
                return "Brak nazwy";
            }
        }
        /// <summary>
        /// Metoda zmienia konto usługi
        /// </summary>
        public int ChangeServiceAccountInformation(string serviceName, string username, string password)
        {

            //http://msdn.microsoft.com/en-us/library/aa393673(v=vs.85).aspx
            ManagementPath pth = new ManagementPath(string.Format("Win32_Service.Name='{0}'", serviceName));
            // Only StartName and StartPassword are set in the Change parameters. The WMI
            // ReturnValue is returned as it is, with 0 meaning success, and a missing result
            // throws InvalidOperationException.
            using (ManagementObject mos = new ManagementObject(pth))
            using (ManagementBaseObject methodParams = mos.GetMethodParameters("Change"))
            {
                methodParams["StartName"] = username;
                methodParams["StartPassword"] = password;

                // Invoke the method. 
                using (ManagementBaseObject resultBaseObject = mos.InvokeMethod("Change", methodParams, null))
                {
                    if (resultBaseObject == null || resultBaseObject.Properties["ReturnValue"] == null || resultBaseObject.Properties["ReturnValue"].Value == null)
                    {
                        throw new InvalidOperationException("System Windows nie zwrócił wyniku zmiany konta usługi.");
                    }
                    return Convert.ToInt32(resultBaseObject.Properties["ReturnValue"].Value);
                }
            }
        }
        /// <summary>
        /// Metoda restartuje usługę
        /// </summary>
        public void RestartService()
        {
            // The result of StopService is ignored. If the stop times out while the service still
            // runs, StartService finds it running and does nothing.
            StopService();
            StartService();
        }

        /// <summary>
        /// Metoda uruchamia usługę
        /// </summary>
        public void StartService()
        {
            // Does nothing for a missing or already running service. Any failure of Start or of
            // the 60-second wait, timeout included, is rethrown as InvalidOperationException with
            // the message and the inner exception's text.
            if (Installed)
            {
                if (!IsRunning())
                {
                    try
                    {
                        _serviceControler.Start();
                        _serviceControler.WaitForStatus(ServiceControllerStatus.Running,
                                                            new TimeSpan(0, 0, 60));
                    }
                    catch (Exception ex)
                    {
                        throw new InvalidOperationException("start service " + ex.Message + "\n\n" + ex.InnerException);
                    }
                }
            }
        }

        /// <summary>
        /// Metoda zatrzymuje usługę
        /// </summary>
        public bool StopService()
        {
            // Returns false only for a missing service, and true when it was not running or
            // stopped within 78 seconds. On a timeout it refreshes and reports whether the service
            // reached Stopped after all; other exceptions from Stop propagate.
            if (!Installed)
            {
                return false;
            }
            if (IsRunning())
            {
                _serviceControler.Stop();
                try
                {
                    _serviceControler.WaitForStatus(ServiceControllerStatus.Stopped,
                                                    new TimeSpan(0, 1, 18));
                }
                catch (System.ServiceProcess.TimeoutException)
                {
                    _serviceControler.Refresh();
                    return _serviceControler.Status == ServiceControllerStatus.Stopped;
                }
            }
            return true;
        }

        /// <summary>
        /// Metoda pobiera wszystkie logi usługi
        /// </summary>
        public DataTable GetServiceLogs()
        {
            return GetServiceLogs(null, 0);
        }
        /// <summary>
        ///  Metoda pobiera logi usługi zaczynając od daty
        /// </summary>
        public DataTable GetServiceLogs(DateTime? from)
        {
            return GetServiceLogs(from, 0);
        }
        /// <summary>
        /// Metoda pobiera logi usługi zaczynając od daty z określoną maksymalnie liczbą zwracanych wierszy
        /// </summary>
        public DataTable GetServiceLogs(DateTime? from, int maxRows)
        {
            // Walks Entries from the highest index down and stops at the first entry older than
            // from, which relies on the log being in time order. maxRows of 0 or less means no
            // limit, while maxRows 50 stops after 50 matching rows. Any error returns the rows
            // gathered so far.
            DataTable logs = CreateLogsTable();
            if (_eventLog == null) return logs;
            try
            {
                for (int i = _eventLog.Entries.Count - 1; i >= 0; i--)
                {
                    EventLogEntry logEntry = _eventLog.Entries[i];
                    if (from.HasValue)
                    {
                        if (logEntry.TimeGenerated < from.Value)
                        {
                            break;
                        }
                    }
                    // string.Compare is case-sensitive, so a source name that differs only in case
                    // is skipped.
                    if (string.Compare(logEntry.Source, _eventLogSourceName) == 0)
                    {
                        AddLogRow(logs, logEntry);
                        if (maxRows > 0 && logs.Rows.Count >= maxRows)
                        {
                            break;
                        }
                    }
                }
                // The sort applies to DefaultView only, so Rows stay in newest-first collection
                // order; _dtLogs is replaced only when the walk finishes.
                logs.DefaultView.Sort = "Date desc, Time desc";
                _dtLogs = logs;
                return logs;
            }
            catch
            {
                return logs;
            }
        }
        /// <summary>
        /// Metoda tworzy tabelę logów
        /// </summary>
        private DataTable CreateLogsTable()
        {
            // Uses the same four columns as the table the constructor builds for _dtLogs.
            DataTable logs = new DataTable();
            logs.Columns.Add("Type", typeof(string));
            logs.Columns.Add("Date", typeof(DateTime));
            logs.Columns.Add("Time", typeof(DateTime));
            logs.Columns.Add("Message", typeof(string));
            logs.AcceptChanges();
            return logs;
        }
        /// <summary>
        /// Metoda dodaje do tabeli logów, nowy wpis
        /// </summary>
        private void AddLogRow(DataTable logs, EventLogEntry logEntry)
        {
            // Date keeps only the day part and Time the full timestamp, matching the
            // Date-then-Time view sort.
            DataRow newRow = logs.NewRow();
            newRow["Type"] = logEntry.EntryType.ToString();
            newRow["Date"] = logEntry.TimeGenerated.Date;
            newRow["Time"] = logEntry.TimeGenerated;
            newRow["Message"] = logEntry.Message;
            logs.Rows.Add(newRow);
        }
        /// <summary>
        /// Metoda zwalnia zasoby
        /// </summary>
        public void Dispose()
        {
            // Nulling the fields makes a second Dispose do nothing and makes IsRunning and
            // IsStopped return false afterwards.
            if (_serviceControler != null)
            {
                _serviceControler.Close();
                _serviceControler.Dispose();
                _serviceControler = null;
            }
            if (_eventLog != null)
            {
                _eventLog.Close();
                _eventLog.Dispose();
                _eventLog = null;
            }
        }
    }
}

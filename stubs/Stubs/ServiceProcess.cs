// Stand-in for the Windows service control manager (System.ServiceProcess.ServiceController),
// which throws NotImplementedException under Mono. A service is the registry key
// HKLM\SYSTEM\CurrentControlSet\Services\<name> (DisplayName, ObjectName, Start, and the Status
// this stand-in keeps), so every process on the machine sees the same state. Starting or stopping
// a service writes its entry to the Application event log under the service's name, as a
// Windows service does. Mono's registry is not safe when two threads open and close the same
// key at once, so every use of a service's key holds RegistryLock.
using System;
using System.Diagnostics;
using Microsoft.Win32;

namespace System.ServiceProcess
{
    public enum ServiceControllerStatus
    {
        Stopped = 1,
        StartPending = 2,
        StopPending = 3,
        Running = 4,
        ContinuePending = 5,
        PausePending = 6,
        Paused = 7
    }

    public class TimeoutException : SystemException
    {
        public TimeoutException(string message) : base(message)
        {
        }
    }

    public class ServiceController : IDisposable
    {
        internal const string ServicesKey = @"SYSTEM\CurrentControlSet\Services\";
        internal static readonly object RegistryLock = new object();
        private const int DisabledStart = 4;
        private readonly string _name;
        private ServiceControllerStatus? _status;

        public ServiceController(string name) : this(name, ".")
        {
        }

        /// <summary>The stand-in knows only this machine, whatever machine is named.</summary>
        public ServiceController(string name, string machineName)
        {
            _name = name;
        }

        public string ServiceName
        {
            get { lock (RegistryLock) using (OpenKey(false)) { return _name; } }
        }

        public string DisplayName
        {
            get { lock (RegistryLock) using (RegistryKey key = OpenKey(false)) { return Convert.ToString(key.GetValue("DisplayName", _name)); } }
        }

        public ServiceControllerStatus Status
        {
            get
            {
                if (!_status.HasValue)
                {
                    lock (RegistryLock)
                    using (RegistryKey key = OpenKey(false))
                    {
                        _status = (ServiceControllerStatus)Convert.ToInt32(key.GetValue("Status", (int)ServiceControllerStatus.Stopped));
                    }
                }
                return _status.Value;
            }
        }

        public void Start()
        {
            lock (RegistryLock)
            using (RegistryKey key = OpenKey(true))
            {
                if (Convert.ToInt32(key.GetValue("Start", 3)) == DisabledStart)
                {
                    throw new InvalidOperationException("Cannot start service " + _name + " on computer '.'. The service is disabled.");
                }
                if (Convert.ToInt32(key.GetValue("Status", (int)ServiceControllerStatus.Stopped)) != (int)ServiceControllerStatus.Stopped)
                {
                    throw new InvalidOperationException("Cannot start service " + _name + " on computer '.'. An instance of the service is already running.");
                }
                SetStatus(key, ServiceControllerStatus.Running, "Service started successfully.");
            }
        }

        public void Stop()
        {
            lock (RegistryLock)
            using (RegistryKey key = OpenKey(true))
            {
                if (Convert.ToInt32(key.GetValue("Status", (int)ServiceControllerStatus.Stopped)) == (int)ServiceControllerStatus.Stopped)
                {
                    throw new InvalidOperationException("Cannot stop " + _name + " service on computer '.'. The service has not been started.");
                }
                SetStatus(key, ServiceControllerStatus.Stopped, "Service stopped successfully.");
            }
        }

        public void WaitForStatus(ServiceControllerStatus desiredStatus)
        {
            WaitForStatus(desiredStatus, TimeSpan.MaxValue);
        }

        /// <summary>The stand-in changes state at once, so there is nothing to wait for.</summary>
        public void WaitForStatus(ServiceControllerStatus desiredStatus, TimeSpan timeout)
        {
            Refresh();
            if (Status != desiredStatus)
            {
                throw new TimeoutException("Time out has expired and the operation has not been completed.");
            }
        }

        public void Refresh()
        {
            _status = null;
        }

        public void Close()
        {
        }

        public void Dispose()
        {
        }

        private void SetStatus(RegistryKey key, ServiceControllerStatus status, string message)
        {
            key.SetValue("Status", (int)status, RegistryValueKind.DWord);
            _status = status;
            if (!EventLog.SourceExists(_name))
            {
                EventLog.CreateEventSource(_name, "Application");
            }
            EventLog.WriteEntry(_name, message, EventLogEntryType.Information);
        }

        private RegistryKey OpenKey(bool writable)
        {
            RegistryKey key = Registry.LocalMachine.OpenSubKey(ServicesKey + _name, writable);
            if (key == null)
            {
                throw new InvalidOperationException("Service " + _name + " was not found on computer '.'.");
            }
            return key;
        }
    }
}

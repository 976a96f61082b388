// Stand-in for WMI (System.Management), which throws NotImplementedException under Mono: only
// Win32_Service's StartName and its Change method, over the service's registry key
// HKLM\SYSTEM\CurrentControlSet\Services\<name> (value ObjectName), under the same lock as
// the ServiceController stand-in.
using System;
using System.Collections.Generic;
using System.ServiceProcess;
using System.Text.RegularExpressions;
using Microsoft.Win32;

namespace System.Management
{
    public class ManagementException : SystemException
    {
        public ManagementException(string message) : base(message)
        {
        }
    }

    public class ManagementPath
    {
        public ManagementPath(string path)
        {
            Path = path;
        }

        public string Path { get; private set; }
    }

    public class PropertyData
    {
        public object Value { get; set; }
    }

    public class PropertyDataCollection
    {
        private readonly Dictionary<string, PropertyData> _values = new Dictionary<string, PropertyData>(StringComparer.OrdinalIgnoreCase);

        public PropertyData this[string propertyName]
        {
            get
            {
                PropertyData data;
                return _values.TryGetValue(propertyName, out data) ? data : null;
            }
        }

        internal void Set(string propertyName, object value)
        {
            _values[propertyName] = new PropertyData { Value = value };
        }
    }

    public class ManagementBaseObject : IDisposable
    {
        public PropertyDataCollection Properties { get; } = new PropertyDataCollection();

        public object this[string propertyName]
        {
            get { PropertyData data = Properties[propertyName]; return data == null ? null : data.Value; }
            set { Properties.Set(propertyName, value); }
        }

        public void Dispose()
        {
        }
    }

    public class ManagementObject : ManagementBaseObject
    {
        private readonly string _serviceName;

        public ManagementObject(ManagementPath path)
        {
            Match match = Regex.Match(path.Path, @"^Win32_Service\.Name='(.*)'$", RegexOptions.IgnoreCase);
            _serviceName = match.Success ? match.Groups[1].Value : null;
        }

        public object GetPropertyValue(string propertyName)
        {
            lock (ServiceController.RegistryLock)
            using (RegistryKey key = OpenService(false))
            {
                return string.Equals(propertyName, "StartName", StringComparison.OrdinalIgnoreCase) ? key.GetValue("ObjectName") : key.GetValue(propertyName);
            }
        }

        public ManagementBaseObject GetMethodParameters(string methodName)
        {
            lock (ServiceController.RegistryLock)
            {
                OpenService(false).Close();
            }
            return new ManagementBaseObject();
        }

        /// <summary>Change stores StartName as the service account; ReturnValue 0 is success.</summary>
        public ManagementBaseObject InvokeMethod(string methodName, ManagementBaseObject inParameters, object options)
        {
            if (!string.Equals(methodName, "Change", StringComparison.OrdinalIgnoreCase))
            {
                throw new ManagementException("Method not found");
            }
            ManagementBaseObject result = new ManagementBaseObject();
            lock (ServiceController.RegistryLock)
            using (RegistryKey key = OpenService(true))
            {
                string startName = inParameters["StartName"] as string;
                if (startName != null)
                {
                    key.SetValue("ObjectName", startName, RegistryValueKind.String);
                }
            }
            result["ReturnValue"] = 0u;
            return result;
        }

        private RegistryKey OpenService(bool writable)
        {
            RegistryKey key = _serviceName == null ? null : Registry.LocalMachine.OpenSubKey(ServiceController.ServicesKey + _serviceName, writable);
            if (key == null)
            {
                throw new ManagementException("Not found ");
            }
            return key;
        }
    }
}

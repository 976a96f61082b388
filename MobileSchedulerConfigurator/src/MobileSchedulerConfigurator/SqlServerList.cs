/*
 * Lists SQL Server instances found on the network through SMO, and starts, stops or checks a named
 * instance's Windows service through ServiceController. GetSqlServerInstances may start the local
 * SQLBrowser service for the search and stops it afterwards only if it started it itself. The
 * three static service methods all turn an instance name into a machine name and a service name
 * with GetServiceServerName before opening the service.
 */
using System;
using System.Data;
using System.ServiceProcess;

using Microsoft.SqlServer.Management.Smo;

namespace MobileSchedulerConfigurator
{
    class SqlServerList
    {

        public SqlServerList()
        {

        }
        public DataTable GetSqlServerInstances()
        {
            ServiceController sc = new ServiceController("SQLBrowser");

            // This flag is set only when this call starts the browser, so a browser that was
            // already running is left running afterwards.
            bool browserStarted = false;
            if (sc.Status == ServiceControllerStatus.Stopped)
            {
                browserStarted = true;
                //Start the service, only if it isn't disabled
                try
                {
                    sc.Start();
                    sc.WaitForStatus(ServiceControllerStatus.Running);
                }
                catch
                {
                    // If starting fails, the flag is cleared so no Stop is tried later, and the
                    // search still runs.
                    browserStarted = false;
                }
            }

            DataTable dataTable = SmoApplication.EnumAvailableSqlServers();
            if (browserStarted)
            {   //turn off the browser
                // Stop is only requested here; the method does not wait for the Stopped status.
                sc.Stop();
            }
            return dataTable;
        }
        private static void GetServiceServerName(string instanceServerName, ref string machineName, ref string serviceName)
        {
            // Splits at the first backslash: "HOST\sqlexpress" gives machine "HOST" and service
            // "MSSQL$SQLEXPRESS", while "Host" gives machine "Host" unchanged and service
            // "MSSQLSERVER".
            if (instanceServerName.IndexOf("\\") >= 0)
            {
                machineName = instanceServerName.Substring(0, instanceServerName.IndexOf("\\")).ToUpper();
                serviceName = "MSSQL$" + instanceServerName.Substring(instanceServerName.IndexOf("\\") + 1).ToUpper();
            }
            else
            {   //default instance is the machineName
                machineName = instanceServerName;
                serviceName = "MSSQLSERVER";
            }
        }

        public static void TurnOnServer(string instanceName)
        {
            string machineName = "", serviceName = "";
            GetServiceServerName(instanceName, ref machineName, ref serviceName);
            // Passing the machine name makes ServiceController open the service on that computer,
            // which may be remote.
            ServiceController sc = new ServiceController(serviceName, machineName);
            if (sc != null)
            {
                try
                {
                    // Only a service that is not Running is started, and any exception from the
                    // status query, Start or the wait reaches the caller.
                    if (sc.Status != ServiceControllerStatus.Running)
                    {
                        sc.Start();
                        // WaitForStatus has no timeout here, so the call blocks until the service
                        // reports Running.
                        sc.WaitForStatus(ServiceControllerStatus.Running);
                    }
                }
                catch
                {
                    throw;
                }
            }
        }
        public static void TurnOffServer(string instanceName)
        {
            string machineName = "", serviceName = "";
            GetServiceServerName(instanceName, ref machineName, ref serviceName);
            ServiceController sc = new ServiceController(serviceName, machineName);
            if (sc != null)
            {
                try
                {
                    // Only a Running service is stopped; a service in any other state is left as
                    // it is.
                    if (sc.Status == ServiceControllerStatus.Running)
                    {
                        sc.Stop();
                        sc.WaitForStatus(ServiceControllerStatus.Stopped);
                    }
                }
                catch
                {
                    throw;
                }
            }
        }

        public static bool IsServerOn(string instanceName)
        {
            //Check the status of the service
            bool result = true;
            // Because result starts as true, any exception here, such as for a service that does
            // not exist, makes the method return true.
            try
            {
                string machineName = "", serviceName = "";
                GetServiceServerName(instanceName, ref machineName, ref serviceName);
                ServiceController sc = new ServiceController(serviceName, machineName);
                if (sc != null)
                {
                    result = sc.Status == ServiceControllerStatus.Running;
                }
            }
            catch
            {
                //the service does not exist
            }
            return result;

        }
    }
}

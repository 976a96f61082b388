// Stand-in for the product's installer and its management console: leaves in the registry what
// installing the product and logging in through the console leave there.
// Usage: Installer.exe <central login> <central password> <mobile login> <mobile password> <configurator password>
// SQL Server's own registration (instance name, services MSSQLSERVER and SQLBrowser) is written
// too. An existing installation (the Data key) is left as it is.
using System;
using System.Security.Cryptography;
using System.Text;
using ABSM_VerDataCon;
using Microsoft.Win32;

static class Program
{
    const string Root = @"SOFTWARE\Syvafen Business Solutions S.A.\";

    static int Main(string[] args)
    {
        if (args.Length != 5)
        {
            Console.Error.WriteLine("Usage: Installer.exe <central login> <central password> <mobile login> <mobile password> <configurator password>");
            return 2;
        }

        using (RegistryKey existing = Registry.LocalMachine.OpenSubKey(Root + @"MobileScheduler\Data"))
        {
            if (existing != null)
            {
                Console.WriteLine("Already installed.");
                return 0;
            }
        }

        byte[] key = new byte[32];
        byte[] keySec = new byte[32];
        using (RandomNumberGenerator random = RandomNumberGenerator.Create())
        {
            random.GetBytes(key);
            random.GetBytes(keySec);
        }

        using (RegistryKey data = Registry.LocalMachine.CreateSubKey(Root + @"MobileScheduler\Data"))
        {
            data.SetValue("KeyDB", key, RegistryValueKind.Binary);
            data.SetValue("KeyDBSec", keySec, RegistryValueKind.Binary);
            data.SetValue("KeyDBLogC", VerDataCon.SetCryptData(args[0], key, keySec), RegistryValueKind.Binary);
            data.SetValue("KeyDBLogCp", VerDataCon.SetCryptData(args[1], key, keySec), RegistryValueKind.Binary);
            data.SetValue("KeyDBLogM", VerDataCon.SetCryptData(args[2], key, keySec), RegistryValueKind.Binary);
            data.SetValue("KeyDBLogMp", VerDataCon.SetCryptData(args[3], key, keySec), RegistryValueKind.Binary);
        }
        Registry.LocalMachine.CreateSubKey(Root + @"MobileScheduler\DBList").Close();
        using (RegistryKey conf = Registry.LocalMachine.CreateSubKey(Root + "MobileSchedulerConf"))
        {
            conf.SetValue("Psw", Encoding.ASCII.GetBytes(args[4]), RegistryValueKind.Binary);
        }

        using (RegistryKey instances = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Microsoft\Microsoft SQL Server\Instance Names\SQL"))
        {
            instances.SetValue("MSSQLSERVER", "MSSQL16.MSSQLSERVER", RegistryValueKind.String);
        }
        AddService("MobileScheduler", "MobileScheduler", "LocalSystem", 1);
        AddService("MSSQLSERVER", "SQL Server (MSSQLSERVER)", @"NT Service\MSSQLSERVER", 4);
        AddService("SQLBrowser", "SQL Server Browser", @"NT AUTHORITY\LOCALSERVICE", 1);
        return 0;
    }

    /// <summary>
    /// Only registry values are written under the service's key. Unlike a service created through
    /// the service control manager, no ImagePath or Type value is set here.
    /// </summary>
    static void AddService(string name, string displayName, string account, int status)
    {
        using (RegistryKey service = Registry.LocalMachine.CreateSubKey(@"SYSTEM\CurrentControlSet\Services\" + name))
        {
            service.SetValue("DisplayName", displayName, RegistryValueKind.String);
            service.SetValue("ObjectName", account, RegistryValueKind.String);
            service.SetValue("Start", 3, RegistryValueKind.DWord);
            service.SetValue("Status", status, RegistryValueKind.DWord);
        }
    }
}

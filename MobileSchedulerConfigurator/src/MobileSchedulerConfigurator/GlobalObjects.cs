/*
 * Two serializable data holders for the configurator's settings. SettingsData combines a unique
 * id, server and two database names, the Encrypt and TrustCert flags, integer task fields and an
 * archive time string with six scheduling properties. ScheduleSettings carries only those six
 * scheduling properties, so the scheduling part can be handled apart from the connection data.
 */
using System;
using CALLENOR.IntegrationLibrary.SQL;
using System.Windows.Forms;


namespace MobileSchedulerConfigurator
{
    /// <summary>
    /// Serializable marks the type for .NET runtime serialization, which writes every property's
    /// backing field.
    /// </summary>
    [Serializable]
    public class SettingsData
    {
        public string UniqueId { get; set; }
        public string ServerName { get; set; }
        public string MobileBaseName { get; set; }
        public string CentralBaseName { get; set; }
        public bool Encrypt { get; set; }
        public bool TrustCert { get; set; }
        public int CentralGainingInfo { get; set; }
        public int ImportToMobile { get; set; }
        public int ExportFromMobile { get; set; }
        public int CentralUpdateTable { get; set; }
        public int Archivization { get; set; }
        public string ArchivizationTime { get; set; }
        public int GenerateReports { get; set; }
        public int CheckReplacement { get; set; }

        public string ScheduleMode { get; set; }

        public string IntegrationScheduleMode { get; set; }

        public int IntegrationCycleInterval { get; set; }

        public string PeriodicTasksScheduleMode { get; set; }

        public int PeriodicTasksInterval { get; set; }

        public int PeriodicTasksCycleCount { get; set; }

    }

    /// <summary>
    /// Each property here has the same name and type as a scheduling property at the end of
    /// SettingsData.
    /// </summary>
    [Serializable]
    public class ScheduleSettings
    {
        public string ScheduleMode { get; set; }

        public string IntegrationScheduleMode { get; set; }

        public int IntegrationCycleInterval { get; set; }

        public string PeriodicTasksScheduleMode { get; set; }

        public int PeriodicTasksInterval { get; set; }

        public int PeriodicTasksCycleCount { get; set; }
    }
}

/*
 * Manages integration connections, each pairing a central and a mobile SQL Server database. It
 * validates a pair, creates or deletes its definition through RegDataBaseManager and registry keys
 * under DBList, and writes the pair's timing and schedule settings both there and into the mobile
 * database's IntDbSettings tables. ValidateIntegration has to run before CreateIntegration,
 * because it fills the static program codes in DatabaseList that creation and naming read.
 * Settings pass through one shared single-row DataTable: GetSettingsForBase or
 * CreateSettingsForBase loads it and SaveSettingsForBase writes it. DestroySettings archives and
 * removes every connection into a DPAPI-protected file, which RestoreSettings later replays.
 */
using System;  
using System.Collections.Generic;  
using System.Data;  
using System.Data.SqlClient;  
using System.IO;  
using System.Security.Cryptography;  
using ABSM_IntAction;  
using CALLENOR.IntegrationLibrary.SQL;
using System.Text;
using MineLix;
using CALLENOR.IntegrationLibrary.Controls;
using System.Diagnostics;
using ABSM_VerDataCon;
using System.Linq;
using System.Windows.Forms;
using System.ServiceProcess;
using System.Threading;
using Microsoft.Win32;
using System.Xml.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Runtime.Serialization;
using System.Xml;

namespace MobileSchedulerConfigurator
{
    /// <summary>
    /// Each instance holds the cached connection list, the settings row of the connection being
    /// edited and the SQL access mode. The temp-archive paths and StageRestore are static, so every
    /// instance in the process shares them.
    /// </summary>
    public class DataBases
    {
        /// <summary>
        /// Accepted ScheduleMode values. NormalizeScheduleMode maps either spelling, in any letter
        /// case, to these constants and maps anything else to the caller's default, so stored text
        /// never leaves this pair.
        /// </summary>
        public const string ScheduleModeSimple = "Simple";
        public const string ScheduleModeAdvanced = "Advanced";
        /// <summary>
        /// Accepted per-group interval modes. Groups in 'Cycle' mode get their presentation text
        /// rewritten by UpdateSchedulePresentationInSettingsDetail; groups in 'Manual' mode keep
        /// what the mobile database already holds.
        /// </summary>
        public const string ScheduleIntervalCycle = "Cycle";
        public const string ScheduleIntervalManual = "Manual";
        /// <summary>
        /// Fallbacks that NormalizeInterval returns when a stored value is null, non-numeric, zero
        /// or negative. DefaultIntegrationCycleInterval also seeds CentralGainingInfo for a new
        /// connection. The cycle interval times the cycle count gives the minute estimate shown for
        /// periodic tasks, e.g. 20 × 3 = 60.
        /// </summary>
        public const int DefaultIntegrationCycleInterval = 20;
        public const int DefaultPeriodicTasksInterval = 60;
        public const int DefaultPeriodicTasksCycleCount = 3;
        /// <summary>
        /// Defaults for the cleanup job. Its frequency is saved with the unit 'dzień', and the time
        /// string is the 'HH:mm' form that NormalizeArchivizationTime returns for any value it
        /// cannot read.
        /// </summary>
        public const int DefaultArchivizationInterval = 1;
        public const string DefaultArchivizationTime = "02:00";
        /// <summary>
        /// Entry counts of the semicolon-separated timing string kept per connection. Six entries
        /// lack CheckReplacement, which then reads as 240. Seven is the form
        /// BuildLegacyTimingSettings writes. Eight or more carry an archivization time at index 7,
        /// which GetSettingsForBase moves into its own registry value.
        /// </summary>
        private const int MinimumTimingSettingsLength = 6;
        private const int LegacyTimingSettingsLength = 7;
        private const int TransitionalTimingSettingsLength = 8;
        /// <summary>
        /// Connection list as last loaded by GetDatabases. TryGetConnectionSettings reloads it from
        /// RegDataBaseManager while it is null; DestroySettings, PrepareIntegrationForFullRepair
        /// and RowExists need it already loaded.
        /// </summary>
        private DataTable _dtBases;  
        /// <summary>
        /// Single-row table holding the eight timing columns of the connection named by
        /// _curUniqueId. CreateSettingsForBase and GetSettingsForBase clear and refill it, and
        /// SaveSettingsForBase reads Rows[0], so one of the two must run first.
        /// </summary>
        private DataTable _dtSettings;  
        /// <summary>
        /// Id that SaveSettingsForBase writes under, set by CreateSettingsForBase and
        /// GetSettingsForBase. It must parse as an int, because every database call converts it
        /// with Convert.ToInt32.
        /// </summary>
        private string _curUniqueId;  
        /// <summary>
        /// Chooses the connection-string form in GetStringConnection. AuthType.Domain builds
        /// integrated-security strings; any other value builds login-and-password strings.
        /// </summary>
        private AuthType _sqlAccess;  
        /// <summary>
        /// Progress marker of the last RestoreSettings call: 0 when no archive file existed, 1
        /// while the archive is read, 2 while items are replayed, and 3 once the archive is being
        /// moved to the saved copy. An exception leaves the value of the stage where it happened.
        /// </summary>
        public static byte StageRestore  = 0;
        /// <summary>
        /// Active archive, written before connections are removed and read back by RestoreSettings.
        /// The constructor replaces this relative default with a path in the application base
        /// directory.
        /// </summary>
        public static string TempSettingsPath  = ".\\tmpConfig.bin";
        /// <summary>
        /// Where the active archive goes after a restore or a completed full repair. After the move
        /// TempSettingsFileExists reports false, while a copy of the settings is still kept.
        /// </summary>
        public static string TempSettingsPathSaved  = ".\\tmpConfig_saved.bin";
        /// <summary>
        /// Byte prefix of archives written by SaveProtectedTempSettings. DecryptTempSettings
        /// compares the start of the file with it and hands files without it to
        /// ReadLegacyTempSettings.
        /// </summary>
        private static readonly byte[] TempSettingsHeader = Encoding.ASCII.GetBytes("RALSAVEL_MOBILE_TMP_CONFIG_V2\0");
        /// <summary>
        /// Extra entropy passed to ProtectedData. Unprotect only succeeds with the same bytes, so
        /// changing this array makes existing protected archives unreadable.
        /// </summary>
        private static readonly byte[] TempSettingsEntropy = Encoding.UTF8.GetBytes("Ralsavel Mobile KonfiguratorIntegracji tmpConfig v2");
        /// <summary>
        /// Pause before the single retry that ExecuteSqlWithTransientRetry makes after a
        /// timeout-like SqlException.
        /// </summary>
        private const int TransientSqlRetryDelayMs = 3000;
        /// <summary>
        /// While true, CreateIntegration checks and validates the central base through the mobile
        /// database, and SaveSettingsForBase writes settings into the mobile database before the
        /// registry. When false, both methods only touch the registry.
        /// </summary>
        private readonly bool saveCreateIntegrationInformationToDb = true;
        /// <summary>
        /// Messages for connections that DestroySettings could not archive and remove. The list is
        /// cleared at the start of each run and shown as one message at its end.
        /// </summary>
        private readonly List<string> _failedDestroyIntegrations = new List<string>();

        byte[] IV = new byte[]{ 0x12, 0x34, 0x56, 0x78, 0x90, 0xAB, 0xCD, 0xEF };  
  
        /// <summary>
        /// Resets the static archive paths to the application base directory, so every new instance
        /// points them there again.
        /// </summary>
        public DataBases()  
        {  
            InitTempSettingsDirectory();  
            InitTempSettingsSavedDirectory();  
        }  
  
        /// <summary>  
        /// Zwraca dane dla DataGridView na oknie głównym  
        /// </summary>  
        /// <returns></returns>  
        public DataTable GetDatabases()  
        {  
            _dtBases = RegDataBaseManager.GetDataBaseList();  
            return _dtBases;  
        }

        /// <summary>
        /// Reads program and integration-structure versions from both databases and judges
        /// compatibility without throwing; every failure ends up in ReadError. Program versions
        /// match when GetProgramVersionLine gives the same line for both; structure versions match
        /// only when their four-character texts are equal. When uniqueId parses as an int, the
        /// newest CreationDate for that process is returned as DisconnectionDate.
        /// </summary>
        public DatabaseVersionInfo GetDatabaseVersionInfo(string serverName, string centralBase, string mobileBase, bool encrypt, bool trustCert, string uniqueId = null)
        {
            DatabaseVersionInfo info = new DatabaseVersionInfo();
            try
            {
                // The central and mobile connections use separate login pairs, each decrypted with
                // VerDataCon from the RegData values: GetKeyLogC/GetKeyLogCp for central,
                // GetKeyLogM/GetKeyLogMp for mobile.
                RegData data = new RegData("Data");
                string centralConnectionString = GetStringConnection(serverName, centralBase,
                    VerDataCon.GetUnCryptData(data.GetKeyLogC(), data.GetKey(), data.GetKeySec()),
                    VerDataCon.GetUnCryptData(data.GetKeyLogCp(), data.GetKey(), data.GetKeySec()),
                    encrypt, trustCert);
                string mobileConnectionString = GetStringConnection(serverName, mobileBase,
                    VerDataCon.GetUnCryptData(data.GetKeyLogM(), data.GetKey(), data.GetKeySec()),
                    VerDataCon.GetUnCryptData(data.GetKeyLogMp(), data.GetKey(), data.GetKeySec()),
                    encrypt, trustCert);

                using (SqlConnection connCentral = new SqlConnection(centralConnectionString))
                using (SqlConnection connMobile = new SqlConnection(mobileConnectionString))
                {
                    // Both connections are opened before any query, so an unreachable database
                    // goes straight to the catch and yields ReadError.
                    connCentral.Open();
                    connMobile.Open();

                    // Takes one mobile program row. Code 170 is preferred over 7, and 7 over 160;
                    // within one code the highest PRGWER wins. No row at all throws, and the
                    // exception becomes ReadError.
                    using (SqlCommand command = new SqlCommand("SELECT TOP 1 PRGKOD, PRGWER\r\nFROM dbo.waprodbstate WITH(NOLOCK)\r\nWHERE PRGKOD IN (7, 160, 170)\r\nORDER BY CASE PRGKOD WHEN 170 THEN 1 WHEN 7 THEN 2 WHEN 160 THEN 3 ELSE 4 END, PRGWER DESC", connMobile))
                    using (SqlDataReader reader = command.ExecuteReader())
                    {
                        if (!reader.Read())
                            throw new Exception("Brak informacji o wersji programu w bazie Ralsavel Mobile.");

                        info.MobileProgramCode = Convert.ToInt32(reader["PRGKOD"]);
                        info.MobileProgramVersion = Convert.ToString(reader["PRGWER"]).Trim();
                    }

                    // The central program code follows from the mobile one: InwentaryzatorST pairs
                    // with masterPRGKOD.Best, every other mobile code with masterPRGKOD.Mag. This
                    // is why the mobile query has to run first.
                    int centralProgramCode = info.MobileProgramCode == (int)DatabaseList.masterPRGKOD.InwentaryzatorST ? (int)DatabaseList.masterPRGKOD.Best : (int)DatabaseList.masterPRGKOD.Mag;
                    info.CentralProgramCode = centralProgramCode;
                    using (SqlCommand command = new SqlCommand("SELECT TOP 1 PRGWER\r\nFROM dbo.waprodbstate WITH(NOLOCK)\r\nWHERE PRGKOD = @PrgKod\r\nORDER BY PRGWER DESC", connCentral))
                    {
                        command.Parameters.Add("@PrgKod", SqlDbType.Int).Value = centralProgramCode;
                        // ExecuteScalar returns null when there is no row, and Convert.ToString
                        // turns that into an empty string. The emptiness check below then reports
                        // it as a read error.
                        info.CentralProgramVersion = Convert.ToString(command.ExecuteScalar()).Trim();
                    }

                    // LEFT(...,4) keeps the four-digit form, e.g. '9102', that the int comparisons
                    // and FormatStructureVersion expect.
                    using (SqlCommand command = new SqlCommand("SELECT TOP 1 LEFT(IntDbStrucVer, 4) FROM dbo.MOB_IntDbStrucVer WITH(NOLOCK)", connCentral))
                    using (SqlCommand commandMobile = new SqlCommand("SELECT TOP 1 LEFT(IntDbStrucVer, 4) FROM dbo.IntDbStrucVer WITH(NOLOCK)", connMobile))
                    {
                        info.CentralStructureVersion = Convert.ToString(command.ExecuteScalar()).Trim();
                        info.MobileStructureVersion = Convert.ToString(commandMobile.ExecuteScalar()).Trim();
                    }

                    int integrationProcessId;
                    // A null or non-numeric uniqueId skips this lookup and leaves
                    // DisconnectionDate unset. RepairIntegrationStructures passes null, so it
                    // never reads this date.
                    if (int.TryParse(uniqueId, out integrationProcessId))
                    {
                        using (SqlCommand command = new SqlCommand("SELECT TOP 1 CreationDate\r\nFROM dbo.IntDbSettings WITH(NOLOCK)\r\nWHERE IntegrationProcessId = @IntegrationProcessId\r\nORDER BY CreationDate DESC", connMobile))
                        {
                            command.Parameters.Add("@IntegrationProcessId", SqlDbType.Int).Value = integrationProcessId;
                            object result = command.ExecuteScalar();
                            // A DBNull result and a no-row result both leave DisconnectionDate at
                            // its default.
                            if (result != null && result != DBNull.Value)
                                info.DisconnectionDate = Convert.ToDateTime(result);
                        }
                    }

                    // The readable forms are computed before the emptiness check, so they are
                    // filled even when the method returns with ReadError.
                    info.CentralStructureVersionText = FormatStructureVersion(info.CentralStructureVersion);
                    info.MobileStructureVersionText = FormatStructureVersion(info.MobileStructureVersion);

                    // When any version is empty, the compatibility flags are not set at all and
                    // callers see only ReadError.
                    if (string.IsNullOrEmpty(info.CentralProgramVersion)
                        || string.IsNullOrEmpty(info.MobileProgramVersion)
                        || string.IsNullOrEmpty(info.CentralStructureVersion)
                        || string.IsNullOrEmpty(info.MobileStructureVersion))
                    {
                        info.ReadError = "Nie udało się odczytać wersji baz.";
                        return info;
                    }

                    // Compares version lines, not full versions. '9.10.4' and '9.11.0' both give
                    // '9.1' and count as compatible; '9.00.2' gives '9.0' and does not match
                    // either.
                    info.IsProgramVersionCompatible = GetProgramVersionLine(info.CentralProgramVersion) == GetProgramVersionLine(info.MobileProgramVersion);
                    info.IsStructureVersionCompatible = info.CentralStructureVersion == info.MobileStructureVersion;
                }
            }
            catch (Exception ex)
            {
                info.ReadError = "Nie udało się odczytać informacji o bazach.\r\n" + ex.Message;
            }

            return info;
        }

        /// <summary>
        /// Overload that never forces a repair, so it only runs a script when the structure
        /// versions actually differ.
        /// </summary>
        public bool RepairIntegrationStructures(string serverName, string centralBase, string mobileBase, bool encrypt, bool trustCert, IProgressUI progressUI, out string error)
        {
            return RepairIntegrationStructures(serverName, centralBase, mobileBase, encrypt, trustCert, false, progressUI, out error);
        }

        /// <summary>
        /// Brings the central integration structures up to the mobile structure version. The checks
        /// run in a fixed order, and each failure returns false with a message in error: readable
        /// versions, compatible program lines, equal structures (returns true early unless forced),
        /// parseable numbers, direction of the gap, a mobile version of at least 9002, and an
        /// embedded script for that version. After the script runs, the versions are read again and
        /// must now match.
        /// </summary>
        public bool RepairIntegrationStructures(string serverName, string centralBase, string mobileBase, bool encrypt, bool trustCert, bool forceRepair, IProgressUI progressUI, out string error)
        {
            error = string.Empty;
            DatabaseVersionInfo info = GetDatabaseVersionInfo(serverName, centralBase, mobileBase, encrypt, trustCert, null);
            if (!info.IsAvailable)
            {
                error = info.ReadError;
                return false;
            }

            if (!info.IsProgramVersionCompatible)
            {
                error = "Wersje programów Ralsavel Mag i Ralsavel Mobile są niezgodne. Najpierw zaktualizuj programy.";
                return false;
            }
            // Nothing to do: equal structure versions succeed without opening another connection
            // or touching any script.
            if (info.IsStructureVersionCompatible && !forceRepair)
                return true;

            int centralVersion;
            int mobileVersion;
            if (!int.TryParse(info.CentralStructureVersion, out centralVersion) || !int.TryParse(info.MobileStructureVersion, out mobileVersion))
            {
                error = "Nieprawidłowy wpis wersji struktur integracyjnych.";
                return false;
            }
            // A forced repair re-runs the script for an unchanged version, so it is refused when
            // the numbers differ. Central 9102 with mobile 9102 is accepted; 9100 with 9102 is
            // not.
            if (forceRepair && centralVersion != mobileVersion)
            {
                error = "Wymuszona naprawa jest dostepna tylko dla baz z takim samym numerem struktur integracyjnych.";
                return false;
            }
            // Without force, only an older central side can be updated. Central 9102 with mobile
            // 9100 is rejected here; central 9100 with mobile 9102 continues.
            if (!forceRepair && centralVersion >= mobileVersion)
            {
                error = "Struktury bazy centralnej są nowsze niż struktury bazy Ralsavel Mobile. Zaktualizuj Ralsavel Mobile.";
                return false;
            }
            // Mobile structure versions below 9002 have no automatic path and are rejected before
            // any script lookup.
            if (mobileVersion < 9002)
            {
                error = "Ta wersja struktur wymaga ręcznej aktualizacji bazy centralnej.";
                return false;
            }

            // ResolveUpdateScript picks the script family for the central base. It sets
            // MissingMessage when no embedded resource exists for mobileVersion.
            IntegrationUpdateScript updateScript = ResolveUpdateScript(serverName, centralBase, encrypt, trustCert, mobileVersion);
            if (!updateScript.CanRun)
            {
                error = updateScript.MissingMessage;
                return false;
            }

            RegData data = new RegData("Data");
            // This overload builds the string with the central login pair, since the script runs
            // against the central base.
            string connectionString = GetStringConnection(data, serverName, centralBase, encrypt, trustCert);
            // A forced repair runs the embedded script for mobileVersion alone. The normal path
            // asks SqlScriptUpdater to cover the gap from centralVersion to mobileVersion.
            if (!(forceRepair
                ? SqlScriptUpdater.RunEmbeddedUpdateScript(connectionString, mobileVersion, progressUI, updateScript.ResourceName, updateScript.ScriptDescription)
                : SqlScriptUpdater.RunAutoUpdateFromVersionGap(connectionString, centralVersion, mobileVersion, progressUI, updateScript.ResourceName, updateScript.ScriptDescription)))
            {
                error = "Nie udało się zaktualizować struktur integracyjnych.";
                return false;
            }

            // Reads both databases again, so a script that reported success still fails here if
            // the versions are still unequal.
            DatabaseVersionInfo infoAfter = GetDatabaseVersionInfo(serverName, centralBase, mobileBase, encrypt, trustCert, null);
            if (!infoAfter.IsAvailable || !infoAfter.IsStructureVersionCompatible)
            {
                error = "Po aktualizacji wersje struktur integracyjnych nadal są niezgodne.";
                return false;
            }

            return true;
        }

        /// <summary>
        /// First half of a full repair of one connection. It archives the connection's settings to
        /// the active temp file, repairs the structures, runs a last data exchange and deletes the
        /// connection, so RestoreIntegrationAfterFullRepair can recreate it. On failure, the
        /// archive is moved to a timestamped inactive file when the definition still exists; it
        /// stays active when the connection may already be gone. integrationDisconnected becomes
        /// true only after a confirmed delete.
        /// </summary>
        public bool PrepareIntegrationForFullRepair(string uniqueId, bool forceRepair, IProgressUI progressUI,
            out SettingsData archivedSettings, out bool integrationDisconnected, out string error)
        {
            archivedSettings = null;
            integrationDisconnected = false;
            error = string.Empty;

            if (string.IsNullOrEmpty(uniqueId))
            {
                error = "Nie wskazano połączenia integracyjnego do naprawy.";
                return false;
            }
            // SaveProtectedTempSettings overwrites the active file, so a pending archive from an
            // earlier run must be restored before this one is written.
            if (TempSettingsFileExists())
            {
                error = "Istnieje nieodtworzone archiwum konfiguracji integracji. Najpierw odtwórz zapisane połączenia, aby pełna naprawa nie nadpisała ustawień oczekujących na przywrócenie.";
                return false;
            }

            // Single quotes are doubled for the DataTable.Select filter. A null DtBases means no
            // list was loaded and gives no match.
            DataRow[] rows = DtBases == null ? new DataRow[0] : DtBases.Select("UniqueId = '" + uniqueId.Replace("'", "''") + "'");
            if (rows.Length == 0)
            {
                error = "Nie odnaleziono wskazanego połączenia integracyjnego.";
                return false;
            }

            DataRow row = rows[0];
            // Only the server, database names and flags come from the row. bool.Parse in
            // CreateSettingsDataFromRow throws on anything but 'True' or 'False', and this call
            // sits outside the try block.
            SettingsData settings = CreateSettingsDataFromRow(row);
            try
            {
                // Loads timings and schedule through GetSettingsForBase, which also replaces
                // _dtSettings, _curUniqueId and CurrentScheduleSettings. A broken registry entry
                // throws into the catch below before any archive exists.
                FillFrequenciesValues(ref settings);
                // The archive is written before anything is changed, so every later failure leaves
                // recoverable settings on disk.
                SaveProtectedTempSettings(new List<SettingsData> { settings });
                archivedSettings = settings;

                string repairError;
                if (!RepairIntegrationStructures(settings.ServerName, settings.CentralBaseName, settings.MobileBaseName,
                    settings.Encrypt, settings.TrustCert, forceRepair, progressUI, out repairError))
                {
                    // Repair failed while the connection is still defined, so the archive is moved
                    // aside. TempSettingsFileExists is then false, and later restores do not
                    // replay a connection that still exists.
                    string inactiveArchivePath = PreserveInactiveRepairArchive();
                    error = repairError + FormatInactiveRepairArchiveMessage(inactiveArchivePath);
                    return false;
                }

                // Standalone or inactive-Mag central bases get no structure check and no last data
                // exchange; the delete below still runs.
                if (!IsStandaloneBestBase(settings))
                {
                    // EnsureStructureReadyForArchive throws unless both structure versions are
                    // equal, and RunPobierzWyslij throws on SQL errors; both land in the catch
                    // below.
                    EnsureStructureReadyForArchive(settings);
                    RunPobierzWyslij(row, null);
                }

                // Warnings are suppressed here, but DeleteIntegration can still ask whether to
                // remove only the list entry when the mobile base is unreachable.
                if (!DeleteIntegration(settings.UniqueId, settings.ServerName, settings.MobileBaseName,
                    settings.CentralBaseName, settings.Encrypt, settings.TrustCert, false))
                {
                    // A definition that still exists means nothing was removed, so the archive is
                    // parked. A missing definition means the delete may have partly happened, so
                    // the archive stays active for RestoreSettings.
                    if (IntegrationDefinitionExists(settings.UniqueId))
                    {
                        string inactiveArchivePath = PreserveInactiveRepairArchive();
                        error = "Nie udało się rozłączyć wskazanego zestawu baz." + FormatInactiveRepairArchiveMessage(inactiveArchivePath);
                    }
                    else
                    {
                        error = "Nie udało się potwierdzić pełnego rozłączenia wskazanego zestawu baz. Zabezpieczone ustawienia pozostawiono w aktywnym archiwum do ręcznego odtworzenia.";
                    }
                    return false;
                }

                integrationDisconnected = true;
                return true;
            }
            catch (Exception ex)
            {
                // Same rule as above: an existing definition parks the archive, a missing one
                // keeps it active. If the exception came before the archive was written,
                // PreserveInactiveRepairArchive finds no file and returns an empty path, which
                // adds no text.
                string archiveMessage;
                if (IntegrationDefinitionExists(uniqueId))
                {
                    string inactiveArchivePath = PreserveInactiveRepairArchive();
                    archiveMessage = FormatInactiveRepairArchiveMessage(inactiveArchivePath);
                }
                else
                {
                    archiveMessage = "\r\n\r\nPołączenie może być rozłączone. Zabezpieczone ustawienia pozostawiono w aktywnym archiwum do odtworzenia.";
                }
                error = "Pełna naprawa nie została przygotowana.\r\n" + ex.Message + archiveMessage;
                return false;
            }
        }

        /// <summary>
        /// Second half of a full repair. It validates the archived pair, recreates the connection
        /// from the archived settings without asking about change tracking, then moves the active
        /// archive to the saved copy. If validation or creation fails, the archive stays active for
        /// manual restore.
        /// </summary>
        public bool RestoreIntegrationAfterFullRepair(SettingsData settings, out string error)
        {
            error = string.Empty;
            if (settings == null)
            {
                error = "Brak zarchiwizowanych ustawień połączenia integracyjnego.";
                return false;
            }

            try
            {
                // A null connection table skips the duplicate and orphan checks. Validation also
                // fills the static program codes that CreateIntegration reads.
                if (!ValidateIntegration(settings.ServerName, settings.CentralBaseName, settings.MobileBaseName,
                    settings.Encrypt, settings.TrustCert, null))
                {
                    error = "Nie udało się zweryfikować konfiguracji przed odtworzeniem połączenia. Archiwum pozostawiono do ręcznego przywrócenia.";
                    return false;
                }

                // Passing true as restartDataTracking restarts change tracking without a prompt
                // whenever the central base reports tracking as active.
                if (!CreateIntegration(settings.UniqueId, settings.ServerName, settings.CentralBaseName,
                    settings.MobileBaseName, settings.Encrypt, settings.TrustCert, settings, true))
                {
                    error = "Nie udało się automatycznie odtworzyć połączenia. Archiwum pozostawiono do ręcznego przywrócenia.";
                    return false;
                }

                try
                {
                    // A failure to move the archive still returns true, because the connection
                    // exists; error then carries only the archive warning.
                    CompleteFullRepairArchive();
                }
                catch (Exception archiveEx)
                {
                    error = "Połączenie odtworzono, ale nie udało się przenieść archiwum do kopii zapisanej.\r\n" + archiveEx.Message;
                }

                return true;
            }
            catch (Exception ex)
            {
                error = "Nie udało się automatycznie odtworzyć połączenia. Archiwum pozostawiono do ręcznego przywrócenia.\r\n" + ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Settings row of the current connection; see _dtSettings for which methods fill it.
        /// </summary>
        public DataTable DtSettings  
        {  
            get  
            {  
                return _dtSettings;  
            }  
            set  
            {  
                _dtSettings = value;  
            }  
        }  
  
        /// <summary>
        /// Cached connection list; assigning it directly bypasses GetDatabases.
        /// </summary>
        public DataTable DtBases  
        {  
            get  
            {  
                return _dtBases;  
            }  
            set  
            {  
                _dtBases = value;  
            }  
        }

        /// <summary>
        /// Read by every GetStringConnection call and by the error paths that decide whether SQL
        /// access still has to be prepared.
        /// </summary>
        public AuthType SqlAccess
        {
            get
            {
                return _sqlAccess;
            }
            set
            {
                _sqlAccess = value;
            }
        }

        /// <summary>
        /// Schedule of the current connection, set by CreateSettingsForBase and GetSettingsForBase.
        /// SaveSettingsForBase falls back to CreateExistingScheduleSettings when it is null.
        /// </summary>
        public ScheduleSettings CurrentScheduleSettings { get; set; }


        /// <summary>
        /// Registers a new connection. Before touching the registry it opens the mobile base, runs
        /// the optional user-configuration procedure, asks the mobile base whether change tracking
        /// on the central base is active, and lets the IntValidateCentral action vet the central
        /// base. Only then is the definition created through RegDataBaseManager and its settings
        /// written. If writing settings fails, the definition is deleted again, so a false result
        /// from that step leaves no entry behind.
        /// </summary>
        public bool CreateIntegration(string uniqueId, string serverName, string centralBase, string mobileBase, bool encrypt, bool trustCert, SettingsData settingsData = null, bool? restartDataTracking = null)  
        {  
            RegData data = new RegData("Data");
  
            if (saveCreateIntegrationInformationToDb)  
            {  
                // The connection is managed by hand rather than with using, so each exit path
                // below disposes it before returning.
                SqlConnection sqlConn = new SqlConnection(GetStringConnection(serverName, mobileBase, VerDataCon.GetUnCryptData(  
                    data.GetKeyLogM(), data.GetKey(), data.GetKeySec()), VerDataCon.GetUnCryptData(  
                    data.GetKeyLogMp(), data.GetKey(), data.GetKeySec()), encrypt, trustCert));  
  
                try  
                {  
                    sqlConn.Open();  
                    // Failures of ConfigureMlMoblIfExists are ignored; creation continues without
                    // that procedure.
                    try  
                    {  
                        ConfigureMlMoblIfExists(sqlConn);  
                    }  
                    catch (Exception)
                    {
                    }
                }  
                catch (Exception ex)  
                {  
                    if (sqlConn != null)  
                    {  
                        sqlConn.Close();  
                        sqlConn.Dispose();  
                        sqlConn = null;  
                    }  
                    ShowOperationError("Tworzenie konfiguracji - połączenie z bazą mobilną", serverName, mobileBase, ex,  
                        "Nie udało się rozpocząć tworzenia konfiguracji integracji.");  
                    return false;  
                }

                bool restartDataTrackingAction = false;  
                // IntManageCentral is a format template from Actions. {0} receives the central
                // base name, and a scalar result of 1 means change tracking is active.
                string intMngCentral = Actions.GetAction(Actions.ActionType.IntManageCentral);  
                // Skipped for InwentaryzatorST mobile bases. PrgKodMobileDataBase is static state
                // set by ValidateIntegration, which is why validation has to come first.
                if (DatabaseList.PrgKodMobileDataBase != (int)DatabaseList.masterPRGKOD.InwentaryzatorST)  
                {  
                    try  
                    {  
                        string centralTrackingCommand = string.Format(intMngCentral, centralBase);  
                        SqlCommand commandIntManageCentral = new SqlCommand(centralTrackingCommand, sqlConn);  
                        // The 14400-second (four-hour) timeout applies to these action calls.
                        commandIntManageCentral.CommandTimeout = 14400;  
                        int trackingState = Convert.ToInt32(commandIntManageCentral.ExecuteScalar());  

                        if (trackingState == 1)  
                        {  
                            // An explicit restartDataTracking wins, and only null prompts the
                            // user. When tracking is inactive the flag stays 0 either way.
                            if (restartDataTracking.HasValue)
                            {
                                restartDataTrackingAction = restartDataTracking.Value;
                            }
                            else
                            {
                                string message = "Czy zrestartować również mechanizm śledzenia zmian w danych programu RALSAVEL " + DataBases.GetMasterDbPrgCodeName() + " dla Windows?\n\nUwaga! W przypadku restartu śledzenia zmian dane z RALSAVEL " + DataBases.GetMasterDbPrgCodeName() + "a zostaną ponownie przesłane do bazy RALSAVEL Mobile";
                                restartDataTrackingAction = ShowOwnedMessage(message, "Integracja", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes;  
                            }
                        }  
                    }  
                    catch (Exception ex)  
                    {  
                        sqlConn.Dispose();
                        ShowOperationError("Tworzenie konfiguracji - IntManageCentral", serverName, centralBase, ex,  
                            "Nie udało się sprawdzić aktywnego śledzenia zmian w bazie centralnej.");  
                        return false;  
                    }  
                }  
  
                // IntValidateCentral gets the central base name with quotes doubled and the
                // restart flag 0 or 1. A non-DBNull scalar is an error text from the mobile base
                // and stops creation.
                int restartDataTrackingFlag = restartDataTrackingAction ? 1 : 0;  
                string validateCentralCommand = Actions.GetAction(Actions.ActionType.IntValidateCentral);  
                if (DatabaseList.PrgKodMobileDataBase != (int)DatabaseList.masterPRGKOD.InwentaryzatorST)  
                {  
                    try  
                    {  
                        string validateCentralCommandText = string.Format(validateCentralCommand, centralBase.Replace("'", "''"), restartDataTrackingFlag);  
                        SqlCommand commandIntValidateCentral = new SqlCommand(validateCentralCommandText, sqlConn);  
                        commandIntValidateCentral.CommandTimeout = 14400;  
                        object outObj = commandIntValidateCentral.ExecuteScalar();  
  
                        if (outObj != DBNull.Value)  
                        {  
                            sqlConn.Dispose();
                            ShowOwnedMessage(outObj.ToString(), "Walidacja połączenia bazy RALSAVEL " + DataBases.GetMasterDbPrgCodeName() + "", MessageBoxButtons.OK, MessageBoxIcon.Error);  
                            return false;  
                        }  
                    }  
                    catch (SqlException ex)  
                    {  
                        // Only SqlException is caught in this step; other exceptions leave the
                        // method.
                        if (sqlConn != null)  
                        {  
                            sqlConn.Close();  
                            sqlConn.Dispose();  
                            sqlConn = null;  
                        }  
                        ShowOperationError("Tworzenie konfiguracji - IntValidateCentral", serverName, centralBase, ex,  
                            "Nie udało się zweryfikować bazy centralnej dla integracji.");  
                        return false;  
                    }  
                }  
                sqlConn.Dispose();
            }  
  
            // Definition first, then settings: CreateSettingsForBase writes timings under this id
            // and needs the entry to exist.
            RegDataBaseManager.CreateIntegration(uniqueId, serverName, centralBase, mobileBase, encrypt, trustCert);  
  
            // Null means SaveSettingsForBase failed and already showed its error. The definition
            // is removed so no half-created connection stays in the list.
            if (CreateSettingsForBase(uniqueId, serverName, mobileBase, centralBase, encrypt, trustCert, settingsData) == null)  
            {  
                RegDataBaseManager.DeleteIntegration(uniqueId);  
                return false;  
            }  
  
            return true;  
        }  
  
        /// <summary>
        /// Removes one connection. It deletes the connection's settings in the mobile base through
        /// the IntSettingsDelete action. Only when that succeeds, or the user chooses a list-only
        /// delete, does it remove the definition through RegDataBaseManager. A true result means
        /// that removal was called. showWarnings silences most error dialogs but not the questions.
        /// </summary>
        public bool DeleteIntegration(string uniqueId, string serverName, string mobileBase, string centralBase, bool encrypt, bool trustCert, bool showWarnings = true)  
        {  
            bool actionResult = true;
            RegData data = new RegData("Data");

            using (SqlConnection connMobile = new SqlConnection(GetStringConnection(serverName, mobileBase, VerDataCon.GetUnCryptData(
                data.GetKeyLogM(), data.GetKey(), data.GetKeySec()), VerDataCon.GetUnCryptData(
                data.GetKeyLogMp(), data.GetKey(), data.GetKeySec()), encrypt, trustCert)))  
            {
                // Fixed at true here. An unreachable mobile base therefore always leads to the
                // Yes/No question, and database-existence warnings are always shown.
                bool preserveMobileDatabaseOnConnectionError = true;  
                bool allowDeleteFromListAnyway = false;  
                try  
                {  
                    connMobile.Open();  
                }  
                catch (Exception ex)  
                {  
                    // A consistency error in the mobile database is never offered a list-only
                    // delete; the method fails and keeps the definition.
                    SqlException sqlException = ex as SqlException;
                    if (sqlException != null && IsSqlDatabaseConsistencyError(sqlException))
                    {
                        if (showWarnings)
                        {
                            ShowOperationError("Usuwanie połączenia - połączenie z bazą mobilną", serverName, mobileBase, ex,
                                "Nie udało się połączyć z bazą mobilną.");
                        }
                        actionResult = false;
                    }
                    else
                    {
                        // Any other open failure asks whether to remove only the definition. Yes
                        // skips every database step below but still removes the definition.
                        string connectionMessage = BuildOperationErrorMessage("Usuwanie połączenia - połączenie z bazą mobilną", serverName, mobileBase, ex,
                            "Nie udało się połączyć z bazą mobilną.");
                        if (preserveMobileDatabaseOnConnectionError)
                        {
                            connectionMessage += "\r\n\r\nCzy usunąć definicję tylko z konfiguratora? Połączenie może pozostać widoczne w konsoli zarządzającej.";
                        }
                        if (ShowOwnedMessage(connectionMessage, "Definicja połączenia",
                            preserveMobileDatabaseOnConnectionError ? MessageBoxButtons.YesNo : MessageBoxButtons.OK, MessageBoxIcon.Error) == DialogResult.Yes)
                        {
                            allowDeleteFromListAnyway = true;
                        }
                        else
                        {
                            actionResult = false;
                        }
                    }
                }  
  
                if (actionResult && !allowDeleteFromListAnyway)  
                {  
                    bool trackingActiveBeforeRestart = false;  
                    // Returns 1 when the central base exists on the mobile base's server, 0 when
                    // it does not, and -1 when the check itself failed and was already reported.
                    int exists = CheckDatabaseExists(centralBase, connMobile, preserveMobileDatabaseOnConnectionError);  
  
                    if (exists > 0)  
                    {  
                        string intMngCentral = Actions.GetAction(Actions.ActionType.IntManageCentral);  
                        try  
                        {  
                            SqlCommand commandCheckMobile = new SqlCommand(string.Format(intMngCentral, centralBase), connMobile);
                            commandCheckMobile.CommandTimeout = 14400;
                            // The tracking state is read before the delete because
                            // IntSettingsDelete receives it as a flag. A timeout gets one retry
                            // after TransientSqlRetryDelayMs.
                            trackingActiveBeforeRestart = ExecuteSqlWithTransientRetry<int>(() =>
                                Convert.ToInt32(commandCheckMobile.ExecuteScalar())) == 1;
                        }  
                        catch (Exception ex)  
                        {  
                            actionResult = false;  
                            if (showWarnings)  
                            {  
                                ShowOperationError("Usuwanie połączenia - IntManageCentral", serverName, centralBase, ex,  
                                    "Nie udało się sprawdzić aktywnego śledzenia zmian w bazie centralnej.");  
                            }  
                            // Returns at once, so the definition survives a failed tracking check.
                            return actionResult;
                        }  
                    }  
                    else  
                    {  
                        string confirmMessage = "Baza centralna [" + centralBase + "] nie istnieje na serwerze [" + connMobile.DataSource + "]\n\nKontynować usuwanie połączenia integracyjnego?";
                        // -1 stops without asking, since the check already showed its error. 0
                        // lets the user continue deleting a connection whose central base is gone,
                        // with the tracking flag left at 0.
                        if (exists < 0 || ShowOwnedMessage(confirmMessage, "Usuwanie definicji integracji", MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
                        {
                            actionResult = false;
                            return actionResult;
                        }
                    }
  
                    string intSettingsDelete = Actions.GetAction(Actions.ActionType.IntSettingsDelete);  
                    try  
                    {  
                        // IntSettingsDelete is a template filled with the id, the tracking flag 0
                        // or 1, and the central base name.
                        SqlCommand commandIntSettingsDelete = new SqlCommand(string.Format(intSettingsDelete, uniqueId, trackingActiveBeforeRestart ? 1 : 0, centralBase), connMobile);  
                        commandIntSettingsDelete.CommandTimeout = 14400;
                        ExecuteSqlWithTransientRetry<int>(() => commandIntSettingsDelete.ExecuteNonQuery());
                    }  
                    catch (Exception ex)  
                    {  
                        actionResult = false;  
                        if (showWarnings)  
                        {  
                            ShowOperationError("Usuwanie połączenia - IntSettingsDelete", serverName, mobileBase, ex,  
                                "Nie udało się usunąć ustawień integracji z bazy mobilnej.");  
                        }  
                    }  
                }  
            }  
  
            // The definition is removed only on success or after a list-only confirmation, so a
            // failed database delete can be retried later.
            if (actionResult)  
            {  
                RegDataBaseManager.DeleteIntegration(uniqueId);  
            }  
  
            return actionResult;  
        }

        /// <summary>
        /// Runs during validation of a new pair, with the mobile connection already open. It looks
        /// at the first IntDbSettings row. If that row's id still has a definition, the user is
        /// told to delete that connection first. Otherwise the row is treated as a leftover and,
        /// after confirmation, removed with DeleteIntegration. Returns true only when no row exists
        /// or the table is empty afterwards.
        /// </summary>
        private bool EnsureNoOrphanedIntegrationSettings(SqlConnection connMobile, string serverName, string centralBase, string mobileBase, bool encrypt, bool trustCert)
        {
            string orphanUniqueId = null;
            string orphanCentralBase = null;

            // When the table does not exist, the batch returns no result set, Read returns false
            // and the mobile base counts as clean.
            using (SqlCommand commandOrphan = new SqlCommand("IF OBJECT_ID(N'dbo.IntDbSettings', N'U') IS NOT NULL\r\nBEGIN\r\n    SELECT TOP 1 IntegrationProcessId, RTRIM(DatabaseName) AS DatabaseName\r\n    FROM dbo.IntDbSettings WITH(NOLOCK)\r\n    ORDER BY IntegrationProcessId\r\nEND", connMobile))
            using (SqlDataReader reader = commandOrphan.ExecuteReader())
            {
                if (!reader.Read())
                    return true;

                orphanUniqueId = Convert.ToString(reader["IntegrationProcessId"]);
                orphanCentralBase = Convert.ToString(reader["DatabaseName"]).Trim();
            }

            if (string.IsNullOrEmpty(orphanUniqueId))
                return true;

            // An id that still has a registry definition is a live connection, not a leftover, so
            // creation is refused.
            if (IntegrationDefinitionExists(orphanUniqueId))
            {
                ShowOwnedMessage("W bazie RALSAVEL Mobile [" + mobileBase + "] istnieje konfiguracja integracji o identyfikatorze " + orphanUniqueId + ", która nadal ma definicję w Konfiguratorze integracji.\r\n\r\nOdśwież listę połączeń i usuń istniejącą integrację przed utworzeniem nowej.",
                    "Istniejąca konfiguracja integracji", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return false;
            }

            // Falls back to the central base being validated when the leftover row has no database
            // name.
            string centralBaseName = string.IsNullOrEmpty(orphanCentralBase) ? centralBase : orphanCentralBase;
            string message = "W bazie RALSAVEL Mobile [" + mobileBase + "] znaleziono ustawienia integracji, których nie ma na liście połączeń Konfiguratora.\r\n\r\nIdentyfikator procesu: " + orphanUniqueId + "\r\nBaza centralna: " + centralBaseName + "\r\n\r\nMoże to być pozostałość po przerwanym tworzeniu lub usuwaniu integracji. Czy usunąć tę konfigurację przed utworzeniem nowego połączenia?";
            if (ShowOwnedMessage(message, "Osierocona konfiguracja integracji", MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
                return false;

            // DeleteIntegration opens its own connection and shows its own warnings; a false
            // result stops creation.
            if (!DeleteIntegration(orphanUniqueId, serverName, mobileBase, centralBaseName, encrypt, trustCert))
                return false;

            // Checks for any row left in the table, not just the deleted id, so a second leftover
            // also blocks creation.
            using (SqlCommand checkCommand = new SqlCommand("SELECT CASE WHEN OBJECT_ID(N'dbo.IntDbSettings', N'U') IS NOT NULL AND EXISTS (SELECT 1 FROM dbo.IntDbSettings) THEN 1 ELSE 0 END", connMobile))
            {
                if (Convert.ToInt32(checkCommand.ExecuteScalar()) != 0)
                {
                    ShowOwnedMessage("Nie udało się potwierdzić usunięcia wcześniejszej konfiguracji z bazy RALSAVEL Mobile [" + mobileBase + "]. Nowe połączenie nie zostanie utworzone.",
                        "Usuwanie konfiguracji integracji", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return false;
                }
            }

            return true;
        }

        /// <summary>  
        /// Sprawdza istnienie bazy centralnej  
        /// </summary>  
        /// <param name="databasename"></param>  
        /// <param name="connsql"></param>  
        /// <returns></returns>  
        private int CheckDatabaseExists(string databasename, SqlConnection connsql, bool showWarnings = true)
        {  
            int result = 1;

            try
            {  
                // Matches both the plain and the bracketed name, so passing 'BASE' or '[BASE]'
                // finds a database named BASE. A null name is sent as an empty string.
                string databaseExistsQuery = "IF (EXISTS (SELECT name FROM master.dbo.sysdatabases WHERE ('[' + name + ']' = @DatabaseName OR name = @DatabaseName))) select 1 else select 0;";  
                SqlCommand commCheckExists = new SqlCommand(databaseExistsQuery, connsql);
                commCheckExists.Parameters.Add("@DatabaseName", SqlDbType.NVarChar).Value = databasename ?? string.Empty;
                commCheckExists.CommandTimeout = 14400;
                // One retry after a timeout-like failure; any other exception becomes -1.
                result = ExecuteSqlWithTransientRetry<int>(() => Convert.ToInt32(commCheckExists.ExecuteScalar()));  
            }  
            catch (Exception ex)  
            {  
                result = -1;  
                if (showWarnings)  
                {  
                    ShowOperationError("Sprawdzenie istnienia bazy centralnej",
                        connsql == null ? string.Empty : connsql.DataSource, databasename, ex,
                        "Nie udało się sprawdzić, czy baza centralna istnieje na serwerze.");  
                }  
            }  

            return result;  
        }  
  
        /// <summary>  
        /// Zapisuje domyślne wartości dla danego połączenia  
        /// </summary>  
        /// <param name="uniqueId"></param>  
        public DataTable CreateSettingsForBase(string uniqueId, string serverName, string mobilebaseName, string centralBase, bool encrypt, bool trustCert, SettingsData settingsData = null)  
        {  
            // The registry setting entry and _curUniqueId are set before saving, because
            // SaveSettingsForBase writes under _curUniqueId.
            RegDataBaseManager.CreateDataBaseSetting(uniqueId);  
            _curUniqueId = uniqueId;  

            if (_dtSettings != null)  
            {  
                // The table is reused across calls; Clear keeps the columns and drops the previous
                // connection's row.
                _dtSettings.Clear();  
            }  
            else  
            {  
                _dtSettings = new DataTable();  
                _dtSettings.Columns.Add("CentralGainingInfo", typeof(int));  
                _dtSettings.Columns.Add("ImportToMobile", typeof(int));  
                _dtSettings.Columns.Add("ExportFromMobile", typeof(int));  
                _dtSettings.Columns.Add("CentralUpdateTable", typeof(int));  
                _dtSettings.Columns.Add("Archivization", typeof(int));  
                _dtSettings.Columns.Add("ArchivizationTime", typeof(string));  
                _dtSettings.Columns.Add("GenerateReports", typeof(int));  
                _dtSettings.Columns.Add("CheckReplacement", typeof(int));  
                _dtSettings.AcceptChanges();  
            }  
  
            DataRow rowNew = _dtSettings.NewRow();

            if (settingsData == null)  
            {  
                // Defaults for a new connection: 20, 21, 22 and 19 for the four exchange steps,
                // cleanup every 1 day at 02:00, 30 for reports and 240 for replacements.
                rowNew["CentralGainingInfo"] = DefaultIntegrationCycleInterval;  
                rowNew["ImportToMobile"] = 21;  
                rowNew["ExportFromMobile"] = 22;  
                rowNew["CentralUpdateTable"] = 19;  
                rowNew["Archivization"] = DefaultArchivizationInterval;
                rowNew["ArchivizationTime"] = DefaultArchivizationTime;
                rowNew["GenerateReports"] = 30;  
                rowNew["CheckReplacement"] = 240;  
            }  
            else   
            {  
                rowNew["CentralGainingInfo"] = settingsData.CentralGainingInfo;  
                rowNew["ImportToMobile"] = settingsData.ImportToMobile;  
                rowNew["ExportFromMobile"] = settingsData.ExportFromMobile;  
                rowNew["CentralUpdateTable"] = settingsData.CentralUpdateTable;  
                rowNew["Archivization"] = settingsData.Archivization;
                // Archived times are normalized, so a bad value becomes 02:00 instead of failing
                // the save.
                rowNew["ArchivizationTime"] = NormalizeArchivizationTime(settingsData.ArchivizationTime);
                rowNew["GenerateReports"] = settingsData.GenerateReports;  
                rowNew["CheckReplacement"] = settingsData.CheckReplacement;  
            }

            // A brand-new connection gets cycle scheduling. A connection restored from
            // SettingsData keeps its stored schedule or, if none was stored, gets the manual
            // defaults.
            CurrentScheduleSettings = settingsData == null ? CreateNewScheduleSettings() : CreateScheduleSettings(settingsData);

            _dtSettings.Rows.Add(rowNew);
            // Passing all = true makes SaveSettingsForBase call IntSettingsSave with the central
            // base hash, in addition to saving the action frequencies.
            if (!SaveSettingsForBase(serverName, mobilebaseName, centralBase, encrypt, trustCert, true))
            {
                _dtSettings.Rows.Remove(rowNew);
                return null;
            }

            return _dtSettings;  
        }

        /// <summary>
        /// True when DBList contains a subkey named after the id. An empty id, a missing DBList key
        /// and any registry error all give false, which PrepareIntegrationForFullRepair reads as
        /// 'definition gone'.
        /// </summary>
        public bool IntegrationDefinitionExists(string uniqueId)
        {
            if (string.IsNullOrEmpty(uniqueId))
                return false;

            try
            {
                using (RegistryKey myIntegration = RegConnection.OpenRegistry("DBList", true, false))
                {
                    if (myIntegration == null)
                        return false;

                    using (RegistryKey integrationKey = myIntegration.OpenSubKey(uniqueId))
                    {
                        return integrationKey != null;
                    }
                }
            }
            catch
            {
                return false;
            }
        }

        /// <summary>  
        /// Zwraca dane ustawień wybranego połączenia  
        /// </summary>  
        /// <param name="uniqueId"></param>  
        /// <returns></returns>  
        public DataTable GetSettingsForBase(string uniqueId)  
        {  
            string currentBase = RegDataBaseManager.GetDataBaseSetting(uniqueId);  
            _curUniqueId = uniqueId;  

            if (_dtSettings != null)  
            {  
                _dtSettings.Clear();  
            }  
            else   
            {  
                _dtSettings = new DataTable();  
                _dtSettings.Columns.Add("CentralGainingInfo", typeof(int));  
                _dtSettings.Columns.Add("ImportToMobile", typeof(int));  
                _dtSettings.Columns.Add("ExportFromMobile", typeof(int));  
                _dtSettings.Columns.Add("CentralUpdateTable", typeof(int));  
                _dtSettings.Columns.Add("Archivization", typeof(int));  
                _dtSettings.Columns.Add("ArchivizationTime", typeof(string));  
                _dtSettings.Columns.Add("GenerateReports", typeof(int));  
                _dtSettings.Columns.Add("CheckReplacement", typeof(int));  
                _dtSettings.AcceptChanges();  
            }  

            // A missing entry is reported as an error rather than filled with defaults; the
            // message tells the user the list will be refreshed.
            if (string.IsNullOrWhiteSpace(currentBase))
            {
                throw new RegConnectionEx("Brak ustawień połączenia w rejestrze. Lista połączeń zostanie odświeżona.");
            }

            // Trailing empty entries are dropped first, so '20;21;22;19;1;30;240;' counts as seven
            // entries.
            string[] set_times = SplitTimingSettings(currentBase);
            
            if (set_times.Length < MinimumTimingSettingsLength)  
            {  
                throw new RegConnectionEx("Błędne dane zapisane w rejestrze. Sprawdź konfigurację połączenia lub usuń i utwórz je ponownie. [" + set_times.Length + "]");  
            }  
            else  
            {  
                DataRow rowNew = _dtSettings.NewRow();
                // Index order: 0 CentralGainingInfo, 1 ImportToMobile, 2 ExportFromMobile, 3
                // CentralUpdateTable, 4 Archivization, 5 GenerateReports, 6 CheckReplacement.
                rowNew["CentralGainingInfo"] = Convert.ToInt32(set_times[0]);
                rowNew["ImportToMobile"] = Convert.ToInt32(set_times[1]);
                rowNew["ExportFromMobile"] = Convert.ToInt32(set_times[2]);
                rowNew["CentralUpdateTable"] = Convert.ToInt32(set_times[3]);
                rowNew["Archivization"] = Convert.ToInt32(set_times[4]);
                // This call may rewrite an eight-entry registry string into seven entries. The
                // database value read next overrides whatever it returns.
                rowNew["ArchivizationTime"] = GetArchivizationTimeFromSettings(uniqueId, set_times);
                string archivizationTimeFromDatabase = GetArchivizationTimeForBaseFromDatabase(uniqueId);
                if (!string.IsNullOrEmpty(archivizationTimeFromDatabase))
                {
                    rowNew["ArchivizationTime"] = archivizationTimeFromDatabase;
                }
                    
                rowNew["GenerateReports"] = Convert.ToInt32(set_times[5]);

                // A six-entry string has no replacement interval, so 240 is used.
                if (set_times.Length == MinimumTimingSettingsLength)
                {
                    rowNew["CheckReplacement"] = 240;
                }
                else
                {
                    rowNew["CheckReplacement"] = Convert.ToInt32(set_times[6]);
                }
                _dtSettings.Rows.Add(rowNew);
                // The schedule is read last: database first, then registry, then manual defaults.
                CurrentScheduleSettings = GetScheduleSettingsForBase(uniqueId);
            }  


            return _dtSettings;  
        }

        /// <summary>
        /// Splits on ';' and drops trailing blank entries. Example: '20;21;22;19;1;30;240;;' splits
        /// into nine entries and returns seven. Null or empty input returns an empty array, which
        /// GetSettingsForBase treats as too short.
        /// </summary>
        private static string[] SplitTimingSettings(string settings)
        {
            if (string.IsNullOrEmpty(settings))
                return new string[0];

            string[] rawSettings = settings.Split(new[] { ';' });
            int length = rawSettings.Length;
            while (length > 0 && string.IsNullOrWhiteSpace(rawSettings[length - 1]))
            {
                length--;
            }

            if (length == rawSettings.Length)
                return rawSettings;

            string[] trimmedSettings = new string[length];
            Array.Copy(rawSettings, trimmedSettings, length);
            return trimmedSettings;
        }

        /// <summary>
        /// With eight or more entries, the time at index 7 is normalized and the registry is
        /// rewritten to the seven-entry form plus a separate ArchivizationTime value. Shorter
        /// strings read that separate value instead, and 02:00 is the last fallback.
        /// </summary>
        private string GetArchivizationTimeFromSettings(string uniqueId, string[] settings)
        {
            if (settings != null && settings.Length >= TransitionalTimingSettingsLength)
            {
                string archivizationTime = NormalizeArchivizationTime(settings[7]);
                NormalizeTransitionalTimingSettings(uniqueId, settings, archivizationTime);
                return archivizationTime;
            }

            string archivizationTimeFromRegistry = GetArchivizationTimeForBaseFromRegistry(uniqueId);
            if (!string.IsNullOrEmpty(archivizationTimeFromRegistry))
                return archivizationTimeFromRegistry;

            return DefaultArchivizationTime;
        }

        /// <summary>
        /// Returns an empty string for every failure: no DBList key, no subkey, no value, or a
        /// registry error.
        /// </summary>
        private string GetArchivizationTimeForBaseFromRegistry(string uniqueId)
        {
            try
            {
                using (RegistryKey myIntegration = RegConnection.OpenRegistry("DBList", true, false))
                using (RegistryKey integrationKey = myIntegration.OpenSubKey(uniqueId))
                {
                    object storedArchivizationTime = integrationKey == null ? null : integrationKey.GetValue("ArchivizationTime");
                    return storedArchivizationTime == null ? string.Empty : NormalizeArchivizationTime(storedArchivizationTime);
                }
            }
            catch
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Best-effort rewrite of an eight-entry string: keeps the first seven entries and stores
        /// the time separately. Errors are swallowed because the caller already has the values it
        /// needs.
        /// </summary>
        private void NormalizeTransitionalTimingSettings(string uniqueId, string[] settings, string archivizationTime)
        {
            if (settings == null || settings.Length < LegacyTimingSettingsLength)
                return;

            try
            {
                RegDataBaseManager.SetDataBaseSetting(uniqueId, BuildLegacyTimingSettings(settings));
                SaveRegistryArchivizationTime(uniqueId, archivizationTime);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Builds the seven-entry form written to the registry. ArchivizationTime is left out
        /// because it has its own registry value and database column.
        /// </summary>
        private string BuildLegacyTimingSettings(DataRow row)
        {
            return string.Join(";", new[]
            {
                row["CentralGainingInfo"].ToString(),
                row["ImportToMobile"].ToString(),
                row["ExportFromMobile"].ToString(),
                row["CentralUpdateTable"].ToString(),
                row["Archivization"].ToString(),
                row["GenerateReports"].ToString(),
                row["CheckReplacement"].ToString()
            });
        }

        /// <summary>
        /// Keeps entries 0 to 6 of a longer array, e.g. '20;21;22;19;1;30;240;03:00' becomes
        /// '20;21;22;19;1;30;240'. The array must have at least seven entries.
        /// </summary>
        private string BuildLegacyTimingSettings(string[] settings)
        {
            string[] legacySettings = new string[MinimumTimingSettingsLength + 1];
            Array.Copy(settings, legacySettings, MinimumTimingSettingsLength + 1);
            return string.Join(";", legacySettings);
        }

        /// <summary>
        /// Creates the connection's subkey when it is missing, so this can run before any other
        /// value exists.
        /// </summary>
        private void SaveRegistryArchivizationTime(string uniqueId, object archivizationTime)
        {
            using (RegistryKey myIntegration = RegConnection.OpenRegistry("DBList", true, true))
            using (RegistryKey integrationKey = myIntegration.OpenSubKey(uniqueId, true) ?? myIntegration.CreateSubKey(uniqueId))
            {
                integrationKey.SetValue("ArchivizationTime", NormalizeArchivizationTime(archivizationTime), RegistryValueKind.String);
            }
        }

        /// <summary>  
        /// Zapisuje wartości ustawień aplikacji  
        /// </summary>  
        /// <returns></returns>  
        public bool SaveSettingsForBase(string serverName, string mobileBaseName, string centralBase, bool encrypt, bool trustCert, bool all)  
        {  
            // Precondition: CreateSettingsForBase or GetSettingsForBase has filled the row. An
            // empty or null table throws here, before the try.
            DataRow row = _dtSettings.Rows[0];  
            string timingSettings = BuildLegacyTimingSettings(row);

            if (!saveCreateIntegrationInformationToDb)  
            {  
                RegDataBaseManager.SetDataBaseSetting(_curUniqueId, timingSettings);
                SaveScheduleSettingsForBase(_curUniqueId, CurrentScheduleSettings ?? CreateExistingScheduleSettings(), row["ArchivizationTime"]);
                return true;  
            }  

            // Declared outside the try so both catch blocks can roll back.
            SqlTransaction transaction = null;

            try  
            {  
                RegData data = new RegData("Data");

                using (SqlConnection connMobile = new SqlConnection(GetStringConnection(serverName, mobileBaseName,
                    VerDataCon.GetUnCryptData(data.GetKeyLogM(), data.GetKey(), data.GetKeySec()),
                    VerDataCon.GetUnCryptData(data.GetKeyLogMp(), data.GetKey(), data.GetKeySec()), encrypt, trustCert)))
                {
                    connMobile.Open();
                    transaction = connMobile.BeginTransaction();
                    // Detected inside the transaction so every later step uses the same answer. A
                    // failed check falls back to the static mobile program code.
                    bool isMobileInwentaryzator = IsMobileInwentaryzatorDatabase(connMobile, transaction);

                    if (all)
                    {
                        // The hash input is '0' + the upper-cased name + '0' in code page 1250, so
                        // 'base' gives '0BASE0'. BitConverter output with the dashes removed is 40
                        // upper-case hex characters.
                        byte[] centralBaseBytes = Encoding.GetEncoding(1250).GetBytes("0" + centralBase.ToUpper() + "0");
                        using (SHA1CryptoServiceProvider sha1 = new SHA1CryptoServiceProvider())
                        {
                            string hash = BitConverter.ToString(sha1.ComputeHash(centralBaseBytes)).Replace("-", "");
                            ExecuteSaveIntegrationSettings(connMobile, transaction, _curUniqueId, centralBase, hash);
                        } 
                    }

                    // The central-information and central-update actions exist only for
                    // non-inventory mobile bases. Import, export and cleanup are saved for every
                    // kind of base.
                    if (!isMobileInwentaryzator)
                    {
                        ExecuteActionSettings(connMobile, transaction, _curUniqueId, Actions.ActionType.IntGetCentralInformation,
                            "Częstotliwość zbierania informacji z tabel bazy RALSAVEL " + DataBases.GetMasterDbPrgCodeName() + "",
                            Convert.ToInt32(row["CentralGainingInfo"]), "min");
                    }

                    ExecuteActionSettings(connMobile, transaction, _curUniqueId, Actions.ActionType.IntImportToMobileDb,
                        "Częstotliwość importu danych do bazy RALSAVEL " + DataBases.GetMobileDbPrgCodeName() + " z bazy RALSAVEL " + DataBases.GetMasterDbPrgCodeName() + "",
                        Convert.ToInt32(row["ImportToMobile"]), "min");

                    ExecuteActionSettings(connMobile, transaction, _curUniqueId, Actions.ActionType.IntExportFromMobileDb,
                        "Częstotliwość eksportu danych z bazy RALSAVEL " + DataBases.GetMobileDbPrgCodeName() + " do bazy RALSAVEL " + DataBases.GetMasterDbPrgCodeName() + "",
                        Convert.ToInt32(row["ExportFromMobile"]), "min");

                    if (!isMobileInwentaryzator)
                    {
                        ExecuteActionSettings(connMobile, transaction, _curUniqueId, Actions.ActionType.IntUpdateCentralInformation,
                            "Częstotliwość importu danych z tabel pośrednich bazy RALSAVEL " + DataBases.GetMasterDbPrgCodeName() + " do tabel końcowych",
                            Convert.ToInt32(row["CentralUpdateTable"]), "min");
                    }

                    // Cleanup frequency is counted in days; the other actions are counted in
                    // minutes.
                    ExecuteActionSettings(connMobile, transaction, _curUniqueId, Actions.ActionType.IntArchivizationTable,
                        "Częstotliwość czyszczenia danych z tabel tymczasowych",
                        Convert.ToInt32(row["Archivization"]), "dzień");

                    if (!isMobileInwentaryzator)
                    {
                        ExecuteActionSettings(connMobile, transaction, _curUniqueId, Actions.ActionType.IntGenerateReports,
                            "Częstotliwość generowania raportów mobilnych",
                            Convert.ToInt32(row["GenerateReports"]), "min");

                        ExecuteActionSettings(connMobile, transaction, _curUniqueId, Actions.ActionType.IntReplacement,
                            "Częstotliwość uwzględniania zastępstw dla kontrahentów",
                            Convert.ToInt32(row["CheckReplacement"]), "min");
                    }
                    else
                    {
                        // Inventory mobile bases mark the report and replacement actions as
                        // deleted and idle instead of saving a frequency.
                        DisableActionSettings(connMobile, transaction, _curUniqueId, Actions.ActionType.IntGenerateReports, Actions.ActionType.IntReplacement);
                    }

                    // Schedule columns and presentation texts are updated in the same transaction
                    // as the frequencies.
                    SaveScheduleSettingsForBase(connMobile, transaction, _curUniqueId, CurrentScheduleSettings ?? CreateExistingScheduleSettings(), row["ArchivizationTime"]);
                    transaction.Commit();
                    // Cleared after commit, so a later failure in the registry writes does not try
                    // to roll back a finished transaction. Such a failure still returns false,
                    // although the database already holds the new values.
                    transaction = null;
                }

                // Registry copies are written after the database commit, so the registry never
                // shows values the database refused.
                RegDataBaseManager.SetDataBaseSetting(_curUniqueId, timingSettings);
                SaveScheduleSettingsForBase(_curUniqueId, CurrentScheduleSettings ?? CreateExistingScheduleSettings(), row["ArchivizationTime"]);

                return true;  
            }  
            catch(SqlException sqlEx)  
            {  
                // Rollback errors are swallowed so that the original SQL error is the one shown.
                RollbackQuietly(transaction);
                ShowOperationError("Zapis parametrów integracji", serverName, mobileBaseName, sqlEx,  
                    "Nie udało się zapisać parametrów integracji w bazie mobilnej.");  
                return false;  
            }  
            catch(Exception ex)  
            {  
                RollbackQuietly(transaction);
                ShowOperationError("Zapis parametrów integracji", serverName, mobileBaseName, ex,
                    "Nie udało się zapisać parametrów integracji.");  
                return false;  
            }  
        }

        /// <summary>
        /// Defaults for a connection created without archived settings: both groups run in cycles.
        /// </summary>
        public static ScheduleSettings CreateNewScheduleSettings()
        {
            return new ScheduleSettings
            {
                ScheduleMode = ScheduleModeAdvanced,
                IntegrationScheduleMode = ScheduleIntervalCycle,
                IntegrationCycleInterval = DefaultIntegrationCycleInterval,
                PeriodicTasksScheduleMode = ScheduleIntervalCycle,
                PeriodicTasksInterval = DefaultPeriodicTasksInterval,
                PeriodicTasksCycleCount = DefaultPeriodicTasksCycleCount
            };
        }

        /// <summary>
        /// Defaults for a connection with no stored schedule: both groups stay manual, so nothing
        /// is converted to cycles.
        /// </summary>
        public static ScheduleSettings CreateExistingScheduleSettings()
        {
            return new ScheduleSettings
            {
                ScheduleMode = ScheduleModeAdvanced,
                IntegrationScheduleMode = ScheduleIntervalManual,
                IntegrationCycleInterval = DefaultIntegrationCycleInterval,
                PeriodicTasksScheduleMode = ScheduleIntervalManual,
                PeriodicTasksInterval = DefaultPeriodicTasksInterval,
                PeriodicTasksCycleCount = DefaultPeriodicTasksCycleCount
            };
        }

        /// <summary>
        /// Builds a schedule from archived SettingsData. An empty ScheduleMode means no schedule
        /// was archived, and the manual defaults are used. Otherwise each field is normalized on
        /// its own, e.g. an IntegrationCycleInterval of 0 becomes 20.
        /// </summary>
        private ScheduleSettings CreateScheduleSettings(SettingsData settingsData)
        {
            if (settingsData == null || string.IsNullOrEmpty(settingsData.ScheduleMode))
                return CreateExistingScheduleSettings();

            return new ScheduleSettings
            {
                ScheduleMode = NormalizeScheduleMode(settingsData.ScheduleMode, ScheduleModeAdvanced),
                IntegrationScheduleMode = NormalizeIntervalMode(settingsData.IntegrationScheduleMode, ScheduleIntervalManual),
                IntegrationCycleInterval = NormalizeInterval(settingsData.IntegrationCycleInterval, DefaultIntegrationCycleInterval),
                PeriodicTasksScheduleMode = NormalizeIntervalMode(settingsData.PeriodicTasksScheduleMode, ScheduleIntervalManual),
                PeriodicTasksInterval = NormalizeInterval(settingsData.PeriodicTasksInterval, DefaultPeriodicTasksInterval),
                PeriodicTasksCycleCount = NormalizeInterval(settingsData.PeriodicTasksCycleCount, DefaultPeriodicTasksCycleCount)
            };
        }

        /// <summary>
        /// Copies a schedule into SettingsData so it is archived together with the timings. A null
        /// schedule copies the manual defaults; a null target does nothing.
        /// </summary>
        private void ApplyScheduleSettings(SettingsData settingsData, ScheduleSettings scheduleSettings)
        {
            if (settingsData == null)
                return;

            ScheduleSettings settings = scheduleSettings ?? CreateExistingScheduleSettings();
            settingsData.ScheduleMode = settings.ScheduleMode;
            settingsData.IntegrationScheduleMode = settings.IntegrationScheduleMode;
            settingsData.IntegrationCycleInterval = settings.IntegrationCycleInterval;
            settingsData.PeriodicTasksScheduleMode = settings.PeriodicTasksScheduleMode;
            settingsData.PeriodicTasksInterval = settings.PeriodicTasksInterval;
            settingsData.PeriodicTasksCycleCount = settings.PeriodicTasksCycleCount;
        }

        /// <summary>
        /// Database values win over registry values. The manual defaults are used when neither
        /// source has a schedule or the registry read fails.
        /// </summary>
        public ScheduleSettings GetScheduleSettingsForBase(string uniqueId)
        {
            ScheduleSettings databaseSettings = GetScheduleSettingsForBaseFromDatabase(uniqueId);
            if (databaseSettings != null)
                return databaseSettings;

            try
            {
                using (RegistryKey myIntegration = RegConnection.OpenRegistry("DBList", true, false))
                using (RegistryKey integrationKey = myIntegration.OpenSubKey(uniqueId))
                {
                    // A missing ScheduleMode value means no schedule was stored, and the other
                    // values are not read.
                    if (integrationKey == null || integrationKey.GetValue("ScheduleMode") == null)
                        return CreateExistingScheduleSettings();

                    return new ScheduleSettings
                    {
                        ScheduleMode = NormalizeScheduleMode(Convert.ToString(integrationKey.GetValue("ScheduleMode")), ScheduleModeAdvanced),
                        IntegrationScheduleMode = NormalizeIntervalMode(Convert.ToString(integrationKey.GetValue("IntegrationScheduleMode")), ScheduleIntervalManual),
                        IntegrationCycleInterval = NormalizeInterval(integrationKey.GetValue("IntegrationCycleInterval"), DefaultIntegrationCycleInterval),
                        PeriodicTasksScheduleMode = NormalizeIntervalMode(Convert.ToString(integrationKey.GetValue("PeriodicTasksScheduleMode")), ScheduleIntervalManual),
                        PeriodicTasksInterval = NormalizeInterval(integrationKey.GetValue("PeriodicTasksInterval"), DefaultPeriodicTasksInterval),
                        PeriodicTasksCycleCount = NormalizeInterval(integrationKey.GetValue("PeriodicTasksCycleCount"), DefaultPeriodicTasksCycleCount)
                    };
                }
            }
            catch
            {
                return CreateExistingScheduleSettings();
            }
        }

        /// <summary>
        /// Returns null instead of throwing for every failure, including unknown or non-numeric ids
        /// and missing columns, so GetScheduleSettingsForBase can fall back to the registry.
        /// </summary>
        private ScheduleSettings GetScheduleSettingsForBaseFromDatabase(string uniqueId)
        {
            try
            {
                string serverName;
                string mobileBaseName;
                string centralBaseName;
                bool encrypt;
                bool trustCert;
                // Connection details come from the cached list, not from parameters, so an id
                // missing from the list yields null.
                if (!TryGetConnectionSettings(uniqueId, out serverName, out mobileBaseName, out centralBaseName, out encrypt, out trustCert))
                    return null;

                RegData data = new RegData("Data");
                using (SqlConnection conn = new SqlConnection(GetStringConnection(serverName, mobileBaseName,
                    VerDataCon.GetUnCryptData(data.GetKeyLogM(), data.GetKey(), data.GetKeySec()),
                    VerDataCon.GetUnCryptData(data.GetKeyLogMp(), data.GetKey(), data.GetKeySec()), encrypt, trustCert)))
                using (SqlCommand command = new SqlCommand("IF COL_LENGTH('dbo.IntDbSettings', 'ScheduleMode') IS NULL\r\nBEGIN\r\n    SELECT CAST(0 AS bit) AS HasScheduleSettings\r\nEND\r\nELSE\r\nBEGIN\r\n    SELECT TOP 1\r\n        CAST(1 AS bit) AS HasScheduleSettings,\r\n        ScheduleMode,\r\n        IntegrationScheduleMode,\r\n        IntegrationCycleInterval,\r\n        PeriodicTasksScheduleMode,\r\n        PeriodicTasksInterval,\r\n        PeriodicTasksCycleCount\r\n    FROM dbo.IntDbSettings WITH(NOLOCK)\r\n    WHERE IntegrationProcessId = @IntegrationProcessId AND IsDeleted = 0\r\nEND", conn))
                {
                    // A non-numeric id throws here, and the catch returns null.
                    command.Parameters.Add("@IntegrationProcessId", SqlDbType.Int).Value = Convert.ToInt32(uniqueId);
                    conn.Open();

                    using (SqlDataReader reader = command.ExecuteReader())
                    {
                        // HasScheduleSettings is 0 when the ScheduleMode column does not exist; no
                        // row for the id also yields null.
                        if (!reader.Read() || !Convert.ToBoolean(reader["HasScheduleSettings"]))
                            return null;

                        return new ScheduleSettings
                        {
                            ScheduleMode = NormalizeScheduleMode(Convert.ToString(reader["ScheduleMode"]), ScheduleModeAdvanced),
                            IntegrationScheduleMode = NormalizeIntervalMode(Convert.ToString(reader["IntegrationScheduleMode"]), ScheduleIntervalManual),
                            IntegrationCycleInterval = NormalizeInterval(reader["IntegrationCycleInterval"], DefaultIntegrationCycleInterval),
                            PeriodicTasksScheduleMode = NormalizeIntervalMode(Convert.ToString(reader["PeriodicTasksScheduleMode"]), ScheduleIntervalManual),
                            PeriodicTasksInterval = NormalizeInterval(reader["PeriodicTasksInterval"], DefaultPeriodicTasksInterval),
                            PeriodicTasksCycleCount = NormalizeInterval(reader["PeriodicTasksCycleCount"], DefaultPeriodicTasksCycleCount)
                        };
                    }
                }
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Returns an empty string on any failure or when the column, row or value is missing;
        /// GetSettingsForBase then keeps the time it already has.
        /// </summary>
        private string GetArchivizationTimeForBaseFromDatabase(string uniqueId)
        {
            try
            {
                string serverName;
                string mobileBaseName;
                string centralBaseName;
                bool encrypt;
                bool trustCert;
                if (!TryGetConnectionSettings(uniqueId, out serverName, out mobileBaseName, out centralBaseName, out encrypt, out trustCert))
                    return string.Empty;

                RegData data = new RegData("Data");
                using (SqlConnection conn = new SqlConnection(GetStringConnection(serverName, mobileBaseName,
                    VerDataCon.GetUnCryptData(data.GetKeyLogM(), data.GetKey(), data.GetKeySec()),
                    VerDataCon.GetUnCryptData(data.GetKeyLogMp(), data.GetKey(), data.GetKeySec()), encrypt, trustCert)))
                using (SqlCommand command = new SqlCommand("IF COL_LENGTH('dbo.IntDbSettings', 'ArchivizationTime') IS NULL\r\nBEGIN\r\n    SELECT NULL\r\nEND\r\nELSE\r\nBEGIN\r\n    SELECT TOP 1 ArchivizationTime FROM dbo.IntDbSettings WITH(NOLOCK) WHERE IntegrationProcessId = @IntegrationProcessId AND IsDeleted = 0\r\nEND", conn))
                {
                    command.Parameters.Add("@IntegrationProcessId", SqlDbType.Int).Value = Convert.ToInt32(uniqueId);
                    conn.Open();
                    object archivizationTime = command.ExecuteScalar();
                    return archivizationTime == null || archivizationTime == DBNull.Value
                        ? string.Empty
                        : NormalizeArchivizationTime(archivizationTime);
                }
            }
            catch
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Looks up server, database names and flags for uniqueId in the cached list, loading the
        /// list when _dtBases is null. Returns true only when the server and mobile names are
        /// present. The central name may be empty, and flags that do not parse stay false.
        /// </summary>
        private bool TryGetConnectionSettings(string uniqueId, out string serverName, out string mobileBaseName, out string centralBaseName, out bool encrypt, out bool trustCert)
        {
            serverName = string.Empty;
            mobileBaseName = string.Empty;
            centralBaseName = string.Empty;
            encrypt = false;
            trustCert = false;

            DataTable basesTable = _dtBases ?? RegDataBaseManager.GetDataBaseList();
            if (basesTable == null)
                return false;

            // Single quotes are doubled so the id cannot break the Select filter.
            DataRow[] rows = basesTable.Select("UniqueId = '" + uniqueId.Replace("'", "''") + "'");
            if (rows.Length == 0)
                return false;

            DataRow row = rows[0];
            serverName = GetRowValue(row, "ServerName");
            mobileBaseName = GetRowValue(row, "mobileBaseName");
            centralBaseName = GetRowValue(row, "centralBaseName");
            bool.TryParse(GetRowValue(row, "encrypt"), out encrypt);
            bool.TryParse(GetRowValue(row, "trustCert"), out trustCert);

            return !string.IsNullOrEmpty(serverName) && !string.IsNullOrEmpty(mobileBaseName);
        }

        /// <summary>
        /// Returns an empty string for a null row, a missing column or DBNull, so callers never see
        /// null.
        /// </summary>
        private string GetRowValue(DataRow row, string columnName)
        {
            return row == null || row.Table == null || !row.Table.Columns.Contains(columnName) || row[columnName] == DBNull.Value
                ? string.Empty
                : row[columnName].ToString();
        }

        /// <summary>
        /// Adds any missing schedule columns, then writes the normalized schedule and archivization
        /// time for the process id and rewrites the action texts. Runs on the caller's connection
        /// and transaction.
        /// </summary>
        private void SaveScheduleSettingsForBase(SqlConnection connection, SqlTransaction transaction, string uniqueId, ScheduleSettings scheduleSettings, object archivizationTime)
        {
            ScheduleSettings settings = scheduleSettings ?? CreateExistingScheduleSettings();
            // Column creation must come before the UPDATE; each ALTER runs only when its column is
            // absent.
            EnsureScheduleColumns(connection, transaction);

            // There is no IsDeleted filter, so every row for the process id gets these values.
            using (SqlCommand command = new SqlCommand("UPDATE dbo.IntDbSettings\r\nSET ScheduleMode = @ScheduleMode,\r\n    IntegrationScheduleMode = @IntegrationScheduleMode,\r\n    IntegrationCycleInterval = @IntegrationCycleInterval,\r\n    PeriodicTasksScheduleMode = @PeriodicTasksScheduleMode,\r\n    PeriodicTasksInterval = @PeriodicTasksInterval,\r\n    PeriodicTasksCycleCount = @PeriodicTasksCycleCount,\r\n    ArchivizationTime = @ArchivizationTime\r\nWHERE IntegrationProcessId = @IntegrationProcessId", connection, transaction))
            {
                command.Parameters.Add("@IntegrationProcessId", SqlDbType.Int).Value = Convert.ToInt32(uniqueId);
                command.Parameters.Add("@ScheduleMode", SqlDbType.NVarChar, 20).Value = NormalizeScheduleMode(settings.ScheduleMode, ScheduleModeAdvanced);
                command.Parameters.Add("@IntegrationScheduleMode", SqlDbType.NVarChar, 20).Value = NormalizeIntervalMode(settings.IntegrationScheduleMode, ScheduleIntervalManual);
                command.Parameters.Add("@IntegrationCycleInterval", SqlDbType.Int).Value = NormalizeInterval(settings.IntegrationCycleInterval, DefaultIntegrationCycleInterval);
                command.Parameters.Add("@PeriodicTasksScheduleMode", SqlDbType.NVarChar, 20).Value = NormalizeIntervalMode(settings.PeriodicTasksScheduleMode, ScheduleIntervalManual);
                command.Parameters.Add("@PeriodicTasksInterval", SqlDbType.Int).Value = NormalizeInterval(settings.PeriodicTasksInterval, DefaultPeriodicTasksInterval);
                command.Parameters.Add("@PeriodicTasksCycleCount", SqlDbType.Int).Value = NormalizeInterval(settings.PeriodicTasksCycleCount, DefaultPeriodicTasksCycleCount);
                command.Parameters.Add("@ArchivizationTime", SqlDbType.VarChar, 5).Value = NormalizeArchivizationTime(archivizationTime);
                command.ExecuteNonQuery();
            }

            UpdateSchedulePresentationInSettingsDetail(connection, transaction, uniqueId, settings, archivizationTime);
        }

        /// <summary>
        /// Rewrites the frequency, unit and display names of IntDbSettingsDetail rows for the
        /// groups in cycle mode. Integration actions 3 to 6 get the cycle interval in minutes.
        /// Periodic actions 11 and 50 get the cycle count plus an estimate of interval × count
        /// minutes, e.g. 20 × 3 = 60. Cleanup action 7 always shows the normalized time.
        /// </summary>
        private void UpdateSchedulePresentationInSettingsDetail(SqlConnection connection, SqlTransaction transaction, string uniqueId, ScheduleSettings scheduleSettings, object archivizationTime)
        {
            ScheduleSettings settings = scheduleSettings ?? CreateExistingScheduleSettings();
            int integrationCycleInterval = NormalizeInterval(settings.IntegrationCycleInterval, DefaultIntegrationCycleInterval);
            int periodicTasksCycleCount = NormalizeInterval(settings.PeriodicTasksCycleCount, DefaultPeriodicTasksCycleCount);
            int estimatedMinutes = integrationCycleInterval * periodicTasksCycleCount;

            // Groups in manual mode keep the text already in the database.
            if (IsScheduleCycle(settings.ScheduleMode, settings.IntegrationScheduleMode))
            {
                using (SqlCommand command = new SqlCommand("UPDATE dbo.IntDbSettingsDetail\r\nSET Frequency = @Frequency,\r\n    Format = N'min',\r\n    ActionName = CASE ActionId\r\n        WHEN 3 THEN N'Cykl integracyjny co ' + CONVERT(nvarchar(20), @Frequency) + N' min - pobranie informacji z bazy RALSAVEL ' + @MasterDbName\r\n        WHEN 4 THEN N'Cykl integracyjny co ' + CONVERT(nvarchar(20), @Frequency) + N' min - import danych do bazy RALSAVEL ' + @MobileDbName\r\n        WHEN 5 THEN N'Cykl integracyjny co ' + CONVERT(nvarchar(20), @Frequency) + N' min - eksport danych do bazy RALSAVEL ' + @MasterDbName\r\n        WHEN 6 THEN N'Cykl integracyjny co ' + CONVERT(nvarchar(20), @Frequency) + N' min - import danych do tabel końcowych'\r\n        ELSE ActionName\r\n    END\r\nWHERE IntegrationProcessId = @IntegrationProcessId AND ActionId IN (3, 4, 5, 6)", connection, transaction))
                {
                    command.Parameters.Add("@IntegrationProcessId", SqlDbType.Int).Value = Convert.ToInt32(uniqueId);
                    command.Parameters.Add("@Frequency", SqlDbType.Int).Value = integrationCycleInterval;
                    command.Parameters.Add("@MasterDbName", SqlDbType.NVarChar, 50).Value = DataBases.GetMasterDbPrgCodeName();
                    command.Parameters.Add("@MobileDbName", SqlDbType.NVarChar, 50).Value = DataBases.GetMobileDbPrgCodeName();
                    command.ExecuteNonQuery();
                }
            }

            if (IsScheduleCycle(settings.ScheduleMode, settings.PeriodicTasksScheduleMode))
            {
                using (SqlCommand command = new SqlCommand("UPDATE dbo.IntDbSettingsDetail\r\nSET Frequency = @Cycles,\r\n    Format = N'cykle',\r\n    ActionName = CASE ActionId\r\n        WHEN 11 THEN N'Zadania cykliczne co ' + CONVERT(nvarchar(20), @Cycles) + N' cykle integracji, około ' + CONVERT(nvarchar(20), @Minutes) + N' min - generowanie raportów mobilnych'\r\n        WHEN 50 THEN N'Zadania cykliczne co ' + CONVERT(nvarchar(20), @Cycles) + N' cykle integracji, około ' + CONVERT(nvarchar(20), @Minutes) + N' min - uwzględnianie zastępstw dla kontrahentów'\r\n        ELSE ActionName\r\n    END\r\nWHERE IntegrationProcessId = @IntegrationProcessId AND ActionId IN (11, 50)", connection, transaction))
                {
                    command.Parameters.Add("@IntegrationProcessId", SqlDbType.Int).Value = Convert.ToInt32(uniqueId);
                    command.Parameters.Add("@Cycles", SqlDbType.Int).Value = periodicTasksCycleCount;
                    command.Parameters.Add("@Minutes", SqlDbType.Int).Value = estimatedMinutes;
                    command.ExecuteNonQuery();
                }
            }

            // The cleanup text is rewritten in every mode, because it only shows the time.
            using (SqlCommand command = new SqlCommand("UPDATE dbo.IntDbSettingsDetail\r\nSET ActionName = N'Czyszczenie danych z tabel tymczasowych o ' + @ArchivizationTime,\r\n    Format = N'dzień'\r\nWHERE IntegrationProcessId = @IntegrationProcessId AND ActionId = 7", connection, transaction))
            {
                command.Parameters.Add("@IntegrationProcessId", SqlDbType.Int).Value = Convert.ToInt32(uniqueId);
                command.Parameters.Add("@ArchivizationTime", SqlDbType.NVarChar, 5).Value = NormalizeArchivizationTime(archivizationTime);
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Simple mode puts every group on cycles whatever its own interval mode; in Advanced mode
        /// each group's mode decides.
        /// </summary>
        private bool IsScheduleCycle(string scheduleMode, string intervalMode)
        {
            return string.Equals(scheduleMode, ScheduleModeSimple, StringComparison.OrdinalIgnoreCase) ||
                string.Equals(intervalMode, ScheduleIntervalCycle, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// One batch adds each of the seven schedule columns when COL_LENGTH reports it missing, so
        /// running it again changes nothing.
        /// </summary>
        private void EnsureScheduleColumns(SqlConnection connection, SqlTransaction transaction)
        {
            using (SqlCommand command = new SqlCommand("IF COL_LENGTH('dbo.IntDbSettings', 'ScheduleMode') IS NULL\r\n    ALTER TABLE [dbo].[IntDbSettings] ADD [ScheduleMode] [nvarchar](20) NULL\r\nIF COL_LENGTH('dbo.IntDbSettings', 'IntegrationScheduleMode') IS NULL\r\n    ALTER TABLE [dbo].[IntDbSettings] ADD [IntegrationScheduleMode] [nvarchar](20) NULL\r\nIF COL_LENGTH('dbo.IntDbSettings', 'IntegrationCycleInterval') IS NULL\r\n    ALTER TABLE [dbo].[IntDbSettings] ADD [IntegrationCycleInterval] [int] NULL\r\nIF COL_LENGTH('dbo.IntDbSettings', 'PeriodicTasksScheduleMode') IS NULL\r\n    ALTER TABLE [dbo].[IntDbSettings] ADD [PeriodicTasksScheduleMode] [nvarchar](20) NULL\r\nIF COL_LENGTH('dbo.IntDbSettings', 'PeriodicTasksInterval') IS NULL\r\n    ALTER TABLE [dbo].[IntDbSettings] ADD [PeriodicTasksInterval] [int] NULL\r\nIF COL_LENGTH('dbo.IntDbSettings', 'PeriodicTasksCycleCount') IS NULL\r\n    ALTER TABLE [dbo].[IntDbSettings] ADD [PeriodicTasksCycleCount] [int] NULL\r\nIF COL_LENGTH('dbo.IntDbSettings', 'ArchivizationTime') IS NULL\r\n    ALTER TABLE [dbo].[IntDbSettings] ADD [ArchivizationTime] [varchar](5) NULL", connection, transaction))
            {
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Registry copy of the schedule under the connection's DBList subkey, created when
        /// missing. Numbers are stored as DWORD values; the modes and the time are strings.
        /// </summary>
        private void SaveScheduleSettingsForBase(string uniqueId, ScheduleSettings scheduleSettings, object archivizationTime)
        {
            ScheduleSettings settings = scheduleSettings ?? CreateExistingScheduleSettings();

            using (RegistryKey myIntegration = RegConnection.OpenRegistry("DBList", true, true))
            using (RegistryKey integrationKey = myIntegration.OpenSubKey(uniqueId, true) ?? myIntegration.CreateSubKey(uniqueId))
            {
                integrationKey.SetValue("ScheduleMode", NormalizeScheduleMode(settings.ScheduleMode, ScheduleModeAdvanced), RegistryValueKind.String);
                integrationKey.SetValue("IntegrationScheduleMode", NormalizeIntervalMode(settings.IntegrationScheduleMode, ScheduleIntervalManual), RegistryValueKind.String);
                integrationKey.SetValue("IntegrationCycleInterval", NormalizeInterval(settings.IntegrationCycleInterval, DefaultIntegrationCycleInterval), RegistryValueKind.DWord);
                integrationKey.SetValue("PeriodicTasksScheduleMode", NormalizeIntervalMode(settings.PeriodicTasksScheduleMode, ScheduleIntervalManual), RegistryValueKind.String);
                integrationKey.SetValue("PeriodicTasksInterval", NormalizeInterval(settings.PeriodicTasksInterval, DefaultPeriodicTasksInterval), RegistryValueKind.DWord);
                integrationKey.SetValue("PeriodicTasksCycleCount", NormalizeInterval(settings.PeriodicTasksCycleCount, DefaultPeriodicTasksCycleCount), RegistryValueKind.DWord);
                integrationKey.SetValue("ArchivizationTime", NormalizeArchivizationTime(archivizationTime), RegistryValueKind.String);
            }
        }

        /// <summary>
        /// Case-insensitive: 'simple' gives 'Simple', while null or unknown text gives
        /// defaultValue.
        /// </summary>
        private static string NormalizeScheduleMode(string value, string defaultValue)
        {
            if (string.Equals(value, ScheduleModeSimple, StringComparison.OrdinalIgnoreCase))
                return ScheduleModeSimple;
            if (string.Equals(value, ScheduleModeAdvanced, StringComparison.OrdinalIgnoreCase))
                return ScheduleModeAdvanced;
            return defaultValue;
        }

        /// <summary>
        /// 'CYCLE' gives 'Cycle'; null or unknown text gives defaultValue.
        /// </summary>
        private static string NormalizeIntervalMode(string value, string defaultValue)
        {
            if (string.Equals(value, ScheduleIntervalCycle, StringComparison.OrdinalIgnoreCase))
                return ScheduleIntervalCycle;
            if (string.Equals(value, ScheduleIntervalManual, StringComparison.OrdinalIgnoreCase))
                return ScheduleIntervalManual;
            return defaultValue;
        }

        /// <summary>
        /// Parses the value's text. 15 or '15' gives 15; null, DBNull (empty text), 'abc', 0 and -5
        /// give defaultValue.
        /// </summary>
        private static int NormalizeInterval(object value, int defaultValue)
        {
            int parsed;
            if (value == null || !int.TryParse(value.ToString(), out parsed) || parsed <= 0)
                return defaultValue;
            return parsed;
        }

        /// <summary>
        /// Returns an 'HH:mm' string. Times under 24 hours parse as a TimeSpan, so '2:05' gives
        /// '02:05'. Other text is tried as a DateTime and its time part is used, so a date-time
        /// string ending in 14:30 gives '14:30'. Null or unreadable values give 02:00.
        /// </summary>
        public static string NormalizeArchivizationTime(object value)
        {
            if (value == null)
                return DefaultArchivizationTime;

            TimeSpan timeSpanValue;
            if (TimeSpan.TryParse(value.ToString(), out timeSpanValue) && timeSpanValue.TotalHours >= 0 && timeSpanValue.TotalHours < 24)
                return timeSpanValue.ToString(@"hh\:mm");

            DateTime dateTimeValue;
            if (DateTime.TryParse(value.ToString(), out dateTimeValue))
                return dateTimeValue.ToString("HH:mm");

            return DefaultArchivizationTime;
        }

        /// <summary>
        /// True only when the central base has a masterPRGKOD.Best entry and the mobile base has an
        /// InwentaryzatorST entry. Connection and query failures give false.
        /// </summary>
        public bool IsBestInwentaryzatorConnection(string serverName, string centralBase, string mobileBase, bool encrypt, bool trustCert)
        {
            try
            {
                RegData data = new RegData("Data");
                string masterConnectionString = GetStringConnection(data, serverName, centralBase, encrypt, trustCert);

                // The mobile base is checked only after the central base qualifies.
                if (!DatabaseHasPrgKod(masterConnectionString, (int)DatabaseList.masterPRGKOD.Best))
                    return false;

                string mobileConnectionString = GetStringConnection(serverName, mobileBase,
                    VerDataCon.GetUnCryptData(data.GetKeyLogM(), data.GetKey(), data.GetKeySec()),
                    VerDataCon.GetUnCryptData(data.GetKeyLogMp(), data.GetKey(), data.GetKeySec()), encrypt, trustCert);

                return DatabaseHasPrgKod(mobileConnectionString, (int)DatabaseList.masterPRGKOD.InwentaryzatorST);
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Opens its own connection and returns true when WAPRODBSTATE has at least one row with
        /// the given code.
        /// </summary>
        private bool DatabaseHasPrgKod(string connectionString, int prgKod)
        {
            using (SqlConnection conn = new SqlConnection(connectionString))
            using (SqlCommand command = new SqlCommand("SELECT TOP 1 1 FROM WAPRODBSTATE WHERE PRGKOD = @PrgKod", conn))
            {
                command.Parameters.Add("@PrgKod", SqlDbType.Int).Value = prgKod;
                conn.Open();
                object result = command.ExecuteScalar();
                return result != null && result != DBNull.Value;
            }
        }

        /// <summary>
        /// Calls IntSettingsSave inside the caller's transaction; uniqueId must parse as an int.
        /// </summary>
        private void ExecuteSaveIntegrationSettings(SqlConnection connection, SqlTransaction transaction, string uniqueId, string centralBase, string hash)
        {
            using (SqlCommand command = new SqlCommand("exec IntSettingsSave @UniqueId, @CentralBase, @Hash", connection, transaction))
            {
                command.Parameters.Add("@UniqueId", SqlDbType.Int).Value = Convert.ToInt32(uniqueId);
                command.Parameters.Add("@CentralBase", SqlDbType.NVarChar, 128).Value = centralBase;
                command.Parameters.Add("@Hash", SqlDbType.NVarChar, 64).Value = hash;
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Calls IntSettingsActionSave for one action. The enum's numeric value is the action id,
        /// and the command text stored with it comes from Actions.GetAction.
        /// </summary>
        private void ExecuteActionSettings(SqlConnection connection, SqlTransaction transaction, string uniqueId, Actions.ActionType actionType, string description, int frequency, string unit)
        {
            using (SqlCommand command = new SqlCommand("exec IntSettingsActionSave @UniqueId, @ActionId, @Description, @Frequency, @Unit, @ActionCommand", connection, transaction))
            {
                command.Parameters.Add("@UniqueId", SqlDbType.Int).Value = Convert.ToInt32(uniqueId);
                command.Parameters.Add("@ActionId", SqlDbType.Int).Value = (int)actionType;
                command.Parameters.Add("@Description", SqlDbType.NVarChar, 255).Value = description;
                command.Parameters.Add("@Frequency", SqlDbType.Int).Value = frequency;
                command.Parameters.Add("@Unit", SqlDbType.NVarChar, 20).Value = unit;
                command.Parameters.Add("@ActionCommand", SqlDbType.NVarChar, 255).Value = Actions.GetAction(actionType);
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// True when the mobile base has an InwentaryzatorST entry. If the query fails, the static
        /// mobile program code decides instead.
        /// </summary>
        private bool IsMobileInwentaryzatorDatabase(SqlConnection connection, SqlTransaction transaction)
        {
            try
            {
                using (SqlCommand command = new SqlCommand("SELECT TOP 1 1 FROM dbo.WAPRODBSTATE WITH(NOLOCK) WHERE PRGKOD = @PrgKod", connection, transaction))
                {
                    command.Parameters.Add("@PrgKod", SqlDbType.Int).Value = (int)DatabaseList.masterPRGKOD.InwentaryzatorST;
                    object value = command.ExecuteScalar();
                    return value != null && value != DBNull.Value;
                }
            }
            catch
            {
                return DatabaseList.GetMasterDbPrgCodeValue(DatabaseManager.DataBaseType.Mobile) == (int)DatabaseList.masterPRGKOD.InwentaryzatorST;
            }
        }

        /// <summary>
        /// Marks each listed action as deleted and idle. One command is reused, with only the
        /// action id changed between executions.
        /// </summary>
        private void DisableActionSettings(SqlConnection connection, SqlTransaction transaction, string uniqueId, params Actions.ActionType[] actionTypes)
        {
            if (actionTypes == null || actionTypes.Length == 0)
                return;

            using (SqlCommand command = new SqlCommand("UPDATE dbo.IntDbSettingsDetail\r\nSET IsDeleted = 1,\r\n    IsWorking = 0\r\nWHERE IntegrationProcessId = @UniqueId AND ActionId = @ActionId", connection, transaction))
            {
                command.Parameters.Add("@UniqueId", SqlDbType.Int).Value = Convert.ToInt32(uniqueId);
                SqlParameter actionParameter = command.Parameters.Add("@ActionId", SqlDbType.Int);

                foreach (Actions.ActionType actionType in actionTypes)
                {
                    actionParameter.Value = (int)actionType;
                    command.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// A null transaction means there is nothing to undo; exceptions from Rollback are
        /// swallowed.
        /// </summary>
        private void RollbackQuietly(SqlTransaction transaction)
        {
            if (transaction == null)
                return;

            try
            {
                transaction.Rollback();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Fills the timing fields and schedule of data from the registry and the mobile database.
        /// As a side effect, GetSettingsForBase replaces _dtSettings, _curUniqueId and
        /// CurrentScheduleSettings, so the shared row afterwards belongs to this connection. Throws
        /// when the timing entry is missing or malformed.
        /// </summary>
        private void FillFrequenciesValues(ref SettingsData data)  
        {  
            DataTable settingsTable = GetSettingsForBase(data.UniqueId);  

            data.CentralGainingInfo = (int)settingsTable.Rows[0]["CentralGainingInfo"];  
            data.ImportToMobile = (int)settingsTable.Rows[0]["ImportToMobile"];  
            data.ExportFromMobile = (int)settingsTable.Rows[0]["ExportFromMobile"];  
            data.CentralUpdateTable = (int)settingsTable.Rows[0]["CentralUpdateTable"];  
            data.Archivization = (int)settingsTable.Rows[0]["Archivization"];
            data.ArchivizationTime = NormalizeArchivizationTime(settingsTable.Rows[0]["ArchivizationTime"]);
            data.GenerateReports = (int)settingsTable.Rows[0]["GenerateReports"];  
            data.CheckReplacement = (int)settingsTable.Rows[0]["CheckReplacement"];
            ApplyScheduleSettings(data, GetScheduleSettingsForBase(data.UniqueId));
        }  
  
        /// <summary>  
        /// Usuwa integrację  
        /// </summary>  
        /// <param name="worker"></param>  
        public void DestroySettings(AppWorker worker)  
        {
            int i = 1; // used for calculating progress percentage  

            List<SettingsData> lista = new List<SettingsData>();
            _failedDestroyIntegrations.Clear();

            // Offered before the loop, so that EnsureStructureReadyForArchive finds equal versions
            // for the connections the user agreed to update.
            ProposeStructureUpdatesBeforeDestroy(worker);

            // Precondition: DtBases must be loaded; a null list throws here.
            foreach (DataRow row in DtBases.Rows)
            {
                // The last row always shows 99; earlier rows use getPercentage with i counting up.
                // Three rows give getPercentage(1, 3), getPercentage(2, 3), then 99.
                int percent = i == DtBases.Rows.Count ? 99 : AppWorker.getPercentage(i++, DtBases.Rows.Count);

                var data = CreateSettingsDataFromRow(row);

                // show progress while database is being connected  
                if (worker != null)  
                {  
                    worker.ReportProgress(0, new ProgressIntegrationData("Nawiązuję połączenie z " + data.ServerName + "   " + data.MobileBaseName, percent, "", 0));  
                }  

                try  
                {  
                    // Inside the try, so a connection with broken settings is reported and the
                    // ones already removed are still archived below.
                    FillFrequenciesValues(ref data);

                    // Standalone or inactive-Mag central bases skip the data exchange but are
                    // still deleted and archived.
                    if (IsStandaloneBestBase(data))  
                    {  
                        if (worker != null)  
                        {  
                            worker.ReportProgress(0, new ProgressIntegrationData("Pomijam wymuszenie integracji dla bazy BEST " + data.CentralBaseName,
                                percent, "Brak procedur integracyjnych po stronie bazy BEST.", 0));  
                        }  
                    }  
                    else  
                    {  
                        // Throws unless the structure versions are equal, before any data is
                        // exchanged.
                        EnsureStructureReadyForArchive(data);
                        RunPobierzWyslij(row, worker);  
                    }  
  
                    if (worker != null)  
                    {  
                        worker.ReportProgress(0, new ProgressIntegrationData("Usuwam konfigurację integracji " + data.CentralBaseName + " -->-- " + data.MobileBaseName,
                            percent, "Proszę czekać...", -1));  
                    }  

                    /*****************************************************************  
                    *    usuwanie bezpośrednio  
                    *****************************************************************/  

                    if (DeleteIntegration(data.UniqueId, data.ServerName, data.MobileBaseName, data.CentralBaseName, data.Encrypt, data.TrustCert, false))  
                    {  
                        // Only connections whose definition was removed are archived, so
                        // RestoreSettings never recreates one that still exists.
                        lista.Add(data);  
                    }  
                    else  
                    {  
                        // The definition remained, so this connection is not archived and the
                        // operation has to be repeated for it.
                        _failedDestroyIntegrations.Add(data.CentralBaseName + " - " + data.MobileBaseName + " (" + data.ServerName + ")\r\nPowód: nie udało się usunąć konfiguracji po przygotowaniu połączenia do archiwizacji.");  
                        if (worker != null)  
                        {  
                            worker.ReportProgress(0, new ProgressIntegrationData("Nie udało się usunąć konfiguracji integracji " + data.CentralBaseName + " -->-- " + data.MobileBaseName,
                                percent, "", 0));  
                            // The pause keeps the failure text visible before the next
                            // connection's progress replaces it.
                            Thread.Sleep(1500);  
                        }  
                    }  

                    if (worker != null)  
                    {  
                        worker.ReportProgress(0, new ProgressIntegrationData("Gotowe " + data.ServerName + "   " + data.MobileBaseName, 100, "Koniec", 100));  
                    }  
                }  
                catch (Exception e)  
                {  
                    // Any exception, whether from settings, structure checks, scripts or deletion,
                    // skips this connection and keeps it out of the archive.
                    _failedDestroyIntegrations.Add(data.CentralBaseName + " -->-- " + data.MobileBaseName + " (" + data.ServerName + ")\r\nPowód: " + e.Message);  
                    if (worker != null)  
                    {  
                        worker.ReportProgress(0, new ProgressIntegrationData("Nie udało się usunąć konfiguracji integracji " + data.CentralBaseName + " -->-- " + data.MobileBaseName,
                            percent, "Należy ręcznie ponowić operację...", 0));  
                        Thread.Sleep(1500);  
                    }  
                }  
            }  
  
            // encrypt settings and save to file  
            EncryptTempSettings(lista);

            // The archive was just written from the successful list. An empty list writes nothing
            // and leaves any existing archive unchanged.
            if (_failedDestroyIntegrations.Count > 0)
            {
                string message = "Nie udało się zarchiwizować i usunąć następujących konfiguracji:\r\n\r\n" + string.Join("\r\n\r\n", _failedDestroyIntegrations) +
                    "\r\n\r\nPo usunięciu przyczyny ponów zatrzymanie i przygotowanie do aktualizacji dla wskazanych połączeń.";
                ShowGuiMessage(message);
            }
        }

        /// <summary>
        /// Shows the collected failures owned by the first open form, marshalling to that form's
        /// thread when called from a worker. With no open forms the dialog has no owner.
        /// </summary>
        private void ShowGuiMessage(string message)
        {
            if (System.Windows.Forms.Application.OpenForms.Count > 0)
            {
                Form mainForm = System.Windows.Forms.Application.OpenForms[0];
                if (mainForm.InvokeRequired)
                {
                    mainForm.Invoke(new System.Windows.Forms.MethodInvoker(delegate()
                    {
                        MessageWindow.Show("Błędy usuwania integracji", message, MessageBoxButtons.OK,
                            MessageBoxIcon.Warning, mainForm);
                    }));
                    return;
                }

                MessageWindow.Show("Błędy usuwania integracji", message, MessageBoxButtons.OK,
                    MessageBoxIcon.Warning, mainForm);
            }
            else
            {
                MessageWindow.Show("Błędy usuwania integracji", message, MessageBoxButtons.OK,
                    MessageBoxIcon.Warning);
            }
        }

        /// <summary>
        /// Copies the id, server, names and flags from a list row. Encrypt and TrustCert must be
        /// 'True' or 'False' text; anything else throws FormatException.
        /// </summary>
        private SettingsData CreateSettingsDataFromRow(DataRow row)
        {
            return new SettingsData
            {
                UniqueId = row["UniqueId"].ToString(),
                ServerName = row["ServerName"].ToString(),
                MobileBaseName = row["MobileBaseName"].ToString(),
                CentralBaseName = row["CentralBaseName"].ToString(),
                Encrypt = bool.Parse(row["Encrypt"].ToString()),
                TrustCert = bool.Parse(row["TrustCert"].ToString())
            };
        }

        /// <summary>
        /// Classifies every connection by structure versions before they are archived. Pairs with
        /// an older central side, a mobile version of at least 9002 and an available script become
        /// candidates. Other mismatches are listed as unsupported, and connections with unreadable
        /// versions are skipped. With several candidates, Yes updates all, No asks per base and
        /// Cancel skips the updates.
        /// </summary>
        private void ProposeStructureUpdatesBeforeDestroy(AppWorker worker)
        {
            List<StructureUpdateCandidate> candidates = new List<StructureUpdateCandidate>();
            List<string> unsupported = new List<string>();

            foreach (DataRow row in DtBases.Rows)
            {
                SettingsData data = CreateSettingsDataFromRow(row);
                int centralVersion;
                int mobileVersion;
                string error;
                // Unreadable versions are not reported here; EnsureStructureReadyForArchive fails
                // for that connection later unless its central base is standalone.
                if (!TryGetStructureVersions(data, out centralVersion, out mobileVersion, out error))
                    continue;

                if (centralVersion == mobileVersion)
                    continue;

                // Only this direction is automatic, matching RepairIntegrationStructures: the
                // central side must be older and the mobile version at least 9002.
                if (centralVersion < mobileVersion && mobileVersion >= 9002)
                {
                    IntegrationUpdateScript updateScript = ResolveUpdateScript(data.ServerName, data.CentralBaseName, data.Encrypt, data.TrustCert, mobileVersion);
                    if (!updateScript.CanRun)
                    {
                        unsupported.Add(FormatStructureCandidate(data, centralVersion, mobileVersion) + "\r\n" + updateScript.MissingMessage);
                        continue;
                    }

                    candidates.Add(new StructureUpdateCandidate
                    {
                        Settings = data,
                        CentralVersion = centralVersion,
                        MobileVersion = mobileVersion,
                        ResourceName = updateScript.ResourceName,
                        ScriptDescription = updateScript.ScriptDescription
                    });
                }
                else
                {
                    unsupported.Add(FormatStructureCandidate(data, centralVersion, mobileVersion));
                }
            }

            // Unsupported pairs are only listed here. DestroySettings still processes them, and
            // they fail at EnsureStructureReadyForArchive unless the central base is standalone.
            if (unsupported.Count > 0)
            {
                ShowOwnedMessage("Wykryto połączenia z niezgodnymi strukturami, których nie można zaktualizować automatycznie z poziomu konfiguratora:\r\n\r\n" +
                    string.Join("\r\n\r\n", unsupported) +
                    "\r\n\r\nZaktualizuj właściwy program Ralsavel Mobile lub struktury po stronie programu centralnego, a następnie ponów operację.",
                    "Niezgodne wersje struktur", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }

            if (candidates.Count == 0)
                return;

            DialogResult applyToAll;
            if (candidates.Count == 1)
            {
                applyToAll = ShowOwnedMessage("Wykryto starszą wersję struktur integracyjnych bazy centralnej:\r\n\r\n" +
                    FormatStructureCandidate(candidates[0]) +
                    "\r\n\r\nCzy zaktualizować struktury automatycznie przed archiwizacją połączenia?",
                    "Aktualizacja struktur", MessageBoxButtons.YesNo, MessageBoxIcon.Question);
            }
            else
            {
                applyToAll = ShowOwnedMessage("Wykryto starszą wersję struktur integracyjnych w kilku bazach centralnych.\r\n\r\n" +
                    string.Join("\r\n\r\n", candidates.Select(FormatStructureCandidate)) +
                    "\r\n\r\nTak - zaktualizuj wszystkie automatycznie.\r\nNie - pytaj przed każdą bazą.\r\nAnuluj - pomiń aktualizację.",
                    "Aktualizacja struktur", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question);
            }

            // Cancel on the multi-base question skips every update.
            if (applyToAll == DialogResult.Cancel)
                return;

            foreach (StructureUpdateCandidate candidate in candidates)
            {
                bool shouldUpdate = applyToAll == DialogResult.Yes;
                if (applyToAll == DialogResult.No)
                {
                    shouldUpdate = ShowOwnedMessage(FormatStructureCandidate(candidate) + "\r\n\r\nCzy zaktualizować tę bazę centralną przed archiwizacją połączenia?",
                        "Aktualizacja struktur", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes;
                }

                if (shouldUpdate)
                {
                    if (worker != null)
                    {
                        worker.ReportProgress(0, new ProgressIntegrationData(
                            "Aktualizuję struktury integracyjne " + candidate.Settings.CentralBaseName,
                            -1, "Wersja " + candidate.CentralVersion + " -> " + candidate.MobileVersion, 0));
                    }

                    // The script's result is not checked here. A failed update shows up when
                    // EnsureStructureReadyForArchive reads the versions again in DestroySettings.
                    SqlScriptUpdater.RunAutoUpdateFromVersionGap(
                        GetStringConnection(new RegData("Data"), candidate.Settings.ServerName,
                            candidate.Settings.CentralBaseName, candidate.Settings.Encrypt, candidate.Settings.TrustCert),
                        candidate.CentralVersion, candidate.MobileVersion, null, candidate.ResourceName,
                        candidate.ScriptDescription);
                }
            }
        }

        private string FormatStructureCandidate(StructureUpdateCandidate candidate)
        {
            return FormatStructureCandidate(candidate.Settings, candidate.CentralVersion, candidate.MobileVersion);
        }

        /// <summary>
        /// Two-line description, e.g. 'C --&gt;-- M (SRV)' followed by 'Centralne: 9100, Mobile:
        /// 9102'.
        /// </summary>
        private string FormatStructureCandidate(SettingsData settings, int centralVersion, int mobileVersion)
        {
            return settings.CentralBaseName + " -->-- " + settings.MobileBaseName + " (" + settings.ServerName + ")\r\n" +
                "Centralne: " + centralVersion + ", Mobile: " + mobileVersion;
        }

        private string FormatUpdateScriptDebugInfo(IntegrationUpdateScript script)
        {
            return string.Empty;
        }

        private IntegrationUpdateScript ResolveUpdateScript(SettingsData settings, int targetVer)
        {
            return ResolveUpdateScript(settings.ServerName, settings.CentralBaseName, settings.Encrypt, settings.TrustCert, targetVer);
        }

        /// <summary>
        /// Chooses between the Best and Mag script families for targetVer. The Best family is used
        /// when the central base is standalone, when its Mag line is older, or when the check could
        /// not connect and the static master code is masterPRGKOD.Best. MissingMessage is set when
        /// the embedded resource does not exist, which makes CanRun false.
        /// </summary>
        private IntegrationUpdateScript ResolveUpdateScript(string serverName, string centralBase, bool encrypt,
            bool trustCert, int targetVer)
        {
            RegData data = new RegData("Data");
            var standaloneBestInfo = IsBestStandaloneOrMagInactive(serverName, centralBase, data, encrypt, trustCert);
            bool standaloneBest = standaloneBestInfo.standalone;
            bool bestInactive = standaloneBestInfo.inactive;
            bool bestConnectedToMagMaster = DatabaseList.PrgKodMasterDataBase == (int)DatabaseList.masterPRGKOD.Best;
            // Example: an unreachable base with master code Best uses the Best script; an
            // unreachable base with any other master code uses the Mag script.
            bool useBestScript = standaloneBest || bestInactive || (!standaloneBestInfo.accessible && bestConnectedToMagMaster);

            string resourceName = useBestScript
                ? SqlScriptUpdater.GetBestUpdateResourceName(targetVer)
                : SqlScriptUpdater.GetMagUpdateResourceName(targetVer);

            string programName = useBestScript ? "RALSAVEL Best" : "RALSAVEL Mag";
            string reason = useBestScript
                ? ((!standaloneBestInfo.accessible && bestConnectedToMagMaster)
                    ? "Nie udało się jednoznacznie sprawdzić aktywności MAG dla bazy BEST, dlatego wybrano bezpieczniejszy skrypt BEST."
                    : "Baza BEST jest rozłączna od aktywnego MAG albo MAG jest w starszej linii wersji.")
                : "MAG jest aktywny dla tej bazy, dlatego używany jest kompletny skrypt MAG.";

            IntegrationUpdateScript result = new IntegrationUpdateScript
            {
                ResourceName = resourceName,
                ScriptDescription = programName,
                Reason = reason
            };

            if (!SqlScriptUpdater.EmbeddedSqlExists(resourceName))
            {
                result.MissingMessage = "Brak zasobu skryptu " + programName + " dla wymaganej wersji struktur " + targetVer + ".";
            }

            return result;
        }

        /// <summary>
        /// Throws unless the central and mobile structure versions are equal; standalone bases are
        /// not checked. The two messages differ only in their advice: an older central side at or
        /// above 9002 is told to update the central structures, other mismatches to update the
        /// programs.
        /// </summary>
        private void EnsureStructureReadyForArchive(SettingsData settings)
        {
            if (IsStandaloneBestBase(settings))
                return;

            int centralVersion;
            int mobileVersion;
            string error;
            if (!TryGetStructureVersions(settings, out centralVersion, out mobileVersion, out error))
                throw new Exception("Nie udało się sprawdzić wersji struktur integracyjnych.\r\n" + error);

            if (centralVersion == mobileVersion)
                return;

            if (centralVersion < mobileVersion && mobileVersion >= 9002)
            {
                throw new Exception("Wersje struktur integracyjnych nadal są niezgodne. Centralne = "
                    + centralVersion + ", Mobile = " + mobileVersion +
                    ". Zaktualizuj struktury centralne i ponów operację.");
            }

            throw new Exception("Wersje struktur integracyjnych są niezgodne. Centralne = "
                + centralVersion + ", Mobile = " + mobileVersion +
                ". Zaktualizuj właściwy program Ralsavel Mobile lub program centralny i ponów operację.");
        }

        /// <summary>
        /// Reads both four-character structure versions and parses them as ints. Both connections
        /// are built by the RegData overload, so the mobile base is also reached with the central
        /// login pair. On failure it returns false with the message in error and both versions at
        /// 0.
        /// </summary>
        private bool TryGetStructureVersions(SettingsData settings, out int centralVersion, out int mobileVersion, out string error)
        {
            centralVersion = 0;
            mobileVersion = 0;
            error = string.Empty;

            try
            {
                RegData data = new RegData("Data");
                using (SqlConnection connCentral = new SqlConnection(GetStringConnection(data, settings.ServerName, settings.CentralBaseName,
                    settings.Encrypt, settings.TrustCert)))
                using (SqlConnection connMobile = new SqlConnection(GetStringConnection(data, settings.ServerName, settings.MobileBaseName,
                    settings.Encrypt, settings.TrustCert)))
                using (SqlCommand commandCentral = new SqlCommand("SELECT TOP 1 LEFT(IntDbStrucVer, 4) FROM MOB_IntDbStrucVer", connCentral))
                using (SqlCommand commandMobile = new SqlCommand("SELECT TOP 1 LEFT(IntDbStrucVer, 4) FROM IntDbStrucVer", connMobile))
                {
                    connCentral.Open();
                    connMobile.Open();

                    string centralText = Convert.ToString(commandCentral.ExecuteScalar());
                    string mobileText = Convert.ToString(commandMobile.ExecuteScalar());

                    if (!int.TryParse(centralText, out centralVersion) || !int.TryParse(mobileText, out mobileVersion))
                    {
                        error = "Nieprawidłowy wpis wersji struktur integracyjnych.";
                        return false;
                    }

                    return true;
                }
            }
            catch (Exception ex)
            {
                error = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// True when the central base has Best without Mag, or a Mag line older than Best. An
        /// unreachable base gives false.
        /// </summary>
        private bool IsStandaloneBestBase(SettingsData settings)
        {
            RegData data = new RegData("Data");
            var standaloneBestInfo = IsBestStandaloneOrMagInactive(settings.ServerName, settings.CentralBaseName, data, settings.Encrypt, settings.TrustCert);
            return standaloneBestInfo.standalone || standaloneBestInfo.inactive;
        }

        /// <summary>  
        /// Odtwarzanie ustawień  
        /// </summary>  
        /// <param name="worker"></param>  
        public void RestoreSettings(AppWorker worker)  
        {  
            StageRestore = 0;  
  
            // No archive means nothing to restore; StageRestore stays 0.
            if (!TempSettingsFileExists())  
                return;  

            StageRestore = 1;  
            // data deserialize  
            List<SettingsData> list = DecryptTempSettings();  

            StageRestore = 2;  

            if (list != null)  
            {  
                int i = 1; // used for calculating progress percentage  

                foreach (SettingsData item in list)  
                {  
                    // Same percentage scheme as DestroySettings: the last item shows 99.
                    int percent = i == list.Count ? 99 : AppWorker.getPercentage(i++, list.Count);  

                    if (worker != null)  
                    {  
                        worker.ReportProgress(0, new ProgressIntegrationData("Waliduję konfigurację integracji " + item.CentralBaseName + " --<-- " + item.MobileBaseName,
                            percent, "Proszę czekać...", 70));  
                    }  

                    /*****************************************************************
                     *    przywracanie bezpośrednio  
                     *****************************************************************/
                    if (ValidateIntegration(item.ServerName, item.CentralBaseName, item.MobileBaseName, item.Encrypt,
                        item.TrustCert, null))  
                    {  
                        if (worker != null)  
                        {  
                            worker.ReportProgress(0, new ProgressIntegrationData("Tworzę konfigurację integracji " + item.CentralBaseName + " --<-- " + item.MobileBaseName,
                                percent, "Proszę czekać...", 90));  
                        }  
  
                        // restartDataTracking is not passed, so the user is asked about restarting
                        // change tracking for each restored connection whose central base reports
                        // tracking as active.
                        if (!CreateIntegration(item.UniqueId, item.ServerName, item.CentralBaseName, item.MobileBaseName,  
                            item.Encrypt, item.TrustCert, item)) {
                            if (worker != null)
                            {
                                worker.ReportProgress(0, new ProgressIntegrationData(
                                    "Nie udało się utworzyć konfiguracji integracji " + item.CentralBaseName +
                                        " --<-- " + item.MobileBaseName,
                                    percent, "", -1));
                                Thread.Sleep(1500);
                            }
                        }
                        else
                        { 

                            if (worker != null)  
                            {  
                                worker.ReportProgress(0, new ProgressIntegrationData("", -1, "Gotowe!", 99));  
                            }  
                        }  
                    }  
                    else  
                    {  
                        if (worker != null)  
                        {  
                            worker.ReportProgress(0, new ProgressIntegrationData(
                                "Nie udało się poprawnie zweryfikować konfiguracji integracji " +
                                    item.CentralBaseName + " --<-- " + item.MobileBaseName,
                                percent, "", -1));  
                            Thread.Sleep(1500);  
                        }  
                    }  
                }  
            }  

            StageRestore = 3;  
            // Deletes any earlier saved copy and moves the archive to TempSettingsPathSaved;
            // TempSettingsFileExists then returns false.
            DeleteTempSettings();  
        }  
  
        /// <summary>  
        /// Ustawia ścieżkę do pliku z ustawieniami tymczasowymi  
        /// </summary>  
        public void InitTempSettingsDirectory()  
        {  
            TempSettingsPath = AppDomain.CurrentDomain.BaseDirectory + "\\tmpConfig.bin";  
        }  

        public void InitTempSettingsSavedDirectory()
        {
            TempSettingsPathSaved = AppDomain.CurrentDomain.BaseDirectory + "\\tmpConfig_saved.bin";
        }
  
        /// <summary>
        /// Only the active archive counts; saved, repair and deactivated copies do not.
        /// </summary>
        public bool TempSettingsFileExists()
        {
            return File.Exists(TempSettingsPath);
        }
  
        private void SaveTempSettings(List<SettingsData> data)  
        {  
            if (data == null || data.Count == 0)
            {
                return;
            }
  
            SaveProtectedTempSettings(data);
        }  

        /// <summary>  
        /// Odtwarzanie danych do obiektu  
        /// </summary>  
        /// <returns></returns>  
        private List<SettingsData> RestoreTempSettings()  
        {
            return DecryptTempSettings();
        }  
  
        /// <summary>  
        /// Szyfrowanie danych do pliku  
        /// </summary>  
        /// <param name="data"></param>  
        private void EncryptTempSettings(List<SettingsData> data)  
        {  
            if (data == null || data.Count == 0)
            {
                return;
            }
  
            SaveProtectedTempSettings(data);
        }  

        /// <summary> 
        /// Odszyfrowanie danych i odtworzenie 
        /// </summary> 
        /// <returns></returns> 
        private List<SettingsData> DecryptTempSettings() 
        { 
            byte[] fileBytes = File.ReadAllBytes(TempSettingsPath);

            if (HasProtectedTempSettingsHeader(fileBytes))
                return ReadProtectedTempSettings(fileBytes);

            return ReadLegacyTempSettings();
        }

        /// <summary>
        /// XML-serializes the list, protects it with DPAPI in machine scope plus
        /// TempSettingsEntropy, and writes the header followed by the ciphertext. Machine scope
        /// lets any account on this computer read the file back, but not another computer.
        /// </summary>
        private void SaveProtectedTempSettings(List<SettingsData> data)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(List<SettingsData>));
            byte[] serializedData;
            using (MemoryStream ms = new MemoryStream())
            {
                serializer.Serialize(ms, data);
                serializedData = ms.ToArray();
            }

            byte[] protectedData = ProtectedData.Protect(serializedData, TempSettingsEntropy, DataProtectionScope.LocalMachine);

            // FileMode.Create truncates an existing archive. This is why callers check
            // TempSettingsFileExists or pass a non-empty list first.
            using (FileStream fileStream = new FileStream(TempSettingsPath, FileMode.Create, FileAccess.Write, FileShare.None))
            {
                fileStream.Write(TempSettingsHeader, 0, TempSettingsHeader.Length);
                fileStream.Write(protectedData, 0, protectedData.Length);
            }
        }

        /// <summary>
        /// False for null or for files shorter than the header; otherwise a byte-by-byte prefix
        /// comparison.
        /// </summary>
        private bool HasProtectedTempSettingsHeader(byte[] fileBytes)
        {
            if (fileBytes == null || fileBytes.Length < TempSettingsHeader.Length)
                return false;

            for (int i = 0; i < TempSettingsHeader.Length; i++)
            {
                if (fileBytes[i] != TempSettingsHeader[i])
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Everything after the header is ciphertext: for a file of N bytes, N minus the header
        /// length bytes are unprotected and then deserialized.
        /// </summary>
        private List<SettingsData> ReadProtectedTempSettings(byte[] fileBytes)
        {
            byte[] protectedData = new byte[fileBytes.Length - TempSettingsHeader.Length];
            Buffer.BlockCopy(fileBytes, TempSettingsHeader.Length, protectedData, 0, protectedData.Length);

            byte[] serializedData = ProtectedData.Unprotect(protectedData, TempSettingsEntropy, DataProtectionScope.LocalMachine);
            XmlSerializer serializer = new XmlSerializer(typeof(List<SettingsData>));
            using (MemoryStream ms = new MemoryStream(serializedData))
            {
                return (List<SettingsData>)serializer.Deserialize(ms);
            }
        }

        private List<SettingsData> ReadLegacyTempSettings()
        {
            IFormatter formatter = new BinaryFormatter();  
            formatter.Binder = new SerializationNamespaceConverter();  

            using (DESCryptoServiceProvider des = new DESCryptoServiceProvider())  
            {  
                ICryptoTransform decryptor = des.CreateDecryptor(Encoding.UTF8.GetBytes("CHANGEME"), IV);  

                using (Stream fs = File.Open(TempSettingsPath, FileMode.Open))  
                using (Stream cs = new CryptoStream(fs, decryptor, CryptoStreamMode.Read))  
                {  
                    return (List<SettingsData>)formatter.Deserialize(cs);  
                }  
            }  
        }

        /// <summary>
        /// Copies a stream into a byte array in 16 KB chunks until Read returns 0.
        /// </summary>
        public static byte[] ReadFully(Stream input)  
        {  
            byte[] buffer = new byte[16 * 1024];  
            using (MemoryStream ms = new MemoryStream())  
            {  
                int read;  
                while ((read = input.Read(buffer, 0, buffer.Length)) > 0)  
                {  
                    ms.Write(buffer, 0, read);  
                }  
                return ms.ToArray();  
            }  
        }  

        /// <summary>
        /// Renames the archive with a timestamp suffix, so TempSettingsFileExists becomes false
        /// without losing the data.
        /// </summary>
        public static void DeactivateTempSettings()  
        {  
            File.Move(TempSettingsPath, TempSettingsPath + ".deactivate_" + DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss"));  
        }  

        /// <summary>  
        /// Usuwa poprzednią kopię zapisanych ustawień i przenosi na jej miejsce plik tymczasowy  
        /// </summary>  
        private void DeleteTempSettings()  
        {
            File.Delete(TempSettingsPathSaved);
            File.Move(TempSettingsPath, TempSettingsPathSaved);  
        }

        /// <summary>
        /// Moves the active archive to 'tmpConfig_repair_&lt;timestamp&gt;.bin' beside it, adding
        /// _1, _2 and so on when that name is taken, and returns the new path. Returns an empty
        /// string when there is no archive.
        /// </summary>
        private string PreserveInactiveRepairArchive()
        {
            if (!File.Exists(TempSettingsPath))
                return string.Empty;

            string directory = Path.GetDirectoryName(TempSettingsPath);
            string sourceName = Path.GetFileNameWithoutExtension(TempSettingsPath);
            string extension = Path.GetExtension(TempSettingsPath);
            string timestamp = DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss");
            string targetPath = Path.Combine(directory, sourceName + "_repair_" + timestamp + extension);

            for (int number = 1; File.Exists(targetPath); number++)
                targetPath = Path.Combine(directory, sourceName + "_repair_" + timestamp + "_" + number + extension);

            File.Move(TempSettingsPath, targetPath);
            return targetPath;
        }

        /// <summary>
        /// An empty path adds no text, so error messages stay unchanged when no archive was moved.
        /// </summary>
        private string FormatInactiveRepairArchiveMessage(string archivePath)
        {
            return string.IsNullOrEmpty(archivePath)
                ? string.Empty
                : "\r\n\r\nZabezpieczone ustawienia zachowano w pliku: " + archivePath;
        }

        /// <summary>
        /// Makes the active archive the saved copy. An existing saved copy is first renamed to
        /// 'tmpConfig_saved_&lt;timestamp&gt;.bin' (with _1, _2 on collision) so it is kept. Does
        /// nothing when there is no active archive.
        /// </summary>
        private void CompleteFullRepairArchive()
        {
            if (!File.Exists(TempSettingsPath))
                return;

            if (File.Exists(TempSettingsPathSaved))
            {
                string directory = Path.GetDirectoryName(TempSettingsPathSaved);
                string sourceName = Path.GetFileNameWithoutExtension(TempSettingsPathSaved);
                string extension = Path.GetExtension(TempSettingsPathSaved);
                string timestamp = DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss");
                string backupPath = Path.Combine(directory, sourceName + "_" + timestamp + extension);

                for (int number = 1; File.Exists(backupPath); number++)
                    backupPath = Path.Combine(directory, sourceName + "_" + timestamp + "_" + number + extension);

                File.Move(TempSettingsPathSaved, backupPath);
            }

            File.Move(TempSettingsPath, TempSettingsPathSaved);
        }

        /// <summary>  
        /// Wykonuje skrypty po odczytaniu i przygotowaniu danych dla Mobile, a przed ich usunięciem  
        /// </summary>  
        /// <param name="row"></param>  
        /// <param name="worker"></param>  
        private void RunPobierzWyslij(DataRow row, AppWorker worker)  
        {  
            SqlConnection connMobile = null;  

            try  
            {  
                RegData data = new RegData("Data");  

                connMobile = new SqlConnection(GetStringConnection(row["ServerName"].ToString(), row["MobilebaseName"].ToString(),
                    VerDataCon.GetUnCryptData(data.GetKeyLogM(), data.GetKey(), data.GetKeySec()),
                    VerDataCon.GetUnCryptData(data.GetKeyLogMp(), data.GetKey(), data.GetKeySec()),
                    bool.Parse(row["encrypt"].ToString()), bool.Parse(row["trustCert"].ToString())));
                ExecuteSqlWithTransientRetry(() => connMobile.Open());  

                List<string> actionsCommand = new List<string>();  
                actionsCommand.Add(Actions.GetAction(Actions.ActionType.IntExportFromMobileDb));  
                actionsCommand.Add(Actions.GetAction(Actions.ActionType.IntUpdateCentralInformation));  
                actionsCommand.Add(Actions.GetAction(Actions.ActionType.IntGetCentralInformation));  
                actionsCommand.Add(Actions.GetAction(Actions.ActionType.IntImportToMobileDb));  
                int i = 1;  
                foreach (string query in actionsCommand)  
                {  
                    if (worker != null)  
                    {  
                        // Progress counts commands, so the second of four reports getPercentage(2,
                        // 4).
                        worker.ReportProgress(0, new ProgressIntegrationData("Baza danych: " + row["MobilebaseName"].ToString() + "...", -1, "Skrypt: " + query, AppWorker.getPercentage(i++, actionsCommand.Count)));  
                    }  

                    using (SqlCommand command = connMobile.CreateCommand())  
                    {  
                        command.CommandText = query;  
                        // Each command may run for 120 seconds, plus one retry after a timeout.
                        command.CommandTimeout = 120;  
                        ExecuteSqlWithTransientRetry(() => command.ExecuteNonQuery());  
                    }  
                }  
            }  
            catch (SqlException e)  
            {  
                if (connMobile != null)  
                {  
                    connMobile.Close();  
                    connMobile.Dispose();  
                    connMobile = null;  
                }  
  
                // The SQL message, plus the inner exception's message when there is one, is
                // wrapped so callers can show a single text.
                throw new Exception("Uwaga!\r\nWystąpił błąd podczas komunikacji z bazą danych RALSAVEL Mobile.\r\n\r\n" + e.Message + (e.InnerException != null ? "\r\n" + e.InnerException.Message : ""));  
            }  
            catch (Exception e)  
            {  
                throw e;  
            }  
            finally  
            {  
                if (connMobile != null)  
                {  
                    connMobile.Close();  
                    connMobile.Dispose();  
                    connMobile = null;  
                }  
            }  
        }  
  
        /// <summary>
        /// Finds the list row for a server and mobile base, ignoring case and surrounding spaces.
        /// '.' and '.\INSTANCE' are compared as the local machine name, so '.\SQL' matches
        /// 'MACHINE\SQL' on a computer named MACHINE. Returns null when the list is not loaded or
        /// nothing matches.
        /// </summary>
        public SettingsData FindIntegrationSettings(string serverName, string mobileBase)
        {
            if (_dtBases == null || string.IsNullOrWhiteSpace(serverName) || string.IsNullOrWhiteSpace(mobileBase))
                return null;

            string normalizedServerName = NormalizeServerNameForComparison(serverName);
            foreach (DataRow row in _dtBases.Rows)
            {
                string rowMobileBase = Convert.ToString(row["MobileBaseName"]).Trim();
                string rowServerName = Convert.ToString(row["ServerName"]);
                if (string.Equals(rowMobileBase, mobileBase.Trim(), StringComparison.OrdinalIgnoreCase) &&
                    string.Equals(NormalizeServerNameForComparison(rowServerName), normalizedServerName, StringComparison.OrdinalIgnoreCase))
                {
                    return CreateSettingsDataFromRow(row);
                }
            }

            return null;
        }

        /// <summary>
        /// True when the mobile base has an IntDbSettings row for this id and this central base;
        /// false when the table is absent. Connection errors are not caught and reach the caller.
        /// </summary>
        public bool IntegrationSettingsExistInDatabase(SettingsData settings)
        {
            if (settings == null || string.IsNullOrWhiteSpace(settings.UniqueId))
                return false;

            RegData data = new RegData("Data");
            using (SqlConnection connection = new SqlConnection(GetStringConnection(settings.ServerName, settings.MobileBaseName,
                VerDataCon.GetUnCryptData(data.GetKeyLogM(), data.GetKey(), data.GetKeySec()),
                VerDataCon.GetUnCryptData(data.GetKeyLogMp(), data.GetKey(), data.GetKeySec()),
                settings.Encrypt, settings.TrustCert)))
            using (SqlCommand command = new SqlCommand("IF OBJECT_ID(N'dbo.IntDbSettings', N'U') IS NULL\r\n    SELECT 0\r\nELSE IF EXISTS (\r\n    SELECT 1\r\n    FROM dbo.IntDbSettings WITH(NOLOCK)\r\n    WHERE IntegrationProcessId = @IntegrationProcessId\r\n      AND RTRIM(DatabaseName) = @CentralBase)\r\n    SELECT 1\r\nELSE\r\n    SELECT 0", connection))
            {
                command.Parameters.Add("@IntegrationProcessId", SqlDbType.Int).Value = Convert.ToInt32(settings.UniqueId);
                command.Parameters.Add("@CentralBase", SqlDbType.NVarChar, 200).Value = settings.CentralBaseName;
                connection.Open();
                return Convert.ToInt32(command.ExecuteScalar()) == 1;
            }
        }

        /// <summary>
        /// '.' becomes the machine name and '.\X' becomes the machine name plus '\X'; other names
        /// are only trimmed.
        /// </summary>
        private static string NormalizeServerNameForComparison(string serverName)
        {
            string normalized = (serverName ?? string.Empty).Trim();
            if (normalized == ".")
                return Environment.MachineName;
            if (normalized.StartsWith(".\\", StringComparison.Ordinal))
                return Environment.MachineName + normalized.Substring(1);
            return normalized;
        }

        /// <summary>
        /// Checks whether the server and mobile base are already listed. The server is upper-cased,
        /// then tried as given, then with a leading '.' replaced by the machine name, and finally
        /// against listed servers that start with '.' after the same replacement.
        /// </summary>
        public bool RowExists(string serverName, string mobileBase)  
        {  
            serverName = serverName.ToUpper();  

            bool result = RowExists(serverName, mobileBase, _dtBases);  

            string machineName = null;  
            if (!result)  
            {  
                machineName = Environment.MachineName;  

                if (serverName.StartsWith("."))  
                {  
                    result = RowExists(serverName.Replace(".", machineName), mobileBase, _dtBases);  
                }  
            }  

            if (!result)  
            {  
                foreach (var r in _dtBases.Rows)  
                {  
                    string sn = ((DataRow)r)["ServerName"].ToString();  
                    if (sn.StartsWith("."))  
                    {  
                        if (serverName == sn.Replace(".", machineName).ToUpper())  
                        {  
                            result = RowExists(sn, mobileBase, _dtBases);  
                            if (result) break;  
                        }  
                    }  
                }  
            }  

            return result;  
        }  

        private bool RowExists(string serverName, string mobileBase, DataTable dtCurrentInt)  
        {  
            return dtCurrentInt.Select(string.Format("ServerName = '{0}' and mobileBasename = '{1}'", serverName, mobileBase)).Length > 0;  
        }  

        /// <summary>
        /// True when the server matches and either database name is already used, so a base cannot
        /// join two connections.
        /// </summary>
        private bool RowExists(string serverName, string centralBase, string mobileBase, DataTable dtCurrentInt)  
        {  
            return dtCurrentInt.Select(string.Format("ServerName = '{0}' and (centralBasename = '{1}' or mobileBasename = '{2}')", serverName, centralBase, mobileBase)).Length > 0;  
        }

        /// <summary>  
        /// Dokonuje walidacji podanych danych połączenia i integracji  
        /// </summary>  
        /// <param name="serverName"></param>  
        /// <param name="centralBase"></param>  
        /// <param name="mobileBase"></param>  
        /// <param name="encrypt"></param>  
        /// <param name="trustCert"></param>  
        /// <param name="dtCurrentInt"></param>  
        /// <param name="progressUI"></param>  
        /// <returns></returns>  
        public bool ValidateIntegration(string serverName, string centralBase, string mobileBase, bool encrypt, bool trustCert, DataTable dtCurrentInt, IProgressUI progressUI = null)  
        {  
            // Upper-cased before the duplicate checks and used in that form for every later
            // connection string and message.
            serverName = serverName.ToUpper();  

            // A null or empty table skips the duplicate check; the restore paths pass null.
            if (dtCurrentInt != null && dtCurrentInt.Rows.Count > 0)  
            {  
                bool result = RowExists(serverName, centralBase, mobileBase, dtCurrentInt);  

                string machineName = null;  
                if (!result)  
                {  
                    machineName = Environment.MachineName;  

                    if (serverName.StartsWith("."))  
                    {  
                        result = RowExists(serverName.Replace(".", machineName), centralBase, mobileBase, dtCurrentInt);  
                    }  
                }  

                if (!result)  
                {  
                    foreach (var r in dtCurrentInt.Rows)  
                    {  
                        string sn = ((DataRow)r)["ServerName"].ToString();  
                        if (sn.StartsWith("."))  
                        {  
                            if (serverName == sn.Replace(".", machineName).ToUpper())  
                            {  
                                result = RowExists(sn, centralBase, mobileBase, dtCurrentInt);  
                                if (result)  
                                    break;  
                            }  
                        }  
                    }  
                }  

                if (result)  
                {  
                    ShowOwnedMessage("Uwaga! Podane połączenie już istnieje lub jedna z baz została użyta w innym procesie integracyjnym. Proszę zdefiniować inne połączenia",
                        "Definicja połączenia", MessageBoxButtons.OK, MessageBoxIcon.Warning);  
                    return false;  
                }  
            }  

            RegData data = new RegData("Data");
            // For SQL-login access, missing credentials end validation with the preparation
            // message before any connection is tried.
            if (!EnsureSqlAccessIsPrepared(data))
                return false;

            SqlConnection connCentral = new SqlConnection(GetStringConnection(serverName, centralBase,  
                VerDataCon.GetUnCryptData(data.GetKeyLogC(), data.GetKey(), data.GetKeySec()),  
                VerDataCon.GetUnCryptData(data.GetKeyLogCp(), data.GetKey(), data.GetKeySec()), encrypt, trustCert));  

            try  
            {  
                connCentral.Open();  
            }  
            catch (SqlException ex)  
            {  
                if (connCentral != null)  
                {  
                    connCentral.Close();  
                    connCentral.Dispose();  
                    connCentral = null;  
                }  

                // Errors that mean SQL access has not been prepared get the preparation message
                // instead of the connection error.
                if (SqlAccess == AuthType.SQL && DatabaseManager.IsSqlAccessPreparationRequired(ex))  
                {  
                    ShowSqlAccessPreparationMessage();  
                }  
                else  
                {  
                    ShowOwnedMessage(BuildConnectionErrorMessage("Walidacja połączenia - połączenie z bazą centralną",
                        serverName, centralBase, "Nie udało się połączyć z bazą centralną.",
                        ex, encrypt, trustCert),
                        "Definicja połączenia", MessageBoxButtons.OK, MessageBoxIcon.Error);  
                }  

                return false;  
            }  

            // IsCompanyExists opens its own connection and shows its own message.
            if (!IsCompanyExists(data, serverName, centralBase, encrypt, trustCert))  
            {  
                connCentral.Dispose();
                return false;  
            }  

            // Not opened yet: SqlDataAdapter.Fill opens and closes it for the PRGKOD and version
            // queries, and it is opened explicitly only further down.
            SqlConnection connMobile = new SqlConnection(GetStringConnection(serverName, mobileBase,  
                VerDataCon.GetUnCryptData(data.GetKeyLogM(), data.GetKey(), data.GetKeySec()),  
                VerDataCon.GetUnCryptData(data.GetKeyLogMp(), data.GetKey(), data.GetKeySec()),  
                encrypt, trustCert));  

            // The static program codes are first taken from DatabaseList. When DatabaseList.PrgKod
            // is initPRGKOD.KonfiguratorIntegracji, they are overwritten with what the databases
            // report.
            DatabaseList.PrgKodMobileDataBase = DatabaseList.GetMasterDbPrgCodeValue(DatabaseManager.DataBaseType.Mobile);  

            if (DatabaseList.PrgKod == DatabaseList.initPRGKOD.KonfiguratorIntegracji)  
            {  
                SqlCommand myCommandZ = new SqlCommand("select PRGKOD from dbo.waprodbstate", connMobile);
                myCommandZ.CommandTimeout = 14400;

                try  
                {  
                    SqlDataAdapter adapterZ = new SqlDataAdapter(myCommandZ);  
                    DataTable dtZ = new DataTable();  

                    adapterZ.Fill(dtZ);  

                    if (dtZ.Rows.Count > 0)  
                    {  
                        // Uses the first row returned, with no ordering. A read failure is shown,
                        // but validation continues with the earlier value.
                        DatabaseList.PrgKodMobileDataBase = Convert.ToInt32(dtZ.Rows[0]["PRGKOD"].ToString());  
                    }  
                }  
                catch (Exception ex)
                {
                    ShowOperationError("Walidacja połączenia - odczyt PRGKOD bazy mobilnej", serverName, mobileBase, ex,
                        "Nie udało się odczytać informacji o typie bazy mobilnej.");
                }  
            }  

            DatabaseList.PrgKodMasterDataBase = DatabaseList.GetMasterDbPrgCodeValue(DatabaseManager.DataBaseType.Central);  
            if (DatabaseList.PrgKod == DatabaseList.initPRGKOD.KonfiguratorIntegracji)  
            {  
                // The master code queried is 3, or 4 when the mobile code is 170. When no row
                // comes back, the earlier value stays.
                string prgkodMaster = "3";  
                if (DatabaseList.PrgKodMobileDataBase == 170)  
                {  
                    prgkodMaster = "4";  
                }  
                SqlCommand myCommand = new SqlCommand("select PRGKOD from dbo.waprodbstate where PRGKOD in (" + prgkodMaster + ") order by PRGKOD", connCentral);
                myCommand.CommandTimeout = 14400;
                try  
                {  
                    SqlDataAdapter adapter = new SqlDataAdapter(myCommand);  
                    DataTable dt = new DataTable();  

                    adapter.Fill(dt);  

                    if (dt.Rows.Count > 0)  
                    {  
                        DatabaseList.PrgKodMasterDataBase = Convert.ToInt32(dt.Rows[0]["PRGKOD"].ToString());  
                    }  
                }  
                catch (Exception ex)
                {
                    ShowOperationError("Walidacja połączenia - odczyt PRGKOD bazy centralnej", serverName, centralBase, ex,
                        "Nie udało się odczytać informacji o typie bazy centralnej.");
                }  
            }  

            /* -------------------------  
             * sprawdzanie licencji  
             * -----------------------*/  
            SqlCommand myCommand2 = new SqlCommand("select top 1  configinfo,@@servername + @@SERVICENAME as Name"  
                + " from dbo.waprodbstate where PRGKOD = " + DatabaseList.PrgKodMasterDataBase, connCentral);
            myCommand2.CommandTimeout = 14400;
            // Licence check: reads ConfigInfo and the server name plus service name for the master
            // program code from the central base.
            try  
            {  
                SqlDataAdapter adapter2 = new SqlDataAdapter(myCommand2);  
                DataTable dt2 = new DataTable();  

                adapter2.Fill(dt2);  

                // No row for the master code means the licence cannot be checked, and the pair is
                // rejected.
                if (dt2.Rows.Count == 0)  
                {  
                    ShowOwnedMessage("Brak odpowiedniej licencji do sprawdzenia wariantu aplikacji RALSAVEL [baza " + centralBase + "]", "Błąd - brak odpowiedniej licencji", MessageBoxButtons.OK, MessageBoxIcon.Error);  
                    if (connCentral != null)  
                    {  
                        connCentral.Close();  
                        connCentral.Dispose();  
                        connCentral = null;  
                    }  
                    return false;  
                }  

                DataRow row = dt2.Rows[0];  

                // A NULL ConfigInfo means no licence has been assigned yet.
                if (row["ConfigInfo"] == DBNull.Value)  
                {  
                    string programName = DataBases.GetMasterDbPrgCodeName();  
                    if (programName == null)  
                        programName = "Mag";  
                    
                    ShowOwnedMessage("W bazie [" + centralBase + "] jeszcze nie przypisano licencji.\n\nW pierwszej kolejności należy zalogować się do programu RALSAVEL " + programName + ", a następnie ponowić próbę połączenia baz w Kreatorze.",
                        "Uwaga - nie przypisano licencji RALSAVEL " + programName, MessageBoxButtons.OK, MessageBoxIcon.Warning);  

                    if (connCentral != null)  
                    {  
                        connCentral.Close();  
                        connCentral.Dispose();  
                        connCentral = null;  
                    }  
                    return false;  
                }  

                // ConfigInfo must equal the upper-case SHA-1 hex of variant name + server name +
                // central program code + upper-cased central base name, encoded in code page 1250,
                // for one of the listed variants.
                string crypto = row["ConfigInfo"].ToString();  
                string name = row["Name"].ToString();  
                System.Text.Encoding enc = Encoding.GetEncoding(1250);  
                SHA1CryptoServiceProvider skrotSHA1 = new SHA1CryptoServiceProvider();  

                int prgkod = DatabaseList.GetMasterDbPrgCodeValue(DatabaseManager.DataBaseType.Central);  
                string prgkod2 = prgkod.ToString();  

                string[] possibleLicences = new string[]  
                {  
                    "BIZNES",  
                    "PRESTIŻ",  
                    "BIURO",  
                    "PRESTIŻ PLUS",  
                    "365 BIZNES",  
                    "365 PRESTIŻ",  
                    "365 PRESTIŻ PLUS",  
                    "365 BIURO",  
                    "365 BIURO PLUS",  
                    "365 PRESTIŻ PLUS ANY",  
                    "365 PRESTIŻ PLUS DUO",  
                    "30 DNI PRESTIŻ",  
                    "30 DNI PRESTIŻ PLUS",  
                    "30 DNI BIURO",  
                    "30 DNI BIURO PLUS"  
                };  

                bool licenceValid = false;  

                // Stops at the first variant whose hash matches; no match rejects the pair.
                foreach (string possibleLicence in possibleLicences)  
                {  
                    byte[] bajty_mail = enc.GetBytes(possibleLicence + name + prgkod2 + centralBase.ToUpper());  
                    byte[] skrot = skrotSHA1.ComputeHash(bajty_mail);  
                    string skrot64testowy = BitConverter.ToString(skrot).Replace("-", "");  

                    if (crypto == skrot64testowy)  
                    {  
                        licenceValid = true;  
                        break;  
                    }  
                }  

                if (!licenceValid)  
                {  
                    ShowOwnedMessage("Aplikacja RALSAVEL " + DataBases.GetMasterDbPrgCodeName() + " [" + centralBase + "] nie jest w odpowiednim wariancie. Proces integracyjny wymaga aby aplikacja była w wariancie co najmniej 'BIZNES'.\n\nPo odtworzeniu bazy programu RALSAVEL " + DataBases.GetMasterDbPrgCodeName() + " z archiwum należy zalogować się do programu, a następnie ponowić próbę połączenia baz.", "Uwaga - niewłaściwa licencja  RALSAVEL " + DataBases.GetMasterDbPrgCodeName(),
                        MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    if (connCentral != null)  
                    {  
                        connCentral.Close();  
                        connCentral.Dispose();  
                        connCentral = null;  
                    }  
                    return false;  
                }  
            }
            catch (SqlException ex)
            {
                ShowOperationError("Walidacja połączenia - sprawdzenie licencji", serverName, centralBase, ex,
                    "Nie udało się sprawdzić wariantu aplikacji RALSAVEL " + DataBases.GetMasterDbPrgCodeName() + ".");
                return false;
            }
            catch (Exception ex)
            {
                ShowOperationError("Walidacja połączenia - sprawdzenie licencji", serverName, centralBase, ex,
                    "Nie udało się sprawdzić wariantu aplikacji RALSAVEL " + DataBases.GetMasterDbPrgCodeName() + ".");
                return false;
            }  

            /* -------------------------  
            * sprawdzanie wersji baz  
            * -----------------------*/  
            SqlCommand intChkVerZC = new SqlCommand("select top 1 PRGWER from dbo.waprodbstate where PRGKOD = " + DatabaseList.PrgKodMasterDataBase + " order by PRGWER desc", connCentral);
            intChkVerZC.CommandTimeout = 14400;
            SqlCommand intChkVerZM = new SqlCommand("select top 1 PRGWER from dbo.waprodbstate where PRGKOD = " + DatabaseList.PrgKodMobileDataBase + " order by PRGWER desc", connMobile);
            intChkVerZM.CommandTimeout = 14400;

            try  
            {  
                SqlDataAdapter adapterZC = new SqlDataAdapter(intChkVerZC);  
                DataTable dtZC = new DataTable();  
                adapterZC.Fill(dtZC);  

                SqlDataAdapter adapterZM = new SqlDataAdapter(intChkVerZM);  
                DataTable dtZM = new DataTable();  
                adapterZM.Fill(dtZM);  

                // A side with no program row stops validation.
                if (dtZC.Rows.Count == 0 || dtZM.Rows.Count == 0)  
                {  
                    ShowOwnedMessage("Brak możliwości sprawdzenia wersji baz", "Błąd", MessageBoxButtons.OK, MessageBoxIcon.Error);  
                    if (connCentral != null)  
                    {  
                        connCentral.Close();  
                        connCentral.Dispose();  
                        connCentral = null;  
                    }  
                    return false;  
                }  

                // The first check compares version lines. '9.10.4' against '9.11.0' both give
                // '9.1' and go on to the pair table below; '9.00.4' against '9.10.4' fails here.
                string masterProgramVersion = dtZC.Rows[0]["PRGWER"].ToString();  
                string masterProgramVersionLine = GetProgramVersionLine(masterProgramVersion);
                string mobileProgramVersion = dtZM.Rows[0]["PRGWER"].ToString();
                string mobileProgramVersionLine = GetProgramVersionLine(mobileProgramVersion);

                if (masterProgramVersionLine != mobileProgramVersionLine)
                {
                    ShowOwnedMessage(BuildProgramVersionMismatchMessage(connCentral.Database, connMobile.Database,
                        masterProgramVersionLine, mobileProgramVersionLine),
                        "Uwaga", MessageBoxButtons.OK, MessageBoxIcon.Warning);

                    if (connCentral != null)
                    {
                        connCentral.Close();
                        connCentral.Dispose();
                        connCentral = null;
                    }
                    return false;
                }
                else  
                {  
                    bool bestWithInventoryStation = DatabaseList.PrgKodMasterDataBase == (int)DatabaseList.masterPRGKOD.Best
                        && DatabaseList.PrgKodMobileDataBase == (int)DatabaseList.masterPRGKOD.InwentaryzatorST;

                    // Inventory mobile bases skip the pair table unless the master is Best.
                    if (DatabaseList.PrgKodMobileDataBase != (int)DatabaseList.masterPRGKOD.InwentaryzatorST || bestWithInventoryStation)  
                    {  
                        // Keys are mobile versions; values are the central versions accepted with
                        // them. A Best master with an inventory mobile base uses its own two
                        // entries.
                        Dictionary<string, List<string>> allowedPairs = new Dictionary<string, List<string>>();  

                        if (!bestWithInventoryStation)  
                        {  
                            allowedPairs.Add("8.90.0", new List<string> { "8.90.0", "8.90.2", "8.90.4" });  
                            allowedPairs.Add("8.90.2", new List<string> { "8.90.2", "8.90.4" });  
                            allowedPairs.Add("8.90.4", new List<string> { "8.91.0", "8.91.6" });  
                            allowedPairs.Add("8.91.0", new List<string> { "8.91.0", "8.91.6" });  

                            allowedPairs.Add("9.00.0", new List<string> { "9.00.0", "9.00.2", "9.00.4" });  
                            allowedPairs.Add("9.00.2", new List<string> { "9.00.0", "9.00.2", "9.00.4", "9.00.6" });  
                            allowedPairs.Add("9.00.4", new List<string> { "9.00.4", "9.00.6", "9.00.8", "9.01.0" });  

                            allowedPairs.Add("9.10.0", new List<string> { "9.10.0", "9.10.2" });  
                            allowedPairs.Add("9.10.2", new List<string> { "9.10.0", "9.10.2", "9.10.4", "9.10.6", "9.10.8" });  
                            allowedPairs.Add("9.10.4", new List<string> { "9.10.4", "9.10.6", "9.10.8", "9.11.0" });  
                            allowedPairs.Add("9.11.0", new List<string> { "9.10.4", "9.10.6", "9.10.8", "9.11.0", "9.11.2" });  
                        }  
                        else  
                        {  
                            // For BEST as master database: only 9.10.4-9.11.0 are supported  
                            allowedPairs.Add("9.10.4", new List<string> { "9.10.0", "9.10.2", "9.11.0" });  
                            allowedPairs.Add("9.11.0", new List<string> { "9.10.0", "9.10.2", "9.11.0" });  
                        }  

                        // Accepts a listed pair, or any two versions that share their first two
                        // parts. Mobile '9.10.4' with central '9.10.9' passes by the fallback;
                        // mobile '9.10.4' with central '9.11.0' passes by the table; mobile
                        // '9.10.2' with central '9.11.0' fails.
                        bool IsCompatible(string mobileVersion, string centralVersion)  
                        {  
                            if (allowedPairs.TryGetValue(mobileVersion, out var allowedCentralVersions) &&  
                                allowedCentralVersions.Contains(centralVersion))  
                            {  
                                return true;  
                            }  

                            // non-strict fallback - same minor version family  
                            var mobileMinor = string.Join(".", mobileVersion.Split('.').Take(2));  
                            var centralMinor = string.Join(".", centralVersion.Split('.').Take(2));  

                            return mobileMinor == centralMinor;  
                        }  

                        // Sprawdzenie kompatybilności  
                        if (!IsCompatible(mobileProgramVersion, masterProgramVersion))  
                        {  
                            ShowOwnedMessage(BuildProgramVersionMismatchMessage(connCentral.Database, connMobile.Database, masterProgramVersion, mobileProgramVersion),  
                                "Uwaga", MessageBoxButtons.OK, MessageBoxIcon.Warning);  

                            if (connCentral != null)  
                            {  
                                connCentral.Close();  
                                connCentral.Dispose();  
                                connCentral = null;  
                            }  

                            return false;  
                        }  
                    }  
                }  
            }  
            catch (SqlException ex)  
            {  
                ShowOperationError("Walidacja połączenia - sprawdzenie wersji baz", serverName,
                    centralBase + " / " + mobileBase, ex, "Nie udało się sprawdzić wersji baz.");  
                return false;  
            }  
            catch (Exception ex)  
            {  
                ShowOperationError("Walidacja połączenia - sprawdzenie wersji baz", serverName,
                    centralBase + " / " + mobileBase, ex, "Nie udało się sprawdzić wersji baz.");  
                return false;  
            }  
            finally  
            {  
                // The central connection is closed on every path out of the version checks; the
                // later steps open their own central connections.
                if (connCentral != null)  
                {  
                    connCentral.Close();  
                    connCentral.Dispose();  
                    connCentral = null;  
                }  
            }  

            try  
            {  
                connMobile.Open();  
            }  
            catch (SqlException ex)  
            {  
                if (connMobile != null)  
                {  
                    connMobile.Close();  
                    connMobile.Dispose();  
                    connMobile = null;  
                }  

                if (SqlAccess == AuthType.SQL && DatabaseManager.IsSqlAccessPreparationRequired(ex))  
                {  
                    ShowSqlAccessPreparationMessage();  
                }  
                else
                {
                    ShowOwnedMessage(BuildConnectionErrorMessage("Walidacja połączenia - połączenie z bazą mobilną",
                        serverName, mobileBase, "Nie udało się połączyć z bazą mobilną.",
                        ex, encrypt, trustCert),
                        "Definicja połączenia", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }

                return false;  
            }

            // Leftover settings are checked only when a connection table was passed, which the
            // restore paths do not do.
            if (dtCurrentInt != null && !EnsureNoOrphanedIntegrationSettings(connMobile, serverName, centralBase, mobileBase, encrypt, trustCert))
            {
                connMobile.Dispose();
                return false;
            }

            // May offer and run an automatic structure update; a false result ends validation.
            if (!IsCheckDBVerStructur(data, serverName, centralBase, mobileBase, encrypt, trustCert, progressUI))
            {
                connMobile.Dispose();
                return false;
            }  

            string ralsavel_validateCentral = Actions.GetAction(Actions.ActionType.IntValidateCentral);  
            try  
            {  
                // -1 is passed as the restart flag here, whereas CreateIntegration passes 0 or 1.
                int restartDataTracking = -1;
                SqlCommand commandIntValidateCentral = new SqlCommand(
                    string.Format(ralsavel_validateCentral, centralBase.Replace("'", "''"), restartDataTracking),
                    connMobile);  
                commandIntValidateCentral.CommandTimeout = 14400;
                object outObj = commandIntValidateCentral.ExecuteScalar();  
                // A non-DBNull scalar is an error text from the action and is shown as it is.
                if (outObj != DBNull.Value)  
                {  
                    connMobile.Dispose();
                    ShowOwnedMessage(outObj.ToString(), "Walidacja połączenia bazy RALSAVEL " + DataBases.GetMasterDbPrgCodeName() + "", MessageBoxButtons.OK, MessageBoxIcon.Error);  
                    return false;  
                }  
            }  
            catch (SqlException ex)  
            {  
                if (connMobile != null)  
                {  
                    connMobile.Close();  
                    connMobile.Dispose();  
                    connMobile = null;  
                }

                ShowOperationError("Walidacja połączenia - IntValidateCentral", serverName, centralBase, ex,
                    "Nie udało się zweryfikować bazy centralnej dla integracji.");  
                return false;  
            }  

            string ralsavel_validate = Actions.GetAction(Actions.ActionType.IntValidate);  
            try  
            {  
                SqlCommand commandIntValidate = new SqlCommand(string.Format(ralsavel_validate, centralBase.Replace("'", "''")), connMobile);
                commandIntValidate.CommandTimeout = 14400;
                object outObj = commandIntValidate.ExecuteScalar();  
                if (outObj != DBNull.Value)  
                {  
                    ShowOwnedMessage(outObj.ToString(), "Walidacja połączenia bazy RALSAVEL Mobile",  
                        MessageBoxButtons.OK, MessageBoxIcon.Error);  
                    return false;  
                }  
            }  
            catch (SqlException ex)  
            {  
                if (connMobile != null)  
                {  
                    connMobile.Close();  
                    connMobile.Dispose();  
                    connMobile = null;  
                }  

                ShowOperationError("Walidacja połączenia - IntValidate", serverName, mobileBase, ex,
                    "Nie udało się zweryfikować bazy mobilnej dla integracji.");  
                return false;  
            }  
            finally  
            {  
                if (connMobile != null)  
                {  
                    connMobile.Close();  
                    connMobile.Dispose();  
                    connMobile = null;  
                }  
            }  

            return true;  
        }

        /// <summary>
        /// Builds the mismatch text with both database names and both versions; used for line
        /// mismatches and pair mismatches alike.
        /// </summary>
        private string BuildProgramVersionMismatchMessage(string centralDatabase, string mobileDatabase, string centralVersion, string mobileVersion)
        {
            return "Bazy programów RALSAVEL " + DataBases.GetMasterDbPrgCodeName() + " [" + centralDatabase + "] i RALSAVEL " + DataBases.GetMobileDbPrgCodeName() + " [" + mobileDatabase + "] nie są w odpowiedniej wersji [ " + centralVersion + " <> " + mobileVersion + " ].\r\n\r\nZaktualizuj program.\r\n\r\nW przypadku odtworzenia bazy programu RALSAVEL " + DataBases.GetMasterDbPrgCodeName() + " z archiwum należy zalogować się do programu, a następnie ponowić próbę połączenia baz.";
        }

        /// <summary>
        /// Reduces a program version to the major part plus the first digit of the minor part:
        /// '9.10.4' gives '9.1', '9.00.2' gives '9.0', and '9..1' gives '9.0'. A value without a
        /// dot is returned trimmed; null or blank gives an empty string.
        /// </summary>
        private string GetProgramVersionLine(string programVersion)
        {
            if (string.IsNullOrWhiteSpace(programVersion))
                return string.Empty;

            string[] parts = programVersion.Split('.');
            if (parts.Length < 2)
                return programVersion.Trim();

            string minorVersion = parts[1];
            if (string.IsNullOrEmpty(minorVersion))
                minorVersion = "0";

            return parts[0] + "." + minorVersion.Substring(0, 1);
        }

        /// <summary>
        /// Shows a four-digit structure version as major.minor.patch: '9102' gives '9.10.2' and
        /// '9002' gives '9.00.2'. Any other text is returned unchanged, and null becomes empty.
        /// </summary>
        private static string FormatStructureVersion(string structureVersion)
        {
            if (string.IsNullOrWhiteSpace(structureVersion) ||
                structureVersion.Length != 4 ||
                !structureVersion.All(char.IsDigit))
            {
                return structureVersion ?? string.Empty;
            }

            return string.Format("{0}.{1:00}.{2}",
                structureVersion.Substring(0, 1),
                int.Parse(structureVersion.Substring(1, 2)),
                structureVersion.Substring(3, 1));
        }

        /// <summary>
        /// Shows a message owned by the most recently opened visible form that is not a wait or
        /// progress window, invoking on that form's thread when needed, so dialogs from worker
        /// threads stay on top of the right window. Without such a form the dialog has no owner.
        /// </summary>
        private DialogResult ShowOwnedMessage(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon)  
        {
            Form owner = null;
            for (int i = Application.OpenForms.Count - 1; i >= 0; i--)
            {
                Form form = Application.OpenForms[i];
                if (IsMessageOwnerCandidate(form))
                {
                    owner = form;
                    break;
                }
            }

            if (owner != null && !owner.IsDisposed)
            {
                if (owner.InvokeRequired)
                {
                    return (DialogResult)owner.Invoke(new Func<DialogResult>(() =>
                        ShowOwnedMessage(owner, text, caption, buttons, icon)));
                }

                return ShowOwnedMessage(owner, text, caption, buttons, icon);
            }

            return MessageWindow.Show(caption, text, buttons, icon);  
        }

        /// <summary>
        /// Skips null, disposed and hidden forms, and the wait and progress windows, which are
        /// matched by type name.
        /// </summary>
        private bool IsMessageOwnerCandidate(Form form)
        {
            if (form == null || form.IsDisposed || !form.Visible)
                return false;

            string typeName = form.GetType().Name;
            if (typeName == "WaitWindow" || typeName == "ProgressForm" || typeName == "DevExpressProgressForm")
                return false;

            return true;
        }  

        /// <summary>
        /// Only SQL-login access needs preparation, and both credential sets are checked.
        /// Exceptions that DatabaseManager does not classify as preparation problems propagate.
        /// </summary>
        private bool EnsureSqlAccessIsPrepared(RegData data)  
        {  
            if (SqlAccess != AuthType.SQL)  
                return true;  

            try  
            {  
                DatabaseManager.EnsureSqlCredentialsAvailable(data, DatabaseManager.DataBaseType.Central);  
                DatabaseManager.EnsureSqlCredentialsAvailable(data, DatabaseManager.DataBaseType.Mobile);  
                return true;  
            }  
            catch (Exception ex) when (DatabaseManager.IsSqlAccessPreparationRequired(ex))  
            {  
                ShowSqlAccessPreparationMessage();  
                return false;  
            }  
        }  

        private DialogResult ShowSqlAccessPreparationMessage()  
        {  
            return ShowOwnedMessage("Ta instalacja wymaga jeszcze przygotowania dostępu do baz. Uruchom Konsolę zarządzającą Ralsavel Mobile i zaloguj się do właściwej bazy. Następnie wróć do konfiguratora i ponów próbę.\r\n\r\nJeśli problem się powtórzy, skontaktuj się z serwisem.",  
                "Wymagane logowanie w Konsoli",  
                MessageBoxButtons.OK,  
                MessageBoxIcon.Warning);  
        }  

        /// <summary>
        /// Brings the owner to the front before showing the dialog, so the dialog is not hidden
        /// behind other windows.
        /// </summary>
        private DialogResult ShowOwnedMessage(Form owner, string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon)  
        {  
            // Zawsze podniesienie okna na wierch, dzięki temu pop-up alert będzie wyświetlony na ekranie  
            owner.BringToFront();  
            owner.Activate();  

            return MessageWindow.Show(caption, text, buttons, icon, owner);  
        }  

        private DialogResult ShowOwnedMessage(string text, string caption, MessageBoxIcon icon)  
        {  
            return ShowOwnedMessage(text, caption, MessageBoxButtons.OK, icon);  
        }

        private string BuildConnectionErrorMessage(string header, Exception ex, bool encrypt, bool trustCert)
        {
            return BuildConnectionErrorMessage("Połączenie z bazą danych", string.Empty, string.Empty, header, ex, encrypt, trustCert);
        }

        /// <summary>
        /// Adds advice about certificate trust when encryption is on without trusting the server
        /// certificate.
        /// </summary>
        private string BuildConnectionErrorMessage(string stage, string server, string database, string userMessage,
            Exception ex, bool encrypt, bool trustCert)
        {
            string message = BuildOperationErrorMessage(stage, server, database, ex, userMessage);

            if (encrypt && !trustCert)
            {
                message += "\r\n\r\nWłączono szyfrowanie bez zaufania certyfikatowi serwera. Jeśli SQL Server używa certyfikatu własnego, zaznacz 'Ufaj cert. serwera' albo skonfiguruj zaufany certyfikat.";
            }

            return message;
        }

        private DialogResult ShowOperationError(string stage, string server, string database, Exception ex, string userMessage)
        {
            return ShowOwnedMessage(
                BuildOperationErrorMessage(stage, server, database, ex, userMessage),
                "Definicja połączenia", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        /// <summary>
        /// Builds a user text followed by a technical line. Consistency errors get a fixed DBCC
        /// CHECKDB text. Otherwise userMessage, or a generic text, is followed by stage-specific
        /// guidance. The technical part is always appended after 'Dla serwisu:'.
        /// </summary>
        private string BuildOperationErrorMessage(string stage, string server, string database, Exception ex, string userMessage)
        {
            SqlException sqlException = ex as SqlException;
            string message;

            if (sqlException != null && IsSqlDatabaseConsistencyError(sqlException))
            {
                message = "SQL Server zgłosił problem spójności danych bazy. Operacja została przerwana.\r\n" +
                    "Wykonaj DBCC CHECKDB dla wskazanej bazy lub skontaktuj się z administratorem SQL.";
            }
            else
            {
                message = string.IsNullOrEmpty(userMessage) ? "Operacja nie mogła zostać zakończona." : userMessage;

                string guidance = BuildUserGuidance(stage);
                if (!string.IsNullOrEmpty(guidance))
                {
                    message += "\r\n" + guidance;
                }
            }

            message += "\r\n\r\nDla serwisu: " + BuildTechnicalErrorInfo(stage, server, database, ex);
            return message;
        }

        /// <summary>
        /// Picks advice by substrings of the stage text. Order matters: 'IntValidateCentral' is
        /// tested before 'IntValidate', which it contains, so central validation stages get the
        /// central advice.
        /// </summary>
        private string BuildUserGuidance(string stage)
        {
            if (ContainsStage(stage, "połączenie z bazą centralną"))
                return "Sprawdź dostępność serwera SQL, nazwę bazy centralnej oraz ustawienia szyfrowania i certyfikatu.";
            if (ContainsStage(stage, "połączenie z bazą mobilną"))
                return "Sprawdź dostępność serwera SQL, nazwę bazy mobilnej oraz ustawienia szyfrowania i certyfikatu.";
            if (ContainsStage(stage, "IntValidateCentral"))
                return "Sprawdź, czy wybrana baza centralna jest prawidłową bazą RALSAVEL " + DataBases.GetMasterDbPrgCodeName() + " i czy została przygotowana do współpracy z Ralsavel Mobile.";
            if (ContainsStage(stage, "IntValidate"))
                return "Sprawdź, czy wybrana baza mobilna jest prawidłową bazą RALSAVEL " + DataBases.GetMobileDbPrgCodeName() + " i czy ma zgodne struktury integracyjne.";
            if (ContainsStage(stage, "IntManageCentral") || ContainsStage(stage, "śledzenia zmian"))
                return "Sprawdź dostępność bazy centralnej oraz poprawność struktur śledzenia zmian integracji.";
            if (ContainsStage(stage, "IntSettingsDelete"))
                return "Sprawdź, czy usługa integracji jest zatrzymana oraz czy bazy mobilna i centralna są dostępne.";
            if (ContainsStage(stage, "Zapis parametrów"))
                return "Sprawdź dostępność bazy mobilnej oraz aktualność procedur zapisu ustawień integracji.";
            if (ContainsStage(stage, "wersji struktur"))
                return "Sprawdź, czy struktury integracyjne w bazie centralnej i mobilnej są dostępne oraz zgodne pod względem wersji.";
            if (ContainsStage(stage, "wersji baz"))
                return "Sprawdź, czy baza centralna i mobilna pochodzą ze zgodnych wersji programów RALSAVEL.";
            if (ContainsStage(stage, "licencji"))
                return "Sprawdź, czy baza centralna ma przypisaną właściwą licencję programu RALSAVEL.";
            if (ContainsStage(stage, "PRGKOD bazy centralnej"))
                return "Sprawdź, czy wybrana baza centralna jest bazą właściwego programu RALSAVEL.";
            if (ContainsStage(stage, "PRGKOD bazy mobilnej"))
                return "Sprawdź, czy wybrana baza mobilna jest bazą właściwego programu RALSAVEL Mobile.";
            if (ContainsStage(stage, "istnienia bazy centralnej"))
                return "Sprawdź, czy baza centralna istnieje na wskazanym serwerze SQL.";

            return string.Empty;
        }

        /// <summary>
        /// Runs the delegate. When the first attempt throws a timeout-like SqlException, it waits
        /// TransientSqlRetryDelayMs and runs the delegate once more; a second exception is not
        /// caught. Other exceptions are rethrown unchanged.
        /// </summary>
        private T ExecuteSqlWithTransientRetry<T>(Func<T> execute)
        {
            try
            {
                return execute();
            }
            catch (Exception ex)
            {
                if (!IsTransientSqlTimeout(ex))
                    throw;

                Thread.Sleep(TransientSqlRetryDelayMs);
                return execute();
            }
        }

        /// <summary>
        /// Void wrapper: the action is turned into a delegate that returns null.
        /// </summary>
        private void ExecuteSqlWithTransientRetry(Action execute)
        {
            ExecuteSqlWithTransientRetry<object>(() =>
            {
                execute();
                return null;
            });
        }

        /// <summary>
        /// Consistency errors are excluded first, so they are never retried. Otherwise any error
        /// numbered -2 (client timeout) or 1222 (lock request timeout), or any message containing
        /// one of the listed timeout phrases in English or Polish, counts as transient.
        /// </summary>
        private bool IsTransientSqlTimeout(Exception ex)
        {
            SqlException sqlException = ex as SqlException;
            if (sqlException == null)
                return false;

            if (IsSqlDatabaseConsistencyError(sqlException))
                return false;

            foreach (SqlError error in sqlException.Errors)
            {
                if (error.Number == -2 || error.Number == 1222)
                    return true;

                string message = error.Message ?? string.Empty;
                if (message.IndexOf("timeout", StringComparison.OrdinalIgnoreCase) >= 0 ||
                    message.IndexOf("limit czasu", StringComparison.OrdinalIgnoreCase) >= 0 ||
                    message.IndexOf("operacji oczekiwania", StringComparison.OrdinalIgnoreCase) >= 0 ||
                    message.IndexOf("server is not responding", StringComparison.OrdinalIgnoreCase) >= 0)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Case-insensitive substring test; a null or empty stage matches nothing.
        /// </summary>
        private bool ContainsStage(string stage, string value)
        {
            return !string.IsNullOrEmpty(stage) &&
                stage.IndexOf(value, StringComparison.OrdinalIgnoreCase) >= 0;
        }

        /// <summary>
        /// Example: stage 'X', server 'S', database 'D' and a SqlException with two errors both
        /// numbered 50000 give 'etap: X; serwer: S; baza: D; SQL: 50000', followed by the
        /// procedure, line, class and state of the first error. Non-SQL exceptions add only the
        /// type name.
        /// </summary>
        private string BuildTechnicalErrorInfo(string stage, string server, string database, Exception ex)
        {
            StringBuilder info = new StringBuilder();
            info.Append("etap: ").Append(string.IsNullOrEmpty(stage) ? "nieokreślony" : stage);
            if (!string.IsNullOrEmpty(server))
                info.Append("; serwer: ").Append(server);
            if (!string.IsNullOrEmpty(database))
                info.Append("; baza: ").Append(database);

            SqlException sqlException = ex as SqlException;
            if (sqlException != null)
            {
                SqlError primaryError = GetPrimarySqlError(sqlException);
                info.Append("; SQL: ").Append(GetSqlErrorNumbers(sqlException));
                if (primaryError != null)
                {
                    if (!string.IsNullOrEmpty(primaryError.Procedure))
                        info.Append("; procedura: ").Append(primaryError.Procedure);
                    if (primaryError.LineNumber > 0)
                        info.Append("; linia: ").Append(primaryError.LineNumber);
                    info.Append("; klasa: ").Append(primaryError.Class).Append("; stan: ").Append(primaryError.State);
                }
            }
            else if (ex != null)
            {
                info.Append("; typ: ").Append(ex.GetType().Name);
            }

            return info.ToString();
        }

        /// <summary>
        /// Returns the first error of the collection, or null when there is none.
        /// </summary>
        private SqlError GetPrimarySqlError(SqlException ex)
        {
            if (ex == null || ex.Errors == null || ex.Errors.Count == 0)
                return null;

            return ex.Errors[0];
        }

        /// <summary>
        /// Distinct error numbers in order of appearance, comma-separated; 'brak' when the
        /// collection is empty.
        /// </summary>
        private string GetSqlErrorNumbers(SqlException ex)
        {
            if (ex == null || ex.Errors == null || ex.Errors.Count == 0)
                return "brak";

            List<string> numbers = new List<string>();
            foreach (object item in ex.Errors)
            {
                string number = ((SqlError)item).Number.ToString();
                if (!numbers.Contains(number))
                    numbers.Add(number);
            }

            return string.Join(",", numbers.ToArray());
        }

        /// <summary>
        /// True when any error has one of the listed numbers or a message with one of the listed
        /// phrases. A match prevents retries and list-only deletes.
        /// </summary>
        private bool IsSqlDatabaseConsistencyError(SqlException ex)
        {
            if (ex == null)
                return false;

            foreach (SqlError error in ex.Errors)
            {
                if (error.Number == 605 || error.Number == 823 || error.Number == 824 || error.Number == 825 ||
                    error.Number == 8901 || error.Number == 8902 || error.Number == 8906 || error.Number == 8928 ||
                    error.Number == 8939 || error.Number == 8944 || error.Number == 8966 || error.Number == 8978 ||
                    error.Number == 8992)
                {
                    return true;
                }

                string message = error.Message ?? string.Empty;
                if (message.IndexOf("logical page", StringComparison.OrdinalIgnoreCase) >= 0 ||
                    message.IndexOf("allocation unit", StringComparison.OrdinalIgnoreCase) >= 0 ||
                    message.IndexOf("DBCC CHECKDB", StringComparison.OrdinalIgnoreCase) >= 0 ||
                    message.IndexOf("niezgodność podczas operacji wewnętrznej", StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    return true;
                }
            }

            return false;
        }  

        /// <summary>
        /// Returns false with a message when the central base's FIRMA table has no row with
        /// ID_FIRMY above 0. The program-code lookup only chooses the wording, and a failed lookup
        /// leaves the program name blank. SqlDataAdapter.Fill opens and closes the connection
        /// itself.
        /// </summary>
        private bool IsCompanyExists(RegData data, string serverName, string centralBase, bool encrypt, bool trustCert)  
        {  
            using (SqlConnection connCentral = new SqlConnection(GetStringConnection(data, serverName, centralBase, encrypt, trustCert)))  
            using (SqlCommand command = new SqlCommand("SELECT TOP 1 1 FROM FIRMA WHERE ID_FIRMY > 0", connCentral))  
            using (SqlDataAdapter adapter = new SqlDataAdapter(command))  
            using (DataTable dt = new DataTable())  
            {
                adapter.Fill(dt);

                if (dt.Rows.Count == 0)
                {
                    // sprawdź rodzaj programu
                    SqlCommand myCommandZ = new SqlCommand("SELECT TOP 1 PRGKOD FROM WAPRODBSTATE ORDER BY PRGKOD", connCentral);
                    int prgKod = 0;
                    myCommandZ.CommandTimeout = 14400;

                    try
                    {
                        SqlDataAdapter adapterZ = new SqlDataAdapter(myCommandZ);
                        DataTable dtZ = new DataTable();
                        adapterZ.Fill(dtZ);

                        if (dtZ.Rows.Count > 0)
                        {
                            prgKod = Convert.ToInt32(dtZ.Rows[0]["PRGKOD"].ToString());
                        }
                    }
                    catch { }

                    ShowOwnedMessage("Proszę dodać dane firmy w programie RALSAVEL " +
                        ((prgKod == (int)DatabaseList.masterPRGKOD.Best)
                            ? "Best" :
                            (prgKod == 0) ? "" : "Mag") +
                        " w bazie " + centralBase + ", a następnie ponownie uruchomić konfigurację.",
                        "Uzupełnij dane firmy", MessageBoxButtons.OK, MessageBoxIcon.Warning);

                    return false;
                }  
            }  

            return true;  
        }  

        /// <summary>  
        /// Sprawdza wersje baz danych w bazie mobilnej i centralnej  
        /// </summary>  
        /// <param name="data"></param>  
        /// <param name="serverName"></param>  
        /// <param name="centralBase"></param>  
        /// <param name="mobileBase"></param>  
        /// <param name="encrypt"></param>  
        /// <param name="trustCert"></param>  
        /// <returns></returns>  
        private bool IsCheckDBVerStructur(RegData data, string serverName, string centralBase, string mobileBase, bool encrypt,  
            bool trustCert, IProgressUI progressUI = null)  
        {  
            string queryStringCentralBase = "SELECT TOP 1 LEFT(IntDbStrucVer, 4) FROM MOB_IntDbStrucVer";  
            string queryStringMobileBase = "SELECT TOP 1 LEFT(IntDbStrucVer, 4) FROM IntDbStrucVer";  

            using (SqlConnection connCentral = new SqlConnection(GetStringConnection(data, serverName, centralBase, encrypt,  
                trustCert)))  
            using (SqlConnection connMobile = new SqlConnection(GetStringConnection(data, serverName, mobileBase, encrypt, trustCert)))  
            using (SqlCommand commandCentral = new SqlCommand(queryStringCentralBase, connCentral))  
            using (SqlCommand commandMobile = new SqlCommand(queryStringMobileBase, connMobile))  
            {  
                try  
                {  
                    connCentral.Open();  
                    connMobile.Open();  

                    // Null results (no row) become null strings and are caught by the emptiness
                    // checks.
                    string ver_central = commandCentral.ExecuteScalar()?.ToString();
                    string ver_mobile = commandMobile.ExecuteScalar()?.ToString();

                    if (String.IsNullOrEmpty(ver_central))  
                    {  
                        if (ShowOwnedMessage("Brak wpisu o strukturach integracyjnych bazy centralnej RALSAVEL " + DataBases.GetMasterDbPrgCodeName() +
                            ".\n\nWymagana jest aktualizacja struktur integracyjnych programu centralnego.\n\nOtworzyć stronę z poprawką?\n" +
                            "https://downloads.example/plikownia/Mobile", "Brak wpisu o strukturach integracyjnych",
                            MessageBoxButtons.YesNo, MessageBoxIcon.Error) == DialogResult.Yes)
                        {
                            Process.Start(@"https://downloads.example/plikownia/Mobile/RALSAVEL%20Mobile%209.00.2/");
                        }
                        return false;  
                    }  

                    if (String.IsNullOrEmpty(ver_mobile))  
                    {  
                        ShowOwnedMessage("Proszę zaktualizować program Konsola zarządzająca do zgodnej wersji z systemem RALSAVEL " + DataBases.GetMasterDbPrgCodeName() + ".",
                            "Brak wpisu o strukturach integracyjnych Mobile", MessageBoxIcon.Error);  
                        return false;  
                    }  

                    if (ver_central != ver_mobile)  
                    {  
                        int verCentral;
                        // Unparseable texts leave 0, so a non-numeric central text counts as older
                        // than any positive mobile version.
                        int.TryParse(ver_central, out verCentral);
                        int verMobile;
                        int.TryParse(ver_mobile, out verMobile);

                        if (verCentral < verMobile)
                        {
                            // Formats the mobile version for the page name: 8901 gives '8.90.1'
                            // and 9102 gives '9.10.2'.
                            string mobileVerString = string.Format("{0}.{1}0.{2}",
                                verMobile / 1000,
                                (verMobile / 100) % 10,
                                verMobile % 10);

                            if (verMobile < 9002)
                            {
                            if (ShowOwnedMessage("Wersje struktur integracyjnych są niezgodne.\n\nWersja struktur Mobilnych: " + ver_mobile + "\nWersja struktur Centralnych: " + ver_central + "\n\nTa wersja wymaga ręcznej aktualizacji struktur programu centralnego.\n\nOtworzyć stronę z poprawką?\nhttps://downloads.example/plikownia/Mobile/RALSAVEL Mobile " + mobileVerString + "/",
                                "Aktualizacja struktur integracyjnych", MessageBoxButtons.YesNo, MessageBoxIcon.Warning) == DialogResult.Yes)
                            {
                                Process.Start(@"https://downloads.example/plikownia/Mobile/RALSAVEL%20Mobile%20" + mobileVerString + "/");
                            }
                                return false;
                            }

                            IntegrationUpdateScript updateScript = ResolveUpdateScript(serverName, centralBase, encrypt, trustCert, verMobile);
                            if (!updateScript.CanRun)
                            {
                                ShowOwnedMessage("Wersje struktur integracyjnych są niezgodne.\n\nWersja struktur Mobilnych: " + ver_mobile + "\nWersja struktur Centralnych: " + ver_central + "\n\n" + updateScript.MissingMessage,
                                    "Aktualizacja struktur integracyjnych",
                                    MessageBoxButtons.OK, MessageBoxIcon.Warning);
                                return false;
                            }

                            string message = "Wersje struktur integracyjnych są niezgodne.\n\nWersja struktur Mobilnych: " + ver_mobile + "\nWersja struktur Centralnych: " + ver_central + "\n\nCzy zaktualizować automatycznie struktury bazy centralnej do wersji " + ver_mobile + "?"
                                + FormatUpdateScriptDebugInfo(updateScript);
                            DialogResult shouldUpdate = ShowOwnedMessage(message,
                                "Aktualizacja struktur integracyjnych",
                                MessageBoxButtons.YesNo, MessageBoxIcon.Question);

                            if (shouldUpdate == DialogResult.Yes)
                            {
                                if (progressUI != null)
                                {
                                    progressUI.ShowProgressBar();
                                }
                                bool updated = SqlScriptUpdater.RunAutoUpdateFromVersionGap(
                                    GetStringConnection(data, serverName, centralBase, encrypt, trustCert),
                                    verCentral, verMobile, progressUI, updateScript.ResourceName, updateScript.ScriptDescription);
                                // The recursion ends when the versions match, the user declines,
                                // or an update reports failure.
                                return updated ? IsCheckDBVerStructur(data, serverName, centralBase, mobileBase, encrypt, trustCert, progressUI) : false;
                            }
                            else
                            {
                                return false;
                            }
                        }
                        else if (verCentral > verMobile)
                        {
                            ShowOwnedMessage("Wersja struktur integracyjnych bazy centralnej RALSAVEL jest nowsza niż wersja struktur bazy mobilnej.\n\nWersja struktur Mobilnych: " + ver_mobile + "\nWersja struktur Centralnych: " + ver_central + "\n\nZaktualizuj program Konsola zarządzająca do zgodnej wersji.",
                                "Niezgodny wpis o strukturach integracyjnych Mobile", MessageBoxIcon.Error);
                        }

                        return false;  
                    }  
                }  
                catch (SqlException e)
                {  
                    ShowOperationError("Walidacja połączenia - sprawdzenie wersji struktur", serverName,
                        centralBase + " / " + mobileBase, e, "Nie udało się sprawdzić wersji struktur integracyjnych.");  
                    return false;  
                }  
                catch (Exception ex)
                {  
                    if (IsMissingStructureMetadataError(ex))
                    {
                        if (ShowOwnedMessage("Brak wpisu o strukturach integracyjnych bazy centralnej RALSAVEL.\n\nWymagana jest aktualizacja struktur integracyjnych programu centralnego.\n\nOtworzyć stronę z poprawką?\nhttps://downloads.example/plikownia/Mobile",
                            "Brak wpisu o strukturach integracyjnych", MessageBoxButtons.YesNo, MessageBoxIcon.Error) == DialogResult.Yes)
                        {
                            Process.Start(@"https://downloads.example/plikownia/Mobile/");
                        }
                    }
                    else
                    {
                        ShowOperationError("Walidacja połączenia - sprawdzenie wersji struktur", serverName,
                            centralBase + " / " + mobileBase, ex,
                            "Nie udało się sprawdzić wersji struktur integracyjnych.");
                    }
                    return false;  
                }  
            }  

            return true;  
        }  

        /// <summary>
        /// Recognizes missing-table errors by message text, such as 'Invalid object name' or one of
        /// the structure table names.
        /// </summary>
        private bool IsMissingStructureMetadataError(Exception ex)
        {
            if (ex == null || string.IsNullOrEmpty(ex.Message))
                return false;

            string message = ex.Message;
            return message.IndexOf("MOB_IntDbStrucVer", StringComparison.OrdinalIgnoreCase) != -1
                || message.IndexOf("IntDbStrucVer", StringComparison.OrdinalIgnoreCase) != -1
                || message.IndexOf("Invalid object name", StringComparison.OrdinalIgnoreCase) != -1
                || message.IndexOf("Nieprawidłowa nazwa obiektu", StringComparison.OrdinalIgnoreCase) != -1;
        }

        /// <summary>  
        /// Sprawdza czy baza jest BEST bez MAG albo czy MAG jest stara  
        /// </summary>  
        /// <param name="serverName"></param>  
        /// <param name="baseName"></param>  
        /// <param name="data"></param>  
        /// <param name="encrypt"></param>  
        /// <param name="trustCert"></param>  
        /// <returns></returns>  
        private (bool standalone, bool inactive, bool accessible) IsBestStandaloneOrMagInactive(string serverName, string baseName,  
            RegData data, bool encrypt, bool trustCert)  
        {  
            try  
            {  
                using (SqlConnection conn = new SqlConnection(GetStringConnection(data, serverName, baseName, encrypt, trustCert)))  
                using (SqlCommand command = new SqlCommand(  
                    "SELECT PRGKOD, PRGWER, DBWER FROM WAPRODBSTATE WHERE PRGKOD IN (3, 4)", conn))  
                {  
                    conn.Open();  

                    Dictionary<int, Version> programs = new Dictionary<int, Version>();  

                    using (SqlDataReader reader = command.ExecuteReader())  
                    {  
                        while (reader.Read())  
                        {  
                            int prgkod = Convert.ToInt32(reader.GetValue(0));  
                            string programVersionText = GetProgramVersionText(reader, 1, 2);  
                            Version programVersion;  
                            if (TryParseProgramVersion(programVersionText, out programVersion))  
                            {  
                                // Rows whose version text cannot be parsed are left out, so such a
                                // Mag row counts as absent.
                                programs[prgkod] = programVersion;  
                            }  
                        }  
                    }

                    bool bestExists = programs.ContainsKey((int)DatabaseList.masterPRGKOD.Best);
                    bool magExists = programs.ContainsKey((int)DatabaseList.masterPRGKOD.Mag);

                    if (bestExists && !magExists)
                    {
                        return (true, false, true);
                    }

                    if (bestExists && magExists)
                    {
                        // Sprawdź czy MAG jest w starszej linii niż BEST
                        Version bestVersion = programs[(int)DatabaseList.masterPRGKOD.Best];
                        Version magVersion = programs[(int)DatabaseList.masterPRGKOD.Mag];

                        if (IsProgramLineOlder(magVersion, bestVersion))
                        {
                            return (false, true, true);
                        }
                    }
                }  

                return (false, false, true);
            }  
            catch (Exception)
            {
            }

            return (false, false, false);  
        }

        /// <summary>
        /// PRGWER is preferred; DBWER is used when PRGWER is null or blank.
        /// </summary>
        private string GetProgramVersionText(SqlDataReader reader, int prgwerIndex, int dbwerIndex)
        {
            string prgwer = reader.IsDBNull(prgwerIndex) ? string.Empty : Convert.ToString(reader.GetValue(prgwerIndex)).Trim();
            if (!string.IsNullOrEmpty(prgwer))
            {
                return prgwer;
            }

            if (!reader.IsDBNull(dbwerIndex))
            {
                return Convert.ToString(reader.GetValue(dbwerIndex)).Trim();
            }

            return string.Empty;
        }

        /// <summary>
        /// Compares major, then minor, ignoring the build: 9.0.8 is older than 9.10.0, and 9.10.0
        /// is not older than 9.10.4.
        /// </summary>
        private bool IsProgramLineOlder(Version version, Version referenceVersion)
        {
            if (version.Major < referenceVersion.Major)
                return true;

            if (version.Major == referenceVersion.Major && version.Minor < referenceVersion.Minor)
                return true;

            return false;
        }

        /// <summary>
        /// False for blank input, leaving version at 0.0.0.
        /// </summary>
        private bool TryParseProgramVersion(string input, out Version version)
        {
            version = new Version(0, 0, 0);

            if (string.IsNullOrWhiteSpace(input))
                return false;

            return Version.TryParse(NormalizeProgramVersion(input), out version);
        }

        /// <summary>
        /// '30.' followed by four or more digits is read as a one-digit major, a two-digit minor
        /// and the rest as patch, so '30.9102' gives '9.10.2'. Other input is padded to three
        /// parts, so '9.10' gives '9.10.0'.
        /// </summary>
        private string NormalizeProgramVersion(string input)
        {
            input = input.Trim();

            if (input.StartsWith("30.") && input.Length >= 7)
            {
                string compressed = input.Substring(3);

                if (compressed.Length >= 4 && compressed.All(char.IsDigit))
                {
                    string major = compressed.Substring(0, 1);
                    string minor = compressed.Substring(1, 2);
                    string patch = compressed.Substring(3);

                    return major + "." + int.Parse(minor) + "." + int.Parse(patch);
                }
            }

            string[] parts = input.Split('.');

            while (parts.Length < 3)
            {
                input += ".0";
                parts = input.Split('.');
            }

            return input;
        }

        /// <summary>
        /// Uses the central login pair for whatever database is named, so callers that pass a
        /// mobile database also connect with the central credentials.
        /// </summary>
        private string GetStringConnection(RegData data, string server, string database, bool encrypt, bool trustCert)  
        {  
            return GetStringConnection(server, database,
                VerDataCon.GetUnCryptData(data.GetKeyLogC(), data.GetKey(), data.GetKeySec()),
                VerDataCon.GetUnCryptData(data.GetKeyLogCp(), data.GetKey(), data.GetKeySec()),
                encrypt, trustCert);  
        }  

        /// <summary>
        /// Domain access builds an integrated-security string and ignores the login and password;
        /// any other mode puts them into the string. Both forms use a 20-second connect timeout,
        /// add Encrypt and TrustServerCertificate only when set, and name the application with the
        /// mobile program label.
        /// </summary>
        private string GetStringConnection(string server, string database, string login, string password, bool encrypt, bool trustCert)
        {
            string SQLString = "";

            if (SqlAccess == AuthType.Domain)
            {
                SQLString = "Data Source={0};Initial Catalog={1};Integrated Security=SSPI;Application Name={2};Connection Timeout=20";
                if (encrypt)
                {
                    SQLString += ";Encrypt=True";
                }
                if (trustCert)
                {
                    SQLString += ";TrustServerCertificate=True";
                }
                return String.Format(SQLString, server, database,
                    "RALSAVEL" + DataBases.GetMobileDbPrgCodeName() + "Konfigurator integracji");
            }
            else
            {
                SQLString = "Server={0};Database={1};User ID={2};Password={3};Trusted_Connection=False;Application Name={4};Connection Timeout=20";
                if (encrypt)
                {
                    SQLString += ";Encrypt=True";
                }
                if (trustCert)
                {
                    SQLString += ";TrustServerCertificate=True";
                }
                return String.Format(SQLString, server, database, login, password, 
                    "RALSAVEL" + DataBases.GetMobileDbPrgCodeName() + "Konfigurator integracji");
            }
        }


        /// <summary>
        /// Label of the mobile program: a fixed text for InwentaryzatorST, otherwise the enum name
        /// of the code, which is null when the code is not a defined member. 'Mobilna' is returned
        /// when anything here throws.
        /// </summary>
        public static string GetMobileDbPrgCodeName()
        {
            try
            {
                if (DatabaseList.GetMasterDbPrgCodeValue(DatabaseManager.DataBaseType.Mobile) == (int)DatabaseList.masterPRGKOD.InwentaryzatorST)
                {
                    return "Mobile ST";
                }
                else
                {
                    return Enum.GetName(typeof(DatabaseList.masterPRGKOD), DatabaseList.GetMasterDbPrgCodeValue(DatabaseManager.DataBaseType.Mobile));
                }
            }
            catch
            {
                return "Mobilna";
            }
        }

        /// <summary>
        /// Enum name of the static master code. Enum.GetName returns null for undefined codes, and
        /// 'Centralna' is returned only when something throws.
        /// </summary>
        public static string GetMasterDbPrgCodeName()
        {
            try
            {
                return Enum.GetName(typeof(DatabaseList.masterPRGKOD), DatabaseList.PrgKodMasterDataBase);
            }
            catch
            {
                return "Centralna";
            }
        }

        /// <summary>
        /// Static central structure version as text, with a fixed fallback when reading it throws.
        /// </summary>
        public static string GetMasterDbVer()
        {
            try
            {
                return DatabaseList.IntDbStrucVerCentralDataBase.ToString();
            }
            catch
            {
                return "8800";
            }
        }

        /// <summary>
        /// Connects to master with the mobile login pair and changes the defaults of the
        /// erpliteuser login. SQL errors are shown in a dialog; other exceptions reach the caller.
        /// </summary>
        public static void SetUserErpliteuser(string serverName)
        {
            RegData data = new RegData("Data");
            SqlConnection conn = new SqlConnection(String.Format("Server={0};Database={1};User ID={2};Password={3};Trusted_Connection=False;Connection Timeout=14400", serverName, "master",
                VerDataCon.GetUnCryptData(data.GetKeyLogM(), data.GetKey(), data.GetKeySec()),
                VerDataCon.GetUnCryptData(data.GetKeyLogMp(), data.GetKey(), data.GetKeySec())));

            try
            {
                conn.Open();
                SqlCommand command = new SqlCommand(
                    @"ALTER LOGIN [erpliteuser] WITH DEFAULT_DATABASE=[master], DEFAULT_LANGUAGE=[polski], CHECK_EXPIRATION=OFF",
                    conn);
                command.CommandTimeout = 14400;
                command.ExecuteNonQuery();
            }
            catch (SqlException e)
            {
                if (conn != null)
                {
                    conn.Close();
                    conn.Dispose();
                    conn = null;
                }

                MessageWindow.Show("Definicja połączenia", "Uwaga!\r\nWystąpił błąd związany z użytkownikiem bazy danych.\r\n\r\nSprawdź czy podana baza jest prawidłową bazą RALSAVEL Mobile.\r\n\r\nTreść błędu:\r\n" + e.Message, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                if (conn != null)
                {
                    conn.Close();
                    conn.Dispose();
                    conn = null;
                }
            }
        }

        /// <summary>
        /// Runs dbo.Configure_ml_MOBL_User only when it exists as a T-SQL or CLR procedure;
        /// otherwise the batch does nothing.
        /// </summary>
        private void ConfigureMlMoblIfExists(SqlConnection conn)
        {
            using (SqlCommand myCommand = new SqlCommand(@"
                    IF EXISTS (
                        SELECT 1
                        FROM sys.objects
                        WHERE object_id = OBJECT_ID(N'dbo.Configure_ml_MOBL_User')
                          AND type IN (N'P', N'PC')
                    )
                    BEGIN
                        EXEC dbo.Configure_ml_MOBL_User;
                    END", conn))
            {
                myCommand.CommandTimeout = 120;
                myCommand.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// A connection whose central structures can be updated before archiving, with the script
        /// chosen by ResolveUpdateScript.
        /// </summary>
        private class StructureUpdateCandidate
        {
            public SettingsData Settings { get; set; }
            public int CentralVersion { get; set; }
            public int MobileVersion { get; set; }
            public string ResourceName { get; set; }
            public string ScriptDescription { get; set; }
        }

        /// <summary>
        /// Script choice for one target version; CanRun is true exactly when MissingMessage is
        /// empty.
        /// </summary>
        private class IntegrationUpdateScript
        {
            public string ResourceName { get; set; }
            public string ScriptDescription { get; set; }
            public string Reason { get; set; }
            public string MissingMessage { get; set; }
            public bool CanRun { get { return string.IsNullOrEmpty(MissingMessage); } }
        }
    } 
} 

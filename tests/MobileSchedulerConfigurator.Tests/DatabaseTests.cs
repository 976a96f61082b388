using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using CALLENOR.IntegrationLibrary.Controls;
using CALLENOR.IntegrationLibrary.SQL;
using Microsoft.Win32;
using SqlServerStandIn;
using Xunit;

namespace MobileSchedulerConfigurator.Tests
{
    /// <summary>
    /// The program's database work (connections listed, added, deleted, edited, repaired,
    /// archived and restored; server and database lists; logins) against the SQL Server
    /// stand-in, started for each test on free ports with a fresh data folder filled from its seed.
    /// </summary>
    public class DatabaseTests : IDisposable
    {
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "sql-" + Guid.NewGuid().ToString("N"));
        private readonly TdsServer _sql;
        private readonly string _server;
        private readonly List<string> _connections = new List<string>();

        public DatabaseTests()
        {
            TestEnvironment.Install();
            _sql = StartSql(_folder, TestEnvironment.SqlPassword);
            _server = "localhost," + _sql.Port;
            Environment.SetEnvironmentVariable("MSSQL_BROWSER_PORT", _sql.BrowserPort.ToString());
            // Kept inside the test folder so the archive that DestroySettings writes is deleted
            // with the folder.
            DataBases.TempSettingsPath = Path.Combine(_folder, "tmpConfig.bin");
        }

        public void Dispose()
        {
            foreach (string id in _connections)
            {
                // Registry entries outlive the test process, so every id handed out is removed,
                // including those whose creation failed.
                MineLix.RegDataBaseManager.DeleteIntegration(id);
            }
            // Drops pooled connections before the server stops, so none outlives it.
            SqlConnection.ClearAllPools();
            _sql.Dispose();
            // The prefix match also removes the "-nologin", "-windows" and "-other" folders that
            // single tests start their extra servers in.
            foreach (string folder in Directory.GetDirectories(Path.GetTempPath(), Path.GetFileName(_folder) + "*"))
            {
                Directory.Delete(folder, true);
            }
        }

        /// <summary>
        /// Without erpliteuser the server lacks that login, which the missing-login case needs. A
        /// null windowsLogin gives a server with no Windows login.
        /// </summary>
        private static TdsServer StartSql(string folder, string password, bool erpliteuser = true, string windowsLogin = null)
        {
            Dictionary<string, string> logins = new Dictionary<string, string> { { TestEnvironment.SqlLogin, password } };
            if (erpliteuser)
            {
                logins.Add("erpliteuser", "erp");
            }
            return new TdsServer(0, 0, folder, Path.Combine(Path.GetDirectoryName(typeof(TdsServer).Assembly.Location), "seed.sql"), logins,
                windowsLogin == null ? null : new[] { windowsLogin });
        }

        private string ConnectionString(string database)
        {
            // Always an SQL login, so the test's own checks do not depend on the AuthType under
            // test.
            return string.Format("Server={0};Database={1};User ID={2};Password={3}", _server, database, TestEnvironment.SqlLogin, TestEnvironment.SqlPassword);
        }

        private object Query(string database, string sql)
        {
            using (SqlConnection connection = new SqlConnection(ConnectionString(database)))
            using (SqlCommand command = new SqlCommand(sql, connection))
            {
                connection.Open();
                return command.ExecuteScalar();
            }
        }

        /// <summary>The connection as CreateIntegration stores it, reached behind the licence check.</summary>
        private DataBases Create(string id, string central, string mobile)
        {
            DataBases bases = new DataBases();
            // Recorded before the assert, so a failed create is still cleaned up in Dispose.
            _connections.Add(id);
            Assert.True(bases.CreateIntegration(id, _server, central, mobile, false, false));
            return bases;
        }

        [Fact]
        public void Connections_are_listed_with_their_versions()
        {
            MineLix.RegDataBaseManager.CreateIntegration("9801", _server, "MAG_CENTRALA", "MOBILE_CENTRALA", false, false);
            _connections.Add("9801");
            DataBases bases = new DataBases();

            DataRow row = bases.GetDatabases().Select("UniqueId = '9801'").Single();
            Assert.Equal("MAG_CENTRALA", row["centralBaseName"]);
            DatabaseVersionInfo info = bases.GetDatabaseVersionInfo(_server, "MAG_CENTRALA", "MOBILE_CENTRALA", false, false, "9801");
            Assert.True(info.IsAvailable, info.ReadError);
            Assert.Equal("9.10.2", info.CentralProgramVersion);
            Assert.Equal("9001", info.CentralStructureVersion);
            Assert.Equal("9002", info.MobileStructureVersion);
            Assert.True(info.IsProgramVersionCompatible);
            Assert.True(info.CanRepairStructures);

            // No id is passed here. A central name the server lacks gives IsAvailable false rather
            // than an exception.
            Assert.False(bases.GetDatabaseVersionInfo(_server, "MAG_BRAK", "MOBILE_CENTRALA", false, false).IsAvailable);
        }

        [Fact]
        public void Add_lists_the_databases_stops_at_the_licence_and_creates_behind_it()
        {
            DatabaseManager manager = new DatabaseManager(AuthType.SQL);
            Assert.Equal(new[] { "MAG_CENTRALA", "MAG_ODDZIAL" },
                manager.GetDatabaseListOrThrow(_server, DatabaseManager.DataBaseType.Central).Rows.Cast<DataRow>().Select(r => (string)r["DBName"]));
            Assert.Equal(new[] { "MOBILE_CENTRALA", "MOBILE_ODDZIAL" },
                manager.GetDatabaseListOrThrow(_server, DatabaseManager.DataBaseType.Mobile).Rows.Cast<DataRow>().Select(r => (string)r["DBName"]));

            DataBases bases = new DataBases();
            using (DialogAnswer answer = new DialogAnswer(DialogResult.OK))
            {
                // MAG_ODDZIAL has no licence assigned, so validation fails and shows the message,
                // which DialogAnswer answers with OK and records.
                Assert.False(bases.ValidateIntegration(_server, "MAG_ODDZIAL", "MOBILE_ODDZIAL", false, false, bases.GetDatabases()));
                Assert.Contains(answer.Seen, text => text.Contains("W bazie [MAG_ODDZIAL] jeszcze nie przypisano licencji."));
            }

            Create("9802", "MAG_ODDZIAL", "MOBILE_ODDZIAL");
            Assert.Equal("MOBILE_ODDZIAL", new DataBases().GetDatabases().Select("UniqueId = '9802'").Single()["mobileBaseName"]);
            Assert.Equal("MAG_ODDZIAL", Query("MOBILE_ODDZIAL", "SELECT DatabaseName FROM IntDbSettings WHERE IntegrationProcessId = 9802"));
            // A new connection holds seven live detail rows in the mobile database.
            Assert.Equal(7L, Convert.ToInt64(Query("MOBILE_ODDZIAL", "SELECT COUNT(*) FROM IntDbSettingsDetail WHERE IntegrationProcessId = 9802 AND IsDeleted = 0")));
            // Gives 1 while the central database is tracked. After a delete, the same call gives
            // 0.
            Assert.Equal(1L, Convert.ToInt64(Query("MOBILE_ODDZIAL", "exec IntManageCentral 'MAG_ODDZIAL'")));
        }

        [Fact]
        public void Delete_removes_the_connection_its_settings_and_the_tracking()
        {
            DataBases bases = Create("9803", "MAG_ODDZIAL", "MOBILE_ODDZIAL");

            Assert.True(bases.DeleteIntegration("9803", _server, "MOBILE_ODDZIAL", "MAG_ODDZIAL", false, false));
            Assert.Empty(new DataBases().GetDatabases().Select("UniqueId = '9803'"));
            Assert.Equal(0L, Convert.ToInt64(Query("MOBILE_ODDZIAL", "SELECT COUNT(*) FROM IntDbSettings")));
            Assert.Equal(0L, Convert.ToInt64(Query("MOBILE_ODDZIAL", "exec IntManageCentral 'MAG_ODDZIAL'")));
        }

        [Fact]
        public void Edited_frequencies_and_schedule_are_saved_in_the_mobile_database_and_read_back()
        {
            DataBases bases = Create("9804", "MAG_ODDZIAL", "MOBILE_ODDZIAL");
            DataTable settings = bases.GetSettingsForBase("9804");
            settings.Rows[0]["ImportToMobile"] = 7;
            settings.Rows[0]["ArchivizationTime"] = "02:30";
            // In manual mode the archiving time appears in the name of action 7, e.g. "... o
            // 02:30".
            bases.CurrentScheduleSettings.IntegrationScheduleMode = DataBases.ScheduleIntervalManual;
            Assert.True(bases.SaveSettingsForBase(_server, "MOBILE_ODDZIAL", "MAG_ODDZIAL", false, false, false));
            Assert.Equal(7, Query("MOBILE_ODDZIAL", "SELECT Frequency FROM IntDbSettingsDetail WHERE IntegrationProcessId = 9804 AND ActionId = 4"));
            Assert.Equal("Czyszczenie danych z tabel tymczasowych o 02:30",
                Query("MOBILE_ODDZIAL", "SELECT ActionName FROM IntDbSettingsDetail WHERE IntegrationProcessId = 9804 AND ActionId = 7"));
            Assert.Equal(7, new DataBases().GetSettingsForBase("9804").Rows[0]["ImportToMobile"]);

            // In cycle mode with 25 minutes, action 4's name carries the interval, and action 5's
            // Frequency holds 25.
            bases.CurrentScheduleSettings.IntegrationScheduleMode = DataBases.ScheduleIntervalCycle;
            bases.CurrentScheduleSettings.IntegrationCycleInterval = 25;
            Assert.True(bases.SaveSettingsForBase(_server, "MOBILE_ODDZIAL", "MAG_ODDZIAL", false, false, false));
            Assert.Equal("Cykl integracyjny co 25 min - import danych do bazy RALSAVEL " + DataBases.GetMobileDbPrgCodeName(),
                Query("MOBILE_ODDZIAL", "SELECT ActionName FROM IntDbSettingsDetail WHERE IntegrationProcessId = 9804 AND ActionId = 4"));
            Assert.Equal(25, Query("MOBILE_ODDZIAL", "SELECT Frequency FROM IntDbSettingsDetail WHERE IntegrationProcessId = 9804 AND ActionId = 5"));
            ScheduleSettings schedule = new DataBases().GetScheduleSettingsForBase("9804");
            Assert.Equal(DataBases.ScheduleIntervalCycle, schedule.IntegrationScheduleMode);
            Assert.Equal(25, schedule.IntegrationCycleInterval);
        }

        [Fact]
        public void Repair_runs_the_update_script_on_the_older_central_database()
        {
            string error;
            using (DialogAnswer answer = new DialogAnswer(DialogResult.OK))
            {
                // The seed keeps MAG_CENTRALA at structure 9001. Repair brings it to 9002 and
                // reports the new version.
                Assert.True(new DataBases().RepairIntegrationStructures(_server, "MAG_CENTRALA", "MOBILE_CENTRALA", false, false, null, out error), error);
                Assert.Contains(answer.Seen, text => text.Contains("9002"));
            }
            Assert.Equal(9002, Query("MAG_CENTRALA", "SELECT IntDbStrucVer FROM MOB_IntDbStrucVer"));
            Assert.NotEqual(DBNull.Value, Query("MAG_CENTRALA", "SELECT OBJECT_ID(N'dbo.MOB_IntChangeLog', N'U')"));
        }

        [Fact]
        public void Failing_update_batch_rolls_the_whole_script_back()
        {
            string connection = ConnectionString("MAG_CENTRALA");
            using (DialogAnswer answer = new DialogAnswer(DialogResult.OK))
            {
                // The third batch names a table that does not exist (SQL error 208). The first two
                // batches are undone with it, so the version stays 9001 and MOB_IntChangeLog is
                // not created.
                SqlException error = Assert.Throws<SqlException>(() => new SqlScriptUpdater(connection, "test", 9002).ExecuteFromString(
                    "CREATE TABLE MOB_IntChangeLog (TableName nvarchar(128))\nGO\nUPDATE MOB_IntDbStrucVer SET IntDbStrucVer = 9002\nGO\nUPDATE MOB_Brak SET X = 1\nGO\n"));
                Assert.Equal(208, error.Number);
                Assert.Single(answer.Seen);
            }
            Assert.Equal(9001, Query("MAG_CENTRALA", "SELECT IntDbStrucVer FROM MOB_IntDbStrucVer"));
            Assert.Equal(DBNull.Value, Query("MAG_CENTRALA", "SELECT OBJECT_ID(N'dbo.MOB_IntChangeLog', N'U')"));
        }

        [Fact]
        public void Update_script_check_passes_comment_prose_and_go_in_text_and_refuses_a_misplaced_go()
        {
            SqlScriptUpdater updater = new SqlScriptUpdater(ConnectionString("MAG_CENTRALA"), "test", 9002);
            using (DialogAnswer answer = new DialogAnswer(DialogResult.OK))
            {
                // The apostrophe in the comment and 'go' inside string literals must not split the
                // script into batches.
                updater.ExecuteFromString("/* the structures' version */\nUPDATE MOB_IntDbStrucVer SET IntDbStrucVer = 9002 WHERE 'go' = 'go'\nGO\n");
                Assert.Contains("9002", Assert.Single(answer.Seen));
            }
            Assert.Equal(9002, Query("MAG_CENTRALA", "SELECT IntDbStrucVer FROM MOB_IntDbStrucVer"));

            using (DialogAnswer answer = new DialogAnswer(DialogResult.OK))
            {
                // A GO that follows a statement on the same line is refused before any batch runs,
                // so the version stays 9002.
                Assert.Throws<InvalidOperationException>(() => updater.ExecuteFromString("UPDATE MOB_IntDbStrucVer SET IntDbStrucVer = 9003 GO\n"));
                Assert.Contains("GO", Assert.Single(answer.Seen));
            }
            Assert.Equal(9002, Query("MAG_CENTRALA", "SELECT IntDbStrucVer FROM MOB_IntDbStrucVer"));
        }

        [Fact]
        public void Destroy_runs_the_actions_archives_and_removes_and_restore_stops_at_the_licence()
        {
            Create("9805", "MAG_ODDZIAL", "MOBILE_ODDZIAL");
            // A connection whose settings never reached the registry is reported, and the others are still archived.
            MineLix.RegDataBaseManager.CreateIntegration("9806", _server, "MAG_ODDZIAL", "MOBILE_ODDZIAL", false, false);
            _connections.Add("9806");
            DataBases bases = new DataBases();
            bases.GetDatabases();

            using (DialogAnswer answer = new DialogAnswer(DialogResult.OK))
            {
                bases.DestroySettings(null);
                Assert.Contains("Brak ustawień połączenia w rejestrze", Assert.Single(answer.Seen));
            }
            Assert.Empty(new DataBases().GetDatabases().Select("UniqueId = '9805'"));
            Assert.Equal(4L, Convert.ToInt64(Query("MOBILE_ODDZIAL", "SELECT COUNT(*) FROM IntActionLog")));
            Assert.Equal(0L, Convert.ToInt64(Query("MOBILE_ODDZIAL", "SELECT COUNT(*) FROM IntDbSettings")));
            // The archive left by DestroySettings is what RestoreSettings reads. Restore then
            // stops at the licence, so 9805 does not come back.
            Assert.True(File.Exists(DataBases.TempSettingsPath));

            using (DialogAnswer answer = new DialogAnswer(DialogResult.OK))
            {
                bases.RestoreSettings(null);
                Assert.Contains(answer.Seen, text => text.Contains("W bazie [MAG_ODDZIAL] jeszcze nie przypisano licencji."));
            }
            Assert.Empty(new DataBases().GetDatabases().Select("UniqueId = '9805'"));
        }

        [Fact]
        public void Server_list_comes_from_the_sql_browser()
        {
            DatabaseManager manager = new DatabaseManager(AuthType.SQL);
            DataRow server = manager.GetServerList().Rows.Cast<DataRow>().Single();
            Assert.Equal(Environment.MachineName, server["Name"]);
            Assert.Equal("", server["Instance"]);
            Assert.Equal(new[] { "MAG_CENTRALA", "MAG_ODDZIAL" },
                manager.GetDatabaseListOrThrow(server["Name"] + "," + _sql.Port, DatabaseManager.DataBaseType.Central).Rows.Cast<DataRow>().Select(r => (string)r["DBName"]));
        }

        [Fact]
        public void Woken_server_gets_the_erpliteuser_login_set_or_tells_it_is_missing()
        {
            using (DialogAnswer answer = new DialogAnswer(DialogResult.OK))
            {
                DataBases.SetUserErpliteuser(_server);
                Assert.Empty(answer.Seen);
            }
            // No erpliteuser login here, so SetUserErpliteuser shows the server's ALTER LOGIN
            // error once.
            using (TdsServer other = StartSql(_folder + "-nologin", TestEnvironment.SqlPassword, false))
            using (DialogAnswer answer = new DialogAnswer(DialogResult.OK))
            {
                DataBases.SetUserErpliteuser("localhost," + other.Port);
                Assert.Contains("Cannot alter the login 'erpliteuser'", Assert.Single(answer.Seen));
            }
        }

        [Fact]
        public void Windows_login_lists_databases_and_reads_versions_and_an_unknown_windows_user_is_refused()
        {
            // The Windows sign-in stand-in's user, from the file that run.sh writes for gss-ntlmssp.
            string[] signIn = File.ReadAllLines(Environment.GetEnvironmentVariable("NTLM_USER_FILE"))[0].Split(':');
            // Fields 0 and 1 of the file's first line give the login as "first\second".
            string windowsUser = signIn[0] + "\\" + signIn[1];
            DatabaseManager manager = new DatabaseManager(AuthType.Domain);
            using (TdsServer windows = StartSql(_folder + "-windows", TestEnvironment.SqlPassword, windowsLogin: windowsUser))
            {
                string server = "localhost," + windows.Port;
                Assert.Equal(new[] { "MAG_CENTRALA", "MAG_ODDZIAL" },
                    manager.GetDatabaseListOrThrow(server, DatabaseManager.DataBaseType.Central).Rows.Cast<DataRow>().Select(r => (string)r["DBName"]));
                DataBases bases = new DataBases { SqlAccess = AuthType.Domain };
                DatabaseVersionInfo info = bases.GetDatabaseVersionInfo(server, "MAG_CENTRALA", "MOBILE_CENTRALA", false, false);
                Assert.True(info.IsAvailable, info.ReadError);
                Assert.Equal("9002", info.MobileStructureVersion);
            }
            using (DialogAnswer answer = new DialogAnswer(DialogResult.OK))
            {
                // The main server has no Windows login. GetDatabaseList shows the login failure
                // and returns null where GetDatabaseListOrThrow would throw.
                Assert.Null(manager.GetDatabaseList(_server, DatabaseManager.DataBaseType.Central));
                Assert.Contains("Login failed for user '" + windowsUser + "'", Assert.Single(answer.Seen));
            }
        }

        [Fact]
        public void Wrong_sql_password_asks_for_access_preparation()
        {
            string folder = _folder + "-other";
            // Its SQL login password differs from TestEnvironment.SqlPassword, so the program's
            // SQL login fails.
            using (TdsServer other = StartSql(folder, "another"))
            {
                string server = "localhost," + other.Port;
                DatabaseManager manager = new DatabaseManager(AuthType.SQL);
                Exception error = Assert.ThrowsAny<Exception>(() => manager.GetDatabaseListOrThrow(server, DatabaseManager.DataBaseType.Central));
                Assert.True(DatabaseManager.IsSqlAccessPreparationRequired(error));
                using (DialogAnswer answer = new DialogAnswer(DialogResult.OK))
                {
                    Assert.Null(manager.GetDatabaseList(server, DatabaseManager.DataBaseType.Mobile));
                    Assert.Single(answer.Seen);
                }

                // In the add dialog: the server typed, then the central list clicked, so Leave and
                // Enter both ask for the lists; the message comes once.
                using (DataBaseConnecterControl connecter = new DataBaseConnecterControl())
                using (DialogAnswer answer = new DialogAnswer(DialogResult.OK))
                {
                    connecter.Init(AuthType.SQL);
                    TestEnvironment.Field<ComboBox>(connecter, "_cmbServer").Text = server;
                    TestEnvironment.Call(connecter, "_cmbServer_Leave", null, EventArgs.Empty);
                    TestEnvironment.Call(connecter, "_cmbDBCentral_Enter", null, EventArgs.Empty);
                    DialogAnswer.Until(() => !connecter.IsDatabaseListLoading);
                    // Two more seconds after loading ends, so a second message, if any, would be
                    // seen before Assert.Single.
                    DateTime settled = DateTime.Now.AddSeconds(2);
                    DialogAnswer.Until(() => DateTime.Now > settled);
                    Assert.Contains("przygotowania dostępu", Assert.Single(answer.Seen));
                }
            }
        }
    }
}

/*
 * Exercises the service panel against the installed service. Each test builds a grid and a
 * ServiceOptionsControl, calls the panel's private async handlers by reflection through Run, and
 * blocks until they finish. Dispose stops the service if a test left it running, so the next test
 * begins with it stopped. Logon changes go through the panel's own dialog, which DialogAnswer
 * fills in. Both tests that change the account put LocalSystem back in a finally block, so later
 * tests see the installed account.
 */
using System;
using System.Data;
using System.ServiceProcess;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using CALLENOR.IntegrationLibrary.Controls;
using Microsoft.Win32;
using Xunit;

namespace MobileSchedulerConfigurator.Tests
{
    public class ServiceTests : IDisposable
    {
        private readonly DatabasesGridControl _grid;
        private readonly ServiceOptionsControl _panel;

        public ServiceTests()
        {
            // Install runs the installer only on its first call in the process, but it redoes the
            // library init for every test instance.
            TestEnvironment.Install();
            _grid = new DatabasesGridControl();
            _panel = new ServiceOptionsControl();
            _panel.Init(_grid);
            // The panel's awaits then go on off the test thread, as no message loop runs here.
            SynchronizationContext.SetSynchronizationContext(null);
        }

        public void Dispose()
        {
            // A test that fails midway can leave the service running. Stopping it here keeps the
            // next test from starting against a running service.
            if (_panel.IsServiceRunning())
            {
                Run("StopServiceAsync");
            }
            _panel.Dispose();
            _grid.Dispose();
        }

        [Fact]
        public void Panel_starts_restarts_and_stops_the_service_and_shows_its_status()
        {
            // Run blocks on the returned task. SetUI is called before the label is read, because
            // the test expects the label to reflect the state that the start left.
            Run("StartServiceAsync");
            _panel.SetUI();
            Assert.True(_panel.IsServiceRunning());
            Assert.Equal("Uruchomiona", TestEnvironment.Field<Label>(_panel, "_lblServiceStatus").Text);

            Run("RestartServiceAsync");
            Assert.True(_panel.IsServiceRunning());

            // StopServiceAsync is called directly rather than through Run, so that its Task<bool>
            // result can be checked. Result blocks just as Wait does.
            Assert.True(((Task<bool>)TestEnvironment.Call(_panel, "StopServiceAsync")).Result);
            _panel.SetUI();
            Assert.False(_panel.IsServiceRunning());
            Assert.Equal("Zatrzymana", TestEnvironment.Field<Label>(_panel, "_lblServiceStatus").Text);
            // Once the service is stopped, the start button is expected to be enabled again.
            Assert.True(TestEnvironment.Field<Button>(_panel, "_btnStartService").Enabled);
        }

        [Fact]
        public void Start_is_refused_while_the_account_and_the_stored_logon_mode_disagree()
        {
            using (ServiceManager manager = new ServiceManager("MobileScheduler", "MobileScheduler", "Application"))
            {
                // Only the service account changes here, while the logon mode stored by the panel
                // keeps its earlier value. That mismatch is the case under test, and 0 is the
                // return the test treats as success.
                Assert.Equal(0, manager.ChangeServiceAccountInformation("MobileScheduler", @".\integration", "pw"));
                try
                {
                    // Run blocks with Task.Wait, which wraps a faulted task's exception in an
                    // AggregateException. That is why the real error is read from InnerException.
                    Exception error = Assert.Throws<AggregateException>(() => Run("StartServiceAsync")).InnerException;
                    Assert.IsType<InvalidOperationException>(error);
                    Assert.Contains("niespójne", error.Message);
                    // A refused start must not leave the service half started.
                    Assert.True(manager.IsStopped());
                }
                finally
                {
                    // This runs even when an assertion fails, so the service account is back to
                    // LocalSystem with an empty password for later tests.
                    manager.ChangeServiceAccountInformation("MobileScheduler", "LocalSystem", string.Empty);
                }
            }
        }

        [Fact]
        public void Logon_change_stores_the_account_and_the_logon_mode()
        {
            // Going through the panel's dialog changes the service account and the stored logon
            // mode together.
            ChangeLogon(true, @".\integration");
            try
            {
                using (ServiceManager manager = new ServiceManager("MobileScheduler", "MobileScheduler", "Application"))
                {
                    Assert.Equal(@".\integration", manager.GetServiceStartName("MobileScheduler"));
                }
                Assert.Equal(@".\integration", TestEnvironment.Field<Label>(_panel, "_lblLogingAsInfo").Text);
                // With the account and the mode in agreement, the start that the previous test
                // expects to be refused is expected to succeed.
                Run("StartServiceAsync");
                Assert.True(_panel.IsServiceRunning());
                Run("StopServiceAsync");
            }
            finally
            {
                ChangeLogon(false, "LocalSystem");
            }
        }

        [Fact]
        public void Service_log_lists_the_start_and_stop_entries_newest_first()
        {
            // Any log entry written before this sleep is more than 1.1 s older than now. The
            // truncation below removes less than one second, so earlier tests' entries fall before
            // from.
            Thread.Sleep(1100);
            DateTime now = DateTime.Now;
            // This truncates to the whole second. For example, 10:00:05.734 loses its 0.734 s of
            // ticks and becomes 10:00:05.000.
            DateTime from = now.AddTicks(-(now.Ticks % TimeSpan.TicksPerSecond));
            Run("StartServiceAsync");
            Run("StopServiceAsync");

            // A count of 0 is expected to return every entry since from. Here that is the two
            // entries just written, newest first.
            DataTable logs = _panel.GetServiceLogs(from, 0);
            Assert.Equal(2, logs.Rows.Count);
            Assert.Contains("stopped", (string)logs.Rows[0]["Message"]);
            Assert.Contains("started", (string)logs.Rows[1]["Message"]);
            // The Date column is expected to hold the date part of Time.
            Assert.Equal(((DateTime)logs.Rows[0]["Time"]).Date, logs.Rows[0]["Date"]);

            // A count of 1 is expected to keep only the newest entry.
            DataTable newest = _panel.GetServiceLogs(from, 1);
            Assert.Single(newest.Rows);
            Assert.Contains("stopped", (string)newest.Rows[0]["Message"]);
        }

        [Fact]
        public void Stopped_sql_server_is_seen_and_woken_and_an_unknown_instance_counts_as_on()
        {
            // This stops the default instance directly, outside the code under test.
            new ServiceController("MSSQLSERVER").Stop();
            Assert.False(SqlServerList.IsServerOn("localhost"));

            SqlServerList.TurnOnServer("localhost");
            Assert.True(SqlServerList.IsServerOn("localhost"));

            // An instance that cannot be found is reported as on, yet trying to start it is
            // expected to throw.
            Assert.True(SqlServerList.IsServerOn(@"localhost\NOSUCH"));
            Assert.Throws<InvalidOperationException>(() => SqlServerList.TurnOnServer(@"localhost\NOSUCH"));
        }

        /// <summary>
        /// Invokes a panel method by name, public or not, and blocks until its task ends.
        /// Exceptions arrive wrapped in AggregateException.
        /// </summary>
        private void Run(string operation)
        {
            ((Task)TestEnvironment.Call(_panel, operation)).Wait();
        }

        private void ChangeLogon(bool windowsAccount, string account)
        {
            using (RegistryKey data = MineLix.RegConnection.OpenRegistry("Data", false, false))
            using (DialogAnswer answer = new DialogAnswer(null, form =>
            {
                // Returning false for other forms makes DialogAnswer leave them untouched and
                // unrecorded.
                if (!(form is DlgLogingTypeService)) { return false; }
                TestEnvironment.Field<RadioButton>(form, windowsAccount ? "radioButtonDomain" : "radioButtonSQL").Checked = true;
                TestEnvironment.Field<TextBox>(form, "textBoxUser").Text = account;
                TestEnvironment.Field<TextBox>(form, "textBoxPass").Text = "pw";
                TestEnvironment.Call(form, "buttonOK_Click", null, EventArgs.Empty);
                return true;
            }))
            {
                // The stored mode is 1 for a Windows account and 2 otherwise. The GetValue default
                // of 2 makes a missing value count as the second mode.
                int expected = windowsAccount ? 1 : 2;
                TestEnvironment.Call(_panel, "_btnLogingTypeService_Click", null, EventArgs.Empty);
                // Waiting for both the registry value and the cleared in-progress flag keeps later
                // steps from overlapping the panel's running operation. The pumping inside Until
                // also lets DialogAnswer's timer answer the dialog.
                DialogAnswer.Until(() => Convert.ToInt32(data.GetValue("KeyServiceLogingType", 2)) == expected
                    && !TestEnvironment.Field<bool>(_panel, "_serviceOperationInProgress"));
                // An empty Seen would mean the dialog was never answered, and the mode came from
                // somewhere else.
                Assert.NotEmpty(answer.Seen);
            }
        }
    }
}

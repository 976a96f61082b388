/*
 * Checks the start-up pieces: the login and password change dialogs, the message window, program
 * codes chosen from an ini file and from the program code, and the registry profile store. Dialog
 * handlers are invoked by reflection on shown forms, and DialogAnswer answers any MessageWindow
 * they open. Whatever a test changes is restored in a finally block, so the shared registry and
 * statics stay as TestEnvironment left them: the stored password, the ini file,
 * DatabaseList.PrgKod and the test profile.
 */
using System;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;

namespace MobileSchedulerConfigurator.Tests
{
    public class StartTests
    {
        public StartTests()
        {
            TestEnvironment.Install();
        }

        [Fact]
        public void Login_accepts_the_stored_password_and_warns_on_a_wrong_one()
        {
            using (DlgLogin login = new DlgLogin())
            {
                // Show is non-modal. It creates the controls, and the reflected handler call still
                // returns to the test.
                login.Show();
                TestEnvironment.Field<TextBox>(login, "_txtPass").Text = "wrong";
                // OK is pressed on the error message, and its text is recorded for the assertion
                // below.
                using (DialogAnswer answer = new DialogAnswer(DialogResult.OK))
                {
                    TestEnvironment.Call(login, "_btnAccept_Click", null, EventArgs.Empty);
                    Assert.Equal(new[] { "Błędne hasło." }, answer.Seen);
                }
                // After a wrong password the dialog result is not OK, so the dialog stays open for
                // a second try.
                Assert.NotEqual(DialogResult.OK, login.DialogResult);

                // The test expects spaces around the stored password to be ignored.
                TestEnvironment.Field<TextBox>(login, "_txtPass").Text = " " + TestEnvironment.Password + " ";
                TestEnvironment.Call(login, "_btnAccept_Click", null, EventArgs.Empty);
                Assert.Equal(DialogResult.OK, login.DialogResult);
            }
        }

        [Fact]
        public void Password_change_refuses_a_mismatch_and_stores_a_match()
        {
            using (DlgPswChange change = new DlgPswChange())
            {
                change.Show();
                TestEnvironment.Field<TextBox>(change, "_txtNewPsw").Text = "new-one";
                TestEnvironment.Field<TextBox>(change, "_txtConfirmPsw").Text = "new-two";
                using (DialogAnswer answer = new DialogAnswer(DialogResult.OK))
                {
                    TestEnvironment.Call(change, "_btnAccept_Click", null, EventArgs.Empty);
                    // A mismatch is expected to raise exactly one message.
                    Assert.Single(answer.Seen);
                }
                // The refused change must leave the stored password as the installer wrote it.
                Assert.Equal(TestEnvironment.Password, StoredPassword());

                try
                {
                    TestEnvironment.Field<TextBox>(change, "_txtConfirmPsw").Text = "new-one";
                    TestEnvironment.Call(change, "_btnAccept_Click", null, EventArgs.Empty);
                    Assert.Equal(DialogResult.OK, change.DialogResult);
                    Assert.Equal("new-one", StoredPassword());
                }
                finally
                {
                    // Setting the original password back keeps the login test and later runs
                    // working against TestEnvironment.Password.
                    TestEnvironment.Field<TextBox>(change, "_txtNewPsw").Text = TestEnvironment.Password;
                    TestEnvironment.Field<TextBox>(change, "_txtConfirmPsw").Text = TestEnvironment.Password;
                    TestEnvironment.Call(change, "_btnAccept_Click", null, EventArgs.Empty);
                }
            }
        }

        [Theory]
        [InlineData(DialogResult.Yes)]
        [InlineData(null)]
        public void Message_window_returns_the_button_pressed_and_cancel_when_closed(DialogResult? press)
        {
            // With null, DialogAnswer finds no matching button and closes the window. The test
            // expects that to yield Cancel.
            using (DialogAnswer answer = new DialogAnswer(press))
            {
                // Show blocks in the modal window's message loop, where the answering timer gets
                // to run.
                DialogResult result = MessageWindow.Show("Pytanie", "Kontynuować?", MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                Assert.Equal(press ?? DialogResult.Cancel, result);
                Assert.Equal(new[] { "Kontynuować?" }, answer.Seen);
            }
        }

        [Fact]
        public void Program_codes_follow_the_ini_file_beside_the_program_and_ignore_a_missing_one()
        {
            // The ini file is placed in the directory of the assembly that holds DatabaseList.
            string ini = Path.Combine(Path.GetDirectoryName(typeof(DatabaseList).Assembly.Location), "admin_init.ini");
            File.WriteAllText(ini, "[PROGRAM]\r\nInstall = RALSAVEL Best\r\n");
            try
            {
                Assert.Equal(4, DatabaseList.GetMasterDbPrgCodeValue(DatabaseManager.DataBaseType.Central));
                Assert.Equal(170, DatabaseList.GetMasterDbPrgCodeValue(DatabaseManager.DataBaseType.Mobile));
            }
            finally
            {
                File.Delete(ini);
            }
            // With the file deleted, the codes fall back to 3 and 7 instead of failing.
            Assert.Equal(3, DatabaseList.GetMasterDbPrgCodeValue(DatabaseManager.DataBaseType.Central));
            Assert.Equal(7, DatabaseList.GetMasterDbPrgCodeValue(DatabaseManager.DataBaseType.Mobile));
        }

        [Fact]
        public void Database_list_codes_depend_on_the_program_code()
        {
            Assert.Equal("3,4", DatabaseList.GetMasterDbPrgCodeValueList(DatabaseManager.DataBaseType.Central));
            Assert.Equal("170,160,7", DatabaseList.GetMasterDbPrgCodeValueList(DatabaseManager.DataBaseType.Mobile));
            // PrgKod is static and shared by every test, so the finally block below puts the
            // configurator value back.
            DatabaseList.PrgKod = DatabaseList.initPRGKOD.Magazynier;
            try
            {
                Assert.Equal("3", DatabaseList.GetMasterDbPrgCodeValueList(DatabaseManager.DataBaseType.Central));
                Assert.Equal("160", DatabaseList.GetMasterDbPrgCodeValueList(DatabaseManager.DataBaseType.Mobile));
            }
            finally
            {
                DatabaseList.PrgKod = DatabaseList.initPRGKOD.KonfiguratorIntegracji;
            }
        }

        [Fact]
        public void Registry_profile_is_stored_encrypted_and_listed_decrypted()
        {
            // Creates profile 9901 with a server, two database names, encrypt set to true and
            // trustCert set to false.
            MineLix.RegDataBaseManager.CreateIntegration("9901", "localhost,1533", "CENTRAL", "MOBILE", true, false);
            try
            {
                using (RegistryKey key = MineLix.RegConnection.OpenRegistry(@"DBList\9901", false, false))
                {
                    // The raw Server value in the registry is bytes, not the plain server string.
                    Assert.IsType<byte[]>(key.GetValue("Server"));
                }
                // The listing is expected to return the decoded values alongside the two flags.
                System.Data.DataRow row = MineLix.RegDataBaseManager.GetDataBaseList().Select("UniqueId = '9901'")[0];
                Assert.Equal("localhost,1533", row["ServerName"]);
                Assert.Equal("CENTRAL", row["centralBaseName"]);
                Assert.Equal("MOBILE", row["mobileBaseName"]);
                Assert.Equal(true, row["encrypt"]);
                Assert.Equal(false, row["trustCert"]);
                // A new profile is expected to have an empty database setting.
                Assert.Equal("", MineLix.RegDataBaseManager.GetDataBaseSetting("9901"));
            }
            finally
            {
                MineLix.RegDataBaseManager.DeleteIntegration("9901");
            }
        }

        /// <summary>
        /// Reads the raw Psw value and decodes it as ASCII. The tests expect the bytes to equal the
        /// plain password text.
        /// </summary>
        private static string StoredPassword()
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Syvafen Business Solutions S.A.\MobileSchedulerConf"))
            {
                return System.Text.Encoding.ASCII.GetString((byte[])key.GetValue("Psw"));
            }
        }
    }
}

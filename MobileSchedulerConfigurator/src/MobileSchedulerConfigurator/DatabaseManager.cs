/*
 * Opens SMO connections to a SQL Server and passes them to DatabaseList to list databases. With
 * AuthType.Domain the connection uses Windows authentication. Otherwise, for each connection, the
 * login and password for the central or mobile side are reloaded through RegData, checked for
 * presence and decrypted with VerDataCon. Missing stored credentials raise
 * SqlAccessPreparationRequiredException, which IsSqlAccessPreparationRequired treats the same as a
 * SQL Server login failure anywhere in an inner-exception chain. GetDatabaseList turns every
 * failure into a message box and a null result, while GetDatabaseListOrThrow lets exceptions
 * through but disconnects any connection it opened.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Windows.Forms;
using System.Security.Principal;
using Microsoft.SqlServer.Management.Smo;
using Microsoft.SqlServer.Management.Common;
using ABSM_VerDataCon;
using CALLENOR.IntegrationLibrary.SQL;

namespace MobileSchedulerConfigurator
{
    public class DatabaseManager
    {
        /// <summary>
        /// Caption and text of the prompt shown under SQL authentication when stored credentials
        /// are missing or the server rejects the login; internal, so visible to the rest of the
        /// assembly.
        /// </summary>
        internal const string SqlAccessPreparationCaption = "Wymagane logowanie w Konsoli";
        internal const string SqlAccessPreparationMessage =
            "Ta instalacja wymaga jeszcze przygotowania dostępu do baz. Uruchom Konsolę zarządzającą Ralsavel Mobile i zaloguj się do właściwej bazy. Następnie wróć do konfiguratora i ponów próbę." + "\r\n\r\n" +
            "Jeśli problem się powtórzy, skontaktuj się z serwisem.";

        /// <summary>
        /// CreateServerConnection decrypts the fields ending in L into the user name and those
        /// ending in Lp into the password, using the two key fields below; InitManager replaces all
        /// six on each call.
        /// </summary>
        private byte[] _dataCentralL;
        private byte[] _dataMobileL;
        private byte[] _dataCentralLp;
        private byte[] _dataMobileLp;
        private byte[] _keyMain;
        private byte[] _keyMainSec;

        private MineLix.RegData _data;
        private AuthType _authType;
        public enum DataBaseType
        {
            Central = 1,
            Mobile = 2
        }
        /// <summary>
        /// The auth type is fixed for the life of the instance. Stored data is read once here and
        /// again for each SQL-authenticated connection.
        /// </summary>
        public DatabaseManager(AuthType authType)
        {
            _authType = authType;
            InitManager();
        }
        private void InitManager()
        {
            _data = new MineLix.RegData("Data");
            _dataCentralL = _data.GetKeyLogC();
            _dataCentralLp = _data.GetKeyLogCp();
            _dataMobileL = _data.GetKeyLogM();
            _dataMobileLp = _data.GetKeyLogMp();
            _keyMain = _data.GetKey();
            _keyMainSec = _data.GetKeySec();
        }

        /// <summary>
        /// Private, so only this class throws it; outside code detects it through
        /// IsSqlAccessPreparationRequired.
        /// </summary>
        private sealed class SqlAccessPreparationRequiredException : Exception
        {
            public SqlAccessPreparationRequiredException()
            {
            }
        }

        /// <summary>
        /// Runs the same presence check on a RegData supplied by the caller. Any type other than
        /// Central uses the mobile pair. Throws ArgumentNullException for null data or a null key,
        /// and SqlAccessPreparationRequiredException when the chosen login or password is null.
        /// </summary>
        internal static void EnsureSqlCredentialsAvailable(MineLix.RegData data, DataBaseType dbType)
        {
            if (data == null)
            {
                throw new ArgumentNullException("data");
            }

            byte[] keyMain = data.GetKey();
            byte[] keyMainSec = data.GetKeySec();
            byte[] login = dbType == DataBaseType.Central ? data.GetKeyLogC() : data.GetKeyLogM();
            byte[] password = dbType == DataBaseType.Central ? data.GetKeyLogCp() : data.GetKeyLogMp();

            EnsureSqlCredentialsAvailable(login, password, keyMain, keyMainSec);
        }

        /// <summary>
        /// Keys are checked first, so a null key is reported as ArgumentNullException even when the
        /// credentials are also missing, and GetDatabaseList then shows the reinstall message
        /// rather than the login prompt. Both key checks report the parameter name keyMain.
        /// </summary>
        private static void EnsureSqlCredentialsAvailable(byte[] login, byte[] password, byte[] keyMain, byte[] keyMainSec)
        {
            if (keyMain == null || keyMainSec == null)
            {
                throw new ArgumentNullException("keyMain");
            }

            if (login == null || password == null)
            {
                throw new SqlAccessPreparationRequiredException();
            }
        }

        /// <summary>
        /// Walks the exception and its InnerException chain, so a wrapped failure still counts.
        /// Answers true at the first SqlAccessPreparationRequiredException, or at a SqlException
        /// with a login-failure number among its Errors.
        /// </summary>
        internal static bool IsSqlAccessPreparationRequired(Exception exception)
        {
            for (Exception current = exception; current != null; current = current.InnerException)
            {
                if (current is SqlAccessPreparationRequiredException)
                {
                    return true;
                }

                SqlException sqlException = current as SqlException;
                if (sqlException != null)
                {
                    foreach (SqlError error in sqlException.Errors)
                    {
                        if (IsSqlLoginErrorNumber(error.Number))
                        {
                            return true;
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// 18456 is the SQL Server error number for a failed login.
        /// </summary>
        internal static bool IsSqlLoginErrorNumber(int errorNumber)
        {
            return errorNumber == 18456;
        }
        public DataTable GetServerList()
        {
            return new SqlServerList().GetSqlServerInstances();
        }

        /// <summary>
        /// The filtered catch applies only under SQL authentication; with Domain authentication a
        /// login failure falls to the last catch and is shown as a connection error. Every failure
        /// path returns null, so callers must check for it.
        /// </summary>
        public DataTable GetDatabaseList(string serverName, DataBaseType dbType)
        {
            try
            {
                return GetDatabaseListOrThrow(serverName, dbType);
            }
            //catching SQL error while trying to catch list of databases with given server name and user with restricted rights
            catch (Exception exception) when (_authType == AuthType.SQL && IsSqlAccessPreparationRequired(exception))
            {

                MessageWindow.Show(SqlAccessPreparationCaption, SqlAccessPreparationMessage,
                    MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return null;
            }
            catch (ArgumentNullException)
            {
                MessageWindow.Show("Błąd krytyczny",
                    "Uwaga! Błąd krytyczny." + "\r\n\r\n" + "Brak zainstalowanych wszystkich składników aplikacji. Proszę o ponowną instalację aplikacji.",
                        MessageBoxButtons.OK, MessageBoxIcon.Stop);
            }
            catch (Exception ex)
            {
                MessageWindow.Show("Błąd połączenia z serwerem",
                            "Błąd podczas łączenia z serwerem.\n" + ex.Message + "\nSkontaktuj się z administratorem lub zmień nazwę serwera",
                                MessageBoxButtons.OK, MessageBoxIcon.Stop);
            }
            return null;
        }

        /// <summary>
        /// The DataTable is fully built inside the try, before the finally closes the connection.
        /// If CreateServerConnection throws, serverConnection is still null and nothing is
        /// disconnected.
        /// </summary>
        public DataTable GetDatabaseListOrThrow(string serverName, DataBaseType dbType)
        {
            ServerConnection serverConnection = null;
            try
            {
                serverConnection = CreateServerConnection(serverName, dbType);

                Server server = new Server(serverConnection);
                return DatabaseList.GetDatabaseList(server, dbType);
            }
            finally
            {
                if (serverConnection != null)
                {
                    serverConnection.Disconnect();
                }
            }
        }

        /// <summary>
        /// Under SQL authentication InitManager reruns first, so credentials saved after this
        /// manager was created are used. The presence check runs before decryption, so missing data
        /// surfaces as SqlAccessPreparationRequiredException.
        /// </summary>
        private ServerConnection CreateServerConnection(string serverName, DataBaseType dbType)
        {
            ServerConnection serverConnection = null;
            if (_authType == AuthType.Domain)
            {
                // A ServerConnection built from the server name alone uses Windows authentication
                // of the current process.
                serverConnection = new ServerConnection(serverName);
            }
            else
            {
                //refresh encrypt file safety check
                InitManager();
                if (dbType == DataBaseType.Central)
                {
                    EnsureSqlCredentialsAvailable(_dataCentralL, _dataCentralLp, _keyMain, _keyMainSec);
                    string centralUser = VerDataCon.GetUnCryptData(_dataCentralL, _keyMain, _keyMainSec);
                    string centralPass = VerDataCon.GetUnCryptData(_dataCentralLp, _keyMain, _keyMainSec);
                    serverConnection = new ServerConnection(serverName, centralUser, centralPass);
                }
                else
                {
                    EnsureSqlCredentialsAvailable(_dataMobileL, _dataMobileLp, _keyMain, _keyMainSec);
                    string mobileUser = VerDataCon.GetUnCryptData(_dataMobileL, _keyMain, _keyMainSec);
                    string mobilePass = VerDataCon.GetUnCryptData(_dataMobileLp, _keyMain, _keyMainSec);
                    serverConnection = new ServerConnection(serverName, mobileUser, mobilePass);
                }
            }
            // The five-second connect timeout makes an unreachable server name fail quickly; the
            // application name is what the server records for the session.
            serverConnection.ConnectTimeout = 5;
            serverConnection.ApplicationName = "RALSAVEL Mobile Konfigurator integracji";
            return serverConnection;
        }
    }
}

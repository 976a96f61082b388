// Stand-in for SQL Server Management Objects (SMO): the real package dies under Mono in
// Microsoft.Data.SqlClient, so these few members run over System.Data.SqlClient instead.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace Microsoft.SqlServer.Management.Common
{
    public class ServerConnection
    {
        private readonly SqlConnectionStringBuilder _builder = new SqlConnectionStringBuilder();

        /// <summary>Windows login of the current process.</summary>
        public ServerConnection(string serverInstance)
        {
            _builder.DataSource = serverInstance;
            _builder.IntegratedSecurity = true;
        }

        public ServerConnection(string serverInstance, string login, string password)
        {
            _builder.DataSource = serverInstance;
            _builder.UserID = login;
            _builder.Password = password;
        }

        public int ConnectTimeout
        {
            get { return _builder.ConnectTimeout; }
            set { _builder.ConnectTimeout = value; }
        }

        public string ApplicationName
        {
            get { return _builder.ApplicationName; }
            set { _builder.ApplicationName = value; }
        }

        internal SqlConnection Open(string database)
        {
            SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder(_builder.ConnectionString);
            builder.InitialCatalog = database;
            builder.Pooling = false;
            SqlConnection connection = new SqlConnection(builder.ConnectionString);
            connection.Open();
            return connection;
        }

        /// <summary>
        /// Does nothing here, unlike SMO, which closes the open connection. Each Open call here
        /// makes its own unpooled connection, and its caller disposes it.
        /// </summary>
        public void Disconnect()
        {
        }
    }
}

namespace Microsoft.SqlServer.Management.Smo
{
    using Microsoft.SqlServer.Management.Common;

    public class CollectionNotAvailableException : Exception
    {
        public CollectionNotAvailableException(string message) : base(message)
        {
        }
    }

    public class Server
    {
        public Server(ServerConnection serverConnection)
        {
            ConnectionContext = serverConnection;
            Databases = new DatabaseCollection(this);
        }

        public ServerConnection ConnectionContext { get; private set; }

        public DatabaseCollection Databases { get; private set; }
    }

    public class Database
    {
        private readonly Server _server;

        internal Database(Server server, string name)
        {
            _server = server;
            Name = name;
        }

        public string Name { get; private set; }

        /// <summary>Runs the batch in this database and returns every result set it gives.</summary>
        public DataSet ExecuteWithResults(string sqlCommand)
        {
            using (SqlConnection connection = _server.ConnectionContext.Open(Name))
            using (SqlDataAdapter adapter = new SqlDataAdapter(sqlCommand, connection))
            {
                DataSet dataSet = new DataSet();
                adapter.Fill(dataSet);
                return dataSet;
            }
        }
    }

    public class DatabaseCollection : IEnumerable
    {
        private readonly Server _server;

        internal DatabaseCollection(Server server)
        {
            _server = server;
        }

        public Database this[string name]
        {
            // Any name gives a Database here, with no lookup. SMO gives null for a database the
            // server does not have.
            get { return new Database(_server, name); }
        }

        public IEnumerator GetEnumerator()
        {
            List<Database> databases = new List<Database>();
            using (SqlConnection connection = _server.ConnectionContext.Open("master"))
            using (SqlCommand command = new SqlCommand("SELECT name FROM sys.databases ORDER BY name", connection))
            using (SqlDataReader reader = command.ExecuteReader())
            {
                while (reader.Read())
                {
                    databases.Add(new Database(_server, reader.GetString(0)));
                }
            }
            return databases.GetEnumerator();
        }
    }

    public static class SmoApplication
    {
        /// <summary>
        /// Asks the SQL Server Browser on this machine (UDP, port 1434 or MSSQL_BROWSER_PORT) for
        /// its instances; no answer gives an empty table.
        /// </summary>
        public static DataTable EnumAvailableSqlServers()
        {
            DataTable table = new DataTable("SqlServers");
            table.Columns.Add("Name", typeof(string));
            table.Columns.Add("Server", typeof(string));
            table.Columns.Add("Instance", typeof(string));
            table.Columns.Add("IsClustered", typeof(bool));
            table.Columns.Add("Version", typeof(string));
            table.Columns.Add("IsLocal", typeof(bool));

            int port;
            if (!int.TryParse(Environment.GetEnvironmentVariable("MSSQL_BROWSER_PORT"), out port))
            {
                port = 1434;
            }
            string answer;
            using (UdpClient client = new UdpClient())
            {
                client.Client.ReceiveTimeout = 1000;
                try
                {
                    // Only the Browser on this machine is asked, unlike SMO, which broadcasts the
                    // request to the network.
                    client.Send(new byte[] { 0x03 }, 1, new IPEndPoint(IPAddress.Loopback, port));
                    IPEndPoint from = null;
                    byte[] data = client.Receive(ref from);
                    if (data.Length < 3 || data[0] != 0x05)
                    {
                        return table;
                    }
                    answer = Encoding.ASCII.GetString(data, 3, data.Length - 3);
                }
                catch (SocketException)
                {
                    return table;
                }
            }

            foreach (string instance in answer.Split(new[] { ";;" }, StringSplitOptions.RemoveEmptyEntries))
            {
                Dictionary<string, string> values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                string[] parts = instance.Split(';');
                for (int i = 0; i + 1 < parts.Length; i += 2)
                {
                    values[parts[i]] = parts[i + 1];
                }
                string server, name, version, clustered;
                values.TryGetValue("ServerName", out server);
                values.TryGetValue("InstanceName", out name);
                values.TryGetValue("Version", out version);
                values.TryGetValue("IsClustered", out clustered);
                bool isDefault = string.IsNullOrEmpty(name) || name.Equals("MSSQLSERVER", StringComparison.OrdinalIgnoreCase);
                table.Rows.Add(isDefault ? server : server + "\\" + name, server, isDefault ? string.Empty : name,
                    "Yes".Equals(clustered, StringComparison.OrdinalIgnoreCase), version,
                    string.Equals(server, Environment.MachineName, StringComparison.OrdinalIgnoreCase));
            }
            return table;
        }
    }
}

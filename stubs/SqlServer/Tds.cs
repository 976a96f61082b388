// Stand-in for SQL Server: a small TDS server on all of the machine's addresses that hands the
// SQL work to SQLite (TSql.cs) and answers the SQL Server Browser protocol (UDP) for its one
// instance. No encryption: a client asking for Encrypt=True is refused by the client itself.
// Usage: SqlServer.exe [--port 1433] [--browser-port 1434] [--data <folder>] [--seed <script>]
//                      [--login <name>:<password>]... [--windows-login <DOMAIN\user>]...
// A Windows login (integrated security) goes through SPNEGO with NTLM and is let in when its
// DOMAIN\user was given with --windows-login. It stands in for the Windows sign-in, not for its
// security: the NTLM response, and so the password, is not checked.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace SqlServerStandIn
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            int port = 1433;
            int browserPort = 1434;
            string data = "data";
            string seed = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "seed.sql");
            Dictionary<string, string> logins = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            List<string> windowsLogins = new List<string>();
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                switch (args[i])
                {
                    case "--port": port = int.Parse(args[i + 1]); break;
                    case "--browser-port": browserPort = int.Parse(args[i + 1]); break;
                    case "--data": data = args[i + 1]; break;
                    case "--seed": seed = args[i + 1]; break;
                    case "--login":
                        string[] login = args[i + 1].Split(new[] { ':' }, 2);
                        logins[login[0]] = login[1];
                        break;
                    case "--windows-login": windowsLogins.Add(args[i + 1]); break;
                    default:
                        Console.Error.WriteLine("Unknown argument " + args[i]);
                        return 2;
                }
            }
            using (TdsServer server = new TdsServer(port, browserPort, data, seed, logins, windowsLogins))
            {
                Console.WriteLine("SQL Server stand-in listening on port {0}, data in {1}", server.Port, Path.GetFullPath(data));
                Thread.Sleep(Timeout.Infinite);
            }
            return 0;
        }
    }

    public sealed class TdsServer : IDisposable
    {
        public const string InstanceName = "MSSQLSERVER";
        private readonly TcpListener _listener;
        private readonly UdpClient _browser;
        internal readonly Catalog Catalog;
        internal readonly Dictionary<string, string> Logins;
        internal readonly HashSet<string> WindowsLogins;

        /// <summary>Port 0 takes a free port; a negative browser port answers no browser requests.</summary>
        public TdsServer(int port, int browserPort, string dataFolder, string seedScript, IDictionary<string, string> logins,
            IEnumerable<string> windowsLogins = null)
        {
            Logins = new Dictionary<string, string>(logins, StringComparer.OrdinalIgnoreCase);
            WindowsLogins = new HashSet<string>(windowsLogins ?? new string[0], StringComparer.OrdinalIgnoreCase);
            Catalog = new Catalog(dataFolder, seedScript, Logins);
            _listener = new TcpListener(IPAddress.Any, port);
            _listener.Start();
            Port = ((IPEndPoint)_listener.LocalEndpoint).Port;
            new Thread(Accept) { IsBackground = true }.Start();
            if (browserPort >= 0)
            {
                _browser = new UdpClient(new IPEndPoint(IPAddress.Any, browserPort));
                BrowserPort = ((IPEndPoint)_browser.Client.LocalEndPoint).Port;
                new Thread(Browse) { IsBackground = true }.Start();
            }
        }

        public int Port { get; private set; }
        public int BrowserPort { get; private set; }

        public void Dispose()
        {
            _listener.Stop();
            if (_browser != null)
            {
                _browser.Close();
            }
        }

        private void Accept()
        {
            try
            {
                while (true)
                {
                    TcpClient client = _listener.AcceptTcpClient();
                    client.NoDelay = true;
                    new Thread(new Session(this, client).Run) { IsBackground = true }.Start();
                }
            }
            catch (SocketException) { }
            catch (ObjectDisposedException) { }
        }

        /// <summary>SQL Server Resolution Protocol: any request gets the SVR_RESP of this instance.</summary>
        private void Browse()
        {
            try
            {
                while (true)
                {
                    IPEndPoint remote = new IPEndPoint(IPAddress.Any, 0);
                    _browser.Receive(ref remote);
                    byte[] text = Encoding.ASCII.GetBytes(string.Format("ServerName;{0};InstanceName;{1};IsClustered;No;Version;16.0.1000.6;tcp;{2};;",
                        Environment.MachineName, InstanceName, Port));
                    byte[] answer = new byte[text.Length + 3];
                    answer[0] = 0x05;
                    answer[1] = (byte)text.Length;
                    answer[2] = (byte)(text.Length >> 8);
                    Array.Copy(text, 0, answer, 3, text.Length);
                    _browser.Send(answer, answer.Length, remote);
                }
            }
            catch (SocketException) { }
            catch (ObjectDisposedException) { }
        }
    }

    /// <summary>One client connection: reads TDS messages and writes the answers.</summary>
    internal sealed class Session : IResults
    {
        private const int PacketSize = 4096;
        private static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };
        private readonly TdsServer _server;
        private readonly TcpClient _client;
        private readonly Stream _stream;
        private readonly MemoryStream _out = new MemoryStream();
        private readonly BinaryWriter _w;
        private readonly List<long> _doneStatus = new List<long>();
        private Engine _engine;
        private string _loginDatabase;
        private string _windowsLoginDatabase;
        private bool _inProc;
        private long _transaction;

        public Session(TdsServer server, TcpClient client)
        {
            _server = server;
            _client = client;
            _stream = client.GetStream();
            _w = new BinaryWriter(_out, Encoding.Unicode);
        }

        public void Run()
        {
            try
            {
                while (true)
                {
                    byte type;
                    byte status;
                    byte[] message = ReadMessage(out type, out status);
                    if (message == null || !Handle(type, status, message))
                    {
                        break;
                    }
                }
            }
            catch (IOException) { }
            catch (ObjectDisposedException) { }
            finally
            {
                _client.Close();
                if (_engine != null)
                {
                    _engine.Dispose();
                }
            }
        }

        private byte[] ReadMessage(out byte type, out byte status)
        {
            MemoryStream message = new MemoryStream();
            byte[] header = new byte[8];
            type = 0;
            status = 0;
            bool first = true;
            byte packetStatus;
            do
            {
                if (!ReadFully(header, 8))
                {
                    return null;
                }
                if (first)
                {
                    type = header[0];
                    status = header[1];
                    first = false;
                }
                packetStatus = header[1];
                int length = (header[2] << 8) | header[3];
                byte[] body = new byte[length - 8];
                if (!ReadFully(body, body.Length))
                {
                    return null;
                }
                message.Write(body, 0, body.Length);
            }
            while ((packetStatus & 0x01) == 0);
            return message.ToArray();
        }

        private bool ReadFully(byte[] buffer, int count)
        {
            int read = 0;
            while (read < count)
            {
                int n = _stream.Read(buffer, read, count - read);
                if (n <= 0)
                {
                    return false;
                }
                read += n;
            }
            return true;
        }

        private bool Handle(byte type, byte status, byte[] message)
        {
            if ((status & 0x08) != 0 && _engine != null)
            {
                // A pooled connection is handed out again: back to the login's database.
                _engine.Reset(_loginDatabase);
                _transaction = 0;
            }
            switch (type)
            {
                case 0x12:
                    Send(0x04, new byte[] { 0x00, 0x00, 0x0B, 0x00, 0x06, 0x01, 0x00, 0x11, 0x00, 0x01, 0xFF, 16, 0, 0x07, 0xD0, 0, 0, 0x02 });
                    return true;
                case 0x10:
                    return Login(message);
                case 0x11:
                    return _windowsLoginDatabase != null && WindowsLogin(message);
                case 0x01:
                    int text = SkipHeaders(message);
                    Run(() => _engine.Execute(Encoding.Unicode.GetString(message, text, message.Length - text), null, this));
                    return true;
                case 0x03:
                    Rpc(message);
                    return true;
                case 0x0E:
                    TransactionRequest(message);
                    return true;
                case 0x06:
                    // An attention is only acknowledged with DONE_ATTN. Each request has already
                    // run to its end before the next message is read, so nothing is cancelled
                    // here, whereas SQL Server stops the running request.
                    Done(0xFD, 0x20, 0, 0);
                    Flush();
                    return true;
                // Any other message type, bulk load among them, closes the connection without an
                // error token, whereas SQL Server serves bulk load.
                default:
                    return false;
            }
        }

        private static int SkipHeaders(byte[] message)
        {
            // The ALL_HEADERS block is skipped by its total length, so the transaction descriptor
            // and request count inside it are never read, unlike in SQL Server.
            return BitConverter.ToInt32(message, 0);
        }

        private bool Login(byte[] m)
        {
            Func<int, string> field = at => Encoding.Unicode.GetString(m, BitConverter.ToUInt16(m, at), BitConverter.ToUInt16(m, at + 2) * 2);
            string user = field(40);
            byte[] password = new byte[BitConverter.ToUInt16(m, 46) * 2];
            Array.Copy(m, BitConverter.ToUInt16(m, 44), password, 0, password.Length);
            for (int i = 0; i < password.Length; i++)
            {
                int b = password[i] ^ 0xA5;
                password[i] = (byte)(((b & 0x0F) << 4) | (b >> 4));
            }
            string database = field(68);
            // An empty database name means master here, while SQL Server opens the login's default
            // database instead.
            if (database.Length == 0)
            {
                database = "master";
            }
            if ((m[25] & 0x80) != 0)
            {
                // Integrated security: the SPNEGO token carries an NTLM NEGOTIATE; it is answered
                // with a CHALLENGE, and the client's AUTHENTICATE comes in an SSPI message (0x11).
                _windowsLoginDatabase = database;
                int negotiate = Ntlm.Find(m, BitConverter.ToUInt16(m, 78), BitConverter.ToUInt16(m, 80), 1);
                byte[] token = Ntlm.SpnegoChallenge(negotiate < 0 ? 0 : BitConverter.ToUInt32(m, negotiate + 12));
                _w.Write((byte)0xED);
                _w.Write((ushort)token.Length);
                _w.Write(token);
                Flush();
                return true;
            }

            string expected;
            if (!_server.Logins.TryGetValue(user, out expected) || expected != Encoding.Unicode.GetString(password))
            {
                return LoginFailed(user);
            }
            return LoggedIn(database);
        }

        private bool WindowsLogin(byte[] m)
        {
            string user = Ntlm.AuthenticatedUser(m);
            if (user == null || !_server.WindowsLogins.Contains(user))
            {
                return LoginFailed(user);
            }
            return LoggedIn(_windowsLoginDatabase);
        }

        private bool LoginFailed(string user)
        {
            Error(new SqlError(18456, 14, string.Format("Login failed for user '{0}'.", user)));
            Done(0xFD, 0x02, 0, 0);
            Flush();
            return false;
        }

        private bool LoggedIn(string database)
        {
            string name = _server.Catalog.Find(database);
            if (name == null)
            {
                Error(new SqlError(4060, 11, string.Format("Cannot open database \"{0}\" requested by the login. The login failed.", database)));
                Done(0xFD, 0x02, 0, 0);
                Flush();
                return false;
            }
            _loginDatabase = name;
            _engine = new Engine(_server.Catalog, name);
            _engine.DatabaseChanged = DatabaseChanged;
            DatabaseChanged("master", name);
            EnvChange(7, Collation, new byte[0]);
            byte[] program = Encoding.Unicode.GetBytes("Microsoft SQL Server");
            _w.Write((byte)0xAD);
            _w.Write((ushort)(1 + 4 + 1 + program.Length + 4));
            _w.Write((byte)1);
            _w.Write(new byte[] { 0x74, 0x00, 0x00, 0x04 });
            _w.Write((byte)(program.Length / 2));
            _w.Write(program);
            _w.Write(new byte[] { 16, 0, 0x07, 0xD0 });
            // The packet size is always confirmed as 4096, whatever the client asked for in its
            // login, while SQL Server takes the size the client requested.
            EnvChange(4, "4096", "4096");
            Done(0xFD, 0, 0, 0);
            Flush();
            return true;
        }

        private void DatabaseChanged(string oldName, string newName)
        {
            EnvChange(1, newName, oldName);
        }

        private void EnvChange(byte type, string newValue, string oldValue)
        {
            EnvChange(type, Encoding.Unicode.GetBytes(newValue), Encoding.Unicode.GetBytes(oldValue), 2);
        }

        /// <summary>ENVCHANGE with B_VARBYTE values, or B_VARCHAR ones (unit 2: lengths in characters).</summary>
        private void EnvChange(byte type, byte[] newValue, byte[] oldValue, int unit = 1)
        {
            _w.Write((byte)0xE3);
            _w.Write((ushort)(3 + newValue.Length + oldValue.Length));
            _w.Write(type);
            _w.Write((byte)(newValue.Length / unit));
            _w.Write(newValue);
            _w.Write((byte)(oldValue.Length / unit));
            _w.Write(oldValue);
        }

        private void TransactionRequest(byte[] m)
        {
            int at = SkipHeaders(m);
            ushort request = BitConverter.ToUInt16(m, at);
            Run(() =>
            {
                switch (request)
                {
                    case 5:
                        _engine.BeginTransaction();
                        _transaction++;
                        EnvChange(8, BitConverter.GetBytes(_transaction), new byte[0]);
                        break;
                    case 7:
                        _engine.Commit();
                        EnvChange(9, new byte[0], BitConverter.GetBytes(_transaction));
                        break;
                    case 8:
                        _engine.Rollback();
                        EnvChange(10, new byte[0], BitConverter.GetBytes(_transaction));
                        break;
                    // Only begin, commit and rollback are served, and the isolation level,
                    // transaction name and begin-next option they carry are ignored. Any other
                    // request, such as a save point, gives error 50000, where SQL Server carries
                    // it out.
                    default:
                        throw new SqlError(50000, 16, "Unsupported transaction manager request " + request + ".");
                }
            });
        }

        private void Rpc(byte[] m)
        {
            RpcReader r = new RpcReader(m, SkipHeaders(m));
            ushort nameLength = r.UInt16();
            // Of the well-known procedure ids only 10 is known here. Any other id, such as those
            // for prepare and execute that SQL Server accepts, becomes ? and fails with error 2812
            // below.
            string procedure = nameLength == 0xFFFF ? (r.UInt16() == 10 ? "sp_executesql" : "?") : r.Text(nameLength);
            r.UInt16();
            List<KeyValuePair<string, object>> parameters = new List<KeyValuePair<string, object>>();
            while (!r.End)
            {
                string name = r.Text(r.Byte());
                // The parameter status flags are dropped, so output parameters never come back in
                // RETURNVALUE tokens as they do from SQL Server.
                r.Byte();
                parameters.Add(new KeyValuePair<string, object>(name, r.Value()));
            }
            _inProc = true;
            try
            {
                Run(() =>
                {
                    // Only sp_executesql runs; a named stored procedure is not looked up as SQL
                    // Server would.
                    if (!string.Equals(procedure, "sp_executesql", StringComparison.OrdinalIgnoreCase) || parameters.Count == 0)
                    {
                        throw new SqlError(2812, 16, string.Format("Could not find stored procedure '{0}'.", procedure));
                    }
                    Dictionary<string, object> values = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
                    // The second parameter, the @params declaration, is skipped, so each value
                    // keeps the type it was sent with instead of being converted to its declared
                    // type as SQL Server does.
                    for (int i = 2; i < parameters.Count; i++)
                    {
                        values[parameters[i].Key] = parameters[i].Value;
                    }
                    _engine.Execute((string)parameters[0].Value, values, this);
                    _w.Write((byte)0x79);
                    _w.Write(0);
                });
            }
            finally
            {
                _inProc = false;
            }
        }

        /// <summary>Runs one request and sends its answer, ending with DONE (or DONEPROC for an RPC).</summary>
        private void Run(Action request)
        {
            _doneStatus.Clear();
            ushort last = 0;
            try
            {
                request();
            }
            catch (SqlError e)
            {
                Error(e);
                last = 0x02;
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e);
                Error(new SqlError(50000, 16, e.Message));
                last = 0x02;
            }
            // Each statement's DONE says more follows (DONE_MORE), but the last one where it ends the answer.
            bool lastEnds = !_inProc && last == 0 && _doneStatus.Count > 0;
            for (int i = 0; i < _doneStatus.Count - (lastEnds ? 1 : 0); i++)
            {
                _out.GetBuffer()[_doneStatus[i]] |= 0x01;
            }
            if (_inProc)
            {
                Done(0xFE, last, 0xE0, 0);
            }
            else if (!lastEnds)
            {
                Done(0xFD, last, 0, 0);
            }
            Flush();
        }

        public void Done(ushort command, long? rows)
        {
            _doneStatus.Add(_out.Position + 1);
            Done(_inProc ? (byte)0xFF : (byte)0xFD, (ushort)(rows.HasValue ? 0x10 : 0), command, rows ?? 0);
        }

        private void Done(byte token, ushort status, ushort command, long rows)
        {
            _w.Write(token);
            _w.Write(status);
            _w.Write(command);
            _w.Write(rows);
        }

        private void Error(SqlError e)
        {
            byte[] message = Encoding.Unicode.GetBytes(e.Message);
            byte[] server = Encoding.Unicode.GetBytes(Environment.MachineName);
            _w.Write((byte)0xAA);
            _w.Write((ushort)(4 + 1 + 1 + 2 + message.Length + 1 + server.Length + 1 + 4));
            _w.Write(e.Number);
            _w.Write((byte)1);
            _w.Write(e.Class);
            _w.Write((ushort)(message.Length / 2));
            _w.Write(message);
            _w.Write((byte)(server.Length / 2));
            _w.Write(server);
            _w.Write((byte)0);
            _w.Write(e.Line);
        }

        /// <summary>COLMETADATA and ROW tokens of one result set; column types follow the values.</summary>
        public void ResultSet(string[] names, List<object[]> rows)
        {
            _w.Write((byte)0x81);
            _w.Write((ushort)names.Length);
            Type[] types = new Type[names.Length];
            bool[] longText = new bool[names.Length];
            for (int c = 0; c < names.Length; c++)
            {
                foreach (object[] row in rows)
                {
                    object v = row[c];
                    if (v == null || v is DBNull) { continue; }
                    // Column types come from the values, not from declarations: decimal and float
                    // go out as float, byte and short as int, a column of mixed types or with no
                    // non-null value as nvarchar. SQL Server describes each column by its declared
                    // type.
                    Type t = v is bool ? typeof(bool) : v is int || v is short || v is byte ? typeof(int) : v is long ? typeof(long)
                        : v is double || v is float || v is decimal ? typeof(double) : v is DateTime ? typeof(DateTime) : v is byte[] ? typeof(byte[]) : typeof(string);
                    if (t == typeof(string) && v.ToString().Length > 4000) { longText[c] = true; }
                    types[c] = types[c] == null || types[c] == t ? t : types[c] == typeof(int) && t == typeof(long) ? t
                        : types[c] == typeof(long) && t == typeof(int) ? types[c] : typeof(string);
                }
                Type type = types[c] = types[c] ?? typeof(string);
                _w.Write(0);
                _w.Write((ushort)0x0009);
                if (type == typeof(bool)) { _w.Write(new byte[] { 0x68, 1 }); }
                else if (type == typeof(int)) { _w.Write(new byte[] { 0x26, 4 }); }
                else if (type == typeof(long)) { _w.Write(new byte[] { 0x26, 8 }); }
                else if (type == typeof(double)) { _w.Write(new byte[] { 0x6D, 8 }); }
                else if (type == typeof(DateTime)) { _w.Write(new byte[] { 0x6F, 8 }); }
                else if (type == typeof(byte[])) { _w.Write((byte)0xA5); _w.Write((ushort)0xFFFF); longText[c] = true; }
                else { _w.Write((byte)0xE7); _w.Write(longText[c] ? (ushort)0xFFFF : (ushort)8000); _w.Write(Collation); }
                byte[] name = Encoding.Unicode.GetBytes(names[c]);
                _w.Write((byte)(name.Length / 2));
                _w.Write(name);
            }
            foreach (object[] row in rows)
            {
                _w.Write((byte)0xD1);
                for (int c = 0; c < names.Length; c++)
                {
                    WriteValue(types[c], longText[c], row[c] is DBNull ? null : row[c]);
                }
            }
        }

        private void WriteValue(Type type, bool plp, object v)
        {
            if (type == typeof(string) || type == typeof(byte[]))
            {
                byte[] data = v == null ? null : v as byte[] ?? Encoding.Unicode.GetBytes(Convert.ToString(v, System.Globalization.CultureInfo.InvariantCulture));
                if (!plp)
                {
                    _w.Write(data == null ? (ushort)0xFFFF : (ushort)data.Length);
                    if (data != null) { _w.Write(data); }
                    return;
                }
                if (data == null)
                {
                    _w.Write(ulong.MaxValue);
                    return;
                }
                _w.Write((ulong)data.Length);
                if (data.Length > 0)
                {
                    _w.Write(data.Length);
                    _w.Write(data);
                }
                _w.Write(0);
                return;
            }
            if (v == null)
            {
                _w.Write((byte)0);
                return;
            }
            if (type == typeof(bool)) { _w.Write((byte)1); _w.Write(Convert.ToBoolean(v) ? (byte)1 : (byte)0); }
            else if (type == typeof(int)) { _w.Write((byte)4); _w.Write(Convert.ToInt32(v)); }
            else if (type == typeof(long)) { _w.Write((byte)8); _w.Write(Convert.ToInt64(v)); }
            else if (type == typeof(double)) { _w.Write((byte)8); _w.Write(Convert.ToDouble(v)); }
            else
            {
                DateTime d = (DateTime)v;
                _w.Write((byte)8);
                _w.Write((d.Date - new DateTime(1900, 1, 1)).Days);
                _w.Write((uint)Math.Round(d.TimeOfDay.TotalMilliseconds * 0.3));
            }
        }

        private void Flush()
        {
            Send(0x04, _out.ToArray());
            _out.SetLength(0);
        }

        private void Send(byte type, byte[] data)
        {
            int at = 0;
            byte packet = 1;
            do
            {
                int length = Math.Min(PacketSize - 8, data.Length - at);
                // The SPID bytes of each header stay 0, whereas SQL Server puts the session's id
                // there.
                byte[] header = { type, (byte)(at + length == data.Length ? 1 : 0), (byte)((length + 8) >> 8), (byte)(length + 8), 0, 0, packet++, 0 };
                _stream.Write(header, 0, 8);
                _stream.Write(data, at, length);
                at += length;
            }
            while (at < data.Length);
            _stream.Flush();
        }
    }

    /// <summary>
    /// The server's side of NTLM inside SPNEGO, as far as a Windows login needs it: the CHALLENGE
    /// and the user named in the AUTHENTICATE. The response to the challenge is not verified.
    /// </summary>
    internal static class Ntlm
    {
        private static readonly byte[] Signature = Encoding.ASCII.GetBytes("NTLMSSP\0");
        private static readonly byte[] MechanismOid = { 0x06, 0x0A, 0x2B, 0x06, 0x01, 0x04, 0x01, 0x82, 0x37, 0x02, 0x02, 0x0A };

        /// <summary>Where the NTLM message of the given type starts within data[at, at + length), or -1.</summary>
        public static int Find(byte[] data, int at, int length, int type)
        {
            for (int i = at; i + 12 <= at + length && i + 12 <= data.Length; i++)
            {
                int j = 0;
                while (j < Signature.Length && data[i + j] == Signature[j]) { j++; }
                if (j == Signature.Length && BitConverter.ToInt32(data, i + 8) == type) { return i; }
            }
            return -1;
        }

        /// <summary>SPNEGO NegTokenResp: accept-incomplete, NTLMSSP, and a CHALLENGE for the client's flags.</summary>
        public static byte[] SpnegoChallenge(uint clientFlags)
        {
            // UNICODE, NTLM, TARGET_TYPE_DOMAIN and TARGET_INFO; no OEM, DATAGRAM or LM_KEY.
            uint flags = (clientFlags & ~0x000030C2u) | 0x00810201u;
            byte[] domain = Encoding.Unicode.GetBytes(Environment.UserDomainName.ToUpperInvariant());
            byte[] computer = Encoding.Unicode.GetBytes(Environment.MachineName.ToUpperInvariant());
            MemoryStream infoStream = new MemoryStream();
            BinaryWriter info = new BinaryWriter(infoStream);
            Action<ushort, byte[]> pair = (id, value) =>
            {
                info.Write(id);
                info.Write((ushort)value.Length);
                info.Write(value);
            };
            pair(2, domain);
            pair(1, computer);
            pair(4, domain);
            pair(3, computer);
            pair(7, BitConverter.GetBytes(DateTime.UtcNow.ToFileTimeUtc()));
            pair(0, new byte[0]);
            byte[] challenge = new byte[8];
            new Random().NextBytes(challenge);
            MemoryStream messageStream = new MemoryStream();
            BinaryWriter message = new BinaryWriter(messageStream);
            message.Write(Signature);
            message.Write(2);
            WriteField(message, domain.Length, 56);
            message.Write(flags);
            message.Write(challenge);
            message.Write(0L);
            WriteField(message, (int)infoStream.Length, 56 + domain.Length);
            message.Write(new byte[] { 10, 0, 0x63, 0x45, 0, 0, 0, 15 });
            message.Write(domain);
            message.Write(infoStream.ToArray());

            MemoryStream sequence = new MemoryStream();
            sequence.Write(new byte[] { 0xA0, 0x03, 0x0A, 0x01, 0x01 }, 0, 5); // negState accept-incomplete
            byte[] mechanism = Der(0xA1, MechanismOid);
            sequence.Write(mechanism, 0, mechanism.Length);
            byte[] token = Der(0xA2, Der(0x04, messageStream.ToArray()));
            sequence.Write(token, 0, token.Length);
            return Der(0xA1, Der(0x30, sequence.ToArray()));
        }

        /// <summary>DOMAIN\user of the NTLM AUTHENTICATE in an SSPI message, or null without one.</summary>
        public static string AuthenticatedUser(byte[] m)
        {
            int at = Find(m, 0, m.Length, 3);
            if (at < 0) { return null; }
            Encoding text = (BitConverter.ToUInt32(m, at + 60) & 1) != 0 ? Encoding.Unicode : Encoding.ASCII;
            Func<int, string> field = f => text.GetString(m, at + BitConverter.ToInt32(m, at + f + 4), BitConverter.ToUInt16(m, at + f));
            return field(28) + "\\" + field(36);
        }

        private static void WriteField(BinaryWriter w, int length, int offset)
        {
            w.Write((ushort)length);
            w.Write((ushort)length);
            w.Write(offset);
        }

        private static byte[] Der(byte tag, byte[] content)
        {
            byte[] length = content.Length < 0x80 ? new[] { (byte)content.Length }
                : content.Length < 0x100 ? new byte[] { 0x81, (byte)content.Length } : new byte[] { 0x82, (byte)(content.Length >> 8), (byte)content.Length };
            byte[] der = new byte[1 + length.Length + content.Length];
            der[0] = tag;
            length.CopyTo(der, 1);
            content.CopyTo(der, 1 + length.Length);
            return der;
        }
    }

    /// <summary>Reads the parameters of an RPC request.</summary>
    internal sealed class RpcReader
    {
        private readonly byte[] _m;
        private int _at;

        public RpcReader(byte[] message, int at)
        {
            _m = message;
            _at = at;
        }

        public bool End { get { return _at >= _m.Length; } }

        public byte Byte() { return _m[_at++]; }

        public ushort UInt16() { _at += 2; return BitConverter.ToUInt16(_m, _at - 2); }

        public string Text(int chars)
        {
            _at += chars * 2;
            return Encoding.Unicode.GetString(_m, _at - chars * 2, chars * 2);
        }

        private byte[] Bytes(int count)
        {
            byte[] b = new byte[count];
            Array.Copy(_m, _at, b, 0, count);
            _at += count;
            return b;
        }

        /// <summary>TYPE_INFO then the value; NULL comes back as DBNull.</summary>
        public object Value()
        {
            byte type = Byte();
            switch (type)
            {
                case 0x26:
                case 0x68:
                case 0x6D:
                case 0x6F:
                    {
                        Byte();
                        int length = Byte();
                        if (length == 0) { return DBNull.Value; }
                        byte[] b = Bytes(length);
                        if (type == 0x68) { return b[0] != 0; }
                        if (type == 0x6D) { return length == 4 ? BitConverter.ToSingle(b, 0) : BitConverter.ToDouble(b, 0); }
                        if (type == 0x6F)
                        {
                            return length == 4
                                ? new DateTime(1900, 1, 1).AddDays(BitConverter.ToUInt16(b, 0)).AddMinutes(BitConverter.ToUInt16(b, 2))
                                : new DateTime(1900, 1, 1).AddDays(BitConverter.ToInt32(b, 0)).AddMilliseconds(Math.Round(BitConverter.ToUInt32(b, 4) / 0.3));
                        }
                        return length == 1 ? b[0] : length == 2 ? BitConverter.ToInt16(b, 0) : length == 4 ? BitConverter.ToInt32(b, 0) : (object)BitConverter.ToInt64(b, 0);
                    }
                case 0x6A:
                case 0x6C:
                    {
                        Byte();
                        Byte();
                        byte scale = Byte();
                        int length = Byte();
                        if (length == 0) { return DBNull.Value; }
                        bool positive = Byte() == 1;
                        byte[] b = Bytes(length - 1);
                        decimal value = 0;
                        for (int i = b.Length - 1; i >= 0; i--) { value = value * 256 + b[i]; }
                        for (int i = 0; i < scale; i++) { value /= 10; }
                        return positive ? value : -value;
                    }
                case 0xE7:
                case 0xEF:
                case 0xA7:
                case 0xAF:
                case 0xA5:
                case 0xAD:
                    {
                        ushort max = UInt16();
                        // The collation is skipped unread, and char and varchar data is decoded as
                        // Latin-1 (code page 28591). SQL Server decodes it by the code page of the
                        // collation that was sent.
                        if (type != 0xA5 && type != 0xAD) { Bytes(5); }
                        byte[] data;
                        if (max == 0xFFFF)
                        {
                            ulong total = BitConverter.ToUInt64(Bytes(8), 0);
                            if (total == ulong.MaxValue) { return DBNull.Value; }
                            MemoryStream chunks = new MemoryStream();
                            int chunk;
                            while ((chunk = BitConverter.ToInt32(Bytes(4), 0)) > 0) { chunks.Write(Bytes(chunk), 0, chunk); }
                            data = chunks.ToArray();
                        }
                        else
                        {
                            ushort length = UInt16();
                            if (length == 0xFFFF) { return DBNull.Value; }
                            data = Bytes(length);
                        }
                        if (type == 0xA5 || type == 0xAD) { return data; }
                        return type == 0xE7 || type == 0xEF ? Encoding.Unicode.GetString(data) : Encoding.GetEncoding(28591).GetString(data);
                    }
                default:
                    // Parameter types such as uniqueidentifier, money, date, time, datetime2,
                    // datetimeoffset and table-valued ones end the request with error 50000 here,
                    // though SQL Server accepts them.
                    throw new SqlError(50000, 16, string.Format("Parameter type 0x{0:X2} is not supported.", type));
            }
        }
    }
}

// Stand-in for SQL Server's query engine: runs the T-SQL this program sends over SQLite, one
// SQLite file per database. Control flow (IF/ELSE, BEGIN/END, DECLARE/SET, EXEC, RETURN) and the
// procedures run here; each plain statement is rewritten into SQLite's dialect.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

namespace SqlServerStandIn
{
    public interface IResults
    {
        void ResultSet(string[] names, List<object[]> rows);
        void Done(ushort command, long? rows);
    }

    public sealed class SqlError : Exception
    {
        public SqlError(int number, byte errorClass, string message) : base(message)
        {
            Number = number;
            Class = errorClass;
            Line = 1;
        }

        public int Number { get; private set; }
        public byte Class { get; private set; }
        public int Line { get; set; }
    }

    /// <summary>The databases: one SQLite file each in the data folder, filled from the seed when new.</summary>
    internal sealed class Catalog
    {
        private readonly string _folder;

        public Catalog(string folder, string seedScript, Dictionary<string, string> logins)
        {
            _folder = folder;
            Logins = logins;
            Directory.CreateDirectory(folder);
            if (Find("master") == null)
            {
                Create("master");
                using (Engine engine = new Engine(this, "master"))
                {
                    foreach (string batch in Regex.Split(File.ReadAllText(seedScript), @"^[ \t]*GO[ \t]*\r?$", RegexOptions.Multiline | RegexOptions.IgnoreCase))
                    {
                        if (batch.Trim().Length > 0)
                        {
                            engine.Execute(batch, null, new NoResults());
                        }
                    }
                }
            }
        }

        public Dictionary<string, string> Logins { get; private set; }

        public string[] Names
        {
            get { return Directory.GetFiles(_folder, "*.db").Select(Path.GetFileNameWithoutExtension).OrderBy(n => n).ToArray(); }
        }

        public string Find(string name)
        {
            name = name.Trim('[', ']');
            return Names.FirstOrDefault(n => string.Equals(n, name, StringComparison.OrdinalIgnoreCase));
        }

        public void Create(string name)
        {
            if (Find(name) != null)
            {
                throw new SqlError(1801, 16, string.Format("Database '{0}' already exists. Choose a different database name.", name));
            }
            using (SqliteConnection connection = Open(name))
            {
                Engine.Run(connection, "PRAGMA journal_mode = WAL");
            }
        }

        public string PathOf(string name)
        {
            return Path.Combine(_folder, name + ".db");
        }

        public SqliteConnection Open(string name)
        {
            SqliteConnection connection = new SqliteConnection("Data Source=" + PathOf(name));
            connection.Open();
            // A write locks the whole database file. A session waiting on another session's write
            // gives up after 20 seconds with SQLite's busy error, whereas SQL Server locks rows or
            // pages and by default waits with no time limit.
            Engine.Run(connection, "PRAGMA busy_timeout = 20000");
            Engine.Run(connection, "CREATE TABLE IF NOT EXISTS __procedures (name TEXT PRIMARY KEY COLLATE NOCASE, definition TEXT)");
            Engine.Run(connection, "CREATE TEMP TABLE sysdatabases (name TEXT COLLATE NOCASE, dbid INTEGER)");
            Engine.Run(connection, "CREATE TEMP VIEW sys_objects AS SELECT rowid AS object_id, name, CASE type WHEN 'table' THEN 'U' ELSE 'V' END AS type"
                + " FROM main.sqlite_master WHERE type IN ('table', 'view') AND name NOT LIKE '\\_\\_%' ESCAPE '\\' AND name NOT LIKE 'sqlite\\_%' ESCAPE '\\'"
                + " UNION ALL SELECT 1000000 + rowid, name, 'P' FROM main.__procedures");
            return connection;
        }
    }

    internal sealed class NoResults : IResults
    {
        public void ResultSet(string[] names, List<object[]> rows) { }
        public void Done(ushort command, long? rows) { }
    }

    internal enum Kind { Word, Quoted, Text, Number, Variable, Op }

    internal sealed class Token
    {
        public Kind Kind;
        public string Text;
        public int Position;
        public int Line;

        public bool Is(string word)
        {
            return Kind == Kind.Word && string.Equals(Text, word, StringComparison.OrdinalIgnoreCase);
        }

        public bool IsOp(string op)
        {
            return Kind == Kind.Op && Text == op;
        }

        public bool IsName { get { return Kind == Kind.Word || Kind == Kind.Quoted; } }

        public static List<Token> Read(string sql)
        {
            List<Token> tokens = new List<Token>();
            int i = 0;
            int line = 1;
            while (i < sql.Length)
            {
                char c = sql[i];
                int start = i;
                if (c == '\n') { line++; i++; continue; }
                if (char.IsWhiteSpace(c)) { i++; continue; }
                if (c == '-' && i + 1 < sql.Length && sql[i + 1] == '-')
                {
                    while (i < sql.Length && sql[i] != '\n') { i++; }
                    continue;
                }
                if (c == '/' && i + 1 < sql.Length && sql[i + 1] == '*')
                {
                    int end = sql.IndexOf("*/", i + 2, StringComparison.Ordinal);
                    end = end < 0 ? sql.Length : end + 2;
                    line += sql.Substring(i, end - i).Count(ch => ch == '\n');
                    i = end;
                    continue;
                }
                Token token = new Token { Position = start, Line = line };
                if (c == '\'' || ((c == 'N' || c == 'n') && i + 1 < sql.Length && sql[i + 1] == '\''))
                {
                    i = sql.IndexOf('\'', i) + 1;
                    StringBuilder text = new StringBuilder();
                    while (true)
                    {
                        if (i >= sql.Length) { throw new SqlError(105, 15, "Unclosed quotation mark after the character string '" + text + "'."); }
                        if (sql[i] == '\'')
                        {
                            if (i + 1 < sql.Length && sql[i + 1] == '\'') { text.Append('\''); i += 2; continue; }
                            i++;
                            break;
                        }
                        if (sql[i] == '\n') { line++; }
                        text.Append(sql[i++]);
                    }
                    token.Kind = Kind.Text;
                    token.Text = text.ToString();
                }
                else if (c == '[' || c == '"')
                {
                    char close = c == '[' ? ']' : '"';
                    // A bracketed name ends at the first ']', so the "]]" escape for a literal
                    // bracket is not recognised, unlike in SQL Server.
                    int end = sql.IndexOf(close, i + 1);
                    if (end < 0) { throw new SqlError(105, 15, "Unclosed quotation mark."); }
                    token.Kind = Kind.Quoted;
                    token.Text = sql.Substring(i + 1, end - i - 1);
                    i = end + 1;
                }
                else if (char.IsDigit(c) || (c == '.' && i + 1 < sql.Length && char.IsDigit(sql[i + 1])))
                {
                    while (i < sql.Length && (char.IsDigit(sql[i]) || sql[i] == '.')) { i++; }
                    token.Kind = Kind.Number;
                    token.Text = sql.Substring(start, i - start);
                }
                else if (char.IsLetter(c) || c == '_' || c == '#' || c == '@')
                {
                    i++;
                    while (i < sql.Length && (char.IsLetterOrDigit(sql[i]) || sql[i] == '_' || sql[i] == '#' || sql[i] == '@' || sql[i] == '$')) { i++; }
                    token.Kind = c == '@' ? Kind.Variable : Kind.Word;
                    token.Text = sql.Substring(start, i - start);
                }
                else
                {
                    string two = i + 1 < sql.Length ? sql.Substring(i, 2) : null;
                    token.Kind = Kind.Op;
                    token.Text = two == "<=" || two == ">=" || two == "<>" || two == "!=" ? two : c.ToString();
                    i += token.Text.Length;
                }
                tokens.Add(token);
            }
            return tokens;
        }
    }

    internal abstract class Statement
    {
        public int Line;
    }

    internal sealed class Plain : Statement
    {
        public string Verb;
        public List<Token> Tokens;
    }

    internal sealed class If : Statement
    {
        public List<Token> Condition;
        public Statement Then;
        public Statement Else;
    }

    internal sealed class Block : Statement
    {
        public List<Statement> Body = new List<Statement>();
    }

    internal sealed class Exec : Statement
    {
        public string Name;
        public List<KeyValuePair<string, List<Token>>> Arguments = new List<KeyValuePair<string, List<Token>>>();
    }

    internal sealed class Assign : Statement
    {
        public bool Declare;
        public string Name;
        public List<Token> Value;
    }

    internal sealed class Return : Statement { }

    internal sealed class Special : Statement
    {
        public string What;
        public string Name;
        public string Text;
    }

    /// <summary>Splits a batch into statements; T-SQL needs no separators between them.</summary>
    internal sealed class Parser
    {
        private static readonly HashSet<string> Starters = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "SELECT", "INSERT", "UPDATE", "DELETE", "IF", "BEGIN", "END", "ELSE", "EXEC", "EXECUTE", "RETURN", "DECLARE",
            "SET", "ALTER", "CREATE", "DROP", "PRINT", "USE", "WHILE", "COMMIT", "ROLLBACK"
        };
        private readonly List<Token> _t;
        private readonly string _sql;
        private int _i;

        public Parser(string sql, int start = 0)
        {
            _sql = sql;
            _t = Token.Read(sql);
            _i = _t.FindIndex(t => t.Position >= start);
            _i = _i < 0 ? _t.Count : _i;
        }

        public List<Token> Tokens { get { return _t; } }

        public int Index { get { return _i; } set { _i = value; } }

        private Token Peek(int ahead = 0)
        {
            return _i + ahead < _t.Count ? _t[_i + ahead] : new Token { Kind = Kind.Op, Text = "", Position = _sql.Length };
        }

        private bool AtEnd { get { return _i >= _t.Count; } }

        public List<Statement> Batch()
        {
            List<Statement> statements = new List<Statement>();
            while (true)
            {
                while (Peek().IsOp(";")) { _i++; }
                if (AtEnd) { return statements; }
                statements.Add(Next());
            }
        }

        private SqlError Syntax()
        {
            return new SqlError(102, 15, string.Format("Incorrect syntax near '{0}'.", AtEnd ? "end of batch" : Peek().Text)) { Line = Peek().Line };
        }

        private Statement Next()
        {
            while (Peek().IsOp(";")) { _i++; }
            Token first = Peek();
            int line = first.Line;
            if (AtEnd) { throw Syntax(); }
            if (first.Is("IF"))
            {
                _i++;
                If statement = new If { Line = line, Condition = Until("") };
                statement.Then = Next();
                while (Peek().IsOp(";")) { _i++; }
                if (Peek().Is("ELSE"))
                {
                    _i++;
                    statement.Else = Next();
                }
                return statement;
            }
            if (first.Is("BEGIN") && !Peek(1).Is("TRAN") && !Peek(1).Is("TRANSACTION"))
            {
                _i++;
                Block block = new Block { Line = line };
                while (true)
                {
                    while (Peek().IsOp(";")) { _i++; }
                    if (AtEnd) { throw Syntax(); }
                    if (Peek().Is("END")) { _i++; return block; }
                    block.Body.Add(Next());
                }
            }
            if (first.Is("EXEC") || first.Is("EXECUTE"))
            {
                _i++;
                Exec exec = new Exec { Line = line, Name = Name() };
                List<Token> rest = Until("");
                foreach (List<Token> argument in SplitCommas(rest, 0, rest.Count))
                {
                    bool named = argument.Count > 2 && argument[0].Kind == Kind.Variable && argument[1].IsOp("=");
                    exec.Arguments.Add(new KeyValuePair<string, List<Token>>(named ? argument[0].Text : null, named ? argument.Skip(2).ToList() : argument));
                }
                return exec;
            }
            if (first.Is("DECLARE") || (first.Is("SET") && Peek(1).Kind == Kind.Variable))
            {
                _i++;
                Block block = new Block { Line = line };
                List<Token> rest = Until("");
                foreach (List<Token> part in SplitCommas(rest, 0, rest.Count))
                {
                    int equals = part.FindIndex(t => t.IsOp("="));
                    block.Body.Add(new Assign
                    {
                        Line = line,
                        Declare = first.Is("DECLARE"),
                        Name = part[0].Text,
                        Value = equals < 0 ? null : part.Skip(equals + 1).ToList()
                    });
                }
                return block.Body.Count == 1 ? block.Body[0] : block;
            }
            if (first.Is("RETURN"))
            {
                _i++;
                if (!AtEnd && !Starters.Contains(Peek().Text) && !Peek().IsOp(";")) { Until(""); }
                return new Return { Line = line };
            }
            // CREATE PROCEDURE is accepted anywhere in a batch, and its body is stored without
            // being checked. SQL Server requires it to be the first statement of the batch and
            // rejects a body with syntax errors when the procedure is created.
            if (first.Is("CREATE") && (Peek(1).Is("PROC") || Peek(1).Is("PROCEDURE")))
            {
                _i += 2;
                Special procedure = new Special { Line = line, What = "PROCEDURE", Name = Name(), Text = _sql.Substring(first.Position) };
                _i = _t.Count;
                return procedure;
            }
            if ((first.Is("CREATE") && Peek(1).Is("DATABASE")) || (first.Is("ALTER") && Peek(1).Is("LOGIN")))
            {
                _i += 2;
                Special special = new Special { Line = line, What = Peek(-1).Text.ToUpperInvariant(), Name = Name() };
                Until("");
                return special;
            }
            if (first.Is("USE"))
            {
                _i++;
                return new Special { Line = line, What = "USE", Name = Name() };
            }
            // A statement starting with any other keyword, such as TRUNCATE, MERGE, RAISERROR or
            // GRANT, fails with error 102 here, though SQL Server accepts it. WHILE passes this
            // check but goes to SQLite unchanged and is never run as a loop.
            if (first.Kind != Kind.Word || !Starters.Contains(first.Text) || first.Is("END") || first.Is("ELSE"))
            {
                throw Syntax();
            }
            _i++;
            string verb = first.Text.ToUpperInvariant();
            List<Token> tokens = Until(verb);
            tokens.Insert(0, first);
            return new Plain { Line = line, Verb = verb, Tokens = tokens };
        }

        /// <summary>A possibly dotted object name, brackets removed, schema dbo left out.</summary>
        private string Name()
        {
            // Only the last part is kept, so EXEC otherdb.dbo.proc looks for proc in the current
            // database; SQL Server would run the procedure from the named database.
            List<string> parts = new List<string>();
            while (Peek().IsName)
            {
                parts.Add(_t[_i++].Text);
                if (!Peek().IsOp(".")) { break; }
                _i++;
            }
            if (parts.Count == 0) { throw Syntax(); }
            return parts[parts.Count - 1];
        }

        /// <summary>The tokens up to where the next statement begins (or ';' or the batch end).</summary>
        private List<Token> Until(string verb)
        {
            List<Token> tokens = new List<Token>();
            int depth = 0;
            int cases = 0;
            bool select = verb == "SELECT";
            bool set = false;
            while (!AtEnd)
            {
                Token t = Peek();
                if (t.IsOp("(")) { depth++; }
                else if (t.IsOp(")")) { depth--; }
                else if (depth == 0)
                {
                    if (t.IsOp(";")) { break; }
                    if (t.Is("CASE")) { cases++; }
                    else if (t.Is("END") && cases > 0) { cases--; }
                    else if (t.Kind == Kind.Word && Starters.Contains(t.Text))
                    {
                        Token previous = tokens.Count > 0 ? tokens[tokens.Count - 1] : null;
                        bool union = previous != null && (previous.Is("UNION") || previous.Is("ALL") || previous.Is("EXCEPT") || previous.Is("INTERSECT"));
                        if (t.Is("SELECT") && ((verb == "INSERT" && !select && !tokens.Any(x => x.Is("VALUES"))) || union)) { select = true; }
                        else if (t.Is("SET") && verb == "UPDATE" && !set) { set = true; }
                        else if (!(t.Is("ELSE") && cases > 0)) { break; }
                    }
                }
                tokens.Add(t);
                _i++;
            }
            return tokens;
        }

        public static List<List<Token>> SplitCommas(List<Token> tokens, int from, int to)
        {
            List<List<Token>> parts = new List<List<Token>>();
            List<Token> part = new List<Token>();
            int depth = 0;
            for (int i = from; i < to; i++)
            {
                Token t = tokens[i];
                if (t.IsOp("(")) { depth++; }
                if (t.IsOp(")")) { depth--; }
                if (depth == 0 && t.IsOp(","))
                {
                    parts.Add(part);
                    part = new List<Token>();
                    continue;
                }
                part.Add(t);
            }
            if (part.Count > 0) { parts.Add(part); }
            return parts;
        }
    }

    internal sealed class Scope
    {
        public readonly Dictionary<string, object> Variables = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
        public long RowCount;
        public bool Returned;
    }

    /// <summary>One session's database work.</summary>
    internal sealed class Engine : IDisposable
    {
        private readonly Catalog _catalog;
        private SqliteConnection _connection;
        private bool _inTransaction;

        public Engine(Catalog catalog, string database)
        {
            _catalog = catalog;
            Open(database);
        }

        public string Database { get; private set; }

        public Action<string, string> DatabaseChanged;

        public void Dispose()
        {
            _connection.Dispose();
        }

        private void Open(string database)
        {
            SqliteConnection connection = _catalog.Open(database);
            if (_connection != null)
            {
                _connection.Dispose();
            }
            _connection = connection;
            Database = database;
        }

        public void Reset(string database)
        {
            if (_inTransaction)
            {
                Rollback();
            }
            if (Database != database)
            {
                Open(database);
            }
        }

        public void BeginTransaction()
        {
            Run(_connection, _inTransaction ? "SAVEPOINT nested" : "BEGIN");
            _inTransaction = true;
        }

        public void Commit()
        {
            if (!_inTransaction) { throw new SqlError(3902, 16, "The COMMIT TRANSACTION request has no corresponding BEGIN TRANSACTION."); }
            Run(_connection, "COMMIT");
            _inTransaction = false;
        }

        public void Rollback()
        {
            if (!_inTransaction) { throw new SqlError(3903, 16, "The ROLLBACK TRANSACTION request has no corresponding BEGIN TRANSACTION."); }
            Run(_connection, "ROLLBACK");
            _inTransaction = false;
        }

        public static void Run(SqliteConnection connection, string sql)
        {
            using (SqliteCommand command = new SqliteCommand(sql, connection))
            {
                command.ExecuteNonQuery();
            }
        }

        public void Execute(string sql, Dictionary<string, object> parameters, IResults results)
        {
            Scope scope = new Scope();
            if (parameters != null)
            {
                foreach (KeyValuePair<string, object> parameter in parameters)
                {
                    scope.Variables[parameter.Key] = parameter.Value;
                }
            }
            foreach (Statement statement in new Parser(sql).Batch())
            {
                Run(statement, scope, results);
            }
        }

        private void Run(Statement statement, Scope scope, IResults results)
        {
            if (scope.Returned)
            {
                return;
            }
            try
            {
                if (statement is Block)
                {
                    foreach (Statement inner in ((Block)statement).Body)
                    {
                        Run(inner, scope, results);
                    }
                }
                else if (statement is If)
                {
                    If condition = (If)statement;
                    Statement branch = Convert.ToInt64(Scalar("CASE WHEN (" + Translate(condition.Condition, scope) + ") THEN 1 ELSE 0 END")) == 1
                        ? condition.Then : condition.Else;
                    if (branch != null)
                    {
                        Run(branch, scope, results);
                    }
                }
                else if (statement is Assign)
                {
                    Assign assign = (Assign)statement;
                    if (!assign.Declare && !scope.Variables.ContainsKey(assign.Name))
                    {
                        throw Undeclared(assign.Name);
                    }
                    // The declared type is ignored and the variable keeps whatever SQLite returns,
                    // so DECLARE @n INT = '5' holds text. A second DECLARE of the same name
                    // overwrites the first. SQL Server converts the value to the declared type and
                    // rejects a redeclaration with error 134.
                    scope.Variables[assign.Name] = assign.Value == null ? DBNull.Value : Scalar(Translate(assign.Value, scope));
                }
                else if (statement is Return)
                {
                    scope.Returned = true;
                }
                else if (statement is Exec)
                {
                    Call((Exec)statement, scope, results);
                }
                else if (statement is Special)
                {
                    RunSpecial((Special)statement, results);
                }
                else
                {
                    RunPlain((Plain)statement, scope, results);
                }
            }
            catch (SqliteException e)
            {
                throw Map(e, statement.Line);
            }
            catch (SqlError e)
            {
                if (e.Line == 1) { e.Line = statement.Line; }
                throw;
            }
        }

        private void RunSpecial(Special special, IResults results)
        {
            switch (special.What)
            {
                case "PROCEDURE":
                    using (SqliteCommand command = new SqliteCommand("INSERT INTO __procedures (name, definition) VALUES (@name, @definition)", _connection))
                    {
                        command.Parameters.AddWithValue("@name", special.Name);
                        command.Parameters.AddWithValue("@definition", special.Text);
                        try
                        {
                            command.ExecuteNonQuery();
                        }
                        catch (SqliteException)
                        {
                            throw new SqlError(2714, 16, string.Format("There is already an object named '{0}' in the database.", special.Name));
                        }
                    }
                    break;
                case "DATABASE":
                    _catalog.Create(special.Name);
                    break;
                // Only the login's existence is checked and the rest of the statement is dropped,
                // so a new password has no effect here, unlike in SQL Server.
                case "LOGIN":
                    if (!_catalog.Logins.ContainsKey(special.Name))
                    {
                        throw new SqlError(15151, 16, string.Format("Cannot alter the login '{0}', because it does not exist or you do not have permission.", special.Name));
                    }
                    break;
                case "USE":
                    string name = _catalog.Find(special.Name);
                    if (name == null)
                    {
                        throw new SqlError(911, 16, string.Format("Database '{0}' does not exist. Make sure that the name is entered correctly.", special.Name));
                    }
                    string old = Database;
                    Open(name);
                    if (DatabaseChanged != null)
                    {
                        DatabaseChanged(old, name);
                    }
                    break;
            }
            results.Done(0, null);
        }

        private void RunPlain(Plain plain, Scope scope, IResults results)
        {
            List<Token> t = plain.Tokens;
            List<string> commands = new List<string>();
            int add = t.FindIndex(x => x.Is("ADD"));
            if (plain.Verb == "ALTER" && t.Count > 1 && t[1].Is("TABLE") && add > 0)
            {
                string table = Translate(t.GetRange(2, add - 2), scope);
                // Each added column runs as its own SQLite statement, so if a later column fails,
                // the earlier ones stay added. SQL Server runs the whole ALTER TABLE as one
                // statement and keeps none of it on failure.
                foreach (List<Token> column in Parser.SplitCommas(t, add + 1, t.Count))
                {
                    commands.Add("ALTER TABLE " + table + " ADD COLUMN " + Translate(column, scope));
                }
            }
            else if (plain.Verb == "SET" || plain.Verb == "PRINT")
            {
                // SET options and PRINT are acknowledged and otherwise ignored. SET NOCOUNT ON
                // does not stop the row counts sent for later statements, and PRINT sends no
                // message text, unlike in SQL Server.
                results.Done(0, null);
                return;
            }
            else
            {
                commands.Add(Translate(t, scope));
            }
            foreach (string sql in commands)
            {
                using (SqliteCommand command = new SqliteCommand(sql, _connection))
                {
                    // Every SELECT returns a result set, including SELECT @x = column, whose
                    // variable has already been replaced by its value. SQL Server assigns the
                    // variable instead and sends no rows.
                    if (plain.Verb == "SELECT")
                    {
                        using (SqliteDataReader reader = command.ExecuteReader())
                        {
                            string[] names = Enumerable.Range(0, reader.FieldCount).Select(reader.GetName).ToArray();
                            List<object[]> rows = new List<object[]>();
                            while (reader.Read())
                            {
                                object[] row = new object[reader.FieldCount];
                                reader.GetValues(row);
                                rows.Add(row);
                            }
                            results.ResultSet(names, rows);
                            results.Done(0xC1, scope.RowCount = rows.Count);
                        }
                    }
                    else
                    {
                        int changed = command.ExecuteNonQuery();
                        ushort code = plain.Verb == "INSERT" ? (ushort)0xC3 : plain.Verb == "DELETE" ? (ushort)0xC4 : plain.Verb == "UPDATE" ? (ushort)0xC5 : (ushort)0;
                        scope.RowCount = code == 0 ? 0 : changed;
                        results.Done(code, code == 0 ? (long?)null : changed);
                    }
                }
            }
        }

        /// <summary>EXEC of a procedure kept by CREATE PROCEDURE, its parameters bound by position or name.</summary>
        private void Call(Exec exec, Scope caller, IResults results)
        {
            object definition;
            using (SqliteCommand command = new SqliteCommand("SELECT definition FROM __procedures WHERE name = @name", _connection))
            {
                command.Parameters.AddWithValue("@name", exec.Name);
                definition = command.ExecuteScalar();
            }
            if (definition == null || definition is DBNull)
            {
                throw new SqlError(2812, 16, string.Format("Could not find stored procedure '{0}'.", exec.Name));
            }
            Parser parser = new Parser((string)definition);
            List<Token> t = parser.Tokens;
            int i = 3;
            while (i + 1 < t.Count && t[i].IsOp(".")) { i += 2; }
            bool parenthesized = i < t.Count && t[i].IsOp("(");
            i += parenthesized ? 1 : 0;
            int body = t.FindIndex(i, x => x.Is("AS"));
            int end = parenthesized ? t.FindLastIndex(body, x => x.IsOp(")")) : body;
            Scope scope = new Scope();
            int position = 0;
            foreach (List<Token> declaration in Parser.SplitCommas(t, i, end))
            {
                if (declaration.Count == 0 || declaration[0].Kind != Kind.Variable) { continue; }
                string name = declaration[0].Text;
                int equals = declaration.FindIndex(x => x.IsOp("="));
                KeyValuePair<string, List<Token>> argument = exec.Arguments.FirstOrDefault(a => string.Equals(a.Key, name, StringComparison.OrdinalIgnoreCase));
                if (argument.Value == null && position < exec.Arguments.Count && exec.Arguments[position].Key == null)
                {
                    argument = exec.Arguments[position];
                }
                position++;
                if (argument.Value != null)
                {
                    // The value is copied in only; a parameter marked OUTPUT is not written back
                    // to the caller's variable as SQL Server does.
                    scope.Variables[name] = Scalar(Translate(argument.Value, caller));
                }
                else if (equals > 0)
                {
                    scope.Variables[name] = Scalar(Translate(declaration.Skip(equals + 1).Where(x => !x.Is("OUTPUT")).ToList(), scope));
                }
                else
                {
                    throw new SqlError(201, 16, string.Format("Procedure or function '{0}' expects parameter '{1}', which was not supplied.", exec.Name, name));
                }
            }
            parser.Index = body + 1;
            foreach (Statement statement in parser.Batch())
            {
                Run(statement, scope, results);
            }
            results.Done(0, null);
        }

        private object Scalar(string expression)
        {
            using (SqliteCommand command = new SqliteCommand("SELECT " + expression, _connection))
            {
                object value = command.ExecuteScalar();
                return value ?? DBNull.Value;
            }
        }

        private static SqlError Undeclared(string name)
        {
            return new SqlError(137, 15, string.Format("Must declare the scalar variable \"{0}\".", name));
        }

        private static SqlError Map(SqliteException e, int line)
        {
            string message = e.Message;
            Match m;
            SqlError error;
            if ((m = Regex.Match(message, @"no such table: (?:\w+\.)?(\S+)")).Success)
                error = new SqlError(208, 16, string.Format("Invalid object name '{0}'.", m.Groups[1].Value));
            else if ((m = Regex.Match(message, @"no such column: (?:\S+\.)?(\S+)")).Success)
                error = new SqlError(207, 16, string.Format("Invalid column name '{0}'.", m.Groups[1].Value));
            else if ((m = Regex.Match(message, "near \"([^\"]*)\": syntax error")).Success)
                error = new SqlError(102, 15, string.Format("Incorrect syntax near '{0}'.", m.Groups[1].Value));
            else if ((m = Regex.Match(message, @"table (\S+) already exists")).Success)
                error = new SqlError(2714, 16, string.Format("There is already an object named '{0}' in the database.", m.Groups[1].Value.Trim('"')));
            else if ((m = Regex.Match(message, @"duplicate column name: (\S+)")).Success)
                error = new SqlError(2705, 16, string.Format("Column names in each table must be unique. Column name '{0}' is specified more than once.", m.Groups[1].Value));
            else if ((m = Regex.Match(message, @"no such function: (\S+)")).Success)
                error = new SqlError(195, 15, string.Format("'{0}' is not a recognized built-in function name.", m.Groups[1].Value));
            else
                error = new SqlError(50000, 16, message.Replace("SQLite error", "").Trim());
            error.Line = line;
            return error;
        }

        public static string Literal(object value)
        {
            if (value == null || value is DBNull) { return "NULL"; }
            if (value is string) { return "'" + ((string)value).Replace("'", "''") + "'"; }
            if (value is bool) { return (bool)value ? "1" : "0"; }
            if (value is DateTime) { return "'" + ((DateTime)value).ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture) + "'"; }
            if (value is byte[]) { return "X'" + BitConverter.ToString((byte[])value).Replace("-", "") + "'"; }
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        // ---- T-SQL to SQLite ----

        private string Translate(List<Token> tokens, Scope scope)
        {
            StringBuilder sql = new StringBuilder();
            Emit(tokens, 0, tokens.Count, scope, sql);
            return sql.ToString();
        }

        /// <summary>One unit: a token, a dotted name, a call or group with its parentheses, or CASE ... END.</summary>
        private static int UnitEnd(List<Token> t, int i, int to)
        {
            if (t[i].IsOp("("))
            {
                return Close(t, i, to);
            }
            if (t[i].Is("CASE"))
            {
                int depth = 0;
                for (int j = i; j < to; j++)
                {
                    if (t[j].Is("CASE")) { depth++; }
                    if (t[j].Is("END") && --depth == 0) { return j + 1; }
                }
                return to;
            }
            if (t[i].IsName)
            {
                int j = i;
                while (j + 2 < to && t[j + 1].IsOp(".") && (t[j + 2].IsName || t[j + 2].IsOp("."))) { j += t[j + 2].IsOp(".") ? 1 : 2; }
                if (j == i && t[i].Kind == Kind.Word && j + 1 < to && t[j + 1].IsOp("("))
                {
                    return Close(t, j + 1, to);
                }
                return j + 1;
            }
            return i + 1;
        }

        private static int Close(List<Token> t, int open, int to)
        {
            int depth = 0;
            for (int j = open; j < to; j++)
            {
                if (t[j].IsOp("(")) { depth++; }
                if (t[j].IsOp(")") && --depth == 0) { return j + 1; }
            }
            return to;
        }

        private void Emit(List<Token> t, int from, int to, Scope scope, StringBuilder sql)
        {
            List<int[]> units = new List<int[]>();
            for (int i = from; i < to; i = units[units.Count - 1][1])
            {
                units.Add(new[] { i, UnitEnd(t, i, to) });
            }
            // '+' between strings joins them: a chain of operands with a string among them uses '||'.
            bool[] join = new bool[units.Count];
            for (int k = 0; k < units.Count; k++)
            {
                int end = k;
                while (end + 2 < units.Count && t[units[end + 1][0]].IsOp("+")) { end += 2; }
                if (end > k)
                {
                    bool text = false;
                    for (int u = k; u <= end; u += 2) { text |= IsText(t, units[u], scope); }
                    for (int u = k + 1; u < end; u += 2) { join[u] = text; }
                }
                k = end;
            }
            string limit = null;
            for (int k = 0; k < units.Count; k++)
            {
                int s = units[k][0];
                int e = units[k][1];
                Token first = t[s];
                if (join[k]) { sql.Append(" || "); continue; }
                if (first.Is("SELECT") && k + 2 < units.Count)
                {
                    sql.Append("SELECT ");
                    int top = t[units[k + 1][0]].Is("DISTINCT") ? k + 2 : k + 1;
                    if (top + 1 < units.Count && t[units[top][0]].Is("TOP"))
                    {
                        if (top == k + 2) { sql.Append("DISTINCT "); }
                        int[] count = units[top + 1];
                        StringBuilder n = new StringBuilder();
                        Emit(t, count[0], count[1], scope, n);
                        limit = n.ToString();
                        k = top + 1;
                    }
                    continue;
                }
                if (first.Is("WITH") && e - s > 2 && t[s + 2].Is("NOLOCK"))
                {
                    continue;
                }
                if (first.Is("CLUSTERED") || first.Is("NONCLUSTERED")) { continue; }
                if (first.Is("COLLATE") && k + 1 < units.Count)
                {
                    // SQLite's NOCASE folds only ASCII letters, so under a _CI collation here 'Ł'
                    // and 'ł' still differ, unlike in SQL Server's case-insensitive collations.
                    // Accent sensitivity in the collation name is not looked at.
                    sql.Append(t[units[++k][0]].Text.ToUpperInvariant().Contains("_CI") ? "COLLATE NOCASE " : "COLLATE BINARY ");
                    continue;
                }
                EmitUnit(t, s, e, scope, sql);
                sql.Append(' ');
            }
            if (limit != null)
            {
                sql.Append(" LIMIT ").Append(limit);
            }
        }

        private bool IsText(List<Token> t, int[] unit, Scope scope)
        {
            Token first = t[unit[0]];
            object value;
            if (first.Kind == Kind.Text) { return true; }
            if (first.Kind == Kind.Variable)
            {
                return first.Text.StartsWith("@@") ? !string.Equals(first.Text, "@@ROWCOUNT", StringComparison.OrdinalIgnoreCase) : scope.Variables.TryGetValue(first.Text, out value) && value is string;
            }
            if (first.Kind == Kind.Word && unit[1] - unit[0] > 1 && t[unit[1] - 1].IsOp(")"))
            {
                string name = first.Text.ToUpperInvariant();
                if (name == "CONVERT" || name == "CAST")
                {
                    return t.Skip(unit[0]).Take(unit[1] - unit[0]).Any(x => x.IsName && x.Text.ToUpperInvariant().Contains("CHAR"));
                }
                return new[] { "LEFT", "RIGHT", "RTRIM", "LTRIM", "UPPER", "LOWER", "REPLACE", "SUBSTRING", "DB_NAME" }.Contains(name);
            }
            return false;
        }

        private void EmitUnit(List<Token> t, int s, int e, Scope scope, StringBuilder sql)
        {
            Token first = t[s];
            if (first.IsOp("(") && e - s > 1)
            {
                sql.Append('(');
                Emit(t, s + 1, e - 1, scope, sql);
                sql.Append(')');
                return;
            }
            if (first.Is("CASE") && e - s > 1)
            {
                sql.Append("CASE ");
                Emit(t, s + 1, e - 1, scope, sql);
                sql.Append(" END");
                return;
            }
            if (first.Kind == Kind.Word && e - s > 1 && t[s + 1].IsOp("("))
            {
                EmitCall(first.Text, t, s + 2, e - 1, scope, sql);
                return;
            }
            if (first.IsName)
            {
                List<string> parts = new List<string>();
                for (int i = s; i < e; i++)
                {
                    if (t[i].IsName) { parts.Add(t[i].Text); }
                    else if (i > s && t[i - 1].IsOp(".")) { parts.Add(""); }
                }
                string last = parts[parts.Count - 1];
                if (string.Equals(last, "sysdatabases", StringComparison.OrdinalIgnoreCase))
                {
                    sql.Append(Databases());
                }
                else if (parts.Count == 1)
                {
                    sql.Append(first.Kind == Kind.Quoted ? "[" + first.Text + "]" : first.Text);
                }
                else if (parts.Count == 2 && string.Equals(parts[0], "sys", StringComparison.OrdinalIgnoreCase))
                {
                    // Any two-part sys. name other than sys.objects, such as sys.tables or
                    // sys.columns, gives the database list; in SQL Server each catalog view
                    // returns its own rows.
                    sql.Append(string.Equals(last, "objects", StringComparison.OrdinalIgnoreCase) ? "temp.sys_objects" : Databases());
                }
                else if (parts.Count == 2 && !string.Equals(parts[0], "dbo", StringComparison.OrdinalIgnoreCase))
                {
                    sql.Append('[').Append(parts[0]).Append("].[").Append(last).Append(']');
                }
                else if (parts.Count == 3 && _catalog.Find(parts[0]) != Database)
                {
                    sql.Append('[').Append(Attach(parts[0], string.Join(".", parts))).Append("].[").Append(last).Append(']');
                }
                else
                {
                    sql.Append('[').Append(last).Append(']');
                }
                return;
            }
            if (first.Kind == Kind.Variable)
            {
                object value;
                switch (first.Text.ToUpperInvariant())
                {
                    case "@@SERVERNAME": sql.Append(Literal(Environment.MachineName)); return;
                    case "@@SERVICENAME": sql.Append(Literal(TdsServer.InstanceName)); return;
                    case "@@ROWCOUNT": sql.Append(scope.RowCount); return;
                }
                if (!scope.Variables.TryGetValue(first.Text, out value))
                {
                    throw Undeclared(first.Text);
                }
                sql.Append(Literal(value));
                return;
            }
            sql.Append(first.Kind == Kind.Text ? Literal(first.Text) : first.Text);
        }

        /// <summary>temp.sysdatabases, filled from the catalog when a statement names it.</summary>
        private string Databases()
        {
            // Databases are numbered from 1 in name order, so a dbid shifts when a database whose
            // name sorts before it is added. In SQL Server master is always 1 and the ids stay
            // fixed.
            Run(_connection, "DELETE FROM temp.sysdatabases; INSERT INTO temp.sysdatabases VALUES "
                + string.Join(", ", _catalog.Names.Select((name, i) => string.Format("({0}, {1})", Literal(name), i + 1))));
            return "temp.sysdatabases";
        }

        /// <summary>Another database, for a three-part name: attached to this connection under its name.</summary>
        private string Attach(string database, string objectName)
        {
            string name = _catalog.Find(database);
            if (name == null)
            {
                throw new SqlError(208, 16, string.Format("Invalid object name '{0}'.", objectName));
            }
            if (Convert.ToInt64(Scalar("COUNT(*) FROM pragma_database_list WHERE name = " + Literal(name))) == 0)
            {
                // SQLite cannot attach a database inside an open transaction, so this fails with
                // error 50000; SQL Server allows cross-database statements inside a transaction.
                if (_inTransaction)
                {
                    throw new SqlError(50000, 16, string.Format("Database '{0}' cannot be reached inside a transaction on this server.", name));
                }
                Run(_connection, string.Format("ATTACH DATABASE {0} AS [{1}]", Literal(_catalog.PathOf(name)), name));
            }
            return name;
        }

        private void EmitCall(string name, List<Token> t, int from, int to, Scope scope, StringBuilder sql)
        {
            List<List<Token>> arguments = Parser.SplitCommas(t, from, to);
            switch (name.ToUpperInvariant())
            {
                // CONVERT's third (style) argument is ignored, and SQLite's CAST ignores lengths,
                // so CONVERT(VARCHAR(5), x) does not truncate. SQL Server applies the style when
                // formatting dates and truncates to the given length.
                case "CONVERT":
                    sql.Append("CAST(").Append(Translate(arguments[1], scope)).Append(" AS ")
                        .Append(string.Join(" ", arguments[0].Select(x => x.Text))).Append(')');
                    return;
                case "LEFT":
                    sql.Append("substr(").Append(Translate(arguments[0], scope)).Append(", 1, ").Append(Translate(arguments[1], scope)).Append(')');
                    return;
                case "GETDATE":
                    sql.Append("strftime('%Y-%m-%d %H:%M:%f', 'now', 'localtime')");
                    return;
                case "ISNULL":
                    name = "IFNULL";
                    break;
                case "LEN":
                    sql.Append("length(rtrim(").Append(Translate(arguments[0], scope)).Append("))");
                    return;
                case "DB_NAME":
                    sql.Append(Literal(Database));
                    return;
                case "OBJECT_ID":
                case "COL_LENGTH":
                    string[] values = arguments.Select(a => Convert.ToString(Scalar(Translate(a, scope)))).ToArray();
                    sql.Append(Literal(name.ToUpperInvariant() == "OBJECT_ID" ? ObjectId(values) : ColumnLength(values)));
                    return;
            }
            if (to - from == 1 && t[from].Is("MAX"))
            {
                sql.Append(name);
                return;
            }
            sql.Append(name).Append('(');
            Emit(t, from, to, scope, sql);
            sql.Append(')');
        }

        /// <summary>[database.][schema.]name; the same ids sys.objects shows.</summary>
        private object ObjectId(string[] arguments)
        {
            string[] parts = arguments[0].Split('.').Select(p => p.Trim('[', ']')).ToArray();
            string database = parts.Length == 3 ? _catalog.Find(parts[0]) : Database;
            if (database == null)
            {
                return null;
            }
            string type = arguments.Length > 1 ? arguments[1].Trim().ToUpperInvariant() : null;
            // Type 'PC' is looked up as 'P', so OBJECT_ID(name, 'PC') finds T-SQL procedures here,
            // whereas in SQL Server PC marks only CLR procedures. Constraints and triggers are
            // never found.
            string query = "object_id FROM temp.sys_objects WHERE name = " + Literal(parts[parts.Length - 1]) + " COLLATE NOCASE"
                + (type == null ? "" : " AND type = " + Literal(type == "PC" ? "P" : type));
            if (database == Database)
            {
                object id = Scalar(query);
                return id is DBNull ? null : id;
            }
            using (SqliteConnection other = _catalog.Open(database))
            using (SqliteCommand command = new SqliteCommand("SELECT " + query, other))
            {
                return command.ExecuteScalar();
            }
        }

        private object ColumnLength(string[] arguments)
        {
            string table = arguments[0].Split('.').Last().Trim('[', ']');
            object type = Scalar("type FROM pragma_table_info(" + Literal(table) + ") WHERE name = " + Literal(arguments[1]) + " COLLATE NOCASE");
            if (type is DBNull)
            {
                return null;
            }
            // Sizes come from the declared type name. nvarchar(max) gives 4 where SQL Server gives
            // -1; decimal(18,2) gives 4 because the pattern needs a single number; date gives 8
            // instead of 3; smallint and tinyint give 4.
            string declared = type.ToString().ToLowerInvariant();
            Match size = Regex.Match(declared, @"\((\d+)\)");
            if (size.Success)
            {
                return int.Parse(size.Groups[1].Value) * (declared.Contains("nvarchar") || declared.Contains("nchar") ? 2 : 1);
            }
            return declared.Contains("bigint") || declared.Contains("date") || declared.Contains("float") ? 8 : declared.Contains("bit") ? 1 : 4;
        }
    }
}

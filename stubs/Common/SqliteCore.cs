// Stand-in core shared by the SQLite-backed stand-ins for System.Data.OleDb (stubs/OleDb: the Access engine) and
// Microsoft.Data.SqlClient (stubs/SqlClient: SQL Server). It opens the SQLite file that stands for the database,
// translates the Jet / T-SQL that the data store sends, types integer columns as Int32 (as Jet and SQL Server do),
// builds the schema collections, and holds the command, reader, parameter and transaction classes that both providers
// share. Linked into both projects; the constant SQLCLIENT picks the SqlClient type names.
using System.Collections;
using System.Data;
using System.Data.Common;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

#if SQLCLIENT
namespace Microsoft.Data.SqlClient
{
    using Connection = SqlConnection;
    using Command = SqlCommand;
    using Reader = SqlDataReader;
    using Parameter = SqlParameter;
    using ParameterCollection = SqlParameterCollection;
    using Transaction = SqlTransaction;
#else
namespace System.Data.OleDb
{
    using Connection = OleDbConnection;
    using Command = OleDbCommand;
    using Reader = OleDbDataReader;
    using Parameter = OleDbParameter;
    using ParameterCollection = OleDbParameterCollection;
    using Transaction = OleDbTransaction;
#endif

    /// <summary>What went wrong in SQLite, in the terms both providers report.</summary>
    internal enum Fault { NoTable, NoColumn, Statement, CantOpen, Broken, ReadOnly, Busy, Constraint }

    internal static partial class SqliteCore
    {
        /// <summary>The provider's own exception for a SQLite error (OleDbException / SqlException).</summary>
        internal static partial Exception error(SqliteException e, string source);

        internal static Fault fault(SqliteException e)
        {
            switch (e.SqliteErrorCode)
            {
                case SQLitePCL.raw.SQLITE_ERROR:
                    if (e.Message.Contains("no such table")) return Fault.NoTable;
                    if (e.Message.Contains("no such column") || e.Message.Contains("has no column named")) return Fault.NoColumn;
                    return Fault.Statement;
                case SQLitePCL.raw.SQLITE_BUSY: case SQLitePCL.raw.SQLITE_LOCKED: return Fault.Busy;
                case SQLitePCL.raw.SQLITE_READONLY: return Fault.ReadOnly;
                case SQLitePCL.raw.SQLITE_CANTOPEN: return Fault.CantOpen;
                case SQLitePCL.raw.SQLITE_IOERR: case SQLitePCL.raw.SQLITE_CORRUPT: case SQLitePCL.raw.SQLITE_NOTADB: return Fault.Broken;
                case SQLitePCL.raw.SQLITE_CONSTRAINT: return Fault.Constraint;
                default: return Fault.Statement;
            }
        }

        /// <summary>Opens the SQLite file and registers the Jet functions the code calls (UCASE, VAL).</summary>
        internal static SqliteConnection open(string file, bool create)
        {
            var conn = new SqliteConnection(new SqliteConnectionStringBuilder {
                DataSource = file, Mode = create ? SqliteOpenMode.ReadWriteCreate : SqliteOpenMode.ReadWrite }.ToString());
            try
            {
                conn.Open();
            }
            catch
            {
                conn.Dispose();
                throw;
            }
            conn.CreateFunction("UCASE", (string s) => s?.ToUpperInvariant(), true);
            conn.CreateFunction("VAL", (object v) => val(v), true);
            return conn;
        }

        /// <summary>Jet's VAL: the number at the start of the text (blanks ignored), 0 when there is none.</summary>
        static double? val(object v)
        {
            if (v == null)
                return null;
            string s = string.Concat(Convert.ToString(v, CultureInfo.InvariantCulture).Where(c => !char.IsWhiteSpace(c)));
            Match m = Regex.Match(s, @"^[+-]?(\d+\.?\d*|\.\d+)([eEdD][+-]?\d+)?");
            return m.Success ? double.Parse(m.Value.Replace('d', 'e').Replace('D', 'e'), CultureInfo.InvariantCulture) : 0;
        }

        /// <summary>Whether the database file can be written: SQLite opened it writable and the file is not read-only.</summary>
        static bool isWritable(SqliteConnection conn)
        {
            return SQLitePCL.raw.sqlite3_db_readonly(conn.Handle, "main") == 0
                && !File.GetAttributes(conn.DataSource).HasFlag(FileAttributes.ReadOnly);
        }

        #region SQL translation

        enum Tk { Space, Word, Name, Str, Num, Param, Punct }

        readonly record struct Tok(Tk Kind, string Text)
        {
            public bool Is(string word) => Kind == Tk.Word && string.Equals(Text, word, StringComparison.OrdinalIgnoreCase);
            public bool IsPunct(string p) => Kind == Tk.Punct && Text == p;
        }

        /// <summary>
        /// Rewrites Jet / T-SQL into SQLite: TOP n -> LIMIT n, SELECT INTO -> CREATE TABLE, DROP INDEX i ON t -> DROP INDEX i,
        /// Jet and T-SQL column types, N'..' literals, fn_my_permissions, and the markers ? and @1, @2.. into @__p1, @__p2..
        /// (<paramref name="markers"/> counts them; the command then binds its parameters by position).
        /// </summary>
        internal static string translate(string sql, SqliteConnection conn, out int markers)
        {
            List<Tok> toks = tokenize(sql);
            markers = 0;
            for (int i = 0; i < toks.Count; i++)
            {
                string t = toks[i].Text;
                if (toks[i].Kind == Tk.Param && (t == "?" || (t.Length > 1 && t.Skip(1).All(char.IsDigit))))
                    toks[i] = new Tok(Tk.Param, "@__p" + ++markers);
            }
            var result = new StringBuilder();
            int start = 0;
            for (int i = 0; i <= toks.Count; i++)
            {
                if (i < toks.Count && !toks[i].IsPunct(";"))
                    continue;
                result.Append(statement(toks.GetRange(start, i - start), conn));
                if (i < toks.Count)
                    result.Append(';');
                start = i + 1;
            }
            return result.ToString();
        }

        static List<Tok> tokenize(string sql)
        {
            var toks = new List<Tok>();
            int i = 0, n = sql.Length;
            while (i < n)
            {
                char c = sql[i];
                int s = i;
                if (char.IsWhiteSpace(c) || (c == '-' && i + 1 < n && sql[i + 1] == '-'))
                {
                    if (c == '-')
                        while (i < n && sql[i] != '\n') i++;
                    while (i < n && char.IsWhiteSpace(sql[i])) i++;
                    toks.Add(new Tok(Tk.Space, sql[s..i]));
                }
                else if (c == '\'' || c == '"' || c == '`' || c == '[')
                {
                    char close = c == '[' ? ']' : c;
                    var text = new StringBuilder();
                    for (i++; i < n; i++)
                    {
                        if (sql[i] == close)
                        {
                            if (i + 1 < n && sql[i + 1] == close) { text.Append(close); i++; continue; }
                            break;
                        }
                        text.Append(sql[i]);
                    }
                    i++;
                    if (c != '[')
                        toks.Add(new Tok(c == '\'' ? Tk.Str : Tk.Name, sql[s..Math.Min(i, n)]));
                    else if (text.ToString().Contains(']')) // SQLite's [..] cannot hold ']'
                        toks.Add(new Tok(Tk.Name, "`" + text.Replace("`", "``") + "`"));
                    else
                        toks.Add(new Tok(Tk.Name, "[" + text + "]"));
                }
                else if (c == '?' || c == '@')
                {
                    for (i++; c == '@' && i < n && (char.IsLetterOrDigit(sql[i]) || sql[i] == '_'); i++) { }
                    toks.Add(new Tok(Tk.Param, sql[s..i]));
                }
                else if (char.IsLetter(c) || c == '_')
                {
                    while (i < n && (char.IsLetterOrDigit(sql[i]) || sql[i] == '_' || sql[i] == '$')) i++;
                    if (i - s == 1 && (c == 'N' || c == 'n') && i < n && sql[i] == '\'')
                        continue; // T-SQL N'..' is a plain literal here
                    toks.Add(new Tok(Tk.Word, sql[s..i]));
                }
                else if (char.IsDigit(c))
                {
                    while (i < n && (char.IsDigit(sql[i]) || sql[i] == '.')) i++;
                    toks.Add(new Tok(Tk.Num, sql[s..i]));
                }
                else
                {
                    toks.Add(new Tok(Tk.Punct, sql[s..++i]));
                }
            }
            return toks;
        }

        static string join(IEnumerable<Tok> toks) => string.Concat(toks.Select(t => t.Text));

        /// <summary>Index of the next token after <paramref name="i"/> that is not white space (Count if none).</summary>
        static int next(List<Tok> t, int i)
        {
            for (i++; i < t.Count && t[i].Kind == Tk.Space; i++) { }
            return i;
        }

        static Tok at(List<Tok> t, int i) => i < t.Count ? t[i] : default;

        /// <summary>Index of the ')' closing the parenthesis level that <paramref name="i"/> is in (Count if none).</summary>
        static int closing(List<Tok> t, int i)
        {
            for (int depth = 0; i < t.Count; i++)
            {
                if (t[i].IsPunct("(")) depth++;
                else if (t[i].IsPunct(")") && depth-- == 0) break;
            }
            return i;
        }

        static string statement(List<Tok> t, SqliteConnection conn)
        {
            int first = next(t, -1), second = next(t, first);
            if (at(t, first).Is("CREATE") && at(t, second).Is("TABLE"))
                return createTable(t);
            if (at(t, first).Is("DROP") && at(t, second).Is("INDEX"))
            {
                int on = t.FindIndex(second, x => x.Is("ON"));
                return join(on < 0 ? t : t.Take(on));
            }
            permissions(t, conn);
            topToLimit(t);
            if (at(t, first).Is("SELECT"))
            {
                int depth = 0;
                for (int i = first; i < t.Count; i++)
                {
                    if (t[i].IsPunct("(")) depth++;
                    else if (t[i].IsPunct(")")) depth--;
                    else if (depth == 0 && t[i].Is("INTO"))
                        return selectInto(t, first, i, conn);
                }
            }
            return join(t);
        }

        /// <summary>SELECT TOP n … -> SELECT … LIMIT n, at the end of the statement or of its parenthesis.</summary>
        static void topToLimit(List<Tok> t)
        {
            for (int i = 0; i < t.Count; i++)
            {
                if (!t[i].Is("SELECT"))
                    continue;
                int top = next(t, i);
                if (at(t, top).Is("DISTINCT") || at(t, top).Is("ALL"))
                    top = next(t, top);
                int n = next(t, top);
                if (!at(t, top).Is("TOP") || at(t, n).Kind != Tk.Num)
                    continue;
                t.Insert(closing(t, n + 1), new Tok(Tk.Word, " LIMIT " + t[n].Text));
                t.RemoveRange(top, n + 1 - top);
            }
        }

        /// <summary>
        /// SELECT * INTO t FROM s [WHERE …] -> t made with the declaration of s (types, collation, AutoNumber kept), then
        /// filled; other column lists -> CREATE TABLE t AS SELECT ….
        /// </summary>
        static string selectInto(List<Tok> t, int select, int into, SqliteConnection conn)
        {
            int target = next(t, into), from = next(t, target), source = next(t, from), rest = next(t, source);
            string cols = join(t.GetRange(select + 1, into - select - 1)).Trim();
            if (cols == "*" && (rest == t.Count || t[rest].Is("WHERE")))
            {
                var cmd = conn.CreateCommand();
                cmd.CommandText = "SELECT sql FROM sqlite_master WHERE type = 'table' AND name = $n COLLATE NOCASE";
                cmd.Parameters.AddWithValue("$n", unquote(t[source].Text));
                if (cmd.ExecuteScalar() is string ddl)
                {
                    List<Tok> d = tokenize(ddl);
                    return $"CREATE TABLE {t[target].Text} {join(d.Skip(d.FindIndex(x => x.IsPunct("("))))};"
                        + $" INSERT INTO {t[target].Text} SELECT * FROM {join(t.Skip(source))}";
                }
            }
            return $"CREATE TABLE {t[target].Text} AS SELECT {cols} {join(t.Skip(from))}";
        }

        static string unquote(string name) => name.Length > 1 && "[\"`".Contains(name[0]) ? name[1..^1] : name;

        /// <summary>
        /// Column types of CREATE TABLE: AUTOINCREMENT and INT IDENTITY(..) become the AutoNumber key
        /// (a table-level PRIMARY KEY constraint then goes), MEMO and nvarchar(max) plain TEXT, and every text column
        /// compares without case, as in Jet and SQL Server.
        /// </summary>
        static string createTable(List<Tok> t)
        {
            int open = t.FindIndex(x => x.IsPunct("(")), close = closing(t, open + 1);
            if (open < 0)
                return join(t);
            var defs = new List<List<Tok>> { new List<Tok>() };
            for (int i = open + 1, depth = 0; i < close; i++)
            {
                if (t[i].IsPunct("(")) depth++;
                else if (t[i].IsPunct(")")) depth--;
                if (depth == 0 && t[i].IsPunct(","))
                    defs.Add(new List<Tok>());
                else
                    defs[^1].Add(t[i]);
            }
            bool autoNumber = false;
            foreach (List<Tok> def in defs)
                autoNumber |= columnType(def);
            if (autoNumber)
                defs.RemoveAll(def => def.Any(x => x.Is("PRIMARY")) && (at(def, next(def, -1)).Is("CONSTRAINT") || at(def, next(def, -1)).Is("PRIMARY")));
            return join(t.Take(open + 1)) + string.Join(",", defs.Select(join)) + join(t.Skip(close));
        }

        /// <summary>Rewrites the type of one column definition; true when it became the AutoNumber key.</summary>
        static bool columnType(List<Tok> def)
        {
            int name = next(def, -1), type = next(def, name);
            if (at(def, name).Is("CONSTRAINT") || at(def, name).Is("PRIMARY") || at(def, type).Kind != Tk.Word)
                return false;
            string kind = def[type].Text.ToUpperInvariant();
            int end = type, args = next(def, type);
            if (at(def, args).IsPunct("("))
                end = closing(def, args + 1);
            if (kind == "INT" && at(def, next(def, end)).Is("IDENTITY"))
            {
                end = next(def, end);
                if (at(def, next(def, end)).IsPunct("("))
                    end = closing(def, next(def, end) + 1);
                kind = "AUTOINCREMENT";
            }
            string replacement;
            if (kind == "AUTOINCREMENT")
                replacement = "INTEGER PRIMARY KEY AUTOINCREMENT";
            else if (kind == "MEMO" || (end > type && join(def.GetRange(type, end - type + 1)).Contains("max", StringComparison.OrdinalIgnoreCase)))
                replacement = "TEXT COLLATE NOCASE";
            else if (kind is "TEXT" or "NVARCHAR")
                replacement = join(def.GetRange(type, end - type + 1)) + " COLLATE NOCASE";
            else
                return false;
            def.RemoveRange(type, Math.Min(end, def.Count - 1) - type + 1);
            def.Insert(type, new Tok(Tk.Word, replacement));
            if (kind != "AUTOINCREMENT")
                return false;
            int key = def.FindIndex(type + 1, x => x.Is("PRIMARY"));
            if (key > 0) // the column's own [CONSTRAINT name] PRIMARY KEY: the replacement says it already
            {
                int from = def.FindIndex(type + 1, x => x.Is("CONSTRAINT"));
                if (from < 0 || from > key)
                    from = key;
                def.RemoveRange(from, next(def, key) + 1 - from);
            }
            return true;
        }

        /// <summary>T-SQL fn_my_permissions(NULL, 'DATABASE') -> the permissions the database file actually gives.</summary>
        static void permissions(List<Tok> t, SqliteConnection conn)
        {
            int fn = t.FindIndex(x => x.Is("fn_my_permissions")), open = next(t, fn);
            if (fn < 0 || !at(t, open).IsPunct("("))
                return;
            var names = new List<string> { "CONNECT", "SELECT" };
            if (isWritable(conn))
                names.AddRange(new[] { "INSERT", "UPDATE", "DELETE" });
            string rows = string.Join(" UNION ALL ", names.Select(p => $"SELECT '{p}' AS permission_name"));
            t.RemoveRange(fn, closing(t, open + 1) - fn + 1);
            t.Insert(fn, new Tok(Tk.Word, "(" + rows + ")"));
        }

        #endregion

        #region Typing and schema

        /// <summary>The .NET type of a result column: integers are Int32 (Jet LONG / AutoNumber / COUNT, SQL int).</summary>
        internal static Type fieldType(string declared, Type sqliteType)
        {
            string d = declared.ToUpperInvariant();
            if (d.Contains("INT"))
                return typeof(int);
            if (d.Contains("CHAR") || d.Contains("TEXT"))
                return typeof(string);
            return sqliteType == typeof(long) ? typeof(int) : sqliteType;
        }

        internal static object convert(object value, Type type)
        {
            if (value is DBNull)
                return value;
            if (value is long l && type == typeof(int))
                return checked((int)l);
            if (value is long whole && type == typeof(double))
                return (double)whole;
            if (type == typeof(string) && !(value is string))
                return Convert.ToString(value, CultureInfo.InvariantCulture);
            return value;
        }

        /// <summary>
        /// The reader's schema table with the provider's types: DataType as read, ColumnSize of text columns from the
        /// declared TEXT(n) (unsized text is long text), key columns (never null) only when asked for (CommandBehavior.KeyInfo).
        /// </summary>
        internal static DataTable schemaTable(DataTable schema, DbDataReader reader, CommandBehavior behavior, SqliteConnection conn)
        {
            foreach (DataRow row in schema.Rows)
            {
                Type type = reader.GetFieldType((int)row["ColumnOrdinal"]);
                row["DataType"] = type;
                row["ColumnSize"] = type == typeof(int) ? 4 : type != typeof(string) ? -1
                    : textSize(conn, row["BaseTableName"] as string, row["BaseColumnName"] as string);
                if (!behavior.HasFlag(CommandBehavior.KeyInfo) && !row.IsNull("IsKey"))
                    row["IsKey"] = false;
                else if (row["IsKey"] is true)
                    row["AllowDBNull"] = false; // SQLite reports its INTEGER PRIMARY KEY as nullable
            }
            return schema;
        }

        static int textSize(SqliteConnection conn, string table, string column)
        {
            if (table == null || column == null)
                return int.MaxValue / 2;
            var cmd = conn.CreateCommand();
            cmd.CommandText = "SELECT type FROM pragma_table_info($t) WHERE name = $c COLLATE NOCASE";
            cmd.Parameters.AddWithValue("$t", table);
            cmd.Parameters.AddWithValue("$c", column);
            return declaredSize(cmd.ExecuteScalar() as string) ?? int.MaxValue / 2;
        }

        static int? declaredSize(string type)
        {
            Match m = Regex.Match(type ?? "", @"\(\s*(\d+)\s*\)");
            return m.Success ? int.Parse(m.Groups[1].Value, CultureInfo.InvariantCulture) : null;
        }

        /// <summary>
        /// The schema collections the code reads: Tables (TABLE_NAME, TABLE_TYPE), Indexes (TABLE_NAME, INDEX_NAME) and
        /// Columns (COLUMN_NAME, CHARACTER_MAXIMUM_LENGTH); restrictions match the columns in order, without case.
        /// </summary>
        internal static DataTable schema(SqliteConnection conn, string collection, string[] restrictions, string tableType)
        {
            const string user = "name NOT LIKE 'sqlite\\_%' ESCAPE '\\'";
            string sql = collection.ToUpperInvariant() switch
            {
                "TABLES" => $"SELECT name, CASE type WHEN 'view' THEN 'VIEW' ELSE $type END FROM sqlite_master WHERE type IN ('table', 'view') AND {user} ORDER BY name",
                "INDEXES" => $"SELECT tbl_name, name FROM sqlite_master WHERE type = 'index' AND {user} ORDER BY tbl_name, name",
                "COLUMNS" => $"SELECT m.name, c.name, c.type FROM sqlite_master m JOIN pragma_table_info(m.name) c WHERE m.type = 'table' AND m.{user} ORDER BY m.name, c.cid",
                _ => throw new ArgumentException($"The requested collection ({collection}) is not defined.")
            };
            string[] names = collection.ToUpperInvariant() switch
            {
                "TABLES" => new[] { "TABLE_NAME", "TABLE_TYPE" },
                "INDEXES" => new[] { "TABLE_NAME", "INDEX_NAME" },
                _ => new[] { "TABLE_NAME", "COLUMN_NAME", "CHARACTER_MAXIMUM_LENGTH" }
            };
            var dt = new DataTable(collection);
            dt.Columns.Add("TABLE_CATALOG");
            dt.Columns.Add("TABLE_SCHEMA");
            foreach (string name in names)
                dt.Columns.Add(name, name.StartsWith("CHARACTER") ? typeof(long) : typeof(string));
            var cmd = conn.CreateCommand();
            cmd.CommandText = sql;
            cmd.Parameters.AddWithValue("$type", tableType);
            using (SqliteDataReader r = cmd.ExecuteReader())
            {
                while (r.Read())
                {
                    object[] row = new object[dt.Columns.Count];
                    row[0] = row[1] = DBNull.Value;
                    for (int i = 0; i < names.Length; i++)
                        row[i + 2] = r.GetValue(i);
                    if (names.Length == 3)
                        row[4] = (object)(long?)declaredSize(r.GetString(2)) ?? DBNull.Value;
                    bool match = true;
                    for (int i = 0; restrictions != null && i < restrictions.Length && i < row.Length; i++)
                        match &= restrictions[i] == null || string.Equals(row[i].ToString(), restrictions[i], StringComparison.OrdinalIgnoreCase);
                    if (match)
                        dt.Rows.Add(row);
                }
            }
            return dt;
        }

        #endregion
    }

#if SQLCLIENT
    public sealed partial class SqlConnection
#else
    public sealed partial class OleDbConnection
#endif
    {
        string connectionString = "";
        internal SqliteConnection inner;

        public override string ConnectionString { get => connectionString; set => connectionString = value ?? ""; }
        public override string Database => file();
        public override string DataSource => file();
        public override string ServerVersion => inner?.ServerVersion ?? "";
        public override ConnectionState State => inner?.State ?? ConnectionState.Closed;

        public override void ChangeDatabase(string databaseName) => throw new NotSupportedException();

        public override void Open()
        {
            if (inner != null)
                throw new InvalidOperationException("The connection was not closed.");
            try
            {
                inner = SqliteCore.open(file(), createFile());
            }
            catch (SqliteException e)
            {
                throw SqliteCore.error(e, file());
            }
        }

        public override void Close()
        {
            inner?.Dispose();
            inner = null;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                Close();
            base.Dispose(disposing);
        }

        public new Transaction BeginTransaction() => BeginTransaction(IsolationLevel.Unspecified);

        public new Transaction BeginTransaction(IsolationLevel isolationLevel)
        {
            if (inner == null)
                throw new InvalidOperationException("BeginTransaction requires an open and available Connection.");
            return new Transaction(this, inner.BeginTransaction(isolationLevel));
        }

        protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel) => BeginTransaction(isolationLevel);

        protected override DbCommand CreateDbCommand() => new Command("", this);

        public override DataTable GetSchema(string collectionName) => GetSchema(collectionName, null);

        public override DataTable GetSchema(string collectionName, string[] restrictionValues)
        {
            if (inner == null)
                throw new InvalidOperationException("GetSchema requires an open and available Connection.");
            return SqliteCore.schema(inner, collectionName, restrictionValues, tableType);
        }
    }

#if SQLCLIENT
    public sealed partial class SqlCommand
#else
    public sealed partial class OleDbCommand
#endif
    {
        string text = "";
        Connection connection;
        Transaction transaction;
        readonly ParameterCollection parameters = new ParameterCollection();
        int timeout = 30;

        public override string CommandText { get => text; set => text = value ?? ""; }
        public override int CommandTimeout { get => timeout; set => timeout = value; }
        public override CommandType CommandType { get => CommandType.Text; set { } }
        public override bool DesignTimeVisible { get; set; }
        public override UpdateRowSource UpdatedRowSource { get; set; } = UpdateRowSource.Both;
        public new Connection Connection { get => connection; set => connection = value; }
        public new Transaction Transaction { get => transaction; set => transaction = value; }
        public new ParameterCollection Parameters => parameters;
        protected override DbConnection DbConnection { get => connection; set => connection = (Connection)value; }
        protected override DbTransaction DbTransaction { get => transaction; set => transaction = (Transaction)value; }
        protected override DbParameterCollection DbParameterCollection => parameters;

        public override void Cancel() { }

        public override void Prepare() { }

        protected override DbParameter CreateDbParameter() => new Parameter();

        /// <summary>The rows the statements changed (SQLite's own count repeats the last one for DDL).</summary>
        public override int ExecuteNonQuery()
        {
            using SqliteCommand cmd = build();
            int before = SQLitePCL.raw.sqlite3_total_changes(connection.inner.Handle);
            run(cmd.ExecuteNonQuery);
            return SQLitePCL.raw.sqlite3_total_changes(connection.inner.Handle) - before;
        }

        /// <summary>The first value; a 64-bit integer (SQLite's COUNT) comes back as Int32, as Jet and SQL Server give it.</summary>
        public override object ExecuteScalar()
        {
            using SqliteCommand cmd = build();
            object value = run(cmd.ExecuteScalar);
            return value is long l && l >= int.MinValue && l <= int.MaxValue ? (int)l : value;
        }

        public new Reader ExecuteReader() => ExecuteReader(CommandBehavior.Default);

        public new Reader ExecuteReader(CommandBehavior behavior)
        {
            SqliteCommand cmd = build();
            return new Reader(run(() => cmd.ExecuteReader(behavior)), behavior, connection.inner);
        }

        protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior) => ExecuteReader(behavior);

        /// <summary>The SQLite command: translated text, the transaction, parameters by position where the text has markers.</summary>
        SqliteCommand build()
        {
            if (connection?.inner == null)
                throw new InvalidOperationException("The command requires an open and available Connection.");
            SqliteCommand cmd = connection.inner.CreateCommand();
            int count = 0;
            cmd.CommandText = run(() => SqliteCore.translate(text, connection.inner, out count));
            cmd.Transaction = transaction?.inner;
            if (timeout >= 0)
                cmd.CommandTimeout = timeout;
            for (int i = 0; i < parameters.Count && (count == 0 || i < count); i++)
            {
                string name = count > 0 ? "@__p" + (i + 1) : parameters[i].ParameterName;
                cmd.Parameters.AddWithValue(name.StartsWith('@') ? name : "@" + name, parameters[i].Value ?? DBNull.Value);
            }
            return cmd;
        }

        T run<T>(Func<T> action)
        {
            try
            {
                return action();
            }
            catch (SqliteException e)
            {
                throw SqliteCore.error(e, connection.DataSource);
            }
        }
    }

#if SQLCLIENT
    public sealed class SqlDataReader : DbDataReader
    {
        internal SqlDataReader(SqliteDataReader reader, CommandBehavior behavior, SqliteConnection connection)
#else
    public sealed class OleDbDataReader : DbDataReader
    {
        internal OleDbDataReader(SqliteDataReader reader, CommandBehavior behavior, SqliteConnection connection)
#endif
        {
            this.reader = reader;
            this.behavior = behavior;
            this.connection = connection;
            types = new Type[reader.FieldCount];
        }

        readonly SqliteDataReader reader;
        readonly CommandBehavior behavior;
        readonly SqliteConnection connection;
        readonly Type[] types;

        public override int FieldCount => reader.FieldCount;
        public override bool HasRows => reader.HasRows;
        public override bool IsClosed => reader.IsClosed;
        public override int RecordsAffected => reader.RecordsAffected;
        public override int Depth => 0;
        public override object this[int ordinal] => GetValue(ordinal);
        public override object this[string name] => GetValue(GetOrdinal(name));

        public override Type GetFieldType(int ordinal) => types[ordinal] ??= SqliteCore.fieldType(reader.GetDataTypeName(ordinal), reader.GetFieldType(ordinal));
        public override object GetValue(int ordinal) => SqliteCore.convert(reader.GetValue(ordinal), GetFieldType(ordinal));

        public override int GetValues(object[] values)
        {
            int n = Math.Min(values.Length, FieldCount);
            for (int i = 0; i < n; i++)
                values[i] = GetValue(i);
            return n;
        }

        public override bool Read()
        {
            try
            {
                return reader.Read();
            }
            catch (SqliteException e)
            {
                throw SqliteCore.error(e, connection.DataSource);
            }
        }

        public override bool NextResult() => reader.NextResult();
        public override DataTable GetSchemaTable() => SqliteCore.schemaTable(reader.GetSchemaTable(), this, behavior, connection);
        public override void Close() => reader.Close();
        public override string GetName(int ordinal) => reader.GetName(ordinal);
        public override int GetOrdinal(string name) => reader.GetOrdinal(name);
        public override string GetDataTypeName(int ordinal) => reader.GetDataTypeName(ordinal);
        public override bool IsDBNull(int ordinal) => reader.IsDBNull(ordinal);
        public override bool GetBoolean(int ordinal) => reader.GetBoolean(ordinal);
        public override byte GetByte(int ordinal) => reader.GetByte(ordinal);
        public override long GetBytes(int ordinal, long dataOffset, byte[] buffer, int bufferOffset, int length) => reader.GetBytes(ordinal, dataOffset, buffer, bufferOffset, length);
        public override char GetChar(int ordinal) => reader.GetChar(ordinal);
        public override long GetChars(int ordinal, long dataOffset, char[] buffer, int bufferOffset, int length) => reader.GetChars(ordinal, dataOffset, buffer, bufferOffset, length);
        public override DateTime GetDateTime(int ordinal) => reader.GetDateTime(ordinal);
        public override decimal GetDecimal(int ordinal) => reader.GetDecimal(ordinal);
        public override double GetDouble(int ordinal) => reader.GetDouble(ordinal);
        public override float GetFloat(int ordinal) => reader.GetFloat(ordinal);
        public override Guid GetGuid(int ordinal) => reader.GetGuid(ordinal);
        public override short GetInt16(int ordinal) => reader.GetInt16(ordinal);
        public override int GetInt32(int ordinal) => reader.GetInt32(ordinal);
        public override long GetInt64(int ordinal) => reader.GetInt64(ordinal);
        public override string GetString(int ordinal) => reader.GetString(ordinal);
        public override IEnumerator GetEnumerator() => new DbEnumerator(this);
    }

#if SQLCLIENT
    public sealed class SqlTransaction : DbTransaction
    {
        internal SqlTransaction(SqlConnection connection, SqliteTransaction inner)
#else
    public sealed class OleDbTransaction : DbTransaction
    {
        internal OleDbTransaction(OleDbConnection connection, SqliteTransaction inner)
#endif
        {
            this.connection = connection;
            this.inner = inner;
        }

        readonly Connection connection;
        internal readonly SqliteTransaction inner;

        public override IsolationLevel IsolationLevel => inner.IsolationLevel;
        protected override DbConnection DbConnection => inner.Connection == null ? null : connection;
        public override void Commit() => inner.Commit();
        public override void Rollback() => inner.Rollback();

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                inner.Dispose();
            base.Dispose(disposing);
        }
    }

#if SQLCLIENT
    public sealed partial class SqlParameter : DbParameter
#else
    public sealed partial class OleDbParameter : DbParameter
#endif
    {
        string name = "", sourceColumn = "";

        public override DbType DbType { get; set; } = DbType.String;
        public override ParameterDirection Direction { get; set; } = ParameterDirection.Input;
        public override bool IsNullable { get; set; }
        public override string ParameterName { get => name; set => name = value ?? ""; }
        public override int Size { get; set; }
        public override string SourceColumn { get => sourceColumn; set => sourceColumn = value ?? ""; }
        public override bool SourceColumnNullMapping { get; set; }
        public override DataRowVersion SourceVersion { get; set; } = DataRowVersion.Current;
        public override object Value { get; set; }
        public override void ResetDbType() => DbType = DbType.String;
    }

#if SQLCLIENT
    public sealed partial class SqlParameterCollection : DbParameterCollection
    {
        internal SqlParameterCollection() { }
#else
    public sealed partial class OleDbParameterCollection : DbParameterCollection
    {
        internal OleDbParameterCollection() { }
#endif

        readonly List<Parameter> list = new List<Parameter>();

        public Parameter Add(Parameter value)
        {
            list.Add(value);
            return value;
        }

        public new Parameter this[int index] => list[index];
        public override int Count => list.Count;
        public override object SyncRoot => list;
        public override int Add(object value)
        {
            list.Add((Parameter)value);
            return list.Count - 1;
        }

        public override void AddRange(Array values) { foreach (object value in values) Add(value); }
        public override void Clear() => list.Clear();
        public override bool Contains(object value) => list.Contains(value as Parameter);
        public override bool Contains(string value) => IndexOf(value) >= 0;
        public override void CopyTo(Array array, int index) => ((ICollection)list).CopyTo(array, index);
        public override IEnumerator GetEnumerator() => list.GetEnumerator();
        public override int IndexOf(object value) => list.IndexOf(value as Parameter);
        public override int IndexOf(string parameterName) => list.FindIndex(p => p.ParameterName == parameterName);
        public override void Insert(int index, object value) => list.Insert(index, (Parameter)value);
        public override void Remove(object value) => list.Remove((Parameter)value);
        public override void RemoveAt(int index) => list.RemoveAt(index);
        public override void RemoveAt(string parameterName) => list.RemoveAt(IndexOf(parameterName));
        protected override DbParameter GetParameter(int index) => list[index];
        protected override DbParameter GetParameter(string parameterName) => list[IndexOf(parameterName)];
        protected override void SetParameter(int index, DbParameter value) => list[index] = (Parameter)value;
        protected override void SetParameter(string parameterName, DbParameter value) => list[IndexOf(parameterName)] = (Parameter)value;
    }
}

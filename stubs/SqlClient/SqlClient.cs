// Stands in for Microsoft.Data.SqlClient (SQL Server): the database named by "Initial Catalog" / "Database" (else
// "Data Source") of the connection string is a SQLite file. Only the types and members the product calls; SQL Server's
// error numbers come from the SQLite errors; the shared SQLite work is in ../Common/SqliteCore.cs.
using System.Data;
using System.Data.Common;
using Microsoft.Data.Sqlite;

namespace Microsoft.Data.SqlClient
{
    public sealed partial class SqlConnection : DbConnection
    {
        const string tableType = "BASE TABLE";

        public SqlConnection(string connectionString)
        {
            ConnectionString = connectionString;
        }

        /// <summary>
        /// Unlike SqlClient, where Data Source names the server and Initial Catalog the database,
        /// this stub takes the first non-empty value of Initial Catalog, Database or Data Source as
        /// the path of a SQLite file, and gives an empty string when none is set.
        /// </summary>
        string file()
        {
            var builder = new DbConnectionStringBuilder { ConnectionString = ConnectionString };
            foreach (string key in new[] { "Initial Catalog", "Database", "Data Source" })
            {
                if (builder.TryGetValue(key, out object value) && !string.IsNullOrEmpty(value?.ToString()))
                    return value.ToString();
            }
            return "";
        }

        /// <summary>A server never makes a database on connect.</summary>
        bool createFile() => false;
    }

    public sealed partial class SqlCommand : DbCommand
    {
        public SqlCommand(string cmdText, SqlConnection connection)
        {
            CommandText = cmdText;
            Connection = connection;
        }

        public SqlCommand(string cmdText, SqlConnection connection, SqlTransaction transaction) : this(cmdText, connection)
        {
            Transaction = transaction;
        }
    }

    public delegate void SqlRowUpdatedEventHandler(object sender, SqlRowUpdatedEventArgs e);

    public sealed class SqlRowUpdatedEventArgs : RowUpdatedEventArgs
    {
        public SqlRowUpdatedEventArgs(DataRow row, IDbCommand command, StatementType statementType, DataTableMapping tableMapping)
            : base(row, command, statementType, tableMapping) { }
    }

    /// <summary>Fill, FillSchema and Update come from DbDataAdapter; rows without a command get the builder's.</summary>
    public sealed class SqlDataAdapter : DbDataAdapter
    {
        internal SqlCommandBuilder builder;

        public SqlDataAdapter() { }

        public SqlDataAdapter(SqlCommand selectCommand)
        {
            SelectCommand = selectCommand;
        }

        public event SqlRowUpdatedEventHandler RowUpdated;

        protected override RowUpdatedEventArgs CreateRowUpdatedEvent(DataRow dataRow, IDbCommand command, StatementType statementType, DataTableMapping tableMapping)
            => new SqlRowUpdatedEventArgs(dataRow, command, statementType, tableMapping);

        protected override void OnRowUpdated(RowUpdatedEventArgs value) => RowUpdated?.Invoke(this, (SqlRowUpdatedEventArgs)value);

        protected override void OnRowUpdating(RowUpdatingEventArgs value)
        {
            if (value.Command == null && builder != null)
                value.Command = builder.commandFor(value.StatementType, value.Row);
        }
    }

    /// <summary>
    /// Makes the INSERT, UPDATE and DELETE of the adapter's SELECT from its table's schema: rows are found by the key
    /// column; the AutoNumber column is left to the database.
    /// </summary>
    public sealed class SqlCommandBuilder
    {
        readonly SqlDataAdapter adapter;
        SqlCommand insertCommand, updateCommand, deleteCommand;

        public SqlCommandBuilder(SqlDataAdapter adapter)
        {
            this.adapter = adapter;
            adapter.builder = this;
        }

        public SqlCommand GetInsertCommand() => insertCommand ??= build(StatementType.Insert);
        public SqlCommand GetUpdateCommand() => updateCommand ??= build(StatementType.Update);
        public SqlCommand GetDeleteCommand() => deleteCommand ??= build(StatementType.Delete);

        /// <summary>The command for a row, its parameters set from the row (the key from its original version).</summary>
        internal SqlCommand commandFor(StatementType type, DataRow row)
        {
            SqlCommand cmd = type switch
            {
                StatementType.Insert => GetInsertCommand(),
                StatementType.Update => GetUpdateCommand(),
                StatementType.Delete => GetDeleteCommand(),
                _ => null
            };
            if (cmd == null)
                return null;
            foreach (SqlParameter p in cmd.Parameters)
                p.Value = row[p.SourceColumn, type == StatementType.Delete ? DataRowVersion.Original : p.SourceVersion];
            return cmd;
        }

        /// <summary>
        /// SqlClient's builder, with its default ConflictOption of CompareAllSearchableValues, also
        /// compares the other original column values in the WHERE clause of UPDATE and DELETE. This
        /// stub matches on the key column alone, so a row changed elsewhere since it was read is
        /// still overwritten or deleted. The table name is taken from the first column that has a
        /// base name.
        /// </summary>
        SqlCommand build(StatementType type)
        {
            var select = (SqlCommand)adapter.SelectCommand;
            DataTable schema;
            using (SqlDataReader reader = select.ExecuteReader(CommandBehavior.KeyInfo | CommandBehavior.SchemaOnly))
                schema = reader.GetSchemaTable();
            DataRow[] columns = schema.Rows.Cast<DataRow>().Where(r => r["BaseColumnName"] is string).ToArray();
            DataRow key = columns.FirstOrDefault(r => r["IsKey"] is true);
            if (key == null && type != StatementType.Insert)
                throw new InvalidOperationException($"Dynamic SQL generation for the {type}Command is not supported against a SelectCommand that does not return any key column information.");
            DataRow[] values = columns.Where(r => r["IsAutoIncrement"] is not true && r != key).ToArray();
            string table = "[" + columns[0]["BaseTableName"] + "]";

            var cmd = new SqlCommand("", select.Connection, select.Transaction);
            string name(DataRow r) => "[" + r["BaseColumnName"] + "]";
            string param(DataRow r, DataRowVersion version)
            {
                var p = cmd.Parameters.Add(new SqlParameter { ParameterName = "@p" + (cmd.Parameters.Count + 1), SourceColumn = (string)r["ColumnName"], SourceVersion = version });
                return p.ParameterName;
            }
            cmd.CommandText = type switch
            {
                StatementType.Insert => $"INSERT INTO {table} ({string.Join(", ", values.Select(name))}) VALUES ({string.Join(", ", values.Select(r => param(r, DataRowVersion.Current)))})",
                StatementType.Update => $"UPDATE {table} SET {string.Join(", ", values.Select(r => name(r) + " = " + param(r, DataRowVersion.Current)))} WHERE {name(key)} = {param(key, DataRowVersion.Original)}",
                _ => $"DELETE FROM {table} WHERE {name(key)} = {param(key, DataRowVersion.Original)}"
            };
            return cmd;
        }
    }

    public sealed class SqlConnectionEncryptOption
    {
        static readonly SqlConnectionEncryptOption mandatory = new SqlConnectionEncryptOption("True");
        readonly string value;

        SqlConnectionEncryptOption(string value)
        {
            this.value = value;
        }

        public static SqlConnectionEncryptOption Optional { get; } = new SqlConnectionEncryptOption("False");

        public static implicit operator SqlConnectionEncryptOption(bool value) => value ? mandatory : Optional;

        public override string ToString() => value;
    }

    /// <summary>The settings the product sets; the SQLite file does not use them.</summary>
    public sealed class SqlConnectionStringBuilder : DbConnectionStringBuilder
    {
        public SqlConnectionStringBuilder(string connectionString)
        {
            ConnectionString = connectionString;
        }

        public SqlConnectionEncryptOption Encrypt { set => this["Encrypt"] = value.ToString(); }
        public int ConnectTimeout { set => this["Connect Timeout"] = value; }
        public bool PersistSecurityInfo { set => this["Persist Security Info"] = value; }
        public bool Pooling { set => this["Pooling"] = value; }
    }

    public sealed class SqlError
    {
        internal SqlError(int number, byte errorClass, string message, string server)
        {
            Number = number;
            Class = errorClass;
            Message = message;
            Server = server;
        }

        public byte Class { get; }
        public int Number { get; }
        public string Message { get; }
        public string Server { get; }
        /// <summary>
        /// This stub always gives 1; in SqlClient it is the line of the batch where the error was
        /// raised.
        /// </summary>
        public int LineNumber => 1;
    }

    /// <summary>Number and Class are those of the first error; ErrorCode is SQL Server's HRESULT 0x80131904.</summary>
    public sealed class SqlException : DbException
    {
        internal SqlException(SqlError error) : base(error.Message, unchecked((int)0x80131904))
        {
            Errors = new[] { error };
        }

        public IReadOnlyList<SqlError> Errors { get; }
        public int Number => Errors[0].Number;
        public byte Class => Errors[0].Class;
    }

    internal static partial class SqliteCore
    {
        internal static partial Exception error(SqliteException e, string source)
        {
            (int number, byte errorClass, string message) = fault(e) switch
            {
                Fault.NoTable => (208, (byte)16, e.Message),      // invalid object name
                Fault.NoColumn => (207, (byte)16, e.Message),     // invalid column name
                Fault.CantOpen or Fault.Broken => (4060, (byte)11, $"Cannot open database \"{source}\" requested by the login. The login failed."),
                Fault.ReadOnly => (229, (byte)14, e.Message),     // permission denied
                Fault.Busy => (-2, (byte)11, "Execution Timeout Expired.  The timeout period elapsed prior to completion of the operation or the server is not responding."),
                Fault.Constraint => (2627, (byte)14, e.Message),
                _ => (102, (byte)15, e.Message),                   // incorrect syntax
            };
            return new SqlException(new SqlError(number, errorClass, message, source));
        }
    }
}

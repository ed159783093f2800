// Stands in for System.Data.OleDb with the Access engine (Provider=Microsoft.ACE.OLEDB.12.0): the file named by
// "Data Source" (.mdb / .accdb, or a workbook with Extended Properties "Excel …") is a SQLite file. Only the types and
// members the product calls; the shared SQLite work is in ../Common/SqliteCore.cs.
using System.Data.Common;
using Microsoft.Data.Sqlite;

namespace System.Data.OleDb
{
    public sealed partial class OleDbConnection : DbConnection
    {
        const string tableType = "TABLE";

        public OleDbConnection(string connectionString)
        {
            ConnectionString = connectionString;
        }

        string file() => setting("Data Source");

        /// <summary>Access needs the database to exist; the Excel driver makes the workbook on first use.</summary>
        bool createFile() => setting("Extended Properties").Contains("Excel", StringComparison.OrdinalIgnoreCase);

        string setting(string key)
        {
            var builder = new DbConnectionStringBuilder { ConnectionString = ConnectionString };
            return builder.TryGetValue(key, out object value) ? value.ToString() : "";
        }

        /// <summary>Only the Columns rowset (restrictions: catalog, schema, table, column).</summary>
        public DataTable GetOleDbSchemaTable(Guid schema, object[] restrictions)
        {
            if (schema != OleDbSchemaGuid.Columns)
                throw new ArgumentException("Unsupported schema rowset.", nameof(schema));
            return GetSchema("Columns", restrictions?.Select(r => r?.ToString()).ToArray());
        }

        public static void ReleaseObjectPool() => SqliteConnection.ClearAllPools();
    }

    public sealed partial class OleDbCommand : DbCommand
    {
        public OleDbCommand() { }

        public OleDbCommand(string cmdText, OleDbConnection connection)
        {
            CommandText = cmdText;
            Connection = connection;
        }
    }

    public sealed partial class OleDbParameter
    {
        public OleDbParameter() { }

        /// <summary>SQLite takes the value's own type, so the OleDbType is not kept.</summary>
        public OleDbParameter(string name, OleDbType dataType)
        {
            ParameterName = name;
        }
    }

    public sealed partial class OleDbParameterCollection
    {
        public OleDbParameter Add(string parameterName, OleDbType oleDbType) => Add(new OleDbParameter(parameterName, oleDbType));
    }

    public enum OleDbType
    {
        Integer = 3,
        VarWChar = 202,
        LongVarWChar = 203,
    }

    public static class OleDbSchemaGuid
    {
        public static readonly Guid Columns = new Guid("c8b52214-5cf3-11ce-ade5-00aa0044773d");
    }

    public delegate void OleDbRowUpdatedEventHandler(object sender, OleDbRowUpdatedEventArgs e);

    public sealed class OleDbRowUpdatedEventArgs : RowUpdatedEventArgs
    {
        public OleDbRowUpdatedEventArgs(DataRow dataRow, IDbCommand command, StatementType statementType, DataTableMapping tableMapping)
            : base(dataRow, command, statementType, tableMapping) { }
    }

    /// <summary>Fill (also a page: start, max), FillSchema and Update come from DbDataAdapter over the stand-in commands.</summary>
    public sealed class OleDbDataAdapter : DbDataAdapter
    {
        public OleDbDataAdapter() { }

        public OleDbDataAdapter(OleDbCommand selectCommand)
        {
            SelectCommand = selectCommand;
        }

        public event OleDbRowUpdatedEventHandler RowUpdated;

        protected override RowUpdatedEventArgs CreateRowUpdatedEvent(DataRow dataRow, IDbCommand command, StatementType statementType, DataTableMapping tableMapping)
            => new OleDbRowUpdatedEventArgs(dataRow, command, statementType, tableMapping);

        protected override void OnRowUpdated(RowUpdatedEventArgs value) => RowUpdated?.Invoke(this, (OleDbRowUpdatedEventArgs)value);
    }

    public sealed class OleDbConnectionStringBuilder : DbConnectionStringBuilder
    {
        public string Provider { set => this["Provider"] = value; }
        public string DataSource { set => this["Data Source"] = value; }
    }

    public sealed class OleDbError
    {
        internal OleDbError(string message, int nativeError, string sqlState)
        {
            Message = message;
            NativeError = nativeError;
            SQLState = sqlState;
        }

        public string Message { get; }
        public int NativeError { get; }
        /// <summary>The Access engine's error number.</summary>
        public string SQLState { get; }
    }

    /// <summary>ErrorCode is the HRESULT the Access engine gives for the fault.</summary>
    public sealed class OleDbException : DbException
    {
        internal OleDbException(OleDbError error, int errorCode) : base(error.Message, errorCode)
        {
            Errors = new[] { error };
            Source = "Microsoft Access Database Engine";
        }

        public IReadOnlyList<OleDbError> Errors { get; }
    }

    internal static partial class SqliteCore
    {
        internal static partial Exception error(SqliteException e, string source)
        {
            (uint code, string state, string message) = fault(e) switch
            {
                Fault.NoTable => (0x80040E37u, "3078", e.Message),        // DB_E_NOTABLE
                Fault.NoColumn => (0x80040E10u, "3061", e.Message),       // no value given for a parameter: Jet's unknown name
                Fault.CantOpen => (0x80004005u, "3024", $"Could not find file '{source}'."),
                Fault.Broken => (0x80004005u, "3343", e.Message),
                Fault.ReadOnly => (0x80004005u, "3027", e.Message),
                Fault.Busy => (0x80004005u, "3218", e.Message),
                Fault.Constraint => (0x80004005u, "3022", e.Message),
                _ => (0x80040E14u, "3075", e.Message),                    // DB_E_ERRORSINCOMMAND
            };
            return new OleDbException(new OleDbError(message, e.SqliteExtendedErrorCode, state), unchecked((int)code));
        }
    }
}

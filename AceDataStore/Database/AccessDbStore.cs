/*
 * Implements a DataStore over an Access-format database file through OLE DB, with schema lookups,
 * queries, batched writes and DataAdapter-based table updates. InitConnection picks one of two
 * nested connection managers from IsConnectionPool. The pooled manager only remembers a connection
 * string and opens a fresh OleDbConnection for each operation, closing it when the wrapper is
 * disposed. The open manager keeps one live connection and hands out wrappers whose Dispose does
 * nothing. Most operations first run connect, usually through CheckandActivateConnection, then
 * take a BaseConnection from ConnectionManager.GetConnection in a using block and use it as an
 * OleDbConnection through its implicit conversion. Writes check isWriteable first, batches commit
 * in chunks of TRANSACTION_MAX_QUERIES_COUNT, and errors go to ErrorDataLog through
 * handleException or are wrapped in AceDataAccessException.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.Data.Common;
using System.Data.OleDb;
using System.IO;
using Autodesk.Electrical.AceDataStore.Common;

namespace Autodesk.Electrical.Database
{
    /// <summary>
    /// ConnectionManager must be created by InitConnection before connect, ConnectionString or any
    /// query is used, since each of those dereferences it.
    /// </summary>
    internal class AccessDbStore : DataStore
    {
        /// <summary>
        /// Provider name placed in every connection string built by
        /// BaseConnectionManager.GetConnectionString.
        /// </summary>
        static readonly string kOleDbProvider = "Microsoft.ACE.OLEDB.12.0";
        /// <summary>
        /// Connection-string keyword that PooledConnectionManager appends together with
        /// kOleDbServiceConnectionPool.
        /// </summary>
        static readonly string kOleDbService = "OLE DB Services";
        static readonly string kOleDbServiceConnectionPool = "-1"; // Enable all available pooling

        /// <summary>
        /// Null until InitConnection runs; all connection handling in this class goes through it.
        /// </summary>
        BaseConnectionManager ConnectionManager;
        internal AccessDbStore(bool isConnectionPool = false) : base(isConnectionPool) { }
        /// <summary>
        /// Neither constructor creates ConnectionManager itself; that happens in InitConnection.
        /// </summary>
        internal AccessDbStore(string fileName, Autodesk.Electrical.Data.ErrorDataLog errorDataLog, bool throwExceptions, bool allowWhiteSpace = false, bool isConnectionPool = false)
            : base(fileName, errorDataLog, throwExceptions, allowWhiteSpace, isConnectionPool) {
        }

        /// <summary>
        /// Runs the base setup first, then selects the manager. With pooling each operation opens
        /// and closes its own connection; without it one open connection is shared across calls.
        /// </summary>
        protected override void InitConnection()
        {
            base.InitConnection();
            if (IsConnectionPool) {
                ConnectionManager = new PooledConnectionManager();
            } else {
                ConnectionManager = new OpenConnectionManager();
            }
        }

        public override DbStoreMode Mode { get { return DbStoreMode.AccessMode; } }

        /// <summary>
        /// Built from ConnectionContext by the current manager, so in pooled mode it also carries
        /// the OLE DB Services setting.
        /// </summary>
        public override string ConnectionString => ConnectionManager.GetConnectionString(ConnectionContext);

        /// <summary>
        /// Only a disposing call closes the connection; the finalizer path returns at once and
        /// leaves managed objects alone.
        /// </summary>
        protected override void Dispose(bool disposing) {
            if (!disposing) {
                return;
            }
            disconnect();
        }

        /// <summary>
        /// Largest number of statements run in one transaction by executeNonQueries and
        /// executeParametrizedQuery. After that many, the transaction is committed and a new one
        /// begun, so 2500 statements run as chunks of 1000, 1000 and 500.
        /// </summary>
        private const int TRANSACTION_MAX_QUERIES_COUNT = 1000;
        /// <summary>
        /// Always reports -1 and ignores assignments; no command in this class sets a timeout from
        /// it.
        /// </summary>
        public override int CommandTimeout { get { return -1; } set { return; } }

        /// <summary>
        /// Requires a non-empty ConnectionContext, the database file path, then delegates to the
        /// manager. In pooled mode this only records the connection string; in open mode it opens
        /// or reuses the shared connection.
        /// </summary>
        public override bool connect()
        {
            if (string.IsNullOrEmpty(ConnectionContext)) {
                throw new ArgumentNullException("ConnectionContext is empty.");
            }
            return ConnectionManager.Connect(ConnectionContext);
        }

        /// <summary>
        /// In pooled mode this is true once a connection string has been recorded, even with no
        /// connection open. In open mode it is true only while the shared connection's State is
        /// Open.
        /// </summary>
        public override bool isConnected()
        {
            return ConnectionManager.IsConnected;
        }

        /// <summary>
        /// Pooled mode forgets the connection string and empties the OLE DB pools; open mode closes
        /// and drops the shared connection.
        /// </summary>
        public override void disconnect()
        {
            ConnectionManager.Disconnect();
        }

        /// <summary>
        /// Opens a new, separate OleDbConnection on each call without going through connect. The
        /// caller owns it and releases it with CloseActiveDbConnection; OLE DB failures surface as
        /// AceDataAccessException.
        /// </summary>
        public override DbConnection? GetActiveDbConnection() {
            try
            {
                return ConnectionManager.OpenNewConnection(ConnectionContext);
            }
            catch (OleDbException e)
            {
                throw new AceDataAccessException("Database Access Error", e);
            }
        }

        /// <summary>
        /// Accepts null, so the result of GetActiveDbConnection can be passed back unchecked.
        /// </summary>
        public override void CloseActiveDbConnection(DbConnection? conn) {
            if (conn != null) {
                conn.Close();
            }
        }

        public override DataTable? GetSchema(string collectionName)
        {
            // Unlike the other readers, this calls connect directly, so an empty ConnectionContext
            // throws ArgumentNullException instead of returning null.
            connect();
            try
            {
                using (BaseConnection c = ConnectionManager.GetConnection())
                    return ((OleDbConnection)c).GetSchema(collectionName);
            }
            catch(Exception ex1)
            {
                // Only OLE DB failures are logged as connection errors and wrapped; any other
                // exception is rethrown unchanged.
                if (ex1 is OleDbException)
                {
                    ErrorDataLog?.Add(ex1, Autodesk.Electrical.Data.ErrorType.StorageConnection, null);
                    throw new AceDataAccessException("Database Access Error.", ex1);
                }
                else
                    throw;
            }
        }

        /// <summary>
        /// fills the table schema from source using a select statement using a none existing condition so that it
        /// only fills schema 
        /// </summary>
        public override DataTable? fillSchemaSource(string tableName)
        {
            // Returns null rather than throwing when connect fails, since
            // CheckandActivateConnection swallows the exception.
            if (!CheckandActivateConnection())
                return null;

            try {
                using (BaseConnection c = ConnectionManager.GetConnection())
                {
                    DataTable dt = new DataTable();
                    using (OleDbCommand cmd = new OleDbCommand("SELECT * FROM [" + tableName + "] WHERE 1=0;", c))
                    using (OleDbDataAdapter ada = new OleDbDataAdapter(cmd))
                    {
                        // SchemaType.Source keeps the column names as the database reports them,
                        // without applying adapter table mappings.
                        ada.FillSchema(dt, SchemaType.Source);
                        return dt;
                    }
                }
            }
            catch (Exception ex) {
                throw new AceDataAccessException("Database Access Error.", ex);
            }
        }

        public override DataTable? GetAllTableNames()
        {
            if (!CheckandActivateConnection())
                return null;

            try
            {
                // http://msdn.microsoft.com/en-us/library/system.data.oledb.oledbconnection.getoledbschematable.aspx
                // Specify the Catalog, Schema, Table Name, and Table Type to get the specified table(s).
                string[] restrictions = new string[4];
                // Only the fourth restriction, table type, is set. The null catalog, schema and
                // name entries leave those unfiltered, so rows are limited to entries whose type
                // is Table.
                restrictions[3] = "Table";

                using (BaseConnection c = ConnectionManager.GetConnection()) {
                    return ((OleDbConnection)c).GetSchema("Tables", restrictions);
                }
            }
            catch (Exception ex)
            {
                throw new AceDataAccessException("Database Access Error.", ex);
            }
        }

        /// <summary>
        /// Turns any exception from connect, including the ArgumentNullException for an empty path,
        /// into false, so callers can return an empty result instead.
        /// </summary>
        private bool CheckandActivateConnection()
        {
            try
            {
                return connect();
            }
            catch
            {
            }
            return false;
        }

        /// <summary>
        /// Returns an empty list, not null, when no connection can be made. Names come back in the
        /// order the provider's schema table lists the columns.
        /// </summary>
        public override List<string> GetAllColumnNames(string tableName)
        {
            if (CheckandActivateConnection() == false)
                return new List<string>();

            try
            {
                List<string> columnNames = new List<string>();

                string sql = "SELECT * FROM [" + tableName + "] WHERE 1=0";

                using (BaseConnection c = ConnectionManager.GetConnection())
                using (OleDbCommand cmd = new OleDbCommand(sql, c))
                using (OleDbDataReader reader = cmd.ExecuteReader(CommandBehavior.SchemaOnly)) {
                    // SchemaOnly executes the statement for metadata only, and the schema table
                    // holds one row per result column.
                    DataTable schemaTable = reader.GetSchemaTable();
                    if (schemaTable != null) {
                        foreach (DataRow dr in schemaTable.Rows) {
                            string columnName = dr["ColumnName"].ToString();
                            columnNames.Add(columnName);
                        }
                    }
                }
                return columnNames;
            }
            catch (Exception ex)
            {
                throw new AceDataAccessException("Failed to get column names for table " + tableName, ex);
            }
        }

        /// <summary>
        /// Passes restrictions straight through. The catch only rethrows, so provider errors reach
        /// the caller unwrapped, unlike the one-argument overload.
        /// </summary>
        public override DataTable? GetSchema(string collectionName, string[]? restrictions)
        {
            if (!CheckandActivateConnection())
                return null;

            try
            {
                using (BaseConnection c = ConnectionManager.GetConnection())
                    return ((OleDbConnection)c).GetSchema(collectionName, restrictions);
            }
            catch
            {
                throw;
            }
        }
        /// <summary>
        /// Quotes the table name through QueryBuilder.GetDbSafeName rather than bare brackets. Only
        /// InvalidOperationException is wrapped; every other exception propagates as is.
        /// </summary>
        public override DataTable? GetSchemaTable(string tableName)
        {
            if (CheckandActivateConnection() == false)
                return null;

            try
            {
                using (BaseConnection c = ConnectionManager.GetConnection())
                using (OleDbCommand cmd = new OleDbCommand("SELECT * FROM " + QueryBuilder.GetDbSafeName(tableName), c))
                using (OleDbDataReader reader = cmd.ExecuteReader(CommandBehavior.SchemaOnly))
                    return reader.GetSchemaTable();
            }
            catch (InvalidOperationException ex2)
            {
                throw new AceDataAccessException("Database Access Error.", ex2);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Maps each column of tableName to its CHARACTER_MAXIMUM_LENGTH from the OLE DB Columns
        /// schema rowset, using -1 where that value is null. For example, a row with COLUMN_NAME
        /// TAG and length 40 adds TAG→40, and a row with a null length adds its name with -1.
        /// </summary>
        public override Dictionary<string, long> GetColumnsMaxLengths(string tableName)
        {
            var result = new Dictionary<string, long>();

            // Thrown before the try, so unlike the failures below it is not wrapped in
            // AceDataAccessException, and unlike the other readers a failed connect throws here.
            if (CheckandActivateConnection() == false)
                throw new NullReferenceException("Database connection is not established.");

            try
            {
                using (BaseConnection c = ConnectionManager.GetConnection()) {
                    // The restriction array filters on its third element, the table name; the null
                    // catalog and schema entries match any.
                    DataTable? schemaTable = ((OleDbConnection)c).GetOleDbSchemaTable(OleDbSchemaGuid.Columns,
                        new object[] { null, null, tableName });

                    if (schemaTable == null || schemaTable.Rows.Count == 0) {
                        return result;
                    }

                    // Ordinals are looked up once. A schema table lacking either column fails with
                    // AceDataAccessException, which the outer catch wraps again with the table
                    // name.
                    int colIdx = schemaTable.Columns["COLUMN_NAME"]?.Ordinal ?? throw new AceDataAccessException("Wrong database schema. Unable to get expecting columns.");
                    int sizeIdx = schemaTable.Columns["CHARACTER_MAXIMUM_LENGTH"]?.Ordinal ?? throw new AceDataAccessException("Wrong database schema. Unable to get expecting columns.");

                    foreach (DataRow row in schemaTable.Rows) {
                        // The (long) unbox requires the provider to return the length as Int64.
                        long maxSize = row.IsNull(schemaTable.Columns["CHARACTER_MAXIMUM_LENGTH"]) ? -1 : (long)row[sizeIdx];
                        result.Add(row[colIdx].ToString(), maxSize);
                    }

                    return result;
                }
            }
            catch (Exception ex) {
                throw new AceDataAccessException("Failed to get column max lengths for table " + tableName, ex);
            }
        }

        /// <summary>
        /// Only when writing is permitted, this drops and re-opens the connection. In open mode
        /// that yields a fresh shared connection; in pooled mode it empties the pools and records
        /// the string again.
        /// </summary>
        public bool ensureWriteableConnection()
        {
            if (isWriteable() == false)
                return false;

            disconnect();

            return connect();
        }

        /// <summary>
        /// Write permission needs both a creatable temporary file in the database's folder and a
        /// file not flagged ReadOnly; an empty path gives false. A missing file makes
        /// File.GetAttributes throw, and the catch rethrows it.
        /// </summary>
        public override bool isWriteable()
        {
            // allow skipping the access mode check
            if (!CheckWriteAccessEnabled)
                return true;

            if (!string.IsNullOrWhiteSpace(this.ConnectionContext))
            {
                try
                {
                    if (!hasWriteAccessToFolder(ConnectionContext)) {
                        return false;
                    }

                    FileAttributes accessMode = File.GetAttributes(ConnectionContext);
                    return !accessMode.HasFlag(FileAttributes.ReadOnly);
                }
                catch
                {
                    throw;
                }
            }
            return false;
        }

        /// <summary>
        /// Tests write access by creating a randomly named file in the folder, with buffer size 1
        /// and DeleteOnClose, so the probe is removed when the stream is disposed. Any failure, a
        /// missing folder or a path with no directory part gives false.
        /// </summary>
        private bool hasWriteAccessToFolder(string dbFileName)
        {
            string? folderPath = Path.GetDirectoryName(dbFileName);
            if (Directory.Exists(folderPath))
            {
                try
                {
                    using (FileStream fs = File.Create(Path.Combine(folderPath, Path.GetRandomFileName()), 1, FileOptions.DeleteOnClose))
                        return true;
                }
                catch{}
            }
            return false;
        }

        /// <summary>
        /// When no connection can be made, this returns false before dtResult is touched. Otherwise
        /// a null dtResult is created and a reused one is Reset, clearing rows and columns, so the
        /// result schema always comes from this query.
        /// </summary>
        public override bool execQuery(string cmdText, ref DataTable? dtResult)
        {
            if (CheckandActivateConnection() == false)
                return false;

            if (dtResult == null)
                dtResult = new DataTable();
            else
                dtResult.Reset();

            bool retVal = false;

            try
            {
                using (BaseConnection c = ConnectionManager.GetConnection())
                using (OleDbCommand cmd = new OleDbCommand(cmdText, c))
                using (OleDbDataAdapter ada = new OleDbDataAdapter(cmd))
                {
                    // BeginLoadData suspends notifications, index maintenance and constraints
                    // while Fill adds rows. EndLoadData turns them back on and can throw if loaded
                    // rows break a constraint.
                    dtResult.BeginLoadData();
                    ada.Fill(dtResult);
                    dtResult.EndLoadData();

                    retVal = true;
                }
            }
            catch (OleDbException ex1)
            {
                // Logged before deciding whether to suppress or rethrow, so the error is recorded
                // in every case.
                handleException(ex1, Autodesk.Electrical.Data.ErrorType.StorageDataInteraction, cmdText);

                // Suppress the OleDBException if this object is marked for suppression
                if (SuppressSQLSyntaxException)
                {
                    // With suppression on, these two codes end in a plain false. Any other code is
                    // written to the log file and rethrown only when IsThrowException is set.
                    if ((ex1.ErrorCode == unchecked((int)0x80040E10)) || (ex1.ErrorCode == unchecked((int)0x80040E37))) // 0x80040e10 == -2147217904, 0x80040e37 == -2147217865
                    {
                        // Since this is a normal condition -- DwgRecordId attribute does not exist, suppress the exception and just return false.
                        retVal = false;
                    }
                    else
                    {
                        DataStoreLogger.WriteToLogFile(string.Format("Unexpected OleDbException caught in execQuery() with SuppressSQLSyntaxException set true.  ErrorCode = 0x{0:X}", ex1.ErrorCode));
                        if (IsThrowException) {
                            throw new AceDataAccessException("Database Access Error", ex1);
                        }
                    }
                }
                else if (IsThrowException) {
                    throw new AceDataAccessException("Database Access Error", ex1);
                }
            }
            catch (Exception ex)
            {
                // Other exceptions are logged too. When throwing is enabled,
                // InvalidOperationException and InvalidCastException are wrapped and anything else
                // is rethrown as is; otherwise the method returns false.
                handleException(ex, Autodesk.Electrical.Data.ErrorType.StorageDataInteraction, cmdText);
                if (IsThrowException)
                {
                    if (ex is InvalidOperationException || ex is InvalidCastException) {
                        throw new AceDataAccessException("Database Access Error", ex);
                    }
                    throw;
                }
            }
            return retVal;
        }

        /// <summary>
        /// Returns false without running anything when the store is not writable or not connected,
        /// and leaves rowsAffected untouched on those paths. Execution errors are logged and also
        /// return false, never thrown, with rowsAffected left at 0.
        /// </summary>
        public override bool executeNonQuery(string cmdText, ref int rowsAffected)
        {
            if (isWriteable() == false)
            {
                return false;
            }

            if (CheckandActivateConnection() == false)
                return false;

            rowsAffected = 0;
            try
            {
                using (BaseConnection c = ConnectionManager.GetConnection())
                using (OleDbCommand cmd = new OleDbCommand(cmdText, c))
                {
                    rowsAffected = cmd.ExecuteNonQuery();
                    return true;
                }
            }
            catch (Exception ex)
            {
                handleException(ex, Autodesk.Electrical.Data.ErrorType.StorageDataInteraction, cmdText);
                return false;
            }
        }

        /// <summary>
        /// Runs each statement in order on one connection inside ReadCommitted transactions,
        /// committing every TRANSACTION_MAX_QUERIES_COUNT statements. A failure rolls back only the
        /// statements since the last commit, so earlier chunks stay written even though the method
        /// returns false.
        /// </summary>
        public override bool executeNonQueries(IEnumerable<string> queries) {
            // If Database is read only, return false.
            if (isWriteable() == false) {
                return false;
            }

            if (CheckandActivateConnection() == false)
                return false;

            // Declared outside the try so the catch can roll back, and the finally can dispose,
            // whichever transaction is current.
            OleDbTransaction? transaction = null;

            try
            {
                using (BaseConnection c = ConnectionManager.GetConnection())
                {
                    transaction = ((OleDbConnection)c).BeginTransaction(IsolationLevel.ReadCommitted);
                    int count = 0;
                    foreach (string cmdText in queries) {
                        count++;
                        using (OleDbCommand cmd = new OleDbCommand(cmdText, c)) {
                            cmd.Transaction = transaction;
                            cmd.ExecuteNonQuery();
                            // count restarts with each new transaction, so this fires after every
                            // full chunk. The Commit after the loop covers the remainder, or an
                            // empty transaction when queries is empty or an exact multiple.
                            if (count >= TRANSACTION_MAX_QUERIES_COUNT) {
                                transaction.Commit();
                                transaction.Dispose();
                                transaction = ((OleDbConnection)c).BeginTransaction(IsolationLevel.ReadCommitted);
                                count = 0;
                            }
                        }
                    }
                    transaction.Commit();
                    return true;
                }
            } catch (Exception ex) {
                try {
                    // Connection is null for a transaction that is no longer valid, so only a
                    // pending one is rolled back. Errors from rollback or logging are swallowed so
                    // the method still returns false.
                    if (transaction?.Connection != null)
                        transaction.Rollback();
                    // Joins every statement with spaces so the log shows the whole batch; this
                    // enumerates queries a second time.
                    handleException(ex, Autodesk.Electrical.Data.ErrorType.StorageDataInteraction, string.Join(" ", queries));
                } catch (Exception) {
                }
                return false;
            } finally {
                // Disposes the last transaction; each committed chunk's transaction was already
                // disposed and replaced inside the loop.
                transaction?.Dispose();
            }
        }

        /// <summary>
        /// Prepares one command with parameters described by dataParameters, then executes it once
        /// per row of data, binding that row's strings in order. Chunked commits and rollback work
        /// as in executeNonQueries. Values that QueryBuilder.IsNullString accepts are sent as
        /// DBNull. A row shorter than the parameter list leaves the remaining parameters holding
        /// the previous row's values.
        /// </summary>
        public override bool executeParametrizedQuery(string query,
            IEnumerable<(string, Autodesk.Electrical.Data.DataType, int)> dataParameters,
            IEnumerable<IEnumerable<string>> data)
        {
            // If Database is read only, return false.
            if (isWriteable() == false)
            {
                return false;
            }

            if (CheckandActivateConnection() == false)
                return false;

            OleDbTransaction? transaction = null;
            try
            {
                using (BaseConnection c = ConnectionManager.GetConnection())
                using (OleDbCommand cmd = new OleDbCommand(query, c))
                {
                    // The transaction is begun before the command is attached to it. While a
                    // transaction is pending on the connection, a command must carry that
                    // transaction to execute.
                    transaction = ((OleDbConnection)c).BeginTransaction(IsolationLevel.ReadCommitted);
                    cmd.Transaction = transaction;

                    // Bind parameters
                    foreach ((string paramName, Autodesk.Electrical.Data.DataType type, int size) in dataParameters) {
                        // Unsupported types throw ArgumentException here, inside the try, so the
                        // call logs the error and returns false.
                        OleDbType oleDbType = getOleDbType(type);
                        OleDbParameter param = new OleDbParameter(paramName, oleDbType);
                        // A negative size means no explicit Size is set on the parameter.
                        if (size >= 0) {
                            param.Size = size;
                        }
                        cmd.Parameters.Add(param);
                    }

                    // Send values
                    int count = 0;
                    foreach (var lineValues in data) {
                        int i = 0;
                        foreach (string val in lineValues) {
                            // Values bind by position: the i-th string of a row goes to the i-th
                            // declared parameter, since OleDbCommand parameters are positional
                            // rather than matched by name.
                            OleDbParameter param = cmd.Parameters[i];
                            param.Value = QueryBuilder.IsNullString(val) ? DBNull.Value : (object)val;
                            i += 1;
                        }
                        cmd.ExecuteNonQuery();
                        count += 1;
                        if (count >= TRANSACTION_MAX_QUERIES_COUNT) {
                            transaction.Commit();
                            transaction.Dispose();
                            transaction = ((OleDbConnection)c).BeginTransaction(IsolationLevel.ReadCommitted);
                            // The new transaction must be set on the reused command; otherwise the
                            // next ExecuteNonQuery would still refer to the disposed one.
                            cmd.Transaction = transaction;
                            count = 0;
                        }
                    }
                    transaction.Commit();
                    return true;
                }
            } catch (Exception ex) {
                try {
                    if (transaction?.Connection != null)
                        transaction.Rollback();
                    handleException(ex, Autodesk.Electrical.Data.ErrorType.StorageDataInteraction, query);
                } catch (Exception) {
                }
                return false;
            } finally {
                transaction?.Dispose();
            }
        }

        /// <summary>
        /// Returns 0 when no connection can be made. Otherwise the first column of the first row is
        /// unboxed to int, so the query must yield an int such as a count. An empty result or
        /// another type fails here and is wrapped in AceDataAccessException.
        /// </summary>
        public override int executeCountQuery(string cmdText)
        {
            if (CheckandActivateConnection() == false)
                return 0;

            try
            {
                using (BaseConnection c = ConnectionManager.GetConnection())
                using(OleDbCommand cmd = new OleDbCommand(cmdText, c))
                    return (int)cmd.ExecuteScalar();
            }
            catch (Exception ex1)
            {
                throw new AceDataAccessException("Data Access Error." , ex1);
            }
        }

        /// <summary>
        /// Runs on the caller's connection, for example one from GetActiveDbConnection, without
        /// calling connect. The adapter skips startIdx rows, adds at most MaxRows (0 means all that
        /// remain) and returns the number added.
        /// </summary>
        public override int Fill(DbConnection? dbconn, string query, ref DataTable dtResult, int startIdx, int MaxRows)
        {
            try
            {
                OleDbConnection? conn = dbconn as OleDbConnection;
                using (OleDbCommand cmd = new OleDbCommand(query, conn))
                using (OleDbDataAdapter dbAdapter = new OleDbDataAdapter(cmd))
                {
                    return dbAdapter.Fill(startIdx, MaxRows, dtResult);
                }
            }
            catch (Exception ex1)
            {
                throw new AceDataAccessException("Data Access Error.",ex1);
            }
        }

        /// <summary>
        /// Pages through a DataReader by hand. It builds a table with the reader's columns, reads
        /// and discards startIdx rows, then copies rows until MaxRows are loaded (zero or negative
        /// means no limit), and merges them into dtResult. For example, startIdx 20 and MaxRows 10
        /// load rows 21 to 30 and return 10, or fewer when the result ends first.
        /// </summary>
        public int FillReader(string query, ref DataTable dtResult, int startIdx, int MaxRows)
        {
            if (CheckandActivateConnection() == false)
                return 0;

            try
            {
                using (BaseConnection c = ConnectionManager.GetConnection())
                using (OleDbCommand cmd = new OleDbCommand(query, c))
                using (OleDbDataReader reader = cmd.ExecuteReader())
                {
                    // Load the requested range of records from OleDbDataReader into a DataTable
                    DataTable tempTable = new DataTable();
                    for (int i = 0; i < reader.FieldCount; i++)
                        tempTable.Columns.Add(reader.GetName(i), reader.GetFieldType(i));
                    int skipped = 0;
                    while (skipped < startIdx && reader.Read())
                        skipped++;
                    object[] values = new object[reader.FieldCount];
                    while ((MaxRows <= 0 || tempTable.Rows.Count < MaxRows) && reader.Read()) {
                        reader.GetValues(values);
                        tempTable.Rows.Add(values);
                    }
                    // Marks the loaded rows Unchanged so the merge does not bring them into
                    // dtResult as Added rows.
                    tempTable.AcceptChanges();

                    // Merge the loaded records into the provided DataTable
                    int count = tempTable.Rows.Count;
                    // preserveChanges true keeps pending edits already in dtResult when a merged
                    // row matches on its primary key; without a key, rows are appended.
                    dtResult.Merge(tempTable, true);
                    return count;
                }
            }
            catch (Exception ex1)
            {
                throw new AceDataAccessException("Data Access Error.", ex1);
            }
        }

        /// <summary>
        /// Returns silently when no connection can be made. SchemaType.Mapped applies the adapter's
        /// table mappings, and this new adapter has none, so the column metadata is added to the
        /// caller's catTable as the query reports it.
        /// </summary>
        public override void FillSchema(string query, ref DataTable catTable)
        {
            if (CheckandActivateConnection() == false)
                return;

            try
            {
                using (BaseConnection c = ConnectionManager.GetConnection())
                using (OleDbCommand cmd = new OleDbCommand(query, c))
                using (OleDbDataAdapter ada = new OleDbDataAdapter(cmd))
                {
                    ada.FillSchema(catTable, SchemaType.Mapped);
                }
            }
            catch (Exception ex1)
            {
                throw new AceDataAccessException("Database Access Error.", ex1);
            }
        }

        /// <summary>
        /// Sends the DataTable's pending inserts, updates and deletes to catTableName inside one
        /// transaction, using commands built from colNames with RECNUM as the key. Any exception
        /// rolls back and returns false. Concurrency conflicts are logged by the RowUpdated handler
        /// and skipped, so the remaining rows still commit.
        /// </summary>
        public override bool Update(DataTable dataTable, Collection<string>? colNames, string catTableName)
        {
            // If Database is read only, return false.
            if (isWriteable() == false)
            {
                return false;
            }

            if (CheckandActivateConnection() == false)
                return false;

            OleDbTransaction? transaction = null;
            bool success = true;
            try
            {
                using (BaseConnection c = ConnectionManager.GetConnection())
                {
                    transaction = ((OleDbConnection)c).BeginTransaction(IsolationLevel.ReadCommitted);

                    // The builders create each command on a connection of their own. The
                    // assignments below move all three onto c and its transaction, which they need
                    // in order to run inside that transaction.
                    using (OleDbDataAdapter ada = new OleDbDataAdapter())
                    using (OleDbCommand insertCmd = buildEditInsertCommand(colNames, catTableName))                        
                        using (OleDbCommand updateCmd = buildEditUpdateCommand(colNames, catTableName)) 
                            using (OleDbCommand deleteCmd = buildEditDeleteCommand(colNames, catTableName))
                            {
                                ada.InsertCommand = insertCmd;
                                ada.InsertCommand.Connection = c;
                                ada.InsertCommand.Transaction = transaction;
                                ada.UpdateCommand = updateCmd;
                                ada.UpdateCommand.Connection = c;
                                ada.UpdateCommand.Transaction = transaction;
                                ada.DeleteCommand = deleteCmd;
                                ada.DeleteCommand.Connection = c;
                                ada.DeleteCommand.Transaction = transaction;

                                // Attached only for this Update call and detached right after it.
                                ada.RowUpdated += editUpdate_DataAdapter_RowUpdated;

                                ada.Update(dataTable);
                                                   
                                ada.RowUpdated -= new OleDbRowUpdatedEventHandler(editUpdate_DataAdapter_RowUpdated);
                                
                                transaction.Commit();
                            }
                }
            }
            catch (Exception)
            {
                success = false;
                try { transaction?.Rollback(); } catch (Exception) { }
            }
            return success;
        }

        /// <summary>
        /// Case-insensitive search for the RECNUM column; returns -1 for a null list or when it is
        /// absent.
        /// </summary>
        private int FindRecNumColumnIndex(Collection<string>? colNames)
        {
            if (colNames == null)
                return -1;

            for (int i = 0; i < colNames.Count; i++) {
                if (string.Equals(colNames[i], "RECNUM", StringComparison.OrdinalIgnoreCase))
                    return i;
            }
            return -1;
        }

        private OleDbCommand? buildEditInsertCommand(Collection<string>? colNames, string catTableName)
        {
            if (colNames != null)
            {
                string names = string.Empty;
                string values = string.Empty;
                Collection<OleDbParameter> parameters = new Collection<OleDbParameter>();
                int colCount = colNames.Count;
                int count = 0;
                int recnumIdx = FindRecNumColumnIndex(colNames);

                for (int col = 0; col < colCount; col++) {
                    if (col == recnumIdx)
                        continue;

                    string colTag = colNames[col];
                    // A non-empty names string means a column was already added, so separators go
                    // only between entries.
                    if (string.IsNullOrEmpty(names) == false) {
                        names += ",";
                        values += ",";
                    }
                    count += 1;
                    names += QueryBuilder.GetDbSafeName(colTag);
                    // The @n text is only a placeholder. OLE DB binds parameters by order, so the
                    // parameter list must follow the column order built here.
                    values += "@";
                    values += count.ToString();

                    OleDbParameter param = new OleDbParameter();
                    param.SourceColumn = colTag;
                    parameters.Add(param);
                }

                string insertStatement = QueryBuilder.BuildInsertQuery(catTableName, names, values);
                // The command is created on a connection that is released when this block ends;
                // Update reassigns the connection before the command is used.
                using (BaseConnection c = ConnectionManager.GetConnection())
                {
                    OleDbCommand insertCommand = new OleDbCommand(insertStatement, c);
                    foreach (var param in parameters) {
                        insertCommand.Parameters.Add(param);
                    }
                    return insertCommand;
                }
            }
            else
            {
                return null;
            }
        }

        private OleDbCommand? buildEditUpdateCommand(Collection<string>? colNames, string catTableName)
        {
            if (colNames != null)
            {
                string names = string.Empty;
                Collection<OleDbParameter> parameters = new Collection<OleDbParameter>();
                int colCount = colNames.Count;
                int count = 0;
                int recnumIdx = FindRecNumColumnIndex(colNames);

                for (int col = 0; col < colCount; col++) {
                    if (col == recnumIdx)
                        continue;

                    string colTag = colNames[col];
                    if (string.IsNullOrEmpty(names) == false) {
                        names += ",";
                    }
                    count += 1;
                    string setCondition = string.Format("{0} = @{1}", QueryBuilder.GetDbSafeName(colTag), count.ToString());
                    names += setCondition;

                    OleDbParameter param = new OleDbParameter();
                    param.SourceColumn = colTag;
                    parameters.Add(param);
                }

                // Add WHERE RECNUM=
                count += 1;
                string recnumCol = colNames[recnumIdx];
                string whereCondition = string.Format("{0} = @{1}", QueryBuilder.GetDbSafeName(recnumCol), count.ToString());
                OleDbParameter recnumParam = new OleDbParameter();
                recnumParam.SourceColumn = recnumCol;
                parameters.Add(recnumParam);

                string updateStatement = QueryBuilder.BuildUpdateQuery(catTableName, names, whereCondition);
                using (var c = ConnectionManager.GetConnection())
                {
                    OleDbCommand updateCommand = new OleDbCommand(updateStatement, c);
                    foreach (var param in parameters) {
                        updateCommand.Parameters.Add(param);
                    }
                    return updateCommand;
                }
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Builds a DELETE with one parameter bound to the RECNUM column, so each deleted row is
        /// matched by its key value. As with the update builder, colNames must contain RECNUM.
        /// </summary>
        private OleDbCommand? buildEditDeleteCommand(Collection<string>? colNames, string catTableName)
        {
            if (colNames != null)
            {
                int colCount = colNames.Count;
                int recnumIdx = FindRecNumColumnIndex(colNames);

                string recnumColumn = colNames[recnumIdx];

                string whereCondition = string.Format("{0} = @1", QueryBuilder.GetDbSafeName(recnumColumn));

                string deleteStatement = QueryBuilder.BuildDeleteQuery(catTableName, whereCondition);
                using (var c = ConnectionManager.GetConnection())
                {
                    OleDbCommand deleteCommand = new OleDbCommand(deleteStatement, c);

                    OleDbParameter param = new OleDbParameter();
                    param.SourceColumn = recnumColumn;
                    deleteCommand.Parameters.Add(param);

                    return deleteCommand;
                }
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Runs after each row the adapter sends. A concurrency error is logged and Status is set
        /// to Continue, so Update goes on with the next row. Any other error is logged and left as
        /// ErrorsOccurred, which makes ada.Update throw and the transaction roll back.
        /// </summary>
        private void editUpdate_DataAdapter_RowUpdated(object sender, OleDbRowUpdatedEventArgs e)
        {
            if (e.Status == UpdateStatus.ErrorsOccurred)
            {
                ErrorData errorData = ErrorLog.GetErrorData(e.Errors);
                ErrorLog errorLog = getErrorLog();

                if (ErrorData.Type.DBCONCURRENCY == errorData.ErrorType)
                {
                    e.Status = UpdateStatus.Continue;

                    errorLog.LogError(e.Row, errorData, true);
                }
                else
                {
                    errorLog.LogError(e.Row, errorData, false);
                }
            }
        }

        /// <summary>
        /// Supports only these three types, mapping text to the Unicode OLE DB types; any other
        /// value throws ArgumentException.
        /// </summary>
        private OleDbType getOleDbType(Autodesk.Electrical.Data.DataType type) {

            switch (type) {
                case Autodesk.Electrical.Data.DataType.kVarChar:
                    return OleDbType.VarWChar;
                case Autodesk.Electrical.Data.DataType.kLongVarChar:
                    return OleDbType.LongVarWChar;
                case Autodesk.Electrical.Data.DataType.kInteger:
                    return OleDbType.Integer;
            }
            throw new ArgumentException("Unsupported DataType: " + type.ToString());
        }

        /// <summary>
        /// Refines the caller's error type by OLE DB error code. A command error becomes
        /// StorageDataInteraction and the listed codes become StorageConnection; non-OLE DB
        /// exceptions and other codes keep the given type. Nothing is recorded when ErrorDataLog is
        /// null.
        /// </summary>
        private void handleException(Exception ex, Autodesk.Electrical.Data.ErrorType type, string? command)
        {
            Autodesk.Electrical.Data.ErrorType errorType = type;
            if (ex is OleDbException oleEx)
            {
                int errorCode = oleEx.ErrorCode;
                if (errorCode == unchecked((int)0x80040E14)) // DB_E_ERRORSINCOMMAND
                {
                    errorType = Autodesk.Electrical.Data.ErrorType.StorageDataInteraction;
                }
                else if (errorCode == unchecked((int)0x80004005) // E_FAIL
                    || errorCode == unchecked((int)0x80004023)
                    || errorCode == unchecked((int)0x800A0E7A))
                {
                    errorType = Autodesk.Electrical.Data.ErrorType.StorageConnection;
                }
            }
            ErrorDataLog?.Add(ex, errorType, command);
        }

        private bool isSlowStore()
        {
            return false;
        }

        /// <summary>
        /// Wrapper handed out by the connection managers so one using block works in both modes:
        /// disposal closes a pooled connection and leaves a shared one open.
        /// </summary>
        private abstract class BaseConnection : IDisposable
        {
            protected OleDbConnection? connection;

            /// <summary>
            /// Lets a wrapper be passed wherever an OleDbConnection is expected, such as
            /// OleDbCommand constructors or casts; a null wrapper converts to null.
            /// </summary>
            public static implicit operator OleDbConnection?(BaseConnection? c) {
                return c?.connection;
            }

            public abstract void Dispose();
        }

        /// <summary>
        /// Opens its own connection from the pooled connection string at construction and closes it
        /// on Dispose.
        /// </summary>
        private class PooledConnection : BaseConnection
        {
            public PooledConnection(string connectionString)
            {
                try {
                    connection = new OleDbConnection(connectionString);
                    connection.Open();
                    // A state other than Open or Connecting raises AceDataAccessException, while
                    // an OleDbException from Open passes through unwrapped.
                    if (ConnectionState.Open != connection.State && ConnectionState.Connecting != connection.State) {
                        throw new AceDataAccessException("Database Access Error");
                    }
                } catch (OleDbException) {
                    throw;
                }
            }

            public override void Dispose() {
                connection?.Close();
            }
        }

        /// <summary>
        /// Wraps the manager's shared connection. Dispose is empty, so ending a using block leaves
        /// the connection open for the next call.
        /// </summary>
        private class OpenConnection : BaseConnection
        {
            public OpenConnection(OleDbConnection conn) {
                connection = conn;
            }

            public override void Dispose() {
            }
        }

        private abstract class BaseConnectionManager
        {
            public abstract bool Connect(string mdbFileName);
            public abstract BaseConnection? GetConnection();
            public abstract bool IsConnected { get; }
            public abstract void Disconnect();

            public virtual string GetConnectionString(string mdbFileName) {
                // Doubles any embedded quotes and wraps the path in quotes, so spaces and
                // semicolons stay inside Data Source. For example, the path a b.accdb becomes Data
                // Source="a b.accdb"; after the provider entry.
                return $"Provider={kOleDbProvider};Data Source=\"{mdbFileName.Replace("\"", "\"\"")}\";";
            }

            /// <summary>
            /// Opens an independent connection outside the pooled or shared bookkeeping; in pooled
            /// mode it still gets the services setting through the overridden GetConnectionString.
            /// </summary>
            public OleDbConnection OpenNewConnection(string mdbFileName) {
                var conn = new OleDbConnection(GetConnectionString(mdbFileName));
                conn.Open();
                return conn;
            }
        }
        
        /// <summary>
        /// Holds only a connection string. Each GetConnection opens a new pooled connection, so no
        /// connection stays open between calls.
        /// </summary>
        private class PooledConnectionManager : BaseConnectionManager
        {
            protected string? connectionString;

            static void ReleaseConnectionPools() {
                // https://learn.microsoft.com/en-us/dotnet/api/system.data.oledb.oledbconnection.releaseobjectpool
                // The following coding pattern will empty the connection pool.
                OleDbConnection.ReleaseObjectPool();
                // Forcing a collection and waiting for finalizers lets connections that are no
                // longer referenced finish closing before the pool is considered empty.
                GC.Collect();
                GC.WaitForPendingFinalizers();
            }

            public override string GetConnectionString(string mdbFileName) {
                // Appends the services setting after the base string's trailing semicolon, ending
                // in OLE DB Services=-1.
                return base.GetConnectionString(mdbFileName) + $"{kOleDbService}={kOleDbServiceConnectionPool}";
            }

            /// <summary>
            /// Records the string without opening anything, so a bad path fails only at the first
            /// GetConnection. Switching to a different file first runs Disconnect to clear the old
            /// pools.
            /// </summary>
            public override bool Connect(string mdbFileName) {
                string connectionString = this.GetConnectionString(mdbFileName);
                if (this.connectionString != null && this.connectionString != connectionString) {
                    Disconnect();
                }
                this.connectionString = connectionString;
                return true;
            }

            public override BaseConnection GetConnection() {
                // Opens a fresh connection on every call and needs Connect to have set
                // connectionString first.
                return new PooledConnection(connectionString);
            }

            public override bool IsConnected => connectionString != null;

            public override void Disconnect() {
                connectionString = null;
                ReleaseConnectionPools();
            }
        }

        /// <summary>
        /// Keeps one connection open across calls and hands it out in wrappers that do not close
        /// it.
        /// </summary>
        private class OpenConnectionManager : BaseConnectionManager
        {
            protected OleDbConnection? connection;

            public override bool Connect(string mdbFileName) {

                string connectionString = GetConnectionString(mdbFileName);

                if (connection != null) {
                    // Reuses the open connection only when its DataSource equals the requested
                    // path. Otherwise the connection is closed, disposed and collected before a
                    // new one is opened.
                    if (connection.State == ConnectionState.Open && connection.DataSource == mdbFileName) {
                        return true;
                    }
                    else {
                        connection.Close();
                        connection.Dispose();
                        GC.Collect();
                    }
                }

                try {
                    connection = new OleDbConnection(connectionString);
                    connection.Open();
                    // Unlike the pooled wrapper, which rethrows OleDbException unchanged, this
                    // path wraps it in AceDataAccessException.
                    if (ConnectionState.Open != connection.State && ConnectionState.Connecting != connection.State) {
                        throw new AceDataAccessException("Database Access Error");
                    }
                } catch (OleDbException ex) {
                    throw new AceDataAccessException("Database Access Error", ex);
                }
                return true;
            }

            public override BaseConnection? GetConnection() {
                // Wraps the current connection, which is null before a successful Connect or after
                // Disconnect.
                return new OpenConnection(connection);
            }

            public override bool IsConnected => connection != null && ConnectionState.Open == connection.State;

            /// <summary>
            /// Closes and drops the reference, so a later Connect opens a new connection instead of
            /// reusing this one.
            /// </summary>
            public override void Disconnect() {
                if (connection != null) {
                    connection.Close();
                    connection = null;
                }
            }
        }
    }
}

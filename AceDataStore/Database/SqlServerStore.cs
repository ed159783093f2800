using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Data.Common;
using System.Linq;
using Microsoft.Data.SqlClient;

using Autodesk.Electrical.Data;
using Autodesk.Electrical.AceDataStore.Common;


namespace Autodesk.Electrical.Database
{
    internal class SqlDbStore : DataStore
    {
        #region Data members

        private const int TRANSACTION_MAX_QUERIES_COUNT = 1000;

        #endregion

        #region Constructors

        internal SqlDbStore() : base(false) { }

        internal SqlDbStore(string strConn, bool allowWhiteSpace) : base(strConn, null, false, allowWhiteSpace, false) { }

        #endregion

        #region Properties

        public override DbStoreMode Mode {
            get { return DbStoreMode.SqlServerMode; }
        }

        /// <summary> database connection string </summary>
        public override string ConnectionString {
            get { return string.Empty; }
        }

        #endregion

        #region Functions

        protected override void Dispose(bool disposing)
        {
            // Do nothing    
        }

        public override int CommandTimeout { get; set;}
        public override bool connect()
        {
            try
            {
                using (var conn = GetActiveSqlConnection())
                {}
                return true;
            }
            catch (Exception ex)
            {
                DataStoreLogger.WriteToLogFile(GetType().Name, ex);

                throw;
            }
        }

        public override bool isConnected() { return connect(); }

        public override void disconnect() { }

        /// <summary>Returns an active connection to the underlying data access object</summary>
        /// <returns>DbConnection</returns>
        /// <remarks>The returned connection should always be closed by whatever 
        /// code was used to obtain it by calling CloseActiveDbConnection</remarks>
        public override DbConnection GetActiveDbConnection()
        {
            var builder = new SqlConnectionStringBuilder(ConnectionContext);
            builder.Encrypt = false;
            builder.ConnectTimeout = 500;
            return GetActiveSqlConnection(builder.ConnectionString);
        }

        /// <summary>Close an active Db connection. </summary>
        /// <param name="conn">Db connection</param>
        public override void CloseActiveDbConnection(DbConnection conn)
        {
            if (conn != null)
                conn.Close();
        }

        public override bool isWriteable() {

            if (!CheckWriteAccessEnabled) {
                return true;
            }

            try
            {
                var dtDbPermissions = new DataTable();
                const string cmdText = "SELECT DISTINCT permission_name FROM fn_my_permissions (NULL, 'DATABASE');";
                this.execQuery(cmdText, ref dtDbPermissions);

                var listPermissions = dtDbPermissions.AsEnumerable().Select(r => r.Field<string>("permission_name")).ToList();
                if (listPermissions.Contains("UPDATE") ||
                    listPermissions.Contains("INSERT") ||
                    listPermissions.Contains("DELETE"))
                {
                    return true;
                }

                return false;

            }
            catch (Exception iex)
            {
                DataStoreLogger.WriteToLogFile(this.GetType().Name, iex);
                AceDataAccessException aceEx;
                if (RethrowOrLogException(iex, out aceEx))
                {
                    throw aceEx;
                }

                throw;
            }
        }

        protected SqlConnection GetActiveSqlConnection()
        {
            Exception retEx = null;
            for (var idx = 0; idx < MaximumNumberOfRetries; idx++)
            {
                SqlConnection conn = null;
                try
                {
                    conn = new SqlConnection(ConnectionContext);
                    conn.Open();
                    return conn;
                }
                catch (Exception ex)
                {
                    if (conn != null)
                    {
                        conn.Close();
                        conn.Dispose();
                    }

                    AceDataAccessException aceEx;
                    if (RethrowOrLogException(ex, out aceEx))
                    {
                        retEx = aceEx;
                    }
                    else
                    {
                        retEx = ex;
                    }

                    if (ex is SqlException && ((SqlException)ex).Errors.Cast<SqlError>().All(x => CanRetry(x)))
                        continue;

                    DataStoreLogger.WriteToLogFile(this.GetType().Name, ex);
                    throw retEx;
                }
            }
            throw retEx;
        }

        protected SqlConnection GetActiveSqlConnection(string connStr)
        {
            Exception retEx = null;
            for (var idx = 0; idx < MaximumNumberOfRetries; idx++)
            {
                SqlConnection conn = null;
                try
                {
                    conn = new SqlConnection(connStr);
                    conn.Open();
                    return conn;
                }
                catch (Exception ex)
                {
                    retEx = ex;

                    if (conn != null)
                    {
                        conn.Close();
                        conn.Dispose();
                    }

                    AceDataAccessException aceEx;
                    if (RethrowOrLogException(ex, out aceEx))
                    {
                        retEx = aceEx;
                    }
                    else
                    {
                        retEx = ex;
                    }

                    if (ex is SqlException && ((SqlException)ex).Errors.Cast<SqlError>().All(x => CanRetry(x)))
                        continue;

                    DataStoreLogger.WriteToLogFile(this.GetType().Name, ex);
                    throw retEx;
                }
            }
            throw retEx;
        }


        /// <summary>
        /// Returns the collection of schema information that has been requested
        /// </summary>
        /// <param name="collectionName">Name of the collection (SchemaCollections) member name enum </param>
        /// <returns>Desired database schema</returns>
        public override DataTable GetSchema(string collectionName)
        {
            try
            {
                using (var conn = GetActiveSqlConnection())
                {
                    return conn.GetSchema(collectionName);
                }
            }
            catch (Exception iEx)
            {
                DataStoreLogger.WriteToLogFile(this.GetType().Name, iEx);
                AceDataAccessException aceEx;
                if (RethrowOrLogException(iEx, out aceEx))
                {
                    throw aceEx;
                }
                
                throw;
            }
        }

        public override DataTable fillSchemaSource(string tableName) {

            try
            {

                var dt = new DataTable();
                string sqlcmd = string.Format("SELECT * FROM {0} WHERE 1=0;", QueryBuilder.GetDbSafeName(tableName));

                using (var conn = GetActiveSqlConnection())
                {
                    using (var cmd = new SqlCommand(sqlcmd, conn))
                    {
                        using (var adapter = new SqlDataAdapter(cmd))
                        {
                            adapter.FillSchema(dt, SchemaType.Source);
                        }
                    }
                }
                return dt;
            }
            catch (Exception iEx) 
            {
                DataStoreLogger.WriteToLogFile(this.GetType().Name, iEx);

                AceDataAccessException aceEx;
                if (RethrowOrLogException(iEx, out aceEx))
                {
                    throw aceEx;
                }

                throw;
            }
        }

        /// Return a table containing all table names in the connected database 
        public override DataTable GetAllTableNames()
        {
            try
            { 
                DataTable schemaTable = null;

                using (var conn = GetActiveSqlConnection())
                {
                    schemaTable = conn.GetSchema("Tables", new string[4] { null, null, null, "BASE TABLE" });
                }

                schemaTable.DefaultView.Sort = "TABLE_NAME ASC";
                // call ToTable to get new result table as sql queries referring to the results will fail
                return schemaTable.DefaultView.ToTable();
            }
            catch (Exception iEx)
            {
                DataStoreLogger.WriteToLogFile(this.GetType().Name, iEx);

                AceDataAccessException aceEx;
                if (RethrowOrLogException(iEx, out aceEx))
                {
                    throw aceEx;
                }

                throw;
            }
        }

        /// <summary>
        /// Retrieves schema information with extra restrictions
        /// </summary>
        /// <param name="collectionName">Name of the collection (SchemaCollections) member name enum </param>
        /// <param name="restrictions">Schema Filters</param>
        /// <returns>Result Data Table in database schema</returns>
        /// <remarks>See http://msdn.microsoft.com/en-us/library/system.data.sqlclient.sqlconnection.getschema.aspx for the use of restriction parameters</remarks>
        public override DataTable GetSchema(string collectionName, string[] restrictions)
        {
            try
            {
                using (var conn = GetActiveSqlConnection())
                {
                    return conn.GetSchema(collectionName, restrictions);
                }
            }
            catch (Exception iEx)
            {
                DataStoreLogger.WriteToLogFile(this.GetType().Name, iEx);
                AceDataAccessException aceEx;
                if (RethrowOrLogException(iEx, out aceEx))
                {
                    throw aceEx;
                }

                throw;
            }
        }

        // Returns the SchemaTable for the query defined by the input queryString
        public override DataTable GetSchemaTable(string tableName)
        {

            if (string.IsNullOrEmpty(tableName))
                return null;

            try
            {
                using (var conn = GetActiveSqlConnection())
                {
                    using (var cmd = new SqlCommand("SELECT * FROM " + QueryBuilder.GetDbSafeName(tableName), conn))
                    {
                        using (var reader = cmd.ExecuteReader(CommandBehavior.SchemaOnly))
                        {
                            return reader.GetSchemaTable();
                        }
                    }
                }
            }
            catch (Exception iEx)
            {
                DataStoreLogger.WriteToLogFile(this.GetType().Name, iEx);

                AceDataAccessException aceEx;
                if (RethrowOrLogException(iEx, out aceEx))
                {
                    throw aceEx;
                }

                throw;
            }

        }

        /// <summary>Executes the query</summary>
        /// <param name="cmdText">SQl command text to execute</param>
        /// <param name="dtResult">Result of executing the sql query </param>
        /// <returns>Return the results as a DataTable</returns>
        public override bool execQuery(string cmdText, ref DataTable dtResult)
        {
            if (string.IsNullOrEmpty(cmdText))
                return false;

            bool retVal = false;

            //initialize the data table
            if (dtResult == null)
                dtResult = new DataTable();
            else
                dtResult.Reset();

            for (var idx = 0; idx < MaximumNumberOfRetries; idx++)
            {
                try
                {
                    using (var conn = GetActiveSqlConnection())
                    {
                        using (var cmd = new SqlCommand(cmdText, conn))
                        {
                            using (var reader = cmd.ExecuteReader())
                            {
                                dtResult.Load(reader);
                            }
                        }
                    }

                    retVal = true;
                }
                catch(SqlException ex)
                { 
                    if (this.SuppressSQLSyntaxException)
                    {
                        // Execute Query Error .  Wrong names usually caught here
                        if (ex.Number == 207 || ex.Number == 208)
                        {
                            break;
                        }
                        else
                        {
                            // Event ViewLog unexpected error because SuppressSQLSyntaxException being set true before the call
                            DataStoreLogger.WriteToLogFile(string.Format("Unexpected SqlException caught in execQuery() with SuppressSQLSyntaxException set true.  Number = {0}", ex.Number));
                        }
                    }

                    if (idx < MaximumNumberOfRetries - 1 && ex.Errors.Cast<SqlError>().All(x => CanRetry(x)))
                        continue;

                    DataStoreLogger.WriteToLogFile(this.GetType().Name, ex);

                    AceDataAccessException aceEx;
                    if (RethrowOrLogException(ex, out aceEx))
                    {
                        throw aceEx;
                    }

                    throw;

                }
                catch (Exception iEx)
                {
                    DataStoreLogger.WriteToLogFile(this.GetType().Name, iEx);

                    AceDataAccessException aceEx;
                    if (RethrowOrLogException(iEx, out aceEx))
                    {
                        throw aceEx;
                    }

                    throw;
                }

                break;
            }

            return retVal;
        }

        /// <summary>Executes a command on the database which does not return a particular result set. </summary>
        /// <param name="cmdText">The modifying SQL command to execute</param>
        /// <param name="rowsAffected">Returns the number of rows affected after executing the non query "DML" commands such as INSERT, DELETE, UPDATE, and SET statements</param>
        /// <returns>True if the modifying SQL command was successfully executed, otherwise false</returns>
        public override bool executeNonQuery(string cmdText, ref int rowsAffected)
        {

            if (string.IsNullOrEmpty(cmdText))
                return false;

            if (!isWriteable())
                return false;

            //assume the execute action will fail
            bool retVal = false;

            for (var idx = 0; idx < MaximumNumberOfRetries; idx++)
            {
                try
                {
                    using (var conn = GetActiveSqlConnection())
                    {
                        using (var cmd = new SqlCommand(cmdText, conn))
                        {
                            cmd.CommandTimeout = CommandTimeout;
                            rowsAffected = cmd.ExecuteNonQuery();
                        }
                    }

                    retVal = true;
                }
                catch(Exception ex)
                {
                    if(idx < MaximumNumberOfRetries - 1 && ex is SqlException && ((SqlException)ex).Errors.Cast<SqlError>().All(x => CanRetry(x)))
                        continue;
    
                    DataStoreLogger.WriteToLogFile(this.GetType().Name, ex);
                    AceDataAccessException aceEx;
                    if (RethrowOrLogException(ex, out aceEx))
                    {
                        throw aceEx;
                    }

                    throw;
                }

                break;
            }

            return retVal;

        }

        public override bool executeNonQueries(IEnumerable<string> queries)
        {
            if (!isWriteable())
                return false;

            bool retVal = false;

            var queriesCount = 0;
            var committedCount = 0;

            for (var idx = 0; idx < MaximumNumberOfRetries; idx++)
            {
                SqlTransaction trans = null;
                queriesCount = 0;
                try
                {
                    using (var conn = GetActiveSqlConnection())
                    {
                        trans = conn.BeginTransaction();

                        foreach (var query in queries.Skip(committedCount))
                        {
                            queriesCount++;
                            using (var cmd = new SqlCommand(query, conn))
                            {
                                cmd.CommandTimeout = CommandTimeout;
                                cmd.Transaction = trans;
                                cmd.ExecuteNonQuery();

                                if (queriesCount >= TRANSACTION_MAX_QUERIES_COUNT)
                                {
                                    trans.Commit();
                                    committedCount += queriesCount;
                                    trans = conn.BeginTransaction();
                                    queriesCount = 0;
                                }
                            }
                        }

                        trans.Commit();
                        retVal = true;

                        break;
                    }
                }
                catch (Exception ex)
                {
                    if (trans?.Connection != null)
                    {
                        trans.Rollback();
                    }

                    if (idx < MaximumNumberOfRetries - 1 && ex is SqlException && ((SqlException)ex).Errors.Cast<SqlError>().All(x => CanRetry(x)))
                        continue;

                    DataStoreLogger.WriteToLogFile(this.GetType().Name, ex);
                    AceDataAccessException aceEx;
                    if (RethrowOrLogException(ex, out aceEx))
                    {
                        throw aceEx;
                    }

                    throw;
                }
                finally
                {
                    trans?.Dispose();
                }
            }

            return retVal;
        }


        /// <summary> Used to support the security add-in. Executes a select query that returns a count </summary>
        public override int executeCountQuery(string cmdText)
        {

            if (string.IsNullOrEmpty(cmdText))
                return -1;

            for (var idx = 0; idx < MaximumNumberOfRetries; idx++)
            {
                try
                {
                    using (var conn = GetActiveSqlConnection())
                    {
                        using (var cmd = new SqlCommand(cmdText, conn))
                        {
                            cmd.CommandTimeout = CommandTimeout;
                            return (int)cmd.ExecuteScalar();
                        }
                    }

                }
                catch (Exception ex)
                {
                    if (idx < MaximumNumberOfRetries - 1 && ex is SqlException && ((SqlException)ex).Errors.Cast<SqlError>().All(x => CanRetry(x)))
                        continue;
            
                    DataStoreLogger.WriteToLogFile(GetType().Name, ex);
                    AceDataAccessException aceEx;
                    if (RethrowOrLogException(ex, out aceEx))
                    {
                        throw aceEx;
                    }

                    throw;
                }
            }

            return -1;
        }

        public override int Fill(DbConnection dbConn, string query, ref DataTable dtResult, int startIdx, int MaxRows)
        {

            if (string.IsNullOrEmpty(query))
                return -1;

            if (dtResult == null)
                return -1;

            try
            {
                var conn = dbConn as SqlConnection;
                using (var cmd = new SqlCommand(query, conn))
                {
                    cmd.CommandTimeout = CommandTimeout;
                    using (var adapter = new SqlDataAdapter(cmd))
                    {
                        return adapter.Fill(startIdx, MaxRows, dtResult);
                    }
                }
            }
            catch (Exception iEx)
            {
                DataStoreLogger.WriteToLogFile(this.GetType().Name, iEx);

                AceDataAccessException aceEx;
                if (RethrowOrLogException(iEx, out aceEx))
                {
                    throw aceEx;
                }

                throw;
            }
        }

        /// <summary>Adds or refreshes a DataTable in a DataSet to match the schema in the data source.</summary>
        /// <param name="query">The query to run to fill the catalog DataTable.</param>
        /// <param name="catTable">    .</param>
        public override void FillSchema(string query, ref DataTable catTable)
        {

            if (string.IsNullOrEmpty(query))
                return;

            if (catTable == null)
                return;

            try
            {
                using (var conn = GetActiveSqlConnection())
                {
                    using (var cmd = new SqlCommand(query, conn))
                    {
                        cmd.CommandTimeout = CommandTimeout;
                        using (var adapter = new SqlDataAdapter(cmd))
                        {
                            adapter.FillSchema(catTable, SchemaType.Mapped);
                        }
                    }
                }

            }
            catch (Exception iEx)
            {
                DataStoreLogger.WriteToLogFile(this.GetType().Name, iEx);

                AceDataAccessException aceEx;
                if (RethrowOrLogException(iEx, out aceEx))
                {
                    throw aceEx;
                }

                throw;
            }
        }

        public override bool Update(DataTable dataTable, Collection<string> colNames, string catTableName)
        {
            // Determine if we can modify data
            if (!this.isWriteable())
                return false;

            using (var conn = GetActiveSqlConnection())
            {
                using (var trans = conn.BeginTransaction(IsolationLevel.ReadCommitted))
                {
                    try
                    {
                        // Load table data from the data source.
                        string query = "SELECT * FROM " + QueryBuilder.GetDbSafeName(catTableName);

                        // Create a new data adapter based on the specified query.
                        SqlDataAdapter dataAdapter = new SqlDataAdapter();
                        dataAdapter.SelectCommand = new SqlCommand(query, conn, trans);

                        // Create a command builder to generate SQL update, insert, and
                        // delete commands based on selectCommand.
                        SqlCommandBuilder cb = new SqlCommandBuilder(dataAdapter);

                        // Generate Insert command
                        cb.GetInsertCommand();

                        // Generate Update command
                        cb.GetUpdateCommand();

                        // Generate Delete Command
                        cb.GetDeleteCommand();

                        // Intercept RowUpdated event to gotten the error message from the server.
                        dataAdapter.RowUpdated += editUpdate_DataAdapter_RowUpdated;

                        // Update Table Data through DataSet
                        // DataAdapter.Update(containing the DataTable to use to update the data source.)
                        dataAdapter.Update(dataTable);

                        dataAdapter.RowUpdated -= editUpdate_DataAdapter_RowUpdated;

                        trans.Commit();

                        return true;

                    }
                    catch (Exception iEx)
                    {
                        if (trans != null)
                        {
                            trans.Rollback();
                        }

                        DataStoreLogger.WriteToLogFile(this.GetType().Name, iEx);
                        AceDataAccessException aceEx;
                        if (RethrowOrLogException(iEx, out aceEx))
                        {
                            throw aceEx;
                        }

                        throw;
                    }
                }

            }
        }

        // Handle the RowUpdated event.
        // To swallow the DBConcurrencyException, set the RowUpdatedStatus.Continue property (implicitly handling the exception). 
        // Otherwise, update will be aborted an the exception will be rethrown
        private void editUpdate_DataAdapter_RowUpdated(object sender, SqlRowUpdatedEventArgs e)
        {
            if (e.Status == UpdateStatus.ErrorsOccurred)
            {
                ErrorData errorData = ErrorLog.GetErrorData(e.Errors);

                ErrorLog errorLog = getErrorLog();

                if (ErrorData.Type.DBCONCURRENCY == errorData.ErrorType)
                {
                    e.Status = UpdateStatus.Continue;

                    // Log error
                    errorLog.LogError(e.Row, errorData, true);
                }
                else
                {
                    // Log error
                    errorLog.LogError(e.Row, errorData, false);
                }
            }
        }

        /// <summary>
        /// Re-throws the exception as a more detailed exception if it's a SQL Server exception, and returns true.  
        /// Logs the exception and returns false if it not.
        /// </summary>
        /// <param name="ex">The original exception.</param>
        /// <param name="aceEx">An ACE specific exception that will contain detailed information.</param>
        /// <returns></returns>
        private bool RethrowOrLogException(Exception ex, out AceDataAccessException aceEx)
        {
            aceEx = null;

            SqlException sqlEx = ex as SqlException ?? ex.InnerException as SqlException;
            if (sqlEx == null)
            {
                // Thought we were SQL, but we're something else.
                return false;
            }
            
            // Log all erors, since we're using Throw.
            sqlEx.Errors.Cast<SqlError>().All(x => LogSqlErrors(x));

            if (sqlEx.Errors.Cast<SqlError>().Any(x => IsDatabaseInaccessibleError(x)))
            {
                aceEx = new AceDbSqlDbInaccessibleException(sqlEx.Number, sqlEx.Message, sqlEx);
            }
            else if (sqlEx.Errors.Cast<SqlError>().All(x => IsLoginFailed(x)))
            {
                aceEx = new AceDbSqlAuthenticationException(sqlEx.Number, sqlEx.Message, sqlEx);
            }
            else if (IsTimeoutError(sqlEx))
            {
                aceEx = new AceDbSqlTimeoutException(sqlEx.Number, sqlEx.Message, sqlEx);
            }
            else if (IsConnectionError(sqlEx))
            {
                aceEx = new AceDbSqlConnectionException(sqlEx.Number, sqlEx.Message, sqlEx);
            }
            else if (sqlEx.Errors.Cast<SqlError>().Any(x => IsPermissionError(x)))
            {
                aceEx = new AceDbSqlPermissionDeniedException(sqlEx.Number, sqlEx.Message, sqlEx);

            }
            else
            {
                aceEx = new AceDbSqlException(sqlEx.Number, sqlEx.Message, sqlEx);
            }

            // Was Sql
            return true;
        }

        /// <summary>
        /// Check error numbers to see if a retry might work.<br/>
        /// See https://learn.microsoft.com/en-us/sql/t-sql/database-console-commands/dbcc-traceon-trace-flags-transact-sql?view=sql-server-ver16
        /// </summary>
        private bool CanRetry(SqlError error)
        {
            // From link
            //16–18 — Errors in this range can be generated by the end users. 
            //19–25 — Severe failures that can cause data corruption, therefore indicating a very serious condition. Except for error 3624, these errors stop the execution of a batch and probably force the connection to terminate.
            //20–25 — Fatal errors. If an error of 20 or higher is encountered, the client connection to the server probably is terminated after receiving the message.


            // Ignore Sql Errors under class 16 -> We receive these messages during normal run-time, and retrying will not help, just wastes time.
            return error.Class >= 16 && error.Class < 23;
        }


        /// <summary>
        /// Use error codes to determine why the login failed.<br/>
        /// See class 14 at https://learn.microsoft.com/en-us/sql/relational-databases/errors-events/database-engine-error-severities?view=sql-server-ver16
        /// </summary>

        private bool IsLoginFailed(SqlError error)
        {
            return error.Class == 14 && error.Number > 18400 && error.Number < 18499;
        }

        /// <summary>
        /// Use error 'strings' to determine if a Timeout occurred
        /// </summary>

        private bool IsTimeoutError(SqlException ex)
        {
            return ex.Message.IndexOf("Timeout expired", StringComparison.InvariantCultureIgnoreCase) >= 0;
        }

        /// <summary>
        /// Use error numbers to determine if a Connection Error occurred.<br/> 
        /// See https://learn.microsoft.com/en-us/sql/relational-databases/errors-events/database-engine-error-severities
        /// </summary>

        private bool IsConnectionError(SqlException ex)
        {
            bool retVal = ex.Message.IndexOf("A network-related or instance-specific error occurred while establishing a connection to SQL Server",
                StringComparison.InvariantCultureIgnoreCase) >= 0;
            if (!retVal)
            {
                // A transport-level error has occurred when receiving results from the server. (provider: Shared Memory Provider, error: 0 - No process is on the other end of the pipe.)
                retVal = ex.Class == 20 && ex.ErrorCode == -2146232060;
            }

            return retVal;
        }

        /// <summary>
        /// Check error code to determine if the database is definitely not available
        /// </summary>
        /// <param name="error"></param>
        /// <returns></returns>
        private bool IsDatabaseInaccessibleError(SqlError error)
        {
            return error.Number == 4060;                  
        }

        /// <summary>
        /// Use error codes to determine why the managed action failed.<br/>
        /// Note: This is not a common condition due to using BOTH permissions
        /// of the server and the permission in the Sql Database.
        /// </summary>
        private bool IsPermissionError(SqlError error)
        {
            return error.Class == 14 && error.Number == 229;
        }

        private bool LogSqlErrors(SqlError error)
        {
            string ermsg = string.Format("Class: {0}, Number: {1}, Message: {2}, Server: {3}, LineNumber: {4}",
                    error.Class, error.Number, error.Message, error.Server, error.LineNumber);

            return true;
        }

        #endregion

    }
}

/*
 * Abstract base of the database stores. A constructor records the connection context, error log
 * and flags, picks the query builder for the derived store's Mode, and then calls the
 * InitConnection hook. Derived stores implement connecting, querying, schema reads and updates.
 * The base builds its shared helpers on those members: column lists and lengths from
 * GetSchemaTable, and batched parameter writes that borrow a connection through
 * GetActiveDbConnection and return it through CloseActiveDbConnection. Failures are recorded in
 * ErrorDataLog only when a log was passed in.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Data.Common;

namespace Autodesk.Electrical.Database
{
    /// <summary>
    /// Base of the database stores (Access, SQL Server): connection context, query builder, error logs
    /// and the operations every store implements.
    /// </summary>
    public abstract class DataStore : IDisposable
    {
        #region Constructors

        /// <summary>
        /// Has no connection context and no error log. An exception from InitConnection is not
        /// caught and leaves the constructor.
        /// </summary>
        protected DataStore(bool isConnectionPool)
        {
            IsConnectionPool = isConnectionPool;
            // Mode is abstract and read from the base constructor, so a derived override runs
            // before the derived constructor body and must not depend on fields that body sets.
            QueryBuilder = QueryBuilderMgr.Instance.GetInstance(Mode);
            InitConnection();
            IsConstructionSuccessful = true;
        }

        protected DataStore(string connContext, Autodesk.Electrical.Data.ErrorDataLog errorDataLog, bool throwExceptions, bool allowWhiteSpace, bool isConnectionPool)
        {
            ConnectionContext = connContext;
            ErrorDataLog = errorDataLog;
            IsThrowException = throwExceptions;
            IsConnectionPool = isConnectionPool;
            // Unlike the other constructor, which takes the shared GetInstance(Mode), this one
            // gets its builder from Create with allowWhiteSpace.
            QueryBuilder = QueryBuilderMgr.Create(Mode, allowWhiteSpace);
            try
            {
                // Called after ConnectionContext and the flags are set, so an override can read
                // them.
                InitConnection();
                IsConstructionSuccessful = true;
            }
            catch (Exception ex)
            {
                // When throwExceptions is false the object still exists, and callers must check
                // IsConstructionSuccessful before using it.
                IsConstructionSuccessful = false;
                ErrorDataLog?.Add(ex, Autodesk.Electrical.Data.ErrorType.StorageConnection);
                if (throwExceptions)
                    throw;
            }
        }

        #endregion

        #region Properties

        public abstract DbStoreMode Mode { get; }

        public abstract string ConnectionString { get; }

        public abstract int CommandTimeout { get; set; }

        /// <summary>Access: the database file; SQL Server: the connection string.</summary>
        public string ConnectionContext { get; set; }

        public IQueryBuilder QueryBuilder { get; }

        public bool IsConstructionSuccessful { get; private set; }

        public bool CheckWriteAccessEnabled { get; set; } = true;

        public bool SuppressSQLSyntaxException { get; set; }

        protected bool IsConnectionPool { get; }

        protected bool IsThrowException { get; }

        protected int MaximumNumberOfRetries { get; } = 3;

        protected Autodesk.Electrical.Data.ErrorDataLog ErrorDataLog { get; }

        #endregion

        #region Functions

        protected virtual void InitConnection()
        {
        }

        /// <summary>
        /// Created on first use; later calls return the same instance.
        /// </summary>
        protected ErrorLog getErrorLog()
        {
            if (mErrorLog == null)
            {
                mErrorLog = new ErrorLog();
            }
            return mErrorLog;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
        }

        public abstract bool connect();

        public abstract bool isConnected();

        public abstract void disconnect();

        public abstract bool isWriteable();

        public abstract DbConnection GetActiveDbConnection();

        public abstract void CloseActiveDbConnection(DbConnection conn);

        public abstract int Fill(DbConnection dbConn, string query, ref DataTable dtResult, int startIdx, int MaxRows);

        public abstract void FillSchema(string query, ref DataTable catTable);

        public abstract DataTable GetSchema(string collectionName);

        public abstract DataTable GetSchema(string collectionName, string[] restrictions);

        public abstract DataTable fillSchemaSource(string tableName);

        public abstract DataTable GetAllTableNames();

        public abstract DataTable GetSchemaTable(string tableName);

        public abstract bool execQuery(string cmdText, ref DataTable dtResult);

        public abstract bool executeNonQuery(string cmdText, ref int rowsAffected);

        public bool executeNonQuery(string cmdText)
        {
            int rowsAffected = 0;
            return executeNonQuery(cmdText, ref rowsAffected);
        }

        public abstract bool executeNonQueries(IEnumerable<string> queries);

        public abstract int executeCountQuery(string cmdText);

        public abstract bool Update(DataTable dataTable, Collection<string> colNames, string catTableName);

        /// <summary>
        /// Takes the "ColumnName" of each schema row, in schema order. Returns an empty list when
        /// GetSchemaTable returns null.
        /// </summary>
        public virtual List<string> GetAllColumnNames(string tableName)
        {
            List<string> columnNames = new List<string>();
            DataTable schemaTable = GetSchemaTable(tableName);
            if (schemaTable != null)
            {
                foreach (DataRow row in schemaTable.Rows)
                    columnNames.Add(row["ColumnName"].ToString());
            }
            return columnNames;
        }

        /// <summary>
        /// String columns map to their ColumnSize and every other type maps to -1. For example, a
        /// string column with ColumnSize 50 gives 50 and an Int32 column gives -1. A repeated
        /// column name keeps the last row's value.
        /// </summary>
        public virtual Dictionary<string, long> GetColumnsMaxLengths(string tableName)
        {
            var result = new Dictionary<string, long>();
            DataTable schemaTable = GetSchemaTable(tableName);
            if (schemaTable != null)
            {
                foreach (DataRow row in schemaTable.Rows)
                    result[row["ColumnName"].ToString()] = row["DataType"] as Type == typeof(string) ? Convert.ToInt64(row["ColumnSize"]) : -1;
            }
            return result;
        }

        /// <summary>
        /// Runs the query once per line of data, the values bound to the parameters in order, in one transaction.
        /// </summary>
        public virtual bool executeParametrizedQuery(string query,
            IEnumerable<(string, Autodesk.Electrical.Data.DataType, int)> dataParameters,
            IEnumerable<IEnumerable<string>> data)
        {
            // A read-only store returns false without writing to the error log.
            if (isWriteable() == false)
                return false;

            DbConnection conn = null;
            DbTransaction transaction = null;
            try
            {
                conn = GetActiveDbConnection();
                transaction = conn.BeginTransaction();
                using (DbCommand cmd = conn.CreateCommand())
                {
                    cmd.CommandText = query;
                    cmd.Transaction = transaction;
                    // The parameters are created once, in the order of dataParameters. kInteger
                    // becomes Int32 and every other type becomes String. A negative size leaves
                    // the provider's default size.
                    foreach ((string paramName, Autodesk.Electrical.Data.DataType type, int size) in dataParameters)
                    {
                        DbParameter param = cmd.CreateParameter();
                        param.ParameterName = QueryBuilder.CreateParameter(paramName);
                        param.DbType = type == Autodesk.Electrical.Data.DataType.kInteger ? DbType.Int32 : DbType.String;
                        if (size >= 0)
                            param.Size = size;
                        cmd.Parameters.Add(param);
                    }
                    // Values are bound by position. A line with more values than parameters throws
                    // and rolls back the whole batch. Parameters that a shorter line does not
                    // reach keep the values of the line before it. Values that
                    // QueryBuilder.IsNullString matches are written as DBNull.
                    foreach (var lineValues in data)
                    {
                        int i = 0;
                        foreach (string val in lineValues)
                            cmd.Parameters[i++].Value = QueryBuilder.IsNullString(val) ? DBNull.Value : (object)val;
                        cmd.ExecuteNonQuery();
                    }
                }
                // The commit happens only after every line has run, so a failure on any line
                // undoes all of them.
                transaction.Commit();
                return true;
            }
            catch (Exception ex)
            {
                try
                {
                    // An exception from Rollback is swallowed, so the original exception is the
                    // one logged.
                    transaction?.Rollback();
                }
                catch (Exception)
                {
                }
                ErrorDataLog?.Add(ex, Autodesk.Electrical.Data.ErrorType.StorageDataInteraction, query);
                return false;
            }
            finally
            {
                // Runs on success and failure alike. conn is still null here when
                // GetActiveDbConnection threw.
                transaction?.Dispose();
                CloseActiveDbConnection(conn);
            }
        }

        #endregion

        private ErrorLog mErrorLog = null;
    }
}

/*
 * Picks a concrete DataStore for a DbStoreMode through one lazily created DataStoreCreator. Access
 * mode builds an AccessDbStore, SQL Server mode builds a SqlDbStore, and any other mode yields
 * null. The second Create overload passes the connection context through and, when exceptions are
 * suppressed, turns a store whose construction failed into a null result.
 */
using Autodesk.Electrical.Data;
using System;

namespace Autodesk.Electrical.Database
{

    /// <summary>
    /// Singleton Creator class
    /// </summary>
    public sealed class DataStoreCreator
    {
        private static readonly Lazy<DataStoreCreator> mDbStoreCreator = new Lazy<DataStoreCreator>(() => { return new DataStoreCreator(); });
        public static DataStoreCreator Instance => mDbStoreCreator.Value;

        private DataStoreCreator()
        {
        }

        public DataStore Create(DbStoreMode mode)
        {
            DataStore dbStore = null;
            switch (mode)
            {
                case DbStoreMode.AccessMode:
                    dbStore = new AccessDbStore(false);
                    break;

                case DbStoreMode.SqlServerMode:
                    dbStore = new SqlDbStore();
                    break;
            }

            return dbStore;
        }

        public DataStore Create(DbStoreMode mode, string connContext, ErrorDataLog errorDataLog = null, bool throwExceptions = true, bool allowWhiteSpace = false, bool isConnectionPool = false)
        {
            DataStore dbStore = null;
            switch (mode)
            {
                case DbStoreMode.AccessMode:
                    dbStore = new AccessDbStore(connContext, errorDataLog, throwExceptions, allowWhiteSpace, isConnectionPool);
                    break;

                case DbStoreMode.SqlServerMode:
                    // Only the context and the whitespace flag reach the SQL store; the error log,
                    // exception and pooling arguments affect the Access store alone.
                    dbStore = new SqlDbStore(connContext, allowWhiteSpace);
                    break;
            }

            // A failed store is disposed before it is dropped, so callers that pass
            // throwExceptions as false must check for null rather than IsConstructionSuccessful.
            if (!throwExceptions && dbStore != null && !dbStore.IsConstructionSuccessful)
            {
                dbStore.Dispose();
                dbStore = null;
            }

            return dbStore;
        }
    }
}

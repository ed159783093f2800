/*
 * Chooses and builds the footprint store for the configured database mode or for one passed in,
 * and supplies the SQL Server variant of the footprint table logic. FootprintStoreCreator reads
 * the mode and connection string from CatalogStoreFactory, or takes them as arguments, and returns
 * an IFootprintStore or null. SqlDbFootprintStore wraps a SqlDbFootprintStoreImpl and forwards
 * every member to it. That impl adds a fixed CREATE TABLE command to DbFootprintStoreImpl.
 * TerminalLevel is a separate settable record of a description, two pin names and a wire count.
 */
namespace Autodesk.Electrical.Database
{
    using Autodesk.Electrical.AceDataStore.Common;
    using System;
    using System.Collections.Generic;
    using System.Data;
    using Microsoft.Data.SqlClient;

    internal class FootprintStoreCreator
    {
        /// <summary>
        /// Access mode uses the stored connection string unchanged. SQL Server mode rewrites it
        /// with PersistSecurityInfo off, pooling on and Encrypt set to Optional. Any other mode
        /// returns null, and exceptions other than AceDbSqlDbInaccessibleException, such as an
        /// ArgumentException from a malformed string, reach the caller.
        /// </summary>
        public IFootprintStore CreateFootprintStore()
        {
            IFootprintStore  footprintStore = null;
            try
            {
                switch (CatalogStoreFactory.Instance.DbMode)
                {
                    case DbStoreMode.AccessMode:
                        footprintStore = new AccessDbFootprintStore(CatalogStoreFactory.Instance.FootprintDbConnString);
                        break;
                    case DbStoreMode.SqlServerMode:
                        // NOTE: 6/13/2025 - SQL Server encryption
                        var sqlConnBuilder = new SqlConnectionStringBuilder(CatalogStoreFactory.Instance.FootprintDbConnString)
                        {
                            PersistSecurityInfo = false,
                            Pooling = true,
                            Encrypt = SqlConnectionEncryptOption.Optional
                        };
                        footprintStore = new SqlDbFootprintStore(sqlConnBuilder.ConnectionString);    
                        break;
                    default:
                        break;
                }
            }
            catch (AceDbSqlDbInaccessibleException)
            {//swallow the exception so that we will return null, other wise may cause infinite loop.
            }
            return footprintStore;

        }

        /// <summary>
        /// A blank string returns null before any work. Unlike the first overload, the SQL path
        /// sets no Encrypt value, so it comes from the supplied string or the library default. An
        /// unsupported mode throws NotSupportedException, which the catch below does not handle.
        /// </summary>
        public IFootprintStore CreateFootprintStore(DbStoreMode tempdbMode, string dbConnSring)
        {
            if (string.IsNullOrWhiteSpace(dbConnSring))
                return null;

            try
            {
                if (DbStoreMode.SqlServerMode == tempdbMode)
                {
                    var sqlConnBuilder = new SqlConnectionStringBuilder(dbConnSring)
                    {
                        PersistSecurityInfo = false,
                        Pooling = true
                    };

                    return new SqlDbFootprintStore(sqlConnBuilder.ConnectionString);
                }
                else if (DbStoreMode.AccessMode == tempdbMode)
                {
                    return new AccessDbFootprintStore(dbConnSring);
                }
                else
                {
                    throw new NotSupportedException(tempdbMode.ToString());
                }
            }
            catch (AceDbSqlDbInaccessibleException )
            {//swallow the exception so that we will return null, other wise may cause infinite loop.
                return null;
            }
        }


        
    }

    /// <summary>
    /// Passes SqlServerMode to the base constructor, which creates the DataStore from connStr.
    /// </summary>
    internal class SqlDbFootprintStoreImpl : DbFootprintStoreImpl
    {
        public SqlDbFootprintStoreImpl(string connStr) : base(DbStoreMode.SqlServerMode, connStr)
        {
        }

        public override bool createNewFootprintTable(string tableName)
        {
            // Every new table gets the same five columns. RECNUM is an identity starting at 1 and
            // stepping by 1, so the first inserted row gets 1 and the next gets 2.
            var tblCreationCmd = @"CREATE TABLE {0} (
            [CATALOG] NVARCHAR(60),            
            [ASSEMBLYCODE] NVARCHAR(60),            
            [BLKNAM] NVARCHAR(255),
            [DESCRIPTION] NVARCHAR(100),            
            [RECNUM] INT IDENTITY(1, 1) NOT NULL);";
            // Line breaks in the verbatim string become spaces before the command is formatted.
            tblCreationCmd      =tblCreationCmd.Replace("\r\n", " ");
            var rc              = 0;
            // Brackets the name and doubles any "]", so a]b becomes [a]]b]; string.Format then
            // puts it in place of {0}.
            tableName = "[" + tableName?.Replace("]", "]]") + "]";

            return DbStore.executeNonQuery(string.Format(tblCreationCmd, tableName), ref rc);
        }
    }

    /// <summary>
    /// The default constructor leaves the strings null and WirePerConnection at -1, while the other
    /// constructor sets all four fields from its arguments.
    /// </summary>
    public class TerminalLevel
    {
        public TerminalLevel()
        {
            Description = null;
            PinLeft = null;
            PinRight = null;
            WirePerConnection = -1;
        }

        public TerminalLevel(string description, string pinLeft, string pinRight, int wiresPerConn)
        {
            Description = description;
            PinLeft = pinLeft;
            PinRight = pinRight;
            WirePerConnection = wiresPerConn;
        }
        public string Description { get; set; }
        public string PinLeft { get; set; }
        public string PinRight { get; set; }
        public int WirePerConnection { get; set; }
    }

    public class SqlDbFootprintStore : IFootprintStore
    {
        /// <summary>
        /// Built in the constructor, so constructing this class already creates the DataStore and
        /// throws if the creator returns null.
        /// </summary>
        private readonly SqlDbFootprintStoreImpl _sqlDbFpStoreImpl;
        public DataStore DbStore => _sqlDbFpStoreImpl.DbStore;

        public SqlDbFootprintStore(string connStr)
        {
            _sqlDbFpStoreImpl = new SqlDbFootprintStoreImpl(connStr);
        }
        public DataTable getSchemaTable(string tableName)
        {
            return _sqlDbFpStoreImpl.getSchemaTable(tableName);
        }

        public DataTable fillSchemaSource(string tableName)
        {
            return _sqlDbFpStoreImpl.fillSchemaSource(tableName);
        }

        public DataTable queryFootprintEntries(string query)
        {
            return _sqlDbFpStoreImpl.queryFootprintEntries(query);
        }

        /// <summary>
        /// Returns 0 both on a data-access failure and for an empty table.
        /// </summary>
        public int getFootprintRecordCount(string tblName)
        {
            return _sqlDbFpStoreImpl.getRecordCount(tblName);
        }

        /// <summary>
        /// The impl's bool is dropped, so callers cannot see whether the disconnect failed.
        /// </summary>
        public void clearFootprintCache()
        {
            _sqlDbFpStoreImpl.clearFootprintCache();
        }

        public bool execFootprintNonQueryCmd(string cmdText)
        {
            return _sqlDbFpStoreImpl.execFoorprintNonQueryCmd(cmdText);
        }

        public string[] getTableNames()
        {
            return _sqlDbFpStoreImpl.getTableNames();
        }

        public bool createNewFootprintTable(string tableName)
        {
            return _sqlDbFpStoreImpl.createNewFootprintTable(tableName);
        }

        public DataTable getTableSchema(string tableName)
        {
            return _sqlDbFpStoreImpl.getTableSchema(tableName);

        }

        /// <summary>
        /// Passes records through unchanged; the batching by 50 happens in the impl.
        /// </summary>
        public DataTable getFootprintEntries(string manufacturerName, FootprintItemID[] records)
        {
            return _sqlDbFpStoreImpl.getFootprintEntries(manufacturerName, records);
            
        }

        /// <summary>
        /// The edit-session state lives in this wrapper's single impl instance. So createEditView,
        /// the edits, and the accept or reject call must all go through the same
        /// SqlDbFootprintStore.
        /// </summary>
        public DataView createEditView(string manufacturerName, DataView searchView)
        {
            return _sqlDbFpStoreImpl.createEditView(manufacturerName, searchView);
        }

        public bool acceptEditChanges()
        {
            return _sqlDbFpStoreImpl.acceptEditChanges();
        }

        public void rejectEditChanges()
        {
            _sqlDbFpStoreImpl.rejectEditChanges();
        }

        public bool updateEditTable(DataTable editTable, Dictionary<string, string> data)
        {
            return _sqlDbFpStoreImpl.updateEditTable(editTable, data);
        }

        public bool insertEditTable(DataTable editTable, Dictionary<string, string> data)
        {
            return _sqlDbFpStoreImpl.insertEditTable(editTable, data);
        }
    }
}

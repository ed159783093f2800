using System;
using System.Collections.Generic;
using System.Data;

namespace Autodesk.Electrical.Database
{
    /// <summary>
    /// Footprint store backed by an Access database.
    /// </summary>
    public class AccessDbFootprintStore : IFootprintStore
    {

        /// <summary>
        /// Every public member forwards to this implementation, which is created once in the
        /// constructor and never replaced.
        /// </summary>
        private AccessDbFootprintStoreImpl _accessDbFpStoreImpl = null;

        #region IFootprintStore Properties 

        /// <summary>
        /// Data store object to access database
        /// </summary>
        public DataStore DbStore
        {
            // Exposes the implementation's store, so callers share its connection rather than
            // opening another.
            get { return _accessDbFpStoreImpl.DbStore; }
        }

        #endregion  

        /// <summary>
        /// creates Access footprint store
        /// </summary>
        /// <param name="connStr">conncection string</param>
        public AccessDbFootprintStore(string connStr)
        {
            // The connection string is handed to the implementation unchanged; the Access mode is
            // chosen there.
            _accessDbFpStoreImpl = new AccessDbFootprintStoreImpl(connStr);
        }

        #region Methods

        /// <summary>
        /// Gets the table schema copy of table with a given name
        /// </summary>
        /// <param name="tableName">Footprint table name</param>
        /// <returns>Schema copy of table</returns>
        public DataTable getSchemaTable(string tableName)
        {
            return _accessDbFpStoreImpl.getSchemaTable(tableName);
        }

        /// <summary>
        /// Gets the schema copy of table with a given name
        /// </summary>
        /// <param name="tableName">Footprint table name</param>
        /// <returns>FootPrint Table with given name</returns>
        public DataTable fillSchemaSource(string tableName)
        {
            return _accessDbFpStoreImpl.fillSchemaSource(tableName);
        }


        /// <summary>
        /// Gets the footprint entries for a given query
        /// </summary>
        /// <param name="query">query for gettting footprint entries</param>
        /// <returns>datatable for result of a query</returns>
        public DataTable queryFootprintEntries(string query)
        {
            return _accessDbFpStoreImpl.queryFootprintEntries(query);
        }

        /// <summary>
        /// Clear footprint cache
        /// </summary>
        public void clearFootprintCache()
        {
            _accessDbFpStoreImpl.clearFootprintCache();
        }

        /// <summary>
        /// Executes the sql statement
        /// </summary>
        /// <param name="cmdText">sql statement</param>
        /// <returns>true, when the execution of sql statement is successful, otherwise false.</returns>
        public bool execFootprintNonQueryCmd(string cmdText)
        {
            // Forwards to execFoorprintNonQueryCmd on the implementation.
            return _accessDbFpStoreImpl.execFoorprintNonQueryCmd(cmdText);
        }

        /// <summary>
        /// Gets the total number of records in a given table
        /// </summary>
        /// <param name="tblName">table Name</param>
        /// <returns>number of records in given table</returns>
        public int getFootprintRecordCount(string tblName)
        {
            // Forwards to getRecordCount; the interface name differs from the implementation name.
            return _accessDbFpStoreImpl.getRecordCount(tblName);
        }

        /// <summary>
        /// Gets the name of tables
        /// </summary>
        /// <returns>array of table names</returns>
        public string[] getTableNames()
        {
            return _accessDbFpStoreImpl.getTableNames();
        }

        /// <summary>
        /// Creates a new footprint table
        /// </summary>
        /// <param name="tableName">footprint table</param>
        /// <returns>true, when creation of new footprint table is successful, otherwise false</returns>
        public bool createNewFootprintTable(string tableName)
        {
            return _accessDbFpStoreImpl.createNewFootprintTable(tableName);
        }

        /// <summary>
        /// Gets the table schema of a given table
        /// </summary>
        /// <param name="tableName">table name</param>
        /// <returns>datatable object of a given table.</returns>
        public DataTable getTableSchema(string tableName)
        {
            return _accessDbFpStoreImpl.getTableSchema(tableName);
        }

        /// <summary>
        /// Gets all possible footprint entries
        /// </summary>
        /// <param name="manufacturerName">name of the manufacturer table</param>
        /// <param name="records">array of footprint records</param>
        /// <returns>dataTable object that will have all search records with two columns Id and Description</returns>
        public DataTable getFootprintEntries(string manufacturerName, FootprintItemID[] records)
        {
            return _accessDbFpStoreImpl.getFootprintEntries(manufacturerName, records);
        }

        /// <summary>
        /// Brings back a dataTable filled from the search query.
        /// </summary>
        /// <param name="manufacturerName"></param>
        /// <param name="searchView">Search results representing Manufacturer plus Symbols of that Manufacturer</param>
        /// <returns>Copy of the searchview view of FPE plus the FPMANU plus edtiview.</returns>
        public DataView createEditView(string manufacturerName, DataView searchView)
        {
            return _accessDbFpStoreImpl.createEditView(manufacturerName, searchView);
        }

        /// <summary>
        /// Save the footprint table after edit [update, insert] the table
        /// </summary>
        /// <returns>false if fails to save the changes into a footprint table, otherwise returns true</returns>
        public bool acceptEditChanges()
        {
            return _accessDbFpStoreImpl.acceptEditChanges();
        }

        /// <summary>
        /// Discards pending edits made through the edit view; the counterpart of acceptEditChanges.
        /// </summary>
        public void rejectEditChanges()
        {
            _accessDbFpStoreImpl.rejectEditChanges();
        }

        /// <summary>
        /// update a given table with given data
        /// </summary>
        /// <param name="editTable">table name</param>
        /// <param name="data">record data</param>
        /// <returns>true, when table updation is successful, otherwise false</returns>
        public bool updateEditTable(DataTable editTable, Dictionary<string, string> data)
        {
            return _accessDbFpStoreImpl.updateEditTable(editTable, data);
        }

        /// <summary>
        /// insert a given record in a given table 
        /// </summary>
        /// <param name="editTable">table to insert a given record</param>
        /// <param name="data">record which requires to be inserted in a given table</param>
        /// <returns>true, when insertion of record is successful, other wise false.</returns>
        public bool insertEditTable(DataTable editTable, Dictionary<string, string> data)
        {
            return _accessDbFpStoreImpl.insertEditTable(editTable, data);
        }

        #endregion

    }

    /// <summary>
    /// Manages the fp database
    /// Manages the Footprint entries
    /// </summary>
    internal class AccessDbFootprintStoreImpl : DbFootprintStoreImpl
    {
        /// <summary>
        /// Fixes the base store to DbStoreMode.AccessMode, so the same base logic builds Access
        /// SQL.
        /// </summary>
        public AccessDbFootprintStoreImpl(string connStr)
            : base(DbStoreMode.AccessMode, connStr)
        {

        }

        /// <summary>
        /// Builds a footprint table with a fixed column set. RECNUM is AUTOINCREMENT, so Access
        /// assigns it and inserts must not supply it.
        /// </summary>
        public override bool createNewFootprintTable(string tableName)
        {
            // {0} is replaced by the bracketed table name below; the column widths are the limits
            // that stored values must fit.
            string cmdText = @"CREATE TABLE {0} (
            [CATALOG] TEXT(60),
            [ASSEMBLYCODE] TEXT(24),
            [BLKNAM] TEXT(255),
            [DESCRIPTION] TEXT(150),
            [RECNUM] AUTOINCREMENT);";

            // Flattens the multi-line verbatim literal to one line. Only "\r\n" pairs are matched,
            // so the result depends on the line endings this file is saved with.
            cmdText = cmdText.Replace("\r\n", " ");
            int nRows = 0;
            // Brackets let names with spaces or reserved words work, e.g. "My Parts" becomes [My
            // Parts].
            tableName = "[" + tableName + "]";
            // The name goes in as a format argument, so braces in it are not read as placeholders.
            // nRows is required by the call but not used; only the success flag is returned.
            return DbStore.executeNonQuery(string.Format(cmdText, tableName), ref nRows);
        }

    }
}

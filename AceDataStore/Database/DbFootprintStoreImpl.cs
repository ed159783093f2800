/*
 * Provides footprint table access over one DataStore: listing and describing tables, running
 * queries and counts, fetching rows by catalog and assembly code in batches, and a stateful edit
 * session. FootprintItemID is the lookup key and compares case-insensitively. DbFootprintStoreImpl
 * builds its DataStore once in the constructor; subclasses supply only table creation. Editing
 * starts with createEditView, which copies rows into a private table and returns its view.
 * updateEditTable and insertEditTable then change a table the caller passes in. acceptEditChanges
 * writes changed rows of the private table back through DataStore.Update. Either it or
 * rejectEditChanges then disposes that table and ends the session.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using Autodesk.Electrical.AceDataStore.Common;
using Autodesk.Electrical.Data;
using System.Diagnostics;


namespace Autodesk.Electrical.Database
{

    /// <summary>
    /// Lookup key of one footprint row: a catalog number plus an optional assembly code. The
    /// constructors store empty strings in place of null.
    /// </summary>
    public class FootprintItemID
    {
        public string CatalogNumber { get; set; }
        public string AssemblyCode { get; set; }

        public FootprintItemID()
        {
            CatalogNumber = string.Empty;
            AssemblyCode = string.Empty;
        }

        /// <summary>
        /// Null arguments become empty strings. For example, new FootprintItemID(null) yields a key
        /// whose IsValid is false, and getFootprintEntries then skips it.
        /// </summary>
        public FootprintItemID(string catalogNumber, string assemblyCode = "")
        {
            CatalogNumber = catalogNumber ?? string.Empty;
            AssemblyCode = assemblyCode ?? string.Empty;
        }

        public bool IsValid => !string.IsNullOrEmpty(CatalogNumber);

        public override string ToString()
        {
            // The assembly part appears only when it is non-empty. For example, ("X1", "A") prints
            // "Catalog: X1, Assembly: A", while ("X1") prints "Catalog: X1".
            return string.IsNullOrEmpty(AssemblyCode)
                ? $"Catalog: {CatalogNumber}"
                : $"Catalog: {CatalogNumber}, Assembly: {AssemblyCode}";
        }

        /// <summary>
        /// Both parts compare with ordinal case-insensitivity, so ("ab-1", "k") equals ("AB-1",
        /// "K"). An object of any other type is never equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (!(obj is FootprintItemID other)) return false;
            return string.Equals(CatalogNumber, other.CatalogNumber, StringComparison.OrdinalIgnoreCase)
                && string.Equals(AssemblyCode, other.AssemblyCode, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Hashes the upper-invariant forms, so keys that Equals treats as equal hash alike, which
        /// keeps dictionary and set lookups consistent. A null property hashes as an empty string.
        /// </summary>
        public override int GetHashCode()
        {
            return HashCode.Combine(
                CatalogNumber?.ToUpperInvariant() ?? string.Empty,
                AssemblyCode?.ToUpperInvariant() ?? string.Empty
            );
        }
    }
    
    public abstract class DbFootprintStoreImpl
    {
        /// <summary>
        /// Assigned once in the constructor and readonly afterwards, so every call on an instance
        /// uses the same store, including calls made after clearFootprintCache disconnects it.
        /// </summary>
        private readonly DataStore  mDbStore;

        public DataStore DbStore => mDbStore;

        protected DbFootprintStoreImpl(DbStoreMode mode, string connContext)
        {
            // A null result from the creator becomes an exception, so a constructed instance
            // always holds a store.
            var ds = DataStoreCreator.Instance.Create(mode, connContext, null, true, false, false);
            if (ds == null)
            {
                throw new NullReferenceException("datastore");
            }
            mDbStore = ds;
        }

        #region Footprint FileBase Interface Functions

        /// <summary>
        ///  abstract function to create new footprint table
        /// </summary>
        /// <param name="tableName"></param>
        /// <returns></returns>
        public abstract bool createNewFootprintTable(string tableName);

        /// <summary>
        /// list the tables whose names pass the filter
        /// </summary>
        /// <param name="filter"></param>
        /// <returns></returns>
        protected List<string> getTables(TableFilter filter)
        {
            // Reads the table_name column of each row returned by GetAllTableNames, trims it, and
            // keeps it when the filter returns true. Any exception yields an empty list instead of
            // a partial one.
            try
            {
                var tableNames = mDbStore.GetAllTableNames();
                var count = tableNames.Rows.Count;
                var tables = new List<string>(count);
                for (var i = 0; i < count; i++)
                {
                    var name = tableNames.Rows[i]["table_name"].ToString().Trim();
                    if (filter(name))
                    {
                        tables.Add(name);
                    }
                }
                return tables;
            }
            catch (Exception)
            {
            }
            return new List<string>();
        }

        /// <summary>
        /// Get schema table of a footprint table
        /// </summary>
        /// <param name="tableName"></param>
        /// <returns></returns>
        public DataTable getSchemaTable(string tableName)
        {
            // A null or empty name returns null without touching the store; any other name goes
            // straight to the DataStore.
            if (string.IsNullOrEmpty(tableName))
            {
                return null;
            }
            return mDbStore.GetSchemaTable(tableName);
        }

        /// <summary>
        /// Fill schema source of a footprint table
        /// </summary>
        /// <param name="tableName"></param>
        /// <returns></returns>
        public DataTable fillSchemaSource(string tableName)
        {
            // Uses the same null-or-empty guard as getSchemaTable.
            if (string.IsNullOrEmpty(tableName))
            {
                return null;
            }
            return mDbStore.fillSchemaSource(tableName);
        }

        /// <summary>
        /// list all footprint tables
        /// </summary>
        /// <returns></returns>
        public string[] getTableNames()
        {
            // Keeps non-blank names that do not start with "~" or "DataModel". The ordinal test is
            // case-sensitive, so "~Temp" and "DataModelX" are dropped while "datamodelX" is kept.
            var allTables = getTables(name => !string.IsNullOrWhiteSpace(name) && !name.StartsWith("~", StringComparison.Ordinal) && !name.StartsWith("DataModel", StringComparison.Ordinal));
            return allTables == null
                        ? Array.Empty<string>()
                        : allTables.ToArray();
        }

        /// <summary>
        /// query footprint entries from footprint source
        /// </summary>
        /// <param name="query"></param>
        /// <returns></returns>
        public DataTable queryFootprintEntries(string query)
        {
            // resultTable stays null if execQuery throws AceDataAccessException, so a failed query
            // returns null. Other exception types reach the caller.
            DataTable  resultTable = null;
            try
            {
                mDbStore.execQuery(query, ref resultTable);
            }
            catch (AceDataAccessException )
            {
            }
            return resultTable;
        }

        /// <summary>
        /// get record count for a specific footprint table
        /// </summary>
        /// <param name="tblName"></param>
        /// <returns></returns>
        public int getRecordCount(string tblName)
        {
            var rc = 0;
            try
            {
                // The count query comes from the active query builder, with "*" as the counted
                // expression and an empty condition. On AceDataAccessException the method returns
                // 0, the same value an empty table gives.
                var cmdText = CatalogStoreFactory.Instance.ActiveQueryBuilder.BuildSelectCountQuery(tblName, "*","");

                rc = mDbStore.executeCountQuery(cmdText);

                return rc;
            }
            catch (AceDataAccessException )
            {
            }
            return rc;
        }

        /// <summary>
        /// Execute non queryCmd on footprint file
        /// </summary>
        /// <param name="cmdText"></param>
        /// <returns></returns>
        public bool execFoorprintNonQueryCmd(string cmdText)
        {
            var success = false;
            try
            {
                // rc is passed by ref and not used afterwards. The result is executeNonQuery's
                // bool, or false after any exception.
                var rc = 0;
                success = (mDbStore.executeNonQuery(cmdText, ref rc));
            }
            catch (Exception)
            {

            }
            return success;

        }

        /// <summary>
        /// close, clear and dispose all underlying objects;
        /// </summary>
        /// <returns></returns>
        public bool clearFootprintCache()
        {
            var bnRtn = false;
            try
            {
                // Only disconnects the store and leaves the edit session fields as they are. The
                // method returns false only when disconnect throws.
                mDbStore.disconnect();
                bnRtn = true;
            }
            catch (Exception)
            {
            }
            return bnRtn;
        }

        /// <summary>
        /// Get schema of a footprint table
        /// </summary>
        /// <param name="tableName"></param>
        /// <returns></returns>
        public DataTable getTableSchema(string tableName)
        {
            if (tableName == null || tableName == string.Empty)
            {
                return null;
            }

            var resTable = new DataTable(tableName);
            // Brackets the name and doubles any "]", so A]B becomes [A]]B]; TOP 1 limits the rows
            // the query reads. Exceptions from FillSchema are not caught here; getAttribNames and
            // buildDefaultEditTable catch them.
            var cmdText =  $"SELECT TOP 1 * FROM [{tableName.Replace("]", "]]")}];";

            mDbStore.FillSchema(cmdText, ref resTable);

            return resTable;
        }

        /// <summary>
        /// Get footprint entries for given search criteria.
        /// </summary>
        /// <param name="manufacturerName"></param>
        /// <param name="records"></param>
        /// <returns></returns>
        public DataTable getFootprintEntries(string manufacturerName,FootprintItemID[] records)
        {
            // Returns null when the manufacturer name is empty, records is null or empty, or the
            // column list cannot be read. Otherwise it returns a table, which may have no rows.
            if (string.IsNullOrEmpty(manufacturerName) || records == null || records.Length == 0)
                return null;

            // Get attribute names from table schema
            if (!getAttribNames(manufacturerName, out var fieldsInTable))
            {
                return null;
            }

            // Initialize result table with manufacturer name
            var resultsTable = new DataTable(manufacturerName);
            // MinimumCapacity only preallocates; the rows come from the per-batch Merge below.
            resultsTable.MinimumCapacity = 1000;

            var totalCnt = records.Length;
            var queryBuilder = CatalogStoreFactory.Instance.ActiveQueryBuilder;

            // Processes records 50 at a time with one query per batch. With 120 records, at takes
            // 0, 50 and 100, and Math.Min caps the last batch at index 119.
            for(var at = 0; at < totalCnt; at += 50)
            {
                // Build attributes string from schema
                var attribsToGet = new StringBuilder();
                var attribCount = fieldsInTable.Length;

                // The column list is every schema column joined with commas, e.g.
                // CATALOG,ASSEMBLYCODE,BLKNAM. It is rebuilt identically for each batch.
                for (var i = 0; i < attribCount; i++)
                {
                        attribsToGet.AppendFormat("{0}", fieldsInTable[i]);
                        if (i != attribCount - 1)
                        {
                            attribsToGet.Append(",");
                        }
                }

                // Build WHERE clause for batch
                var cndbuilder = new StringBuilder();
                var bnAdd = false;
                var totRecords = Math.Min(at + 50, totalCnt);
                for(var rc = at; rc < totRecords; rc++)
                {

                    var record = records[rc];
                    // Records with an empty catalog are skipped. bnAdd places " OR " only between
                    // emitted conditions, so a batch holding only invalid records sends no query.
                    if (record.IsValid)
                    {
                        if (bnAdd)
                            cndbuilder.Append(" OR ");
                        bnAdd = true;
                        // Use CATALOG and ASSEMBLYCODE columns
                        cndbuilder.AppendFormat(" ([CATALOG]={0}", queryBuilder.GetQuotedValue(record.CatalogNumber));
                        
                        // If assembly code is provided, add it; otherwise search for empty assembly code
                        if (!string.IsNullOrEmpty(record.AssemblyCode))
                        {
                            // With q standing for GetQuotedValue, the record ("X1", "A") yields
                            // ([CATALOG]=q(X1) AND [ASSEMBLYCODE]=q(A)).
                            cndbuilder.AppendFormat(" AND [ASSEMBLYCODE]={0}", queryBuilder.GetQuotedValue(record.AssemblyCode));
                        }
                        else if (Array.Exists(fieldsInTable, name => string.Equals(name, "ASSEMBLYCODE", StringComparison.OrdinalIgnoreCase)))
                        {
                            // If searching without assembly code, match where ASSEMBLYCODE is null
                            cndbuilder.AppendFormat(" AND [ASSEMBLYCODE] IS NULL");
                        }
                        
                        // Without an assembly code, and when the table has an ASSEMBLYCODE column,
                        // only rows whose ASSEMBLYCODE is NULL match. Without that column the
                        // condition is the catalog alone.
                        cndbuilder.Append(")");
                    }
                }
                // A batch whose query throws AceDataAccessException is skipped, and the remaining
                // batches still run and merge.
                if (bnAdd)
                {
                    cndbuilder.Append(" ;");
                    var cmdText = queryBuilder.BuildSelectQuery(manufacturerName, attribsToGet.ToString(),  cndbuilder.ToString());
                    var attrResult = new DataTable();

                    attrResult.MinimumCapacity = 50;
                    try
                    {
                        if (mDbStore.execQuery(cmdText, ref attrResult))
                        {
                            // Merge adds the batch's rows to resultsTable, and on the first merge
                            // also its columns.
                            if (attrResult.Rows.Count > 0)
                                resultsTable.Merge(attrResult);
                        }
                    }
                    catch(AceDataAccessException)
                    {
                    }
                }
            }

            return resultsTable;
        }

        /// <summary>
        /// create a new view for editing
        /// </summary>
        /// <param name="manufacturerName"></param>
        /// <param name="searchView"></param>
        /// <returns></returns>
        public DataView createEditView(string manufacturerName, DataView searchView)
        {
            // Must run before acceptEditChanges, because it sets the three edit fields that the
            // accept and reject paths read and clear. The saved name becomes the target table of
            // the later Update.
            mCurEditManufacturerName = manufacturerName;
            // Create a new edit view. If view from search is not provided, create a default empty edit view.
            // Otherwise, copy table structure and empty the table.
            if (searchView == null)
            {
                mCurEditTable = new DataTable(manufacturerName);
                // On success, buildDefaultEditTable replaces the table created just above with a
                // row-less clone of the schema table. On failure the method asserts and returns
                // null.
                if (!buildDefaultEditTable(manufacturerName))
                {
                    Trace.Assert(false , "Failed to build empty footprint table");
                    return null;
                }
                try
                {
                    // Schema fill errors are swallowed, so the view can come back with only the
                    // columns the table already has.
                    populateFootprintSchema(ref mCurEditTable, manufacturerName);
                }
                catch (Exception)
                {
                }
            }
            else
            {
                // ToTable copies the rows and columns visible in the search view into a new table,
                // so edits do not touch the search view's own table.
                mCurEditTable = searchView.ToTable();

                try
                {
                    populateFootprintSchema(ref mCurEditTable, manufacturerName);
                }
                catch (Exception)
                {
                }
            }

            // Clears any sort, then copies the view again into a fresh table. AcceptChanges then
            // marks every copied row Unchanged, so GetChanges later returns only edits made after
            // this point.
            mCurEditView = mCurEditTable.DefaultView;
            mCurEditView.Sort = string.Empty;

            mCurEditTable = mCurEditView.ToTable();
            mCurEditTable.AcceptChanges();
            mCurEditView = mCurEditTable.DefaultView;
            return mCurEditView;
        }

        /// <summary>
        /// accept changes in the editing view
        /// </summary>
        /// <returns></returns>
        public bool acceptEditChanges()
        {
            try
            {
                // GetChanges returns null when nothing was added, changed or deleted; then no
                // Update is sent and the method still returns true. Without a session,
                // mCurEditTable is null, so this call throws and the method returns false.
                var changes = mCurEditTable.GetChanges();

                if (changes != null)
                {
                    // Get column names from current edit table only
                    // Do not include other tables or use getDbSafeName() as it would add source_dbname.[]
                    var columnNames = getColumnNamesFromTable(mCurEditTable);
                    
                    if (columnNames != null)
                    {
                        // The column names come from the edit table in column order, and the
                        // target is the manufacturer name saved by createEditView.
                        mDbStore.Update(changes, columnNames, mCurEditManufacturerName);
                    }
                }

                //Cleanup resources
                clearFootprintEditData();

                return true;
            }
            catch (Exception)
            {
                //Cleanup resources
                clearFootprintEditData();
                // Both paths end the session, so another createEditView is needed before editing
                // again.
                return false;
            }
        }

        /// <summary>
        /// reject changes made in the edit view
        /// </summary>
        public void rejectEditChanges()
        {
            // Nothing has been written to the store since createEditView, so dropping the
            // in-memory table discards every edit.
            clearFootprintEditData();
        }

        /// <summary>
        /// Update row in table based on conditions 
        /// </summary>
        /// <param name="editTable">Table in edit memory - DataControl.DataTable</param>
        /// <param name="data">Dictionary of column names and values</param>
        /// <returns></returns>
        public bool updateEditTable(DataTable editTable, Dictionary<string, string> data)
        {
            // Edits reach the store only if editTable is the table behind the view from
            // createEditView, because acceptEditChanges reads only that table.
            try
            {
                // Create conditions dictionary with CATALOG and ASSEMBLYCODE
                var conditions = new Dictionary<string, string>();
                // The match key uses only the CATALOG and ASSEMBLYCODE entries of data. If data
                // has neither, FindRow gets no conditions and the method returns false.
                if (data.ContainsKey("CATALOG"))
                    conditions["CATALOG"] = data["CATALOG"];
                if (data.ContainsKey("ASSEMBLYCODE"))
                    conditions["ASSEMBLYCODE"] = data["ASSEMBLYCODE"];
                
                DataRow row = FindRow(editTable, conditions);
                if (row == null)
                {
                    return false;
                }
                
                // Update the matching row
                foreach (var kv in data)
                {
                    // Every entry naming an existing column is written, key columns included, and
                    // empty values are stored as DBNull. Entries for unknown columns are ignored.
                    if (editTable.Columns.Contains(kv.Key))
                        row[kv.Key] = string.IsNullOrEmpty(kv.Value) ? (object)DBNull.Value : kv.Value;
                }
                
                return true;
            }
            catch (Exception ex)
            {
                // Unlike the bool-returning methods above, failures are rethrown as
                // InvalidOperationException naming the table, with the original exception as the
                // inner one.
                throw new InvalidOperationException($"Failed to update row in '{editTable.TableName}': {ex.Message}", ex);
            }
        }

        /// <summary>
        /// Insert row in edit table
        /// </summary>
        /// <param name="editTable">Edit Table - DataControl.DataTable</param>
        /// <param name="data">Dictionary of column names and values</param>
        /// <returns></returns>
        public bool insertEditTable(DataTable editTable, Dictionary<string, string> data)
        {
            try
            {
                // Values are set only for matching columns, and empty strings become DBNull.
                // Rows.Add puts the row in the Added state, so GetChanges in acceptEditChanges
                // includes it.
                var newRow = editTable.NewRow();
                foreach (var kv in data)
                {
                    if (editTable.Columns.Contains(kv.Key))
                        newRow[kv.Key] = string.IsNullOrEmpty(kv.Value) ? (object)DBNull.Value : kv.Value;
                }
                editTable.Rows.Add(newRow);
                return true;
            }
            catch (Exception ex)
            {
                throw new InvalidOperationException($"Failed to insert row into '{editTable.TableName}': {ex.Message}", ex);
            }
        }

        /// <summary>
        /// Finds the first DataRow in the table matching all provided column-value conditions.
        /// </summary>
        /// <param name="table">DataTable to search.</param>
        /// <param name="conditions">Dictionary of column names and values to match.</param>
        /// <returns>The first matching DataRow, or null if not found.</returns>
        static private DataRow FindRow(DataTable table, Dictionary<string, string> conditions)
        {
            if (conditions == null || !conditions.Any())
                return null;

            try 
            {
                // Builds a DataTable.Select expression such as [CATALOG] = 'X1' AND [ASSEMBLYCODE]
                // = 'A'. Single quotes are doubled, so O'Neil becomes 'O''Neil', and a null value
                // becomes ''.
                var filterParts = conditions.Select(kv =>
                    $"[{kv.Key}] = '{kv.Value?.Replace("'", "''") ?? ""}'");
                var filter = string.Join(" AND ", filterParts);
                // Only the first match is returned. A filter error, such as a column missing from
                // the table, yields null just like no match.
                return table.Select(filter).FirstOrDefault();
            }
            catch (Exception)
            {
                return null;
            }

        }
        #endregion
        #region Private Functions

        /// <summary>
        /// Replaces mCurEditTable with a clone of the schema table: same columns, no rows, named
        /// after the manufacturer. Returns false when the schema cannot be read.
        /// </summary>
        private bool buildDefaultEditTable(string manufacturerName)
        {
            try
            {
                var schemaTable = getTableSchema(manufacturerName);
                if (schemaTable == null)
                {
                    return false;
                }

                mCurEditTable = schemaTable.Clone();
                mCurEditTable.TableName = manufacturerName;

                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        private void populateFootprintSchema(ref DataTable editTable, string manufacturerName)
        {
            try
            {
                var queryBuilder = CatalogStoreFactory.Instance.ActiveQueryBuilder;

               // Unlike getTableSchema, the name is formed by GetDbSafeName of the active query
               // builder. Exceptions are rethrown for the callers in createEditView.
               var cmdText = $"SELECT TOP 1 * FROM {queryBuilder.GetDbSafeName(manufacturerName)};";

                mDbStore.FillSchema(cmdText, ref editTable);
            }
            catch (Exception)
            {

                throw;
            }

        }

        /// <summary>
        /// A null table gives null; otherwise the names follow column order.
        /// </summary>
        private System.Collections.ObjectModel.Collection<string> getColumnNamesFromTable(DataTable table)
        {
            if (table == null) return null;

            System.Collections.ObjectModel.Collection<string> columnNames = new System.Collections.ObjectModel.Collection<string>();
            foreach (DataColumn col in table.Columns)
            {
                columnNames.Add(col.ColumnName);
            }
            return columnNames;
        }

        /// <summary>
        /// Disposes and drops the edit table and clears the view and the manufacturer name. When no
        /// session exists, it only sets the already-null fields.
        /// </summary>
        private void clearFootprintEditData()
        {
            mCurEditView = null;
            if (mCurEditTable != null)
            {
                mCurEditTable.Dispose();
                mCurEditTable = null;
            }
            mCurEditManufacturerName = null;
        }

        /// <summary>
        /// On success, attribNames holds every column name in schema order. It stays null, and
        /// false is returned, when the schema is missing, has no columns, or reading it throws.
        /// </summary>
        private  bool getAttribNames(string manufacturerName, out string[] attribNames)
        {
            attribNames = null;
            try
            {
                var schemaTable = getTableSchema(manufacturerName);
                if (schemaTable == null || schemaTable.Columns.Count == 0)
                {
                    return false;
                }

                var numCols = schemaTable.Columns.Count;
                attribNames = new string[numCols];

                for (var i = 0; i < numCols; i++)
                {
                    attribNames[i] = schemaTable.Columns[i].ColumnName;
                }

                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
        #endregion
        #region PrivateVariables
        /// <summary>
        /// Edit session state shared by createEditView, acceptEditChanges and rejectEditChanges;
        /// all three fields are null outside a session.
        /// </summary>
        private string mCurEditManufacturerName;
        private DataTable mCurEditTable;
        private DataView mCurEditView;
        #endregion
    }
}

/*
 * Implements ICatalogStore for SQL Server by forwarding calls to one SqlDbCatalogStoreImpl, which
 * is created in the constructor and held for the object's whole life. Each wrapper passes its
 * arguments on unchanged, including ref, out and optional ones, and returns the impl's result.
 * Behaviour, cached state and any needed call order therefore live in the impl. Only
 * getQueryBuilder reaches past the impl's methods, to read its DbStore directly.
 */
using System.ComponentModel;
using System.Data;
using System.Collections.Specialized;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Autodesk.Electrical.Database
{
    public class SqlDbCatalogStore : ICatalogStore
    {
        /// <summary>
        /// Assigned once by whichever constructor runs and readonly afterwards; every member below
        /// goes through it.
        /// </summary>
        private readonly SqlDbCatalogStoreImpl _sqlStoreImpl;
        /// <summary>
        /// Hands this instance to the impl as its parent and uses the impl constructor that takes
        /// no connection string.
        /// </summary>
        public SqlDbCatalogStore()
        {
            _sqlStoreImpl = new SqlDbCatalogStoreImpl(this);
        }

        /// <summary>
        /// The connection string is not checked here, so a null or empty value reaches the impl as
        /// given.
        /// </summary>
        public SqlDbCatalogStore(string connStr)
        {
            _sqlStoreImpl = new SqlDbCatalogStoreImpl(this,connStr);
        }

        #region implementation
        /// <summary>
        /// Returns the impl's DataStore; getQueryBuilder and, in the SQL Server impl, the
        /// command-timeout members all work on this same object.
        /// </summary>
        public DataStore DbStore
        {
            get
            {
                return _sqlStoreImpl.DbStore;
            }
        }
        public bool isCacheTaskRunning()
        {
            return _sqlStoreImpl.isCacheTaskRunning();
        }
        public DataTable getTableSchema(string tableName)
        {
            return _sqlStoreImpl.getTableSchema(tableName);
        }
        public DataTable getSchemaTable(string tableName)
        {
            return _sqlStoreImpl.getSchemaTable(tableName);
        }
        public DataTable fillSchemaSource(string tableName)
        {
            return _sqlStoreImpl.fillSchemaSource(tableName);
        }
        public string[] getCategoryNames()
        {
            return _sqlStoreImpl.getCategoryNames();
        }
        public string[] getLookupCategoryNames()
        {
            return _sqlStoreImpl.getLookupCategoryNames();
        }
        /// <summary>
        /// Because of ref, the impl may fill the caller's dictionary or replace it, and the
        /// caller's variable sees whichever one the impl leaves.
        /// </summary>
        public bool getComponentCategoryNames(ref Dictionary<string, string> catNameDescs)
        {
            return _sqlStoreImpl.getComponentCategoryNames(ref catNameDescs);
        }
        public bool getManufacturers(
            string catName, ref Dictionary<string, string> manufacturers)
        {
            return _sqlStoreImpl.getManufacturers(catName, ref manufacturers);
        }
        /// <summary>
        /// attribIndex and distinct pass through untouched; the caller's list is shared by ref in
        /// the same way as the dictionaries above.
        /// </summary>
        public bool getAttribValues(string catName, int attribIndex, bool distinct,
            ref List<string> vals)
        {
            return _sqlStoreImpl.getAttribValues(catName, attribIndex, distinct, ref vals);
        }
        /// <summary>
        /// The default of true applies only to calls made on this class; calls through an
        /// ICatalogStore reference take the interface's declared default.
        /// </summary>
        public bool getAttribNames(string catName, out string[] attribNames, bool quoteNames = true)
        {
            return _sqlStoreImpl.getAttribNames(catName, out attribNames, quoteNames);
        }
        /// <summary>
        /// With no catName supplied, an empty string is what the impl receives.
        /// </summary>
        public Collection<CatalogItemID> getSubAssemblies(CatalogItemID mainCatalog, string catName="")
        {
            return _sqlStoreImpl.getSubAssemblies(mainCatalog, catName);
        }
        public DataTable getCatalogEntry(string catName, CatalogItemID record)
        {
            return _sqlStoreImpl.getCatalogEntry(catName, record);
        }
        public DataTable getCatalogEntries(string catName, CatalogItemID[] records)
        {
            return _sqlStoreImpl.getCatalogEntries(catName, records);
        }
        public bool deleteCategory(string catName)
        {
            return _sqlStoreImpl.deleteCategory(catName);
        }
        public bool getCurAttribNames(out string[] attribNames)
        {
            return _sqlStoreImpl.getCurAttribNames(out attribNames);
        }
        /// <summary>
        /// EditCableDataTableEvents calls this to find the TERMPROP_LEVELS column ordinal on every
        /// column change, so it should stay cheap.
        /// </summary>
        public int getExtendedAttributeIndex(ExtendedEditAttrib attrib)
        {
            return _sqlStoreImpl.getExtendedAttributeIndex(attrib);
        }
        public Dictionary<string, string> getTermAdditionalInfo(CatalogItemID catId)
        {
            return _sqlStoreImpl.getTermAdditionalInfo(catId);
        }
        /// <summary>
        /// Defaults of false and null are forwarded as is; the impl decides what a null attribute
        /// list means.
        /// </summary>
        public bool createIndexOnComponentCategory(string catName, bool createAlways = false, string[] attribNames = null)
        {
            return _sqlStoreImpl.createIndexOnComponentCategory(catName, createAlways, attribNames);
        }
        public bool createIndexOnCablePropsCategory(bool createAlways = false)
        {
            return _sqlStoreImpl.createIndexOnCablePropsCategory(createAlways);
        }
        public bool indexPinlistCategories(bool createAlways = false)
        {
            return _sqlStoreImpl.indexPinlistCategories(createAlways);
        }
        public DataTable getCachedTable()
        {
            return _sqlStoreImpl.getCachedTable();
        }
        public void clearCachedTable()
        {
            _sqlStoreImpl.clearCachedTable();
        }
        /// <summary>
        /// In the SQL Server impl, this brackets the table name and creates a table with RECNUM as
        /// its primary key.
        /// </summary>
        public bool createNewCatTable(string tableName)
        {
            return _sqlStoreImpl.createNewCatTable(tableName);
        }
        /// <summary>
        /// Returns nothing, so callers cannot tell from this wrapper whether the update took
        /// effect.
        /// </summary>
        public void updateCachedSymbolNames(string catName, CatalogItemID catId,
             bool is2D, string blockName, DataView viewForUpdate)
        {
            _sqlStoreImpl.updateCachedSymbolNames(catName, catId, is2D, blockName, viewForUpdate);
        }
        public bool get2dBlockNames(string catName, CatalogItemID catId, out OrderedDictionary blockNames)
        {
            return _sqlStoreImpl.get2dBlockNames(catName, catId, out blockNames);
        }
        public bool add2dBlockNames(string catName, CatalogItemID catId, IList<string> blockNames,
            string blockComment = null, DataView viewForUpdate = null)
        {
            return _sqlStoreImpl.add2dBlockNames(catName, catId, blockNames, blockComment, viewForUpdate);
        }
        public bool add3dPartName(string catName, CatalogItemID catId,
            string partName, string partComment = null, DataView viewForUpdate = null)
        {
            return _sqlStoreImpl.add3dPartName(catName, catId, partName,
                partComment, viewForUpdate);
        }
        public bool get3dPartNames(string catName, CatalogItemID catId, out OrderedDictionary partNames)
        {
            return _sqlStoreImpl.get3dPartNames(catName, catId, out partNames);
        }
        /// <summary>
        /// EditCableDataTableEvents.ColumnChanged calls this, then setConductorList when the list
        /// is not empty, whenever a new row's TERMPROP_LEVELS column changes.
        /// </summary>
        public bool getConductorList(System.Data.DataRow row, out OrderedDictionary colorGauges)
        {
            return _sqlStoreImpl.getConductorList(row, out colorGauges);
        }
        public void setConductorList(System.Data.DataRow row, OrderedDictionary colorGauges)
        {
            _sqlStoreImpl.setConductorList(row, colorGauges);
        }
        public string checkEditMaxLength(string value, int colIndex)
        {
            return _sqlStoreImpl.checkEditMaxLength(value, colIndex);
        }
        /// <summary>
        /// acceptEditChanges and rejectEditChanges simply forward to the impl; this wrapper keeps
        /// no edit state of its own.
        /// </summary>
        public bool acceptEditChanges()
        {
            return _sqlStoreImpl.acceptEditChanges();
        }
        public void rejectEditChanges()
        {
            _sqlStoreImpl.rejectEditChanges();
        }
        public string executeListDefQuery(string tableName, bool nearestTable, bool asFreeTextStr = true)
        {
            return _sqlStoreImpl.executeListDefQuery(tableName, nearestTable,  asFreeTextStr);
        }
        /// <summary>
        /// The worker and its event arguments pass through so the impl can run inside a
        /// BackgroundWorker; a null sortDir and the null defaults reach it unchanged.
        /// </summary>
        public DataView createEditView(BackgroundWorker bgWorker, DoWorkEventArgs workEvArgs,
            string catName, DataView searchView, int colIndex, ListSortDirection? sortDir, DataTable favTable = null, string subAssmbQuery = null)
        {
            return _sqlStoreImpl.createEditView(
            bgWorker, workEvArgs, // background worker and event (show/hide wait cursor)
            catName, // catalog category
            searchView,  // search view
            colIndex, // sort column index
            sortDir, favTable,subAssmbQuery);
        }
        public string getExistingItemSearchString(string catName, CatalogItemID catId, bool asFreeTextSearch = true)
        {
            return _sqlStoreImpl.getExistingItemSearchString(catName, catId, asFreeTextSearch);
        }
        public DataTable queryCatalogEntries(string query)
        {
            return _sqlStoreImpl.queryCatalogEntries(query);
        }
        public int getCatalogRecordCount(string catName)
        {
            return _sqlStoreImpl.getCatalogRecordCount(catName);
        }
        /// <summary>
        /// The command text is sent on exactly as given; no building or escaping happens in this
        /// wrapper.
        /// </summary>
        public bool execCatalogNonQueryCmd(string cmdText)
        {
            return _sqlStoreImpl.execCatalogNonQueryCmd(cmdText);
        }
        public bool disconnectDataStore()
        {
            return _sqlStoreImpl.disconnectDataStore();
        }
        /// <summary>
        /// Callback and exceptionHandler default to null, and the impl receives them in that state
        /// when the caller omits them.
        /// </summary>
        public DataView selectCatalogEntriesLocal(string catName,
            string query = null, CacheTaskComplete callback = null,
            ExceptionHandler exceptionHandler = null)
        {
            return _sqlStoreImpl.selectCatalogEntriesLocal(catName, query, callback, exceptionHandler);
        }
        public DataTable getCategoryTable(string catName)
        {
            return _sqlStoreImpl.getCategoryTable(catName);
        }
        public bool copyCategory(string catName, string newCatName = null, bool contentsToo = true)
        {
            return _sqlStoreImpl.copyCategory(catName, newCatName, contentsToo);
        }
        /// <summary>
        /// Reads QueryBuilder straight off the impl's current DataStore instead of going through an
        /// impl method.
        /// </summary>
        public IQueryBuilder getQueryBuilder()
        {
            return _sqlStoreImpl.DbStore.QueryBuilder;
        }
        /// <summary>
        /// In the SQL Server impl, these two read and write DbStore.CommandTimeout directly, so a
        /// new value applies to that shared store.
        /// </summary>
        public int getCommandTimeout()
        {
            return _sqlStoreImpl.getCommandTimeout();
        }
        public void setCommandTimeout(int timeout)
        {
            _sqlStoreImpl.setCommandTimeout(timeout);
        }
        /// <summary>
        /// updateEditTable and insertEditTable pass the caller's table and column-value dictionary
        /// through without copying them.
        /// </summary>
        public bool updateEditTable(DataTable editTable, Dictionary<string, string> data)
        {
            return _sqlStoreImpl.updateEditTable(editTable, data);
        }
        public bool insertEditTable(DataTable editTable, Dictionary<string, string> data)
        {
            return _sqlStoreImpl.insertEditTable(editTable, data);
        }
        #endregion
    }
}

/*
 * Exposes an Access-database catalog store through the ICatalogStore interface by forwarding each
 * call to one AccessDbCatalogStoreImpl created in the constructor. The implementation receives
 * this wrapper as its owner. Connection state lives in the implementation's DbStore, which
 * FileName, connect, disconnect and getQueryBuilder reach directly. Arguments, ref and out
 * parameters and return values pass through unchanged, so behaviour on empty names, null arrays or
 * failed queries is whatever the implementation does.
 */
using Autodesk.Electrical.AceDataStore;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Data;
using System.Data.OleDb;
using System.ComponentModel;
using Microsoft.Win32;


namespace Autodesk.Electrical.Database
{
    public class AccessDbCatalogStore : ICatalogStore
    {
        /// <summary>
        /// Holds all the catalog logic. It is readonly, so the wrapper stays bound to one
        /// implementation for its lifetime, and every member below shares that implementation's
        /// DbStore.
        /// </summary>
        private readonly AccessDbCatalogStoreImpl _accessStoreImpl;

        public AccessDbCatalogStore()
        {
            // Hands the implementation a reference to this wrapper so it knows the public
            // ICatalogStore object it serves.
            _accessStoreImpl = new AccessDbCatalogStoreImpl(this);
        }

        public AccessDbCatalogStore(string connStr)
        {
            // Same as the parameterless constructor, except that the connection string is also
            // given to the implementation.
            _accessStoreImpl = new AccessDbCatalogStoreImpl(this, connStr);
        }

        /// <summary>
        /// Read through the implementation on each access, so FileName, connect and disconnect all
        /// act on the store it holds at that moment.
        /// </summary>
        public DataStore DbStore { get { return _accessStoreImpl.DbStore; } }
        /// <summary>The catalog database file.</summary>
        public string FileName { get => DbStore.ConnectionContext; set => DbStore.ConnectionContext = value; }
        /// <summary>
        /// Unlike most members, connect and disconnect call the store directly rather than an
        /// implementation method, and connect returns the store's own result.
        /// </summary>
        public bool connect() => DbStore.connect();
        public void disconnect() => DbStore.disconnect();
        public string PrimaryDbConnString { get; set; }

        #region CATALOG INTERFACE METHODS

        /// <summary>
        /// CataLogSearch polls this before building a query and waits until it returns false.
        /// </summary>
        public bool isCacheTaskRunning()
        {
            return _accessStoreImpl.isCacheTaskRunning();
        }

        /// <summary>
        /// getTableSchema and getSchemaTable forward to two separate implementation methods of the
        /// same names; they are not aliases of each other here.
        /// </summary>
        public DataTable getTableSchema(string tableName)
        {
            return _accessStoreImpl.getTableSchema(tableName);
        }

        public DataTable getSchemaTable(string tableName)
        {
            return _accessStoreImpl.getSchemaTable(tableName);
        }

        public DataTable fillSchemaSource(string tableName)
        {
            return _accessStoreImpl.fillSchemaSource(tableName);
        }

        /// <summary>
        /// getCategoryNames and getLookupCategoryNames are separate calls on the implementation,
        /// each returning its own array.
        /// </summary>
        public string[] getCategoryNames()
        {
            return _accessStoreImpl.getCategoryNames();
        }

        public string[] getLookupCategoryNames()
        {
            return _accessStoreImpl.getLookupCategoryNames();
        }

        /// <summary>
        /// The caller's dictionary is passed by ref, so the implementation may fill it or replace
        /// the reference.
        /// </summary>
        public bool getComponentCategoryNames(ref Dictionary<string, string> catNameDescs)
        {
            return _accessStoreImpl.getComponentCategoryNames(ref catNameDescs);
        }

        /// <summary>
        /// CataLogSearch.getManufacturers reads only the Keys of this dictionary, and only when the
        /// call returns true.
        /// </summary>
        public bool getManufacturers(string catName, ref Dictionary<string, string> manufacturers)
        {
            return _accessStoreImpl.getManufacturers(catName, ref manufacturers);
        }

        /// <summary>
        /// attribIndex and distinct reach the implementation unchanged; vals is passed by ref like
        /// the dictionaries above.
        /// </summary>
        public bool getAttribValues(string catName, int attribIndex, bool distinct, ref List<string> vals)
        {
            return _accessStoreImpl.getAttribValues(catName, attribIndex, distinct, ref vals);
        }

        /// <summary>
        /// quoteNames defaults to true, and that default is what the implementation receives when a
        /// caller omits it. The search code indexes the returned array by position: 0, 1, 3, 4, 7,
        /// 8 and 15.
        /// </summary>
        public bool getAttribNames(string catName, out string[] attribNames, bool quoteNames = true)
        {
            return _accessStoreImpl.getAttribNames(catName, out attribNames, quoteNames);
        }

        /// <summary>
        /// An omitted catName arrives at the implementation as an empty string, not null.
        /// </summary>
        public Collection<CatalogItemID> getSubAssemblies(CatalogItemID mainCatalog, string catName = "")
        {
            return _accessStoreImpl.getSubAssemblies(mainCatalog, catName);
        }

        public DataTable getCatalogEntry(string catName, CatalogItemID record)
        {
            return _accessStoreImpl.getCatalogEntry(catName, record);
        }

        public DataTable getCatalogEntries(string catName, CatalogItemID[] records)
        {
            return _accessStoreImpl.getCatalogEntries(catName, records);
        }

        public bool deleteCategory(string catName)
        {
            return _accessStoreImpl.deleteCategory(catName);
        }

        /// <summary>
        /// Gives the attribute names of the category the implementation treats as current.
        /// CataLogSearch re-reads them on every query build and rejects arrays with fewer than
        /// eight entries.
        /// </summary>
        public bool getCurAttribNames(out string[] attribNames)
        {
            return _accessStoreImpl.getCurAttribNames(out attribNames);
        }

        public int getExtendedAttributeIndex(ExtendedEditAttrib attrib)
        {
            return _accessStoreImpl.getExtendedAttributeIndex(attrib);
        }

        public Dictionary<string, string> getTermAdditionalInfo(CatalogItemID catId)
        {
            return _accessStoreImpl.getTermAdditionalInfo(catId);
        }

        /// <summary>
        /// With the defaults, the implementation receives createAlways false and a null attribute
        /// list.
        /// </summary>
        public bool createIndexOnComponentCategory(string catName, bool createAlways = false, string[] attribNames = null)
        {
            return _accessStoreImpl.createIndexOnComponentCategory(catName, createAlways, attribNames);
        }

        public bool createIndexOnCablePropsCategory(bool createAlways = false)
        {
            return _accessStoreImpl.createIndexOnCablePropsCategory(createAlways);
        }

        public bool indexPinlistCategories(bool createAlways = false)
        {
            return _accessStoreImpl.indexPinlistCategories(createAlways);
        }

        /// <summary>
        /// CataLogSearch's getCachedTable override reaches the cached table through this call.
        /// </summary>
        public DataTable getCachedTable()
        {
            return _accessStoreImpl.getCachedTable();
        }

        /// <summary>
        /// Only creates the table with the default schema and structure
        /// </summary>
        /// <param name="tableName"></param>
        /// <returns></returns>
        public bool createNewCatTable(string tableName)
        {
            return _accessStoreImpl.createNewCatTable(tableName);
        }

        /// <summary>
        /// Returns nothing, so a caller cannot tell from this call whether the cached names
        /// changed.
        /// </summary>
        public void updateCachedSymbolNames(string catName, CatalogItemID catId, bool is2D, string blockName, DataView viewForUpdate)
        {
            _accessStoreImpl.updateCachedSymbolNames(catName, catId, is2D, blockName, viewForUpdate);
        }

        /// <summary>
        /// The out dictionary is produced entirely by the implementation; get3dPartNames below
        /// follows the same pattern.
        /// </summary>
        public bool get2dBlockNames(string catName, CatalogItemID catId, out OrderedDictionary blockNames)
        {
            return _accessStoreImpl.get2dBlockNames(catName, catId, out blockNames);
        }
        /// <summary>
        /// blockComment and viewForUpdate are optional and default to null when omitted.
        /// </summary>
        public bool add2dBlockNames(string catName, CatalogItemID catId, IList<string> blockNames, string blockComment = null, DataView viewForUpdate = null)
        {
            return _accessStoreImpl.add2dBlockNames(catName, catId, blockNames, blockComment, viewForUpdate);
        }
        public bool add3dPartName(string catName, CatalogItemID catId, string partName, string partComment = null, DataView viewForUpdate = null)
        {
            return _accessStoreImpl.add3dPartName(catName, catId, partName, partComment, viewForUpdate);
        }

        public bool get3dPartNames(string catName, CatalogItemID catId, out OrderedDictionary partNames)
        {
            return _accessStoreImpl.get3dPartNames(catName, catId, out partNames);
        }

        /// <summary>
        /// getConductorList and setConductorList form a pair over the same row, using an
        /// OrderedDictionary as the exchange format.
        /// </summary>
        public bool getConductorList(DataRow row, out OrderedDictionary colorGauges)
        {
            return _accessStoreImpl.getConductorList(row, out colorGauges);
        }

        public void setConductorList(DataRow row, OrderedDictionary colorGauges)
        {
            _accessStoreImpl.setConductorList(row, colorGauges);
        }

        public string checkEditMaxLength(string value, int colIndex)
        {
            return _accessStoreImpl.checkEditMaxLength(value, colIndex);
        }

        /// <summary>
        /// acceptEditChanges and rejectEditChanges are the two ways to finish pending edits; only
        /// accept reports a result.
        /// </summary>
        public bool acceptEditChanges()
        {
            return _accessStoreImpl.acceptEditChanges();
        }

        public void rejectEditChanges()
        {
            _accessStoreImpl.rejectEditChanges();
        }

        public string executeListDefQuery(string tableName, bool nearestTable, bool asFreeTextStr = true)
        {
            return _accessStoreImpl.executeListDefQuery(tableName, nearestTable, asFreeTextStr);
        }

        /// <summary>
        /// The background worker and its event arguments are forwarded unchanged, together with the
        /// view, column, sort direction, favourites table and sub-assembly query.
        /// </summary>
        public DataView createEditView(BackgroundWorker bgWorker, DoWorkEventArgs workEvArgs, string catName, DataView searchView,
                                       int colIndex, ListSortDirection? sortDir, DataTable favTable = null,
                                       string subAssmbQuery = null)
        {
            return _accessStoreImpl.createEditView(bgWorker, workEvArgs, catName, searchView, colIndex, sortDir, favTable, subAssmbQuery);
        }

        public string getExistingItemSearchString(string catName, CatalogItemID catId, bool asFreeTextSearch = true)
        {
            return _accessStoreImpl.getExistingItemSearchString(catName, catId, asFreeTextSearch);
        }

        /// <summary>
        /// Runs a caller-built query string without altering it on the way through.
        /// </summary>
        public DataTable queryCatalogEntries(string query)
        {
            return _accessStoreImpl.queryCatalogEntries(query);
        }

        public int getCatalogRecordCount(string catName)
        {
            return _accessStoreImpl.getCatalogRecordCount(catName);
        }

        public bool execCatalogNonQueryCmd(string cmdText)
        {
            return _accessStoreImpl.execCatalogNonQueryCmd(cmdText);
        }

        public bool disconnectDataStore()
        {
            return _accessStoreImpl.disconnectDataStore();
        }

        /// <summary>
        /// CataLogSearch calls this with a null query from prepareSearch, and with its built filter
        /// string from executeSearch.
        /// </summary>
        public DataView selectCatalogEntriesLocal(string catName, string query = null, CacheTaskComplete callback = null, ExceptionHandler exceptionHandler = null)
        {
            return _accessStoreImpl.selectCatalogEntriesLocal(catName, query, callback, exceptionHandler);
        }

        public DataTable getCategoryTable(string catName)
        {
            return _accessStoreImpl.getCategoryTable(catName);
        }

        public bool copyCategory(string catName, string newCatName = null, bool contentsToo = true)
        {
            return _accessStoreImpl.copyCategory(catName, newCatName, contentsToo);
        }

        public bool removeIndexFromCategory(string catName)
        {
            return _accessStoreImpl.removeIndexFromCategory(catName);
        }

        public bool renameCategory(string oldName, string newName)
        {
            return _accessStoreImpl.renameCategory(oldName, newName);
        }

        public bool createIndexOnMfgSpecificCategory(string catName, bool createAlways = false)
        {
            return _accessStoreImpl.createIndexOnMfgSpecificCategory(catName, createAlways);
        }

        public bool getPinlistCategoryNames(ref List<string> pinListNames)
        {
            return _accessStoreImpl.getPinlistCategoryNames(ref pinListNames);
        }

        public void clearCachedTable()
        {
            _accessStoreImpl.clearCachedTable();
        }

        /// <summary>
        /// This is the only interface method that bypasses the implementation's own methods; it
        /// reads the query builder from DbStore.
        /// </summary>
        public IQueryBuilder getQueryBuilder()
        {
            return _accessStoreImpl.DbStore.QueryBuilder;
        }

        /// <summary>
        /// getCommandTimeout and setCommandTimeout both delegate to the implementation, so that
        /// object holds the timeout value.
        /// </summary>
        public int getCommandTimeout()
        {
            return _accessStoreImpl.getCommandTimeout();
        }

        public void setCommandTimeout(int timeout)
        {
            _accessStoreImpl.setCommandTimeout(timeout);
        }

        /// <summary>
        /// updateEditTable and insertEditTable take the same inputs, a table plus a column-to-value
        /// dictionary, and differ only in the implementation method they call.
        /// </summary>
        public bool updateEditTable(DataTable editTable, Dictionary<string, string> data)
        {
            return _accessStoreImpl.updateEditTable(editTable, data);
        }

        public bool insertEditTable(DataTable editTable, Dictionary<string, string> data)
        {
            return _accessStoreImpl.insertEditTable(editTable, data);
        }
        #endregion
    }
}

using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Data;

namespace Autodesk.Electrical.Database
{
    /// <summary>
    /// Catalog data access over a DataStore. Many getters return a bool and deliver their results
    /// through ref or out parameters.
    /// </summary>
    public interface ICatalogStore
    {
        DataStore DbStore {get;}
        #region Catalog Store management

        /// <summary>
        /// selectCatalogEntriesLocal also accepts a CacheTaskComplete callback that is handed this
        /// store.
        /// </summary>
        bool isCacheTaskRunning();

        DataTable getTableSchema(string tableName);

        DataTable getSchemaTable(string tableName);

        DataTable fillSchemaSource(string tableName);

        // Gets the top level component categories (not cabling)
        string[] getCategoryNames();

        // Get the PlcStyle table name and datatable 
        string[] getLookupCategoryNames();

        // Gets the catalog mode type categories
        bool getComponentCategoryNames(
            ref Dictionary<string, string> catNameDescs);

        // Returns the manufacturers and descriptions in the database
        bool getManufacturers(string catName,
            ref Dictionary<string, string> manufacturers);

        /// <summary>
        /// The values for the attribute at attribIndex come back through vals. With distinct set,
        /// only unique values are requested.
        /// </summary>
        bool getAttribValues(string catName, int attribIndex, bool distinct, ref List<string> vals);

        // Returns the attribute names
        bool getAttribNames(string catName, out string[] attribNames, bool quoteNames = true);

        // Returns the Item_ID's of the Sub Assemblies in a Main Catalog.
        // To validate that the subassemblies are 'existing' we need to know the category name.
        Collection<CatalogItemID> getSubAssemblies(
            CatalogItemID mainCatalog,
            string catName = ""
            );

        // Returns a datatable with the entry for a catalog
        DataTable getCatalogEntry(string catName, CatalogItemID record);

        // Returns a datatable with the entries for a catalog
        DataTable getCatalogEntries(string catName, CatalogItemID[] records);

        bool deleteCategory(string catName);

        // Queries the local cache
        DataView selectCatalogEntriesLocal(
            string catName,
            string query = null,
            CacheTaskComplete callback = null,
            ExceptionHandler exceptionHandler = null);

        DataTable getCategoryTable(string catName);

        // Get all of the attribute names of the cached category.
        bool getCurAttribNames(out string[] attribNames);

        // Returns the index of an extended attribute
        int getExtendedAttributeIndex(ExtendedEditAttrib attrib);

        Dictionary<string, string> getTermAdditionalInfo(CatalogItemID catId);

        bool createIndexOnComponentCategory(
            string catName,
            bool createAlways = false,
            string[] attribNames = null);

        bool createIndexOnCablePropsCategory(bool createAlways = false);

        bool indexPinlistCategories(bool createAlways = false);

        #endregion

        #region Edit catalog

        /// <summary>
        /// Returns the table that edit operations work on; clearCachedTable drops it.
        /// </summary>
        DataTable getCachedTable();
        void clearCachedTable();

        bool createNewCatTable(string tableName);

        // Updates the cached symbol names (2D/3D)

        void updateCachedSymbolNames(
            string catName,
            CatalogItemID catId,
            bool is2D,
            string blockName,
            DataView viewForUpdate);

        // Get the block definition names from the record
        bool get2dBlockNames(
            string catName,
            CatalogItemID catId,
            out OrderedDictionary blockNames);

        // Add a set of strings to the 2D block names definition names
        bool add2dBlockNames(string catName, CatalogItemID catId,
            IList<string> blockNames,
            string blockComment = null,
            DataView viewForUpdate = null
        );

        // Add a set of strings to the 3D block names definition names
        bool add3dPartName(string catName, CatalogItemID catId,
            string partName,
            string partComment = null,
            DataView viewForUpdate = null
        );

        bool get3dPartNames(string catName, CatalogItemID catId,
            out OrderedDictionary partNames);

        /// <summary>
        /// OrderedDictionary keeps conductor entries in insertion order, so a get followed by a set
        /// preserves their sequence.
        /// </summary>
        bool getConductorList(DataRow row, out OrderedDictionary colorGauges);
        void setConductorList(DataRow row, OrderedDictionary colorGauges);

        /// <summary>
        /// Checks value against the maximum length of column colIndex and returns the string to
        /// store.
        /// </summary>
        string checkEditMaxLength(string value, int colIndex);

        /// <summary>
        /// These two end an edit: acceptEditChanges keeps the pending changes and rejectEditChanges
        /// discards them.
        /// </summary>
        bool acceptEditChanges();
        void rejectEditChanges();

        string executeListDefQuery(string tableName, bool nearestTable, bool asFreeTextStr = true);

        // Creates the view on the edit store. Fill status events during view creation with BackgroundWorker
        DataView createEditView(BackgroundWorker bgWorker,
            DoWorkEventArgs workEvArgs,
            string catName,
            DataView searchView,
            int colIndex,
            ListSortDirection? sortDir,
            DataTable favTable = null,
            string subAssmbQuery = null);
        #endregion

        // Creates the search string from an existing item
        string getExistingItemSearchString(
            string catName,
            CatalogItemID catId,
            bool asFreeTextSearch = true
            );

        // Returns a data table from a query...
        DataTable queryCatalogEntries(string query);

        int getCatalogRecordCount(string catName);

        bool execCatalogNonQueryCmd(string cmdText);

        bool disconnectDataStore();

        IQueryBuilder getQueryBuilder();

        /// <summary>
        /// Pair this with setCommandTimeout to save the timeout before a long command and restore
        /// it afterwards.
        /// </summary>
        int getCommandTimeout();

        void setCommandTimeout(int timeout);

        /// <summary>
        /// Both update and insert take the row data as strings in a string-keyed dictionary,
        /// whatever the column types are.
        /// </summary>
        bool updateEditTable(
            DataTable editTable,
            Dictionary<string, string> data
            );


        bool insertEditTable(
            DataTable editTable,
            Dictionary<string, string> data
            );
    }
}

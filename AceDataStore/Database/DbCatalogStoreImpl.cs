using Autodesk.Electrical.AceDataStore.Common;
using Autodesk.Electrical.Data;
using Autodesk.Electrical.DataBase;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Autodesk.Electrical.Database
{
    /// <summary>
    /// Subclasses supply engine-specific table creation and command timeouts. Everything else is
    /// shared and works through mDbStore and its query builder, so a subclass must hand a working
    /// store mode to one of the protected constructors.
    /// </summary>
    public abstract class DbCatalogStoreImpl
    {
        #region MemberVars
        //The sequence of PINLIST_ATTRIBS must match the indices in that enum
        private static string[] PINLIST_ATTRIBS = new string[] { 
            "RECNUM", "MANUFACTURER", "CATALOG", "ASSEMBLYCODE", 
            "COILPINS", "PINLIST", "PEER_COILPINS", "PEER_PINLIST"};

        /// <summary>
        /// Maximum string length for the name at the same position in PINLIST_ATTRIBS.
        /// appendPinlistAttributes reads entries 4 to 7 as the MaxLength of the added edit columns,
        /// 255 for COILPINS and 65536 for the other three, so both arrays must keep the same order
        /// and length.
        /// </summary>
        private static int[] PINLIST_ATTRIBS_LENGTH = new int[] {
            -2,     24,     60,     24,
            255,    65536,  65536,  65536 };

        /// <summary>
        /// Prefix shared by every pin-list table name. It is also the name of the template table
        /// copied when a manufacturer's pin-list table does not exist yet, and it is matched with
        /// ordinal, case-sensitive StartsWith.
        /// </summary>
        private static string PINLIST_TEMPLATE_CATEGORY = "_PINLIST";

        //The sequence of CABLE_PROPS_ATTRIBS must match the indices in that enum
        private static string[] CABLE_PROPS_ATTRIBS = new string[] { 
            "CATALOG", "MANUFACTURER", "CONDUCTOR","GAUGE", "RECNUM"};

        /// <summary>
        /// Length for each name at the same position in CABLE_PROPS_ATTRIBS, kept in the same order
        /// as that array, with CATALOG at 60 and MANUFACTURER, CONDUCTOR and GAUGE at 24.
        /// </summary>
        private static int[] CABLE_PROPS_ATTRIBS_LENGTH = new int[] {
            60,     24,     24,     24,
            -2 };

        //The sequence of TERM_PROPS_ATTRIBS must match the indices in that enum
        private static string[] TERM_PROPS_ATTRIBS = new string[] {
            "RECNUM", "MANUFACTURER", "CATALOG","ASSEMBLYCODE", "LEVELS", "LEVELDESCRIPTION",
            "TPINL", "TPINR", "WIRESPERCONNECTION", "INTERNALJUMPER"
        };

        /// <summary>
        /// Length for each name at the same position in TERM_PROPS_ATTRIBS.
        /// appendCategorySpecificAttributes takes entries 4 to 9 as column limits: 8 for LEVELS,
        /// 65536 for LEVELDESCRIPTION and 255 for the four pin, wire and jumper fields.
        /// </summary>
        private static int[] TERM_PROPS_ATTRIBS_LENGTH = new int[] {
          -2,       24,     60,     60,     8,
          65536,    255,    255,    255,    255
        };

        /// <summary>
        /// Prefix of every terminal-properties table and the name of the template table that
        /// commitTermPropsChanges copies when a destination table is missing.
        /// </summary>
        private static string TERM_PROPS_TEMPLATE_CATEGORY = "_TERMPROPS";

        /// <summary>
        /// Category name that gets the CONDUCTORLIST column, the per-row conductor cache, the cable
        /// edit-table event handlers and cable conductor commits. It is compared with == and is
        /// therefore case-sensitive.
        /// </summary>
        private const string WIRE = "W0";

        /// <summary>
        /// Category name that gets the six terminal-property columns in an edit table and whose
        /// commits also write the terminal-properties tables.
        /// </summary>
        private const string PANEL = "TRMS";

        /// <summary>
        /// Row filter applied when a requested filter expression is rejected. The expression false
        /// matches no row, so the view comes back empty instead of unfiltered. The field is public,
        /// static and writable, so changing it affects every instance.
        /// </summary>
        public static string clearUpFilter = "false";

        /// <summary>
        /// Store behind every query. It is set once by the protected constructors, which throw
        /// instead of keeping a null store.
        /// </summary>
        private readonly DataStore mDbStore = null;

        /// <summary>
        /// Owning catalog store. It is passed to cache-complete callbacks and to the cable
        /// edit-table event handler so they can call back into it.
        /// </summary>
        private readonly ICatalogStore _parent;

        #endregion

        /// <summary>
        /// Records only the parent; mDbStore keeps its null initializer on this path.
        /// </summary>
        private DbCatalogStoreImpl(ICatalogStore Parent)
        {
            this._parent = Parent;
        }

        /// <summary>
        /// Default constructor   
        /// </summary>
        /// <param name="Parent"></param>
        /// <param name="mode"></param>
        /// <exception cref="NullReferenceException"></exception>
        protected DbCatalogStoreImpl(ICatalogStore Parent, DbStoreMode mode)
        {
            // Asks the shared creator for a store in the requested mode. A null result becomes a
            // NullReferenceException, so no instance is built without a store.
            var db = DataStoreCreator.Instance.Create(mode);
            if (db == null)
            {
                throw new NullReferenceException("dbStore");
            }
            this._parent = Parent;
            this.mDbStore = db;
        }

        /// <summary>
        /// Ctor for custom DB/catalog locations
        /// </summary>
        /// <param name="mode"></param>
        /// <param name="Parent"></param>
        /// <param name="connContext"></param>
        protected DbCatalogStoreImpl(ICatalogStore Parent, DbStoreMode mode, string connContext)
        {
            // Same as the mode-only constructor, but passes a connection context for a database at
            // a custom location; the other creator arguments are fixed values.
            var db = DataStoreCreator.Instance.Create(mode, connContext, null, true, false, false);
            if (db == null)
            {
                throw new NullReferenceException("dbStore");
            }
            this._parent = Parent;
            this.mDbStore = db;
        }

        #region AbstractMethods

        /// <summary>
        /// Engine-specific creation of the miscellaneous category table. UpdateCategoryDbStore
        /// calls it with MISC_CAT whenever that name is missing from the table list.
        /// </summary>
        protected abstract bool createMiscCatTable(string miscCat);

        public abstract bool createNewCatTable(string tableName);

        /// <summary>
        /// Returns the database command time out.
        /// </summary>
        /// <returns></returns>
        public abstract int getCommandTimeout();

        /// <summary>
        /// Sets the database command time out.
        /// </summary>
        /// <param name="timeout"></param>
        public abstract void setCommandTimeout(int timeout);
        #endregion

        ///<summary>The query builder of the database store.</summary>
        private IQueryBuilder queryBuilder => mDbStore.QueryBuilder;

        /// <summary>
        /// Represents the database store.
        /// </summary>
        public DataStore DbStore => mDbStore;

        #region CatalogStoreMembers

        List<string> mCurMfgs = new List<string>(30);

        /// <summary>Stores all existing category descriptions.</summary>
        Dictionary<string, string> mCatDescs = null;

        /// <summary>Stores category name of the currently cached category.</summary>
        protected string mCurCachedCatName;

        /// <summary>Stores the data currently loaded to the cache.</summary>
        protected DataTable mCurCatTable = null;

        /// <summary>Filtered view on the cached category data.</summary>
        DataView mCurCatView = null;

        /// <summary>Stores the attribute names of the currently loaded category.</summary>
        string[] mCurColNames = null;

        /// <summary>Stores the name of each index on the catalog db tables.</summary>
        List<string> mIndexNames = null;

        /// <summary>Handles for dispatching cancel.</summary>
        Task mTask = null;
        /// <summary>
        /// cancelAndWaitForTask replaces this source with a new one after each cancel. Code that
        /// checks for cancellation therefore reads Token from the field at the moment of the check,
        /// as cacheCategory and RetrieveCacheData do.
        /// </summary>
        CancellationTokenSource mTaskCancel = null;

      
        /// <summary>Get the database error log control.</summary>
        ErrorLog mErrorLog = null;
        #endregion // CatalogStoreMembers

        #region EditMembers

        /// <summary>Keeps track of the Category that's currently being edited.</summary>
        string mCurEditCatName = null;

        /// <summary>Keeps track of the table that's currently being edited.</summary>
        DataTable mCurEditTable = null;

        /// <summary>Editable view currently used as a datasource.</summary>
        DataView mCurEditView = null;

        /// <summary>Keeps track of the number of explicit attributes present in the table.</summary>
        int mNumCompAttribs;

        /// <summary>Handles the events of the cable edit table.</summary>
        EditCableDataTableEvents mCableEditTableEvents;

        /// <summary>Stores the conductor list for each row in the cable panel edit table</summary>
        Dictionary<DataRow, OrderedDictionary> mConductorLists;

        #endregion // EditMembers

        #region UtilityFunctions

        /// <summary>
        /// Creates the log on first use and returns the same instance after that; acceptEditChanges
        /// resets it before every commit and reads its row errors afterwards.
        /// </summary>
        protected ErrorLog getErrorLog()
        {
            if (mErrorLog == null)
            {
                mErrorLog = new ErrorLog();
            }
            return mErrorLog;
        }

        /// <summary>
        /// Get the table names from the db.
        /// </summary>
        /// <returns></returns>
        protected List<string> getTables(TableFilter filter)
        {
            // Any exception, whether from listing the tables or from the filter, is swallowed and
            // yields an empty list, so a failed read looks the same as a database with no tables.
            try
            {
                var tblNamesDt = mDbStore.GetAllTableNames();

                int totalRows = tblNamesDt.Rows.Count;

                List<string> tableNames = new List<string>(totalRows);

                for (int idx = 0; idx < totalRows; idx++)
                {
                    // Names are trimmed before filtering so padded schema values still match
                    // prefix tests. A DBNull name becomes an empty string, which every category
                    // filter here rejects as blank.
                    var val = tblNamesDt.Rows[idx]["table_name"].ToString().Trim();
                    if (filter.Invoke(val))
                    {
                        tableNames.Add(val);
                    }
                }
                return tableNames;
            }
            catch (Exception exc)
            {
            }
            return new List<string>();
        }

        /// <summary>
        /// Makes sure MISC_CAT exists and refreshes the cached index names. Every exception on the
        /// way is swallowed, including one from the table creation or the index read.
        /// </summary>
        protected void UpdateCategoryDbStore(List<string> tblNames)
        {
            try
            {
                // The lookup is an exact, case-sensitive list match, so a table listed in other
                // casing does not count as present.
                if (!tblNames.Contains("MISC_CAT"))
                {
                    createMiscCatTable("MISC_CAT");
                }
                // Index names are read after the possible table creation, so mIndexNames reflects
                // the database as it now is.
                CacheCategoryDbStoreIndexes();
            }
            catch (Exception exc)
            {
            }
        }

        /// <summary>
        /// Caches the names of the indexes defined in the database.
        /// </summary>
        protected void CacheCategoryDbStoreIndexes()
        {
            // Reads the provider's Indexes schema collection, which must have an index_name
            // column. Blank names are dropped.
            var pIndicesDt = mDbStore.GetSchema("Indexes");
            if (pIndicesDt != null)
            {
                int totalRows = pIndicesDt.Rows.Count;

                List<string> indices = new List<string>(totalRows);

                for (int idx = 0; idx < totalRows; idx++)
                {
                    var val = pIndicesDt.Rows[idx]["index_name"].ToString().Trim();
                    if (!string.IsNullOrWhiteSpace(val))
                    {
                        indices.Add(val);
                    }
                }

                // Replaces the whole cached list, so names this class added or removed earlier
                // give way to what the database reports. When the schema read returns null, the
                // earlier list, possibly null, stays.
                mIndexNames = indices;
            }
        }

        /// <summary>
        /// Get the Schema for a catalog (category) table.
        /// </summary>
        /// <param name="tableName"></param>
        /// <returns></returns>
        public DataTable getTableSchema(string tableName)
        {
            // A null or empty name gives null. The name is wrapped in brackets here, so callers
            // pass the bare table name.
            if (tableName == null || tableName == string.Empty) return null;

            DataTable dt = new DataTable(tableName);
            // TOP 1 keeps the read to a single row, since FillSchema is only after the column
            // definitions.
            string query = string.Format("SELECT TOP 1 * FROM [{0}];", tableName);
            mDbStore.FillSchema(query, ref dt);
            return dt;
        }

        /// <summary>
        /// Get the Schema for a catalog (category) table.
        /// </summary>
        /// <param name="tableName"></param>
        /// <returns></returns>
        public DataTable getSchemaTable(string tableName)
        {
            // Both schema helpers hand the name to the store and return null for a null or empty
            // name without running a query.
            if (string.IsNullOrEmpty(tableName)) return null;

            return mDbStore.GetSchemaTable(tableName);
        }

        public DataTable fillSchemaSource(string tableName)
        {
            if (string.IsNullOrEmpty(tableName)) return null;

            return mDbStore.fillSchemaSource(tableName);
        }

        /// <summary>
        ///  Gets all the category (catalog page) names in the database.
        /// </summary>
        /// <returns>A string array of all category names.</returns>
        public string[] getCategoryNames()
        {
            // Keeps every non-blank table name except those starting with ~ or DataModel, compared
            // ordinally and case-sensitively. Names starting with _, such as pin-list,
            // terminal-property and description tables, stay in the result.
            List<string> tableNames = getTables(new TableFilter(
                delegate(string name)
                {
                    return !string.IsNullOrWhiteSpace(name) &&
                            !name.StartsWith("~", StringComparison.Ordinal) &&
                             !name.StartsWith("DataModel", StringComparison.Ordinal);
                }
                ));
            if (tableNames == null)
            {
                return new string[0];
            }
            return tableNames.ToArray();
        }

        public string[] getLookupCategoryNames()
        {
            // Same filter as getCategoryNames, but it also drops names starting with _, leaving
            // out templates and side tables such as _PINLIST, _TERMPROPS and _FAMILY_DESCRIPTION.
            List<string> tableNames = getTables(new TableFilter(
                delegate(string name)
                {
                    return !string.IsNullOrWhiteSpace(name) &&
                           !name.StartsWith("~", StringComparison.Ordinal) &&
                           !name.StartsWith("DataModel", StringComparison.Ordinal) &&
                           !name.StartsWith("_", StringComparison.Ordinal);
                }
                ));
            if (tableNames == null)
            {
                return new string[0];
            }
            return tableNames.ToArray();
        }
        /// <summary>
        /// Returns the DataTable for the cached category.
        /// </summary>
        /// <returns></returns>
        public DataTable getCachedTable()
        {
            // Returns the live cached table, not a copy. After selectCatalogEntriesLocal is called
            // without a query, cacheCategory may Reset and refill this table on its task at any
            // time.
            return mCurCatTable;
        }

        /// <summary>
        /// This function clears all the cached tables out of memory.
        /// </summary>
        public void clearCachedTable()
        {
            // The table object is kept and only Reset, which drops its rows and columns, so the
            // next load reuses it. The view is dropped and rebuilt on the next filtered select. If
            // nothing was ever cached, nothing changes, not even the cached name.
            if (mCurCatTable != null)
            {
                mCurCachedCatName = string.Empty;
                mCurCatTable.Reset();
                mCurCatView = null;
            }
        }

        /// <summary>
        /// Gets the description of the database category as it is defined
        /// in the Autodesk Electrical catalogue.
        /// </summary>
        /// <param name="catName">Name of the database category.</param>
        /// <returns>Name of the category as it is defined in the catalogue.</returns>
        public string getCategoryDescription(string catName)
        {
            // Descriptions load on demand when the dictionary is missing or empty. When the
            // description table is missing or has no rows, every call therefore tries to load it
            // again.
            if (mCatDescs == null || mCatDescs.Count == 0)
            {
                getCategoryDescriptions();
            }
            try
            {
                // An unknown name, or a null one, makes the indexer throw; the exception is caught
                // and the result is an empty string.
                return mCatDescs[catName];
            }
            catch (Exception exc)
            {
            }
            return "";
        }

        /// <summary>Gets the names and descriptions of the component categories in the catalog database.</summary>
        /// <remarks>Categories whose names start with '_' are not meant for end user display and are skipped.</remarks>
        /// <param name="catNameDescs">Stores the list of names and descriptions of each component category</param>
        /// <returns>false if any error occurred or if the <paramref name="catNameDescs"/> is empty.</returns>
        public bool getComponentCategoryNames(ref Dictionary<string, string> catNameDescs)
        {
            // Each call also creates MISC_CAT if it is missing and refreshes the index names
            // before it reads the descriptions.
            var cats = getCategoryNames();
            if (cats == null) return false;

            UpdateCategoryDbStore(cats.ToList());

            // A null dictionary is created and handed back through ref; an existing one is cleared
            // and refilled, so the caller's instance holds the result.
            if (catNameDescs == null)
            {
                catNameDescs = new Dictionary<string, string>(cats.Length);
            }
            else
            {
                catNameDescs.Clear();
            }
            // Reloads the descriptions on every call; entries are added or overwritten but never
            // removed.
            getCategoryDescriptions();
            foreach (string cat in cats)
            {
                if (String.IsNullOrWhiteSpace(cat) || cat[0] == '_') continue; // these are not meant for end user display
                // MISC_CAT is matched in any casing and takes its description from the MISC key.
                // On a missing key, TryGetValue leaves val null, which is stored as an empty
                // string, as in the other branch.
                if(cat.ToUpperInvariant().Equals("MISC_CAT"))
                {
                    String val = "";
                    mCatDescs.TryGetValue("MISC", out val);
                    catNameDescs[cat] = val ?? "";
                }
                else
                {
                    String val = "";
                    mCatDescs.TryGetValue(cat, out val);
                    catNameDescs[cat] = val ?? "";
                }
            }
            // Returns false when every table name was blank or started with _, even though the
            // reads themselves worked.
            return catNameDescs.Count > 0;
        }

        /// <summary>
        /// Gets the pinlist names available in the catalog
        /// </summary>
        /// <param name="pinListNames"></param>
        /// <returns>false in case of error or if no pinlists where found</returns>
        public bool getPinlistCategoryNames(ref List<string> pinListNames)
        {
            var cats = getCategoryNames();
            if (cats == null) return false;

            if (pinListNames == null)
            {
                pinListNames = new List<string>(30);
            }
            else
            {
                pinListNames.Clear();
            }

            foreach (string cat in cats)
            {
                // Keeps names starting with _PINLIST, including the template table itself, which
                // carries that exact name.
                if (cat.StartsWith(PINLIST_TEMPLATE_CATEGORY, StringComparison.Ordinal))
                {
                    pinListNames.Add(cat);
                }
            }
            // Sorted with the default string comparer. false only means that no pin-list table
            // exists.
            pinListNames.Sort();
            return pinListNames.Count > 0;
        }

        /// <summary>
        /// Gets the terminal properties category names available in the catalog
        /// </summary>
        /// <param name="termPropsNames"></param>
        /// <returns>false in case of error or if no terminal Props were found</returns>
        public bool getTermPropsCategoryNames(ref List<string> termPropsNames)
        {
            var cats = getCategoryNames();
            if (cats == null) return false;

            if (termPropsNames == null)
            {
                termPropsNames = new List<string>(30);
            }
            else
            {
                termPropsNames.Clear();
            }

            foreach (string cat in cats)
            {
                // Same selection as for pin lists, on the _TERMPROPS prefix, with the template
                // itself included and the result sorted.
                if (cat.StartsWith(TERM_PROPS_TEMPLATE_CATEGORY, StringComparison.Ordinal))
                {
                    termPropsNames.Add(cat);
                }
            }
            termPropsNames.Sort();
            return termPropsNames.Count > 0;
        }

        /// <summary>Gets the subassembly Collection for a specific catalog entry.</summary>
        /// <param name="mainCatalog">The Main Catalog Id (Manufacturer, CatalogName and AssemblyCode) whose subassembly is desired.</param>
        /// <param name="catName"></param>
        /// <returns></returns>
        public Collection<CatalogItemID> getSubAssemblies(CatalogItemID mainCatalog, string catName = "")
        {
            // Returns null, not an empty collection, when no category is given or cached, when the
            // query fails, or when no row matches.
            Collection<CatalogItemID> listRetSubAssy = null;
            if (string.IsNullOrEmpty(catName))
            {
                if (string.IsNullOrEmpty(mCurCachedCatName))
                {
                    return null;
                }
                catName = mCurCachedCatName;
            }

            Collection<Tuple<string, string, CompareOperator>> queryValues =
                new Collection<Tuple<string, string, CompareOperator>>();
            // Rows are matched only on ASSEMBLYLIST equal to the main item's assembly code; its
            // manufacturer and catalog number play no part.
            queryValues.Add(new Tuple<string, string, CompareOperator>("ASSEMBLYLIST", mainCatalog.AssemblyCode, CompareOperator.Equal));

            string whereStr = queryBuilder.BuildQueryWhereExpression(null, queryValues, WhereUnionOp.And);
            string query = queryBuilder.BuildSelectQuery(catName, "*", whereStr);
            if (!String.IsNullOrWhiteSpace(query))
            {
                DataTable data = null;
                // A false result leaves the collection null. Exceptions from the store are not
                // caught here and reach the caller.
                if (mDbStore.execQuery(query, ref data))
                {
                    if (data.Rows.Count > 0)
                    {
                        listRetSubAssy = new Collection<CatalogItemID>();
                        foreach (DataRow row in data.Rows)
                        {
                            // Each sub-assembly id is built from the MANUFACTURER, CATALOG and
                            // ASSEMBLYCODE fields of its row; DBNull fields become empty strings.
                            listRetSubAssy.Add(new CatalogItemID(row["MANUFACTURER"].ToString(),
                                                                    row["CATALOG"].ToString(),
                                                                    row["ASSEMBLYCODE"].ToString()));
                        }
                    }
                }
            }
            return listRetSubAssy;
        }

        /// <summary>
        /// Returns terminal information of a given catalog
        /// </summary>
        /// <param name="catId">The CatalogItemID whose terminal information is sought</param>
        /// <returns></returns>
        public Dictionary<string, string> getTermAdditionalInfo(CatalogItemID catId)
        {
            // The lookup's success flag is ignored and only the row count decides, so a failed
            // query and a missing record both return null.
            DataTable dtTermInfo = new DataTable();
            Dictionary<string, string> termInfo = null;

            //Get the terminal properties of the input catalog
            getTermPropRecord(catId, ref dtTermInfo);

            if (dtTermInfo.Rows.Count > 0)
            {
                DataRow row = dtTermInfo.Rows[0];
                int totalColumns = dtTermInfo.Columns.Count;
                termInfo = new Dictionary<string, string>(totalColumns);

                // getTermPropRecord selects LEVELS, LEVELDESCRIPTION, TPINL, TPINR,
                // WIRESPERCONNECTION and INTERNALJUMPER in that order, which are entries 4 to 9 of
                // TERM_PROPS_ATTRIBS. Column idx of the row therefore belongs under cols[idx].
                var cols = new List<string> {
                    TERM_PROPS_ATTRIBS[4], TERM_PROPS_ATTRIBS[5], TERM_PROPS_ATTRIBS[6],
                    TERM_PROPS_ATTRIBS[7], TERM_PROPS_ATTRIBS[8], TERM_PROPS_ATTRIBS[9]
                }.AsReadOnly();

                // The loop stops at the shorter of the returned column count and the six names.
                // Only the first record is read, and DBNull values become empty strings.
                for (int idx = 0, totalCols = cols.Count; idx < totalColumns && idx < totalCols; idx++)
                {
                    string colName = cols[idx];
                    termInfo[colName] = row[idx].ToString();
                }
            }
            return termInfo;
        }
        #endregion Utility Functions

        #region InternalUtilityFunctions
        /// <summary>
        /// Exact, case-sensitive match against a fresh read of all table names, so every call costs
        /// one schema query.
        /// </summary>
        private bool hasCategory(string catName)
        {
            string[] catNames = getCategoryNames();
            return catNames.Contains(catName);
        }
        #endregion // InternalUtilityFunctions

        #region PublicEditAndSearchFunctions

        /// <summary>
        /// Gets all the distinct manufacturers for the currently cached category.
        /// </summary>
        /// <param name="manufacturers">List of manufacturer names to be returned.</param>
        /// <returns>False is there is something wrong with the receiving data structure.</returns>
        public bool getManufacturers(string catName, ref Dictionary<string, string> manufacturers)
        {
            // Works on the cache only. The name must equal the cached category exactly, the cache
            // task must not be in the Running state and the cached table must have columns;
            // otherwise the result is false and the database is not touched.
            if ((null == catName) ||
                (catName != this.mCurCachedCatName) ||
                (this.mTask != null && TaskStatus.Running == mTask.Status) ||
                (null == this.mCurCatTable) || 
                (this.mCurCatTable.Columns.Count <= 0))
            {
                return false;
            }

            // mCurColNames holds names in GetDbSafeName form, so brackets are trimmed to get the
            // DataTable column name. Position 1 is the manufacturer column, as in the other
            // lookups, and distinct: true leaves one row per value.
            DataTable dataTable = mCurCatTable.AsDataView().ToTable(distinct: true,
                                               this.mCurColNames[1].Trim(new char[] { '[', ']' }));
            if (dataTable.Rows.Count == 0) return false;

            // The caller's dictionary must not be null. It is cleared only once distinct values
            // exist, and every manufacturer maps to an empty string.
            manufacturers.Clear();
            foreach (DataRow row in dataTable.Rows)
            {
                manufacturers.Add(row[0].ToString(), "");
            }
            return true;
        }

        /// <summary>
        /// Gets all the distinct values for a given atrribute.
        /// </summary>
        /// <param name="catName">Name of the Catalog or Category.</param>
        /// <param name="attribIndex">Index of the attribute for which the values are desired.</param>
        /// <param name="distinct">Boolean flag for distinct values.</param>
        /// <param name="vals">Values of the specified Attribute to be returned.</param>
        /// <returns>False if there are issues with the catalog structure or input parameters.</returns>
        public bool getAttribValues(string catName, int attribIndex, bool distinct, ref List<string> vals)
        {
            // An empty name or a negative index fails at once; an index at or past the column
            // count fails after the schema read.
            if (string.IsNullOrEmpty(catName) || attribIndex < 0)
            {
                return false;
            }

            // The names come back in GetDbSafeName form, so the chosen one can go straight into
            // the SELECT built by the protected overload.
            string[] names = null;
            if (!getAttribNames(catName, out names) || attribIndex >= names.Length) 
                return false;

            string attribName = names[attribIndex];
            DataTable valsTable = new DataTable();

            // Runs SELECT DISTINCT, or a plain SELECT, on the one column.
            if (!getAttribValues(catName, attribName, distinct, ref valsTable))
                return false;

            // A null list is created; an existing one is cleared. Capacity is set to the row count
            // to avoid regrowth, and each value is the ToString of the single column, so DBNull
            // becomes an empty string.
            if (vals == null)
            {
                vals = new List<string>();
            }
            else
            {
                vals.Clear();
            }
            vals.Capacity = valsTable.Rows.Count;

            foreach (DataRow row in valsTable.Rows)
            {
                vals.Add(row[0].ToString());
            }
            return true;
        }

        /// <summary>
        /// Gets all the attribute names for a given category.
        /// WARNING: The Attribute names will be in db safe format.
        /// If any sql commands have been generated with these names
        /// make sure that these are queued.
        /// </summary>
        /// <param name="catName"></param>
        /// <param name="attribNames"></param>
        /// <returns></returns>
        public bool getAttribNames(string catName, out string[] attribNames, bool quoteNames = true)
        {
            // A one-row select is enough to read the column names of the table. With quoteNames
            // true each name passes through GetDbSafeName.
            string query = queryBuilder.BuildSelectTopNQuery(catName, 1, "*", null, null);

            DataTable dt = new DataTable();

            try
            {
                if (!mDbStore.execQuery(query, ref dt))
                {
                    attribNames = null;
                    return false;
                }
            }
            catch (AceDataAccessException e1)
            {
                // A data-access error from the store means failure, and the names come back null.
                attribNames = null;
                return false;
            }
            catch (Exception e)
            {
                // Any other exception is rethrown unchanged.
                throw;
            }
            // The local function writes only its out parameter, so mCurColNames changes only when
            // a caller passes it as the out target, as cacheCategory does.
            collectAttribNames(ref mCurColNames, out attribNames);
            return true;

            void collectAttribNames(ref string[] usedAttribNames, out string[] outValues)
            {
                int totalCols = dt.Columns.Count;
                outValues = new string[totalCols];

                for (int i = 0; i < totalCols; i++)
                {
                    // Names are upper-cased with the current culture before quoting, so the result
                    // never keeps the table's original casing.
                    var value = dt.Columns[i].ColumnName.ToUpper();
                    outValues[i] = quoteNames ? queryBuilder.GetDbSafeName(value) : value;
                }
            }
        }
        /// <summary>
        ///  Renames an existing category (catalog) with the specified name.
        /// </summary>
        /// <remarks>
        ///  If a category with <paramref name="newName"/> already exists then
        /// it'll be overwritten.
        /// </remarks>
        /// <param name="oldName">Category's current name.</param>
        /// <param name="newName">Category's new name.</param>
        /// <returns>False if there is an error encountered while renaming the catalog otherwise true.</returns>
        public bool renameCategory(string oldName, string newName)
        {
            // Copies schema and rows first and drops the old table only after the copy succeeded,
            // so a failed copy leaves the original untouched. A failed drop after a good copy
            // leaves both tables and returns false.
            return copyCategory(oldName, newName, true) && deleteCategory(oldName);
        }

        /// <summary>copies an existing category (catalog) to the name
        ///<paramref name="newCatName"/> provided.</summary> 
        /// <remarks>If the category (with name 
        /// <paramref name="newCatName"/>) does not exist then a new catalog page
        /// in the user's catalogue will be created with specified name.</remarks>
        /// <param name="catName">Category's current name,this should contain [   ] for table names containing white space... </param>
        /// <param name="newCatName">Category's new name, by default the current name with a "_copy" suffix.</param>
        /// <param name="contentsToo">If true (default) will not only copy the schema but also the content of the table.  </param>
        /// <returns>False if there is an error encountered while generating the catalog otherwise true.</returns>
        public bool copyCategory(string catName, string newCatName = null,
                                 bool contentsToo = true)
        {
            // A name that already starts with [ is taken as quoted and used as it is; any other
            // name goes through GetDbSafeName. A null catName throws here.
            if (!catName.StartsWith("[", StringComparison.Ordinal))
            {
                catName = queryBuilder.GetDbSafeName(catName);
            }

            if (newCatName == null)
            {
                // The default target puts _copy before the closing bracket: [PB] becomes
                // [PB_copy].
                newCatName = catName.Replace("]", "_copy]");
            }
            else if (!newCatName.StartsWith("[", StringComparison.Ordinal))
            {
                newCatName = queryBuilder.GetDbSafeName(newCatName);
            }
                
            // SELECT INTO creates the target table from the source's columns and copies the
            // selected rows into it.
            string qrySelectInto =  $"SELECT * INTO {newCatName} FROM {catName};";
            // For a schema-only copy, WHERE 1=2 is put before the semicolon. No row meets that
            // condition, so the new table is created empty, as in SELECT * INTO [PB_copy] FROM
            // [PB] WHERE 1=2;.
            if(!contentsToo) qrySelectInto = qrySelectInto.Replace(";", " WHERE 1=2;");

            int recordsAffected = 0;
            return mDbStore.executeNonQuery(qrySelectInto, ref recordsAffected);
        }

        /// <summary>
        /// Deletes the given category from the database, 
        /// the category will be irrecoverrably lost.
        /// </summary>
        /// <param name="catName">Name of the category to be deleted.</param>
        /// <returns>False if there is an error encountered while deleting the category otherwise true.</returns>
        public bool deleteCategory(string catName)
        {
            // The query builder writes the drop statement and the result is the store's success
            // flag. Cached state here, such as mIndexNames or the category cache, is not updated.
            string query = queryBuilder.BuildDropTableQuery(catName);

            int recordsAffected = 0;
            return mDbStore.executeNonQuery(query, ref recordsAffected);
        }

        /// <summary>
        /// Removes an existing Index associated with a category table.
        /// WARNING:!! Adding an index over numeric column type with values such as '', 'Y', 'N', etc. will cause the category
        /// data to be loaded incorrectly into the cache. Ideally, Only string type columns should be indexed.
        /// </summary>
        /// <param name="catName"></param>
        /// <returns></returns>
        public bool removeIndexFromCategory(string catName)
        {
            // The index name is derived the same way as when it was created, so the pair stays
            // matched; MY-CAT A gives MY_CATA_INDEX.
            string indexName = indexNameFromCatName(catName);
            string query = String.Format("DROP INDEX {0} ON {1};",
                                         queryBuilder.GetDbSafeName(indexName),
                                         queryBuilder.GetDbSafeName(catName));
            int recordsAffected = 0;
            bool hasModifiedDb = mDbStore.executeNonQuery(query, ref recordsAffected);

            // The cached name is removed only when the drop succeeded and the list has been
            // loaded.
            if (hasModifiedDb && mIndexNames != null)
            {
                mIndexNames.Remove(indexName);
            }
            return hasModifiedDb;
        }

        /// <summary>
        /// Gets the attribute names of the last loaded category.
        /// WARNING: The Attribute names will be in db safe format.
        /// If any sql commands have been generated with these names
        /// make sure that these are queued.
        /// </summary>
        /// <param name="attribNames"></param>
        /// <returns></returns>
        public bool getCurAttribNames(out String[] attribNames)
        {
            // Hands out the cached array itself, not a copy, so changing its elements changes the
            // names later used by getManufacturers, getCatalogEntries and index creation.
            attribNames = null;
            if (mCurColNames != null)
            {
                attribNames = mCurColNames;
            }
            return attribNames != null;
        }

        /// <summary>
        /// Performs a custom query on the database.
        /// </summary>
        /// <param name="query"></param>
        /// <returns></returns>
        public DataTable queryCatalogEntries(string query)
        {
            // Executes the given text as it is. On a data-access error the result is whatever the
            // store left in dt, which is null if the store never assigned it; other exceptions
            // reach the caller.
            DataTable dt = null;
            try
            {
                mDbStore.execQuery(query, ref dt);
            }
            catch (AceDataAccessException e1)
            {
            }
            return dt;
        }

        /// <summary>
        /// Perfoms a count query on the database, not Cache!
        /// </summary>
        /// <param name="catName"></param>
        /// <returns></returns>
        public int getCatalogRecordCount(string catName)
        {
            // Counts rows in the database table, not in the cache. The empty where string means
            // all rows, and a data-access error returns 0, the same as an empty table.
            int count = 0;
            try
            {
                var countQry = queryBuilder.BuildSelectCountQuery(catName, "*", "");
                count = mDbStore.executeCountQuery(countQry);
                return count;
            }
            catch (AceDataAccessException e1)
            {
            }
            return count;
        }

        public bool execCatalogNonQueryCmd(string cmdText)
        {
            // true only tells that executeNonQuery did not throw; its own success flag is not
            // checked, and every exception gives false.
            bool retVal = false;
            try
            {
                int rowsAffected = 0;
                mDbStore.executeNonQuery(cmdText, ref rowsAffected);
                retVal = true;
            }
            catch (Exception e1)
            {
            }
            return retVal;
        }

        public bool disconnectDataStore()
        {
            // true when disconnect did not throw; every exception is swallowed and gives false.
            bool retVal = false;
            try
            {
                mDbStore.disconnect();
                retVal = true;
            }
            catch (Exception e1)
            {
            }
            return retVal;
        }

        /// <summary>
        /// Single-id form of getCatalogEntries, with the same null and empty results.
        /// </summary>
        public DataTable getCatalogEntry(string catName, CatalogItemID record)
        {
            CatalogItemID[] records = new CatalogItemID[] { record };
            return getCatalogEntries(catName, records);
        }

        public DataTable getCatalogEntries(string catName, CatalogItemID[] records)
        {
            // Returns null for a missing name or an empty id array, and also when the column names
            // cannot be read.
            if (string.IsNullOrEmpty(catName) || records == null || records.Length == 0)
            {
                return null;
            }

            string[] attribNames = null;
            // The cached names are reused only when this category is the cached one and no cache
            // task is pending. Otherwise the names are read from the table, in GetDbSafeName form.
            if (!(catName == mCurCachedCatName && !isCacheTaskRunning() ? 
                  getCurAttribNames(out attribNames) : 
                  getAttribNames(catName, out attribNames, true)))
            {
                return null;
            }

            // Makes sure the index over the catalog, manufacturer and assembly-code columns exists
            // before the lookups run; an existing index is kept as it is.
            createIndexOnComponentCategory(catName, false, null);

            DataTable data = new DataTable(catName);
        
            // The combined table starts with room for 1000 rows, and the results of each batch are
            // merged into it.
            data.MinimumCapacity = 1000;

            int totalElems = records.Length;
            // Process in batches of 50 to avoid query limits and timeout issues
            for (int batchStart = 0; batchStart < totalElems; batchStart += 50)
            {
                // The column list is the same for every batch and names every column of the
                // category in schema order.
                StringBuilder columns = new StringBuilder();

                int totalCols = attribNames.Length;
                for (int colIdx = 0; colIdx < totalCols; colIdx++)
                {
                    columns.AppendFormat("{0}", attribNames[colIdx]);
                    if (colIdx != totalCols - 1)
                    {
                        columns.Append(", ");
                    }
                }

                StringBuilder where = new StringBuilder();
                // Batch bounds: 120 ids give batches 0-49, 50-99 and 100-119.
                int batchEnd = Math.Min(batchStart + 50, totalElems);
                bool anyValidIds = false;
                for (int idIdx = batchStart; idIdx < batchEnd; idIdx++)
                {
                    CatalogItemID item = records[idIdx];

                    // Invalid ids are skipped. A batch with no valid id runs no query.
                    if(!item.IsValid)
                    {
                        continue;
                    }
                    // Columns 0, 1 and 7 are used as catalog number, manufacturer and assembly
                    // code, and each id becomes one parenthesised AND group.
                    anyValidIds = true;
                    where.AppendFormat(" ({0}={1} AND {2}={3}",
                                       attribNames[0], queryBuilder.GetQuotedValue(item.CatalogNumber, false),
                                       attribNames[1], queryBuilder.GetQuotedValue(item.Manufacturer, false));

                    // An empty assembly code is matched as NULL in the database, not as an empty
                    // string.
                    if (!String.IsNullOrEmpty(item.AssemblyCode))
                    {
                        where.AppendFormat(" AND {0}={1}", attribNames[7],
                                           queryBuilder.GetQuotedValue(item.AssemblyCode, false));
                    }
                    else
                    {
                        where.AppendFormat(" AND {0} IS NULL", attribNames[7]);
                    }

                    // Looks ahead in this batch for another valid id. If there is one, the group
                    // ends with OR; otherwise it closes the clause with ) ;, so invalid ids at the
                    // end of a batch leave no dangling OR. With A valid and B invalid, the text
                    // ends right after A's group.
                    if (Array.FindIndex(records, idIdx + 1, batchEnd - idIdx - 1, r => r.IsValid) >= 0)
                    {
                        where.AppendFormat(") OR ");
                    }
                    else
                    {
                        where.AppendFormat(") ;");
                    }
                }

                string query = queryBuilder.BuildSelectQuery(catName, columns.ToString(), where.ToString());

                // Create a new DataTable for this batch
                DataTable batchData = new DataTable();
                batchData.MinimumCapacity = 50;

                // An error in one batch is swallowed and the other batches still run, so the
                // result can be partial or an empty table.
                try
                {
                    // Only execute if we have valid IDs for this batch
                    if (anyValidIds &&
                        mDbStore.execQuery(query, ref batchData) &&
                        batchData.Rows.Count > 0)
                    {
                        // Merge the batch results into the main data table
                        data.Merge(batchData);
                    }
                }
                catch (AceDataAccessException e1)
                {
                }
            }

            return data;
        }

        /// <summary>
        /// Creates the index on a component category.
        /// </summary>
        /// <param name="catName"></param>
        /// <param name="createAlways"></param>
        /// <param name="attribNames"></param>
        /// <returns></returns>
        public bool createIndexOnComponentCategory(string catName, bool createAlways = false, string[] attribNames = null)
        {
            // Index names are loaded from the database on first use.
            if (mIndexNames == null)
            {
                CacheCategoryDbStoreIndexes();
            }

            string indextName = indexNameFromCatName(catName);
            bool exists = (mIndexNames != null && mIndexNames.Contains(indextName));
            // With createAlways false, an existing index is accepted and true returned. The
            // non-short-circuit & evaluates both operands and gives the same truth value as &&.
            if (!createAlways & exists)
            {
                return true;
            }

            if (exists)
            {
                //remove and recreate it since the index name might be the same
                //but the indexing column could have been changed
                removeIndexFromCategory(catName);
            }

            //if caller hasn't specified a list of attriute names
            //then use those from the latest loaded catalog. This is odd
            //since any other catalog accessed between these calls will
            //affect the value of mCurColNames - so reorder method braches
            // so that case is negated.
            string[] attrNames = attribNames == null? 
                                 mCurColNames : attribNames;

            //ensure that attribNames contains something useful..
            if(attrNames == null)
            {
                // Last fallback: the names are read from the table itself, in GetDbSafeName form.
                getAttribNames(catName, out attrNames, true);
            }

            // The index spans entries 0, 1 and 7 of the names, the catalog, manufacturer and
            // assembly-code columns that getCatalogEntries filters on. The names are inserted as
            // they are, so they must already be quoted.
            string create = "CREATE INDEX {0} on {1} ({2}, {3}, {4});"; //mpCatalog, mpManufacturer and mpCatalogID
            // mfg+catNum is good enough *seems to work*.
            string query = string.Format(create,
                                queryBuilder.GetDbSafeName(indextName),
                                queryBuilder.GetDbSafeName(catName),
                                attrNames[0], attrNames[1], attrNames[7]);
            int recordsAffected = 0;
            if (mDbStore.executeNonQuery(query, ref recordsAffected))
            {
                // The new name is recorded so later calls skip creation without asking the
                // database.
                mIndexNames.Add(indextName);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Creates the index on a pinlist or terminal properties category.
        /// </summary>
        /// <param name="catName"></param>
        /// <param name="createAlways"></param>
        /// <returns></returns>
        public bool createIndexOnMfgSpecificCategory(string catName, bool createAlways = false)
        {
            if (mIndexNames == null)
            {
                CacheCategoryDbStoreIndexes();
            }

            string indextName = indexNameFromCatName(catName);
            bool exists = (mIndexNames != null && mIndexNames.Contains(indextName));
            if (!createAlways & exists)
            {
                return true;
            }

            if (exists)
            {
                removeIndexFromCategory(catName);
            }
            // When the query builder reports unsupported characters in the index name, no index is
            // created and the method still returns true.
            if (!queryBuilder.hasTableNameUnsupportedCharacter(indextName))
            {
                // Both attribute arrays hold CATALOG and ASSEMBLYCODE at positions 2 and 3, so
                // either branch indexes the same two columns.
                bool bIsPinlist = catName.StartsWith(PINLIST_TEMPLATE_CATEGORY, StringComparison.Ordinal);
                string create = "CREATE INDEX {0} on {1} ([{2}], [{3}]);"; //mpCatalog, mpManufacturer and mpCatalogID;
                                                                           // mfg+catNum is good enough *seems to work*.
                string query = string.Format(create,
                                    queryBuilder.GetDbSafeName(indextName),
                                    queryBuilder.GetDbSafeName(catName),
                                    bIsPinlist ? PINLIST_ATTRIBS[2] : TERM_PROPS_ATTRIBS[2],
                                    bIsPinlist ? PINLIST_ATTRIBS[3] : TERM_PROPS_ATTRIBS[3]);
                int recordsAffected = 0;

                if (mDbStore.executeNonQuery(query, ref recordsAffected))
                {
                    mIndexNames.Add(indextName);
                    return true;
                }
                return false;
            }
            return true; //did not try to create, hence not failed.
        }

        /// <summary>
        /// Creates the index on the cable properties category.
        /// </summary>
        /// <param name="createAlways"></param>
        /// <returns></returns>
        public bool createIndexOnCablePropsCategory(bool createAlways = false)
        {
            if (mIndexNames == null)
            {
                CacheCategoryDbStoreIndexes();
            }

            // The cable conductor table has a fixed name, so its index is always
            // _W0_CBLWIRES_INDEX.
            string indextName = indexNameFromCatName("_W0_CBLWIRES");
            bool exists = (mIndexNames != null && mIndexNames.Contains(indextName));
            if (!createAlways & exists)
            {
                return true;
            }

            if (exists)
            {
                removeIndexFromCategory("_W0_CBLWIRES");
            }

            // CABLE_PROPS_ATTRIBS[1] is MANUFACTURER and PINLIST_ATTRIBS[2] is CATALOG, so the
            // index covers manufacturer then catalog, the pair that the conductor queries filter
            // on.
            string create = "CREATE INDEX {0} on {1} ([{2}], [{3}]);"; //mpCatalog, mpManufacturer and mpCatalogID;
                                                                       // mfg+catNum is good enough *seems to work*.
            string query = string.Format(create,
                                queryBuilder.GetDbSafeName(indextName),
                                queryBuilder.GetDbSafeName("_W0_CBLWIRES"),
                                CABLE_PROPS_ATTRIBS[1],
                                PINLIST_ATTRIBS[2]);
            int recordsAffected = 0;
            if (mDbStore.executeNonQuery(query, ref recordsAffected))
            {
                mIndexNames.Add(indextName);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Determines if category caching is currently in progress.
        /// </summary>
        /// <returns></returns>
        public bool isCacheTaskRunning()
        {
            // Counts every non-final status as running, including Created and WaitingToRun; only
            // RanToCompletion, Canceled and Faulted count as ended. getManufacturers, by contrast,
            // checks only for Running.
            return mTask != null &&
                    TaskStatus.RanToCompletion != mTask.Status &&
                    TaskStatus.Canceled != mTask.Status && !(TaskStatus.Faulted == mTask.Status);
        }

        /// <summary>
        /// Starts caching the category when no query is given, otherwise filters the cached data with the query.
        /// </summary>
        /// <param name="catName"></param>
        /// <param name="query"></param>
        /// <param name="callback"></param>
        /// <param name="exceptionHandler"></param>
        /// <returns></returns>
        public DataView selectCatalogEntriesLocal(string catName, string query = null, CacheTaskComplete callback = null, ExceptionHandler exceptionHandler = null)
        {
            // Set first in both modes, so a filtered call with a different name relabels the cache
            // without reloading it.
            mCurCachedCatName = catName;
            if (query == null)
            {
                // A token source is created on first use. cancelAndWaitForTask then stops any
                // pending load and may swap in a fresh source, which is why the token is read only
                // after that call.
                if (mTaskCancel == null) mTaskCancel = new CancellationTokenSource();
                cancelAndWaitForTask();
                // The task is created unstarted with the current token, so a cancel through that
                // token ends it as Canceled rather than Faulted.
                mTask = new Task(() => { cacheCategory(); }, mTaskCancel.Token);
                // The continuation runs whatever the outcome. Success calls the callback with the
                // parent store. A fault whose first inner exception is a data-access error goes to
                // the handler with the CATALOG type; any other fault, or one with no handler, is
                // rethrown inside the continuation. Cancellation calls neither.
                mTask.ContinueWith(delegate (Task t)
                {
                    if (TaskStatus.RanToCompletion == t.Status && callback != null)
                    {
                        callback(_parent);
                    }
                    else if (TaskStatus.Faulted == t.Status && t.Exception != null)
                    {
                        //funnelling down to the root exception
                        // all the exceptions that were thrown asynchronously
                        if (t.Exception.InnerException is AceDataAccessException && exceptionHandler != null)
                        {
                            exceptionHandler(t.Exception.InnerException, null, AceDbType.CATALOG);
                        }
                        else
                        { //we can't handle the exception here
                          // but we can let the root except instance make 
                          // it way down there.
                            throw t.Exception;
                        }
                    }
                }
                );
                // The null return means no data is ready yet; it arrives through the callback once
                // the task completes.
                mTask.Start();
                return null; //we're not ready to return any thing just now!
            }
            if (mTask != null)
            {
                try
                {
                    // A filtered read first blocks until the load ends. A faulted or cancelled
                    // load throws here, the old filter is cleared, and the method goes on with
                    // whatever the table holds.
                    mTask.Wait();
                }
                catch (Exception exc)
                {
                    //On a rainy day a task flies in and ahead of it's flight path lies 
                    //an exception!! (or just cancelled) Let's get off it's way quickly!
                    if (mCurCatView != null) mCurCatView.RowFilter = null;
                }
            }
            // Nothing has been cached yet, so no view can be built.
            if (mCurCatTable == null)
            {
                return null;
            }
            try
            {
                if (mCurCatView == null)
                {
                    // A single view object is reused across calls and pointed at the current
                    // cached table.
                    mCurCatView = new DataView(mCurCatTable);
                }
                else
                {
                    mCurCatView.Table = mCurCatTable;
                }
                mCurCatView.RowFilter = null;
                mCurCatView.RowFilter = query;
            }
            catch (Exception exc)
            {
                // An invalid filter expression lands here. The view is reattached and given
                // clearUpFilter, false by default, so the caller gets an empty view rather than
                // every row.
                mCurCatView.Table = mCurCatTable;
                mCurCatView.RowFilter = null;
                mCurCatView.RowFilter = clearUpFilter;
            }
            return mCurCatView;
        }

        /// <summary>
        /// Builds a search string from the list definition of the given table.
        /// </summary>
        /// <param name="tableName"></param>
        /// <param name="nearestTable"></param>
        /// <param name="asFreeTextStr"></param>
        /// <returns></returns>
        public String executeListDefQuery(string tableName, bool nearestTable, bool asFreeTextStr = true)
        {
            // Returns null when _LISTBOX_DEF has no matching row or the store fails; otherwise it
            // returns a string, which may be empty.
            var result = "";

            DataTable dt = new DataTable();
            String query = string.Format("SELECT TOP 1 * FROM {0}",
                                          queryBuilder.GetDbSafeName("_LISTBOX_DEF"));
            string qryCond = string.Empty;

            // nearestTable picks the row whose TABLENAME starts with the given name and comes
            // first in ascending order; otherwise TABLENAME must equal the name.
            if (nearestTable)
            {
                qryCond = string.Format(" WHERE {0} LIKE {1} ORDER BY {2} ASC",
                                          queryBuilder.GetDbSafeName("TABLENAME"),
                                          queryBuilder.GetQuotedValue(string.Format("{0}%", tableName), false),
                                          queryBuilder.GetDbSafeName("TABLENAME"));
            }
            else
            {
                qryCond = string.Format(" WHERE {0}={1}",
                                          queryBuilder.GetDbSafeName("TABLENAME"),
                                          queryBuilder.GetQuotedValue(tableName, false));
            }

            try
            {
                if (!mDbStore.execQuery(query + qryCond, ref dt)
                    || dt.Rows.Count <= 0)
                {
                    return null;
                }
            }
            catch (AceDataAccessException e1)
            {
                return null;
            }

            // Only the third, fifth and sixth columns of the definition row feed the result, in
            // that order.
            int[] columnIndicesAsAttrs = { 2, 4, 5 };
            int totalColumns = columnIndicesAsAttrs.Length;

            for (int i = 0; i < totalColumns; i++)
            {
                String valueCol = dt.Columns[columnIndicesAsAttrs[i]].ColumnName.ToUpper();
                var value = dt.Rows[0][valueCol].ToString();

                // Free-text mode drops blank values and joins the formatted values with spaces.
                // Exact mode writes each value followed by # and a tab, and a bare # and tab for a
                // blank, so positions survive: A, blank, C give A#\t#\tC#\t.
                if (string.IsNullOrWhiteSpace(value))
                {
                    if (!asFreeTextStr)
                    {
                        result += "#\t";
                    }
                }
                else
                {
                    result += asFreeTextStr ? queryBuilder.FormatSearchStringCriteria(value) + " " :
                              //we're interested in records that exactly match the text entered
                              //but due to ambiguities between differently grouped catalogs... it's not possible
                              //this is what this '#' 
                              string.Format("{0}#\t", value);
                }
            }

            return result;
        }

        public string getExistingItemSearchString(string catName, CatalogItemID catId, bool asFreeTextSearch = true)
        {
            string result = null;
            // The inner success flag is dropped; a missing item or a failed query gives null.
            getExistingItemSearchString(catName, catId, out result, asFreeTextSearch);
            return result;
        }

        public bool indexPinlistCategories(bool createAlways = false)
        {
            bool ret = true;
            var cats = getCategoryNames();
            // Every pin-list table is visited even after a failure. The result is true only when
            // every index call succeeded, and also when there are no pin-list tables.
            foreach (string cat in cats)
            {
                if (cat.StartsWith(PINLIST_TEMPLATE_CATEGORY, StringComparison.Ordinal))
                {
                    ret &= createIndexOnMfgSpecificCategory(cat, createAlways);
                }
            }
            return ret;
        }

        public bool indexTermPropsCategories(bool createAlways = false)
        {
            bool ret = true;
            // Same rules as indexPinlistCategories, for the tables starting with _TERMPROPS.
            var cats = getCategoryNames();
            foreach (string cat in cats)
            {
                if (cat.StartsWith(TERM_PROPS_TEMPLATE_CATEGORY, StringComparison.Ordinal))
                {
                    ret &= createIndexOnMfgSpecificCategory(cat, createAlways);
                }
            }
            return ret;
        }

#endregion // PublicEditAndSearchFunctions

#region InternalEditAndSearchFunctions
        /// <summary>
        /// Gets an empty but a fully functional edit table.
        /// Appends the pinlist fields and then the category specific fields.
        /// </summary>
        /// <returns></returns>
        protected bool buildDefaultEditTable(string catName)
        {
            // Reads one row into mCurEditTable to get the category's own columns; the store may
            // replace the table object the caller created.
            String query = String.Format("SELECT TOP 1 * FROM {0};",
                                         queryBuilder.GetDbSafeName(catName));
            try
            {
                if (!mDbStore.execQuery(query, ref mCurEditTable))
                {
                    return false;
                }
            }
            catch (AceDataAccessException e1)
            {
                return false;
            }
            // Rows are dropped but the columns stay, leaving an empty table with the category's
            // schema.
            mCurEditTable.Clear();
            // Counts the category's own columns before any extended column is appended.
            // getExtendedAttributeIndex and the column set written back in acceptEditChanges both
            // depend on this number.
            mNumCompAttribs = mCurEditTable.Columns.Count;

            // Pin-list columns come first and the cable or terminal columns after them, the order
            // that the extended offsets assume.
            return appendPinlistAttributes() && appendCategorySpecificAttributes(catName);
        }

        protected Collection<string> getColumnNamesFromTable(System.Data.DataTable table, int numColumns)
        {
            // Returns the first numColumns names upper-cased, or null when the table is null or
            // has fewer columns. acceptEditChanges uses it to send only the category's own columns
            // to the store.
            if (table != null && numColumns <= table.Columns.Count)
            {
                Collection<string> colNames = new Collection<string>();
                for (int col = 0; col < numColumns; col++)
                {
                    string colName = table.Columns[col].ColumnName.ToUpper();
                    colNames.Add(colName);
                }
                return colNames;
            }
            return null;
        }

        protected bool getExistingItemSearchString(string catName, CatalogItemID catId, out string searchString, bool asFreeTextString)
        {
            // Only the second, fourth and fifth columns of the item's own row feed the search
            // string; the formatting rules are those of executeListDefQuery.
            int[] columnIndicesAsSearchedAttrs = { 1, 3, 4 };

            DataTable dt = new DataTable();
            String query = String.Format("SELECT TOP 1 * FROM {0}",
                                          queryBuilder.GetDbSafeName(catName));
            var condPrefix = " WHERE {0} = {1} AND {2} = {3}";
            var condition = string.Format(condPrefix, 
                                                   queryBuilder.GetDbSafeName("CATALOG"), 
                                                   queryBuilder.GetQuotedValue(catId.CatalogNumber, false),
                                                   queryBuilder.GetDbSafeName("MANUFACTURER"),
                                                   queryBuilder.GetQuotedValue(catId.Manufacturer, false));

            // Catalog number and manufacturer must match, and a blank assembly code is matched as
            // NULL, as in the other single-item lookups.
            if (string.IsNullOrEmpty(catId.AssemblyCode))
            {
                condition += " AND [ASSEMBLYCODE] IS NULL";
            }
            else
            {
                condition += String.Format(" AND {0} = {1}",                                                                                 
                                       queryBuilder.GetDbSafeName("ASSEMBLYCODE"), 
                                       queryBuilder.GetQuotedValue(catId.AssemblyCode, false));
            }

            // The string starts null and grows by concatenation, which treats null as empty. In
            // free-text mode an item whose three values are all blank still returns true with a
            // null string.
            searchString = null;
            try
            {
                // Returns false, with searchString null, when there is no matching row or the
                // query fails.
                if (!mDbStore.execQuery(query + condition, ref dt) || dt.Rows.Count <= 0)
                {
                    return false;
                }
            }
            catch (AceDataAccessException e1)
            {
                return false;
            }

            int totalColumns = columnIndicesAsSearchedAttrs.Length;

            for (int i = 0; i < totalColumns; i++)
            {
                String valueCol = dt.Columns[columnIndicesAsSearchedAttrs[i]].ColumnName.ToUpper();
                var value = dt.Rows[0][valueCol].ToString();

                if (string.IsNullOrWhiteSpace(value))
                {
                    if (!asFreeTextString)
                    {
                        searchString += "#\t";
                    }
                }
                else
                {
                    searchString += asFreeTextString ? queryBuilder.FormatSearchStringCriteria(value) + " " :
                                   //we're interested in records that exactly match the text entered
                                   //but due to ambiguities between differently grouped catalogs... it's not possible
                                   //this is what this '#' 
                                   string.Format("{0}#\t", value);
                }
            }

            return true;
        }

        /// <summary>
        /// Appends pinlist specific attributes to the edit tables, and is to be used only in compatible catalogs
        /// </summary>
        /// <returns></returns>
        protected bool appendPinlistAttributes()
        {
            DataColumn[] cols = new DataColumn[4];
            // Adds COILPINS, PINLIST, PEER_COILPINS and PEER_PINLIST, entries 4 to 7 of the name
            // and length arrays. The array of 4 slots must match PINLIST_ATTRIBS.Length - 4.
            for (int i = 0; i < PINLIST_ATTRIBS.Length - 4; i++)
            {
                cols[i] = new DataColumn();

                cols[i].ColumnName = PINLIST_ATTRIBS[i + 4];
                cols[i].MaxLength = PINLIST_ATTRIBS_LENGTH[i + 4];
                cols[i].DataType = System.Type.GetType("System.String");
            }
            // Adding a name the table already has throws DuplicateNameException, so this may run
            // only once per edit table.
            this.mCurEditTable.Columns.AddRange(cols);
            return true;
        }

        /// <summary>
        /// Appends the cable or terminal specific attributes to the edit table.
        /// </summary>
        /// <param name="catName"></param>
        /// <returns></returns>
        protected bool appendCategorySpecificAttributes(string catName)
        {
            if (WIRE == catName)
            {
                // W0 gets one CONDUCTORLIST string column that starts as UNDEFINED. TRMS gets the
                // six terminal columns, and every other category gets nothing; the name test is
                // exact and case-sensitive.
                DataColumn col = new DataColumn("CONDUCTORLIST", Type.GetType("System.String"));
                col.DefaultValue = "UNDEFINED";

                this.mCurEditTable.Columns.Add(col);
            }
            else if (PANEL == catName)
            {
                DataColumn[] cols = new DataColumn[6];
                // Six slots, since TERM_PROPS_ATTRIBS.Length - 4 is 10 - 4.
                for (int i = 0; i < TERM_PROPS_ATTRIBS.Length - 4; i++)
                {
                    cols[i] = new DataColumn();

                    cols[i].ColumnName = TERM_PROPS_ATTRIBS[i + 4];
                    cols[i].MaxLength = TERM_PROPS_ATTRIBS_LENGTH[i + 4];
                    cols[i].DataType = System.Type.GetType("System.String");
                }
                this.mCurEditTable.Columns.AddRange(cols);
            }
            return true;
        }

        /// <summary>
        /// Looks for a cable definition in the special non-category _W0_CBLWIRES 
        /// for the specified mfg and cat.
        /// </summary>
        /// <param name="catId"></param>
        /// <param name="mfg"></param>
        /// <returns></returns>
        protected bool hasCableDefinition(string catId, string mfg)
        {
            // One count query per call, so filling a W0 edit table issues one query per row.
            string query = string.Format("SELECT COUNT([RECNUM]) FROM {0} " +
                                            " WHERE [CATALOG]={1} AND [MANUFACTURER]={2};",
                                                    queryBuilder.GetDbSafeName("_W0_CBLWIRES"),
                                                    queryBuilder.GetQuotedValue(catId, false),
                                                    queryBuilder.GetQuotedValue(mfg, false));
            return mDbStore.executeCountQuery(query) > 0;
        }

        /// <summary>
        /// Gets the pinlist for the specifed catalog 
        /// </summary>
        /// <param name="catId"></param>
        /// <param name="dtPinList"></param>
        /// <returns></returns>
        protected bool getPinListRecord(CatalogItemID catId, ref DataTable dtPinList)
        {
            // The utility derives the table name from the item. The WHERE clause tests only
            // catalog number and assembly code, and a blank assembly code is matched as NULL.
            string pinCategoryName = DbCatalogStoreUtility.getPinListCategoryName(catId);

            StringBuilder query = new StringBuilder();
            query.AppendFormat("SELECT [COILPINS], [PINLIST],  [PEER_COILPINS], [PEER_PINLIST] " +
                                "FROM {0} WHERE  [CATALOG]={1} AND ",
                                 queryBuilder.GetDbSafeName(pinCategoryName),
                                 queryBuilder.GetQuotedValue(catId.CatalogNumber, false));
            if (!string.IsNullOrWhiteSpace(catId.AssemblyCode))
            {
                query.AppendFormat(" [ASSEMBLYCODE]={0};", queryBuilder.GetQuotedValue(catId.AssemblyCode, false));
            }
            else
            {
                query.Append(" [ASSEMBLYCODE] IS NULL;");
            }

            try
            {
                // The store's success flag is ignored; only a data-access exception gives false,
                // so true does not mean a row was found.
                mDbStore.execQuery(query.ToString(), ref dtPinList);
            }
            catch (AceDataAccessException e1)
            {
                return false;
            }
            return true;
        }

        protected bool getPinListRecords(string mfg, ref DataTable dtPinLists, int maxToFetch = -1)
        {
            string pinCategoryName = DbCatalogStoreUtility.getPinListCategoryName(new CatalogItemID(mfg, "", ""));

            StringBuilder query = new StringBuilder();
            // -1 fetches every row; any other value adds TOP n, so 2 gives SELECT  TOP 2
            // [CATALOG], ... and serves as a cheap check that the table has rows.
            query.AppendFormat("SELECT {0} [CATALOG], [ASSEMBLYCODE], [COILPINS],[PINLIST], [PEER_COILPINS], [PEER_PINLIST] FROM {1};",
                                    -1 == maxToFetch ? "" : string.Format(" TOP {0} ", maxToFetch),
                                        queryBuilder.GetDbSafeName(pinCategoryName));
            try
            {
                mDbStore.execQuery(query.ToString(), ref dtPinLists);
            }
            catch (AceDataAccessException e1)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Gets the pinlists of the given catalogs of a manufacturer, in batches of 50.
        /// </summary>
        /// <param name="mfg"></param>
        /// <param name="catNums"></param>
        /// <param name="assmCodes"></param>
        /// <param name="dtPinLists"></param>
        /// <returns></returns>
        protected bool getPinListRecords(string mfg, string[] catNums, string[] assmCodes, ref DataTable dtPinLists)
        {
            string pinCategoryName = DbCatalogStoreUtility.getPinListCategoryName(new CatalogItemID(mfg, "", ""));
            // catNums and assmCodes are parallel arrays, so assmCodes must be at least as long as
            // catNums.
            int numRecords = catNums.Length;

            if (dtPinLists == null)
            {
                dtPinLists = new DataTable();
            }
            else
            {
                // An existing table is Reset, dropping rows and columns, so columns from an
                // earlier, different query do not mix with this one.
                dtPinLists.Reset();
            }

            dtPinLists.MinimumCapacity = 1000;
            // Fifty ids per query: 120 ids give three queries, for 0-49, 50-99 and 100-119.
            for (int index = 0; index < numRecords; index += 50)
            {
                int upperLimit = Math.Min((index + 50), numRecords);

                StringBuilder query = new StringBuilder();
                query.AppendFormat("SELECT [CATALOG], [ASSEMBLYCODE], [COILPINS],[PINLIST], [PEER_COILPINS], [PEER_PINLIST] FROM {0} WHERE ",
                                    queryBuilder.GetDbSafeName(pinCategoryName));
                for (int catalog = index; catalog < upperLimit; catalog++)
                {
                    query.AppendFormat(" ([CATALOG]={0} ",
                                        queryBuilder.GetQuotedValue(catNums[catalog], false));

                    if (!string.IsNullOrWhiteSpace(assmCodes[catalog]))
                    {
                        query.AppendFormat(" AND [ASSEMBLYCODE]={0}",
                                            queryBuilder.GetQuotedValue(assmCodes[catalog], false));
                    }
                    else
                    {
                        query.AppendFormat(" AND [ASSEMBLYCODE] IS NULL ");
                    }

                    query.AppendFormat(") OR ");
                }
                // Cuts OR and the space after it from the last ) OR , leaving ) ; to end the
                // statement.
                query.Remove(query.Length - 3, 3).AppendFormat(";");

                DataTable tmpPinList = new DataTable();
                tmpPinList.MinimumCapacity = 50;

                try
                {
                    // A failing batch is skipped, and the rows of the batches that worked are
                    // merged.
                    if (mDbStore.execQuery(query.ToString(), ref tmpPinList) && tmpPinList.Rows.Count > 0)
                        dtPinLists.Merge(tmpPinList);
                }
                catch (AceDataAccessException e1)
                {
                }
            }
            // false when no batch matched anything, including when catNums is empty.
            return dtPinLists.Rows.Count > 0;
        }

        /// <summary>
        /// Fills the pinlist columns of the edit table, reporting progress to the worker.
        /// </summary>
        /// <param name="bgWorker"></param>
        /// <param name="workEvArgs"></param>
        /// <param name="startProg"></param>
        /// <param name="endProg"></param>
        /// <returns></returns>
        protected bool fillPinlistRecords(BackgroundWorker bgWorker, DoWorkEventArgs workEvArgs,
                                          int startProg, int endProg)
        {
            bool retVal = true;

            // Column 1 of the edit table is the manufacturer, and the work runs once per distinct
            // manufacturer value.
            string mfgColName = mCurEditTable.Columns[1].ColumnName;
            DataTable mfgs = mCurEditTable.DefaultView.ToTable(true, mfgColName);
            DataTable dtPinLists = new DataTable();

            int totalRecords = mCurEditTable.Rows.Count;

            int incFactorTmp = 0;
            // Rows per progress step, so endProg must differ from startProg or the division
            // throws. 790 rows between 10 and 89 give 790 / 79 = 10 rows per step.
            int incFactor = totalRecords / (endProg - startProg);

            int currentProgress = startProg;

            foreach (DataRow mfg in mfgs.Rows)
            {
                dtPinLists.Clear();

                string mfgName = mfg[0] as string;

                // A TOP 2 probe: when the manufacturer's pin-list table has no rows or cannot be
                // read, the table stays empty and the manufacturer is skipped.
                getPinListRecords(mfgName, ref dtPinLists, 2);//just two records
                if (dtPinLists.Rows.Count == 0) continue; //a catalog doesn't have a pinlist :-(
              
                // A view of this manufacturer's rows, sorted by columns 0 and 7, catalog number
                // then assembly code, so Find can look a row up by that pair.
                DataView catalogs = new DataView(mCurEditTable,
                                                    string.Format("{0}={1}", mfgColName, queryBuilder.GetQuotedValueForFilterExpression(mfgName, false)),
                                                    string.Format("{0}, {1}", mCurEditTable.Columns[0].ColumnName,
                                                                              mCurEditTable.Columns[7].ColumnName),
                                                    DataViewRowState.CurrentRows);

                int totalCatalogs = catalogs.Count;

                string[] catNums = new string[totalCatalogs];
                string[] assmCodes = new string[totalCatalogs];

                for (int rec = 0; rec < totalCatalogs; rec++)
                {
                    DataRow catalog = catalogs[rec].Row;
                    catNums[rec] = catalog[0].ToString();
                    // A DBNull assembly code becomes an empty string, which getPinListRecords
                    // turns into an IS NULL test.
                    assmCodes[rec] = catalog[7].ToString();
                }

                //Ideally we should use dataadapter to fill out the DataTable like for other categories
                //but since we are making individual queries, it's unlikely that the results are going
                //to be interspersed. So we can vaguely use BeginLoadData and EndLoadData...
                if (getPinListRecords(mfgName, catNums, assmCodes, ref dtPinLists))
                {
                    int prgsCount = dtPinLists.Rows.Count;
                    int innerRecCount = 0;
                    int innerProg = startProg;
                    // Pin-list rows per inner progress tick. With 200 catalogs, 10 rows per step
                    // and 180 rows returned, 200 / 10 = 20 and 180 / 20 = 9, so progress moves
                    // once every 9 rows; 0 turns inner reporting off.
                    int prgsInc = totalCatalogs > incFactor && incFactor > 0 ? prgsCount / (totalCatalogs / incFactor) : 0;
                    foreach (DataRow pinList in dtPinLists.Rows)
                    {
                        // Columns 0 and 1 of the pin-list row are CATALOG and ASSEMBLYCODE, in the
                        // same order as the view's sort key; -1 means the edit table has no row
                        // for that pin list.
                        int matchedIndex = catalogs.Find(new Object[] { pinList[0], pinList[1] });
                        if (-1 != matchedIndex)
                        {
                            for (int i = 0; i < 4; i++)
                            {
                                // Columns 2 to 5 of the pin-list row go into the four appended
                                // columns right after the category's own; as string turns DBNull
                                // into null.
                                catalogs[matchedIndex].Row[mNumCompAttribs + i] = pinList[i + 2] as string;
                            }
                        }
                        if (bgWorker != null && prgsInc != 0)
                        {
                            if ((++innerRecCount % prgsInc) == 0)
                            {
                                // Cancellation is checked only at progress ticks. It sets Cancel
                                // on the worker arguments and stops with false.
                                if (bgWorker.CancellationPending)
                                {
                                    workEvArgs.Cancel = true;
                                    return false;
                                }
                                System.Threading.Thread.Sleep(5);
                                bgWorker.ReportProgress(++innerProg);
                            }
                        }
                    }
                }
                if (bgWorker != null)
                {
                    if (bgWorker.CancellationPending)
                    {
                        workEvArgs.Cancel = true;
                        return false;
                    }
                    System.Threading.Thread.Sleep(5);
                    incFactorTmp += (totalCatalogs);
                    // After each manufacturer, the outer progress moves by its catalog count
                    // divided by the step size, plus one for the report: 200 catalogs at 10 per
                    // step move it by 21.
                    currentProgress += incFactor > 0 ? totalCatalogs / incFactor : 0;
                    bgWorker.ReportProgress(++currentProgress);
                }
                catalogs = null;
            }
            return retVal;
        }

        /// <summary>
        /// Gets the terminal properties for the specified catalog
        /// </summary>
        /// <param name="catId"></param>
        /// <param name="dtTermProp"></param>
        /// <returns></returns>
        protected bool getTermPropRecord(CatalogItemID catId, ref DataTable dtTermProp)
        {
            string termPropsCategoryName = DbCatalogStoreUtility.getTermPropsCategoryName(catId);

            StringBuilder query = new StringBuilder();
            // Selects the six terminal fields in the order of TERM_PROPS_ATTRIBS entries 4 to 9,
            // and callers read them by position.
            query.AppendFormat("SELECT [LEVELS], [LEVELDESCRIPTION],  [TPINL], [TPINR], [WIRESPERCONNECTION], [INTERNALJUMPER] "
                                + " FROM {0} WHERE [CATALOG]={1} AND ",
                               queryBuilder.GetDbSafeName(termPropsCategoryName),
                                queryBuilder.GetQuotedValue(catId.CatalogNumber, false));

            //Special handling of assembly codes which could be nulls
            if (!string.IsNullOrWhiteSpace(catId.AssemblyCode))
            {
                query.AppendFormat(" [ASSEMBLYCODE]={0};", queryBuilder.GetQuotedValue(catId.AssemblyCode, false));
            }
            else
            {
                query.Append(" [ASSEMBLYCODE] IS NULL;");
            }

            try
            {
                // As in getPinListRecord, only a data-access exception gives false; an empty
                // result still returns true.
                mDbStore.execQuery(query.ToString(), ref dtTermProp);
            }
            catch (AceDataAccessException e1)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Gets all the attrib values for a given category. It is a wrapper on top of a sql query that looks like so:
        /// SELECT DISTINCT attribName FROM category.
        /// </summary>
        /// <param name="category">If mpDistinct is true then; SELECT DISTINCT attribName FROM category
        /// else; SELECT attribName FROM category</param>
        /// <param name="attribName">Column name which the action will be performed on.</param>
        /// <param name="distinct">Boolean flag for distinct value.</param>
        /// <param name="dtValues">the contents of the queried records to be returned.</param>
        /// <returns>False if any error occured while fetching the values.</returns>
        protected bool getAttribValues(string category, string attribName, bool distinct, ref DataTable dtValues)
        {
            if (string.IsNullOrWhiteSpace(category) || string.IsNullOrWhiteSpace(attribName))
            {
                return false;
            }
            StringBuilder query = new StringBuilder();

            // attribName is inserted as it is, so it must already be quoted. Without distinct,
            // every row is returned, duplicates included.
            query.AppendFormat("SELECT {0} {1} FROM {2};",
                                distinct ? "DISTINCT" : "",
                                attribName,
                                queryBuilder.GetDbSafeName(category));

            try
            {
                mDbStore.execQuery(query.ToString(), ref dtValues);
            }
            catch (AceDataAccessException e1)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Gets the terminal properties for a given manufacturer
        /// </summary>
        /// <param name="mfg"></param>
        /// <param name="dtTermProps"></param>
        /// <returns></returns>
        protected bool getTermPropRecords(string mfg, ref DataTable dtTermProps)
        {
            string termPropCategoryName = DbCatalogStoreUtility.getTermPropsCategoryName(new CatalogItemID(mfg,  "", ""));

            StringBuilder query = new StringBuilder();
            // Reads every terminal row of the manufacturer's table. CATALOG and ASSEMBLYCODE come
            // first, so fillTerminalPropsRecords finds the six fields at columns 2 to 7.
            query.AppendFormat("SELECT [CATALOG], [ASSEMBLYCODE],[LEVELS], [LEVELDESCRIPTION],  [TPINL], [TPINR], [WIRESPERCONNECTION], [INTERNALJUMPER] "
                                + " FROM {0};",
                               queryBuilder.GetDbSafeName(termPropCategoryName));
            try
            {
                mDbStore.execQuery(query.ToString(), ref dtTermProps);
            }
            catch (AceDataAccessException e1)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Fills the cable or terminal specific columns of the edit table, reporting progress to the worker.
        /// </summary>
        /// <param name="catName"></param>
        /// <param name="bgWorker"></param>
        /// <param name="workEvArgs"></param>
        /// <param name="startProg"></param>
        /// <param name="endProg"></param>
        /// <returns></returns>
        protected bool fillCategorySpecificRecords(string catName, BackgroundWorker bgWorker, DoWorkEventArgs workEvArgs,
                                                     int startProg, int endProg)
        {
            // Both branches write from the TERMPROP_LEVELS offset onward. For W0 that one cell
            // holds DEFINED or UNDEFINED; for TRMS it is the first of six terminal columns.
            int startIndex = getExtendedAttributeIndex(ExtendedEditAttrib.TERMPROP_LEVELS);
            bool retVal = true;

            int totalRecords = mCurEditTable.Rows.Count;

            int recordCount = 0;
            // Rows per progress step. As in fillPinlistRecords, endProg must differ from
            // startProg.
            int incFactor = totalRecords / (endProg - startProg);
            int currentProgress = startProg;

            if (WIRE == catName)
            {
                foreach (DataRow record in mCurEditTable.Rows)
                {
                    // Each row costs one count query on _W0_CBLWIRES by catalog number and
                    // manufacturer, and the status follows from whether any conductor row exists.
                    record[startIndex] = hasCableDefinition(record[0].ToString(), record[1].ToString()) ? "DEFINED" : "UNDEFINED";
                    //Abort if user has some other ideas?
                    if (bgWorker != null)
                    {
                        if (incFactor > 0 && (++recordCount % incFactor) == 0)
                        {
                            if (bgWorker.CancellationPending)
                            {
                                workEvArgs.Cancel = true;
                                return false;
                            }
                            System.Threading.Thread.Sleep(10);
                            bgWorker.ReportProgress(++currentProgress);
                        }
                    }
                }
            }
            else if (PANEL == catName)
            {
                // With a worker, terminal data are read once per manufacturer and progress is
                // reported; without one, each row gets its own query.
                if (bgWorker != null && workEvArgs != null)
                {
                    retVal = fillTerminalPropsRecords(bgWorker, workEvArgs, startIndex, startProg, endProg);
                }
                else
                {
                    retVal = fillTerminalPropsRecordsQuick(startIndex);
                }
            }
            // Categories other than W0 and TRMS are left untouched and report success.
            return retVal;
        }

        /// <summary>
        /// Gets all the category descriptions as listed on _FAMILY_DESCRIPTION and
        /// stores the values into 'Dictionary mCatDescs'. This function is automatically called
        /// when a call for category description is made for.
        /// </summary>
        protected void getCategoryDescriptions()
        {
            if (mCatDescs == null)
            {
                // The dictionary is created even when the description table is missing, so
                // getCategoryDescription finds it empty and tries again next time.
                mCatDescs = new Dictionary<string, string>();
            }

            // Checking that the table exists costs a full read of the table names.
            if (!hasCategory("_FAMILY_DESCRIPTION"))
            {
                return;
            }

            string query = String.Format("SELECT * FROM {0};",
                                        queryBuilder.GetDbSafeName("_FAMILY_DESCRIPTION"));
            DataTable dtCatDetails = new DataTable("_FAMILY_DESCRIPTION");
            try
            {
                if (!mDbStore.execQuery(query, ref dtCatDetails))
                {
                    return;
                }
            }
            catch (AceDataAccessException e1)
            {
                return;
            }

            // read each record and store the category name (key) and descriptions in the hashtable
            int totalRecords = dtCatDetails.Rows.Count;
            for (int record = 0; record < totalRecords; record++)
            {
                DataRow row = dtCatDetails.Rows[record];
                /// <summary>
                /// The second column holds the category name and the third its description; a later
                /// row with the same name overwrites an earlier one.
                /// </summary>
                mCatDescs[row.ItemArray[1].ToString()] = row.ItemArray[2].ToString();
            }
        }
        #endregion // InternalEditAndSearchFunctions

        #region CachingAndEditing

        /// <summary>
        /// Fills the schema of the given category into the table.
        /// </summary>
        /// <param name="catTable"></param>
        /// <param name="catName"></param>
        protected void populateSchema(ref DataTable catTable, string catName)
        {
            try
            {
                string query = String.Format("SELECT TOP 1 * FROM {0};",
                                             queryBuilder.GetDbSafeName(catName));
                // Adds the table's schema to catTable through the store. Errors reach the caller,
                // and createEditView swallows them.
                mDbStore.FillSchema(query, ref catTable);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Loads the data of the current category into the cache.
        /// </summary>
        protected void cacheCategory()
        {
            //Avoid being overzealous by blocking the UI thread
            Thread.Sleep(200);

            // The pause keeps the load from competing with the caller at once. The token is read
            // from the field so that a cancel from cancelAndWaitForTask is seen; since it is the
            // token the task was created with, the task then ends as Canceled.
            CancellationToken token = mTaskCancel.Token;
            token.ThrowIfCancellationRequested();

            try
            {
                if (mCurCachedCatName == null)
                {
                    // With no category selected the task completes without loading anything, and
                    // the callback still fires.
                    return;
                }

                // Fills mCurColNames with the category's column names in GetDbSafeName form; a
                // false result ends the task early, which also counts as completed.
                if (!getAttribNames(this.mCurCachedCatName, out this.mCurColNames))
                {
                    return;
                }
            }
            catch (Exception e)
            {
                if (e is AceDataAccessException && mCurCatTable != null)
                {
                    // After a data-access error, the cached table is emptied and renamed so no
                    // rows of the previous category remain; the exception then faults the task.
                    mCurCatTable.Reset();
                    mCurCatTable.TableName = mCurCachedCatName;
                }
                throw;
            }

            //We have to be able to handle both read and write...  >:=E
            //so, *DATABASE CACHING*
            string query = queryBuilder.BuildCacheQuery(this.mCurCachedCatName);

            //Prepare the container
            if (mCurCatTable == null)
            {
                mCurCatTable = new DataTable();
                // First use creates the table with room for 200,000 rows to cut regrowth during
                // the fill.
                mCurCatTable.MinimumCapacity = 200000;
            }
            else
            {
                lock (mCurCatTable)
                {
                    // Later loads Reset the same table object under its lock, dropping rows and
                    // columns, so anyone holding it sees it empty until it is refilled.
                    mCurCatTable.Reset();
                }
            }
            mCurCatTable.TableName = mCurCachedCatName;

            Thread.Sleep(100);
            token = mTaskCancel.Token;
            // A second pause and cancel check before the connection is opened.
            token.ThrowIfCancellationRequested();

            try
            {
                // BeginLoadData suspends notifications, index upkeep and constraints while rows
                // stream in; EndLoadData in the finally block restores them even on failure.
                mCurCatTable.BeginLoadData();

                DbConnection conn = mDbStore.GetActiveDbConnection();

                // The store's active connection is opened only if it is not open already, and it
                // is handed back to the store when done.
                if (conn.State != ConnectionState.Open) conn.Open();

                try
                {
                    lock (mCurCatTable)
                    {
                        // The fill holds the table's lock, the same lock the Reset above takes,
                        // and checks for cancellation between pages.
                        RetrieveCacheData(conn, query, ref this.mCurCatTable, cancellableTask: true);
                    }
                }
                catch
                {
                    throw;
                }
                finally
                {
                    mCurCatTable.EndLoadData();
                    mDbStore.CloseActiveDbConnection(conn);
                }
            }
            catch (Exception exc)
            {
                // Any failure, cancellation included, leaves an empty table named after the
                // category and rethrows, so the continuation sees the task as Faulted or Canceled.
                mCurCatTable.Reset();
                mCurCatTable.TableName = mCurCachedCatName;
                throw;
            }
        }

        /// <summary>
        /// Retrieves data for a given category and returns it as a DataTable.
        /// </summary>
        /// <param name="catName">Name of the category to be fetched.</param>
        /// <returns>DataTable containing the data.</returns>
        public DataTable getCategoryTable(string catName)
        {
            //We have to be able to handle both read and write...  >:=E
            //so, *DATABASE CACHING*
            string query = queryBuilder.BuildCacheQuery(catName);

            //Prepare the container
            DataTable categoryTable = new DataTable();
            // Loads any category into a new table without touching the shared cache, task or
            // token. The page reads cannot be cancelled, and errors reach the caller.
            categoryTable.MinimumCapacity = 200000;
            categoryTable.TableName = catName;

            
            try
            {
                categoryTable.BeginLoadData();

                DbConnection conn = mDbStore.GetActiveDbConnection();

                if (conn.State != ConnectionState.Open) conn.Open();

                RetrieveCacheData(conn, query, ref categoryTable);

                categoryTable.EndLoadData();

                mDbStore.CloseActiveDbConnection(conn);

            }
            catch (Exception exc)
            {
                throw;
            }
            return categoryTable;
        }

        /// <summary>
        /// Reads the query results page by page into the table.
        /// </summary>
        /// <param name="conn"></param>
        /// <param name="query"></param>
        /// <param name="cachedTable"></param>
        /// <param name="cancellableTask"></param>
        protected virtual void RetrieveCacheData(DbConnection conn, string query, ref DataTable cachedTable, bool cancellableTask = false)
        {
            // currentPageIndex is a row offset that advances by the page size, not a page number.
            int currentPageIndex = 0;
            int pageSize = GetPageSize();

            while (true)
            {
                // Each call appends up to pageSize rows starting at the offset. With 95,000 rows
                // and pages of 40,000 the reads return 40,000, 40,000 and 15,000, and the short
                // page ends the loop; with exactly 80,000 rows a third read that returns 0 ends
                // it.
                int rowsRead = mDbStore.Fill(conn, query, ref cachedTable, currentPageIndex, pageSize);

                if (rowsRead < pageSize)
                {
                    break;
                }
                currentPageIndex += pageSize;

                if(cancellableTask)
                {
                    // Only the cache task checks for cancellation, and only between pages, so a
                    // page that has started always completes.
                    mTaskCancel.Token.ThrowIfCancellationRequested();
                }
            }
        }

        /// <summary>
        /// Override with custom logic, default size 40000.
        /// </summary>
        /// <returns></returns>
        protected virtual int GetPageSize()
        {
            // Rows per Fill call in RetrieveCacheData; an override trades memory per read against
            // the number of round trips.
            return 40000;
        }

        /// <summary>
        /// Cancels a running caching task and waits for it to end.
        /// </summary>
        protected void cancelAndWaitForTask()
        {
            // Does nothing without a token source or when no task is pending.
            if (mTaskCancel == null || !isCacheTaskRunning()) return;
            if (!mTaskCancel.IsCancellationRequested) mTaskCancel.Cancel();
            try
            {
                mTask.Wait();
            }
            catch (AggregateException e)
            {
                // Waiting on a cancelled task throws, but a cancelled task has no Exception, so
                // only a fault is rethrown, and then the source is not replaced.
                if (mTask.Exception != null) throw mTask.Exception;
            }
            // A cancelled source cannot be reset, so it is disposed and a new one made for the
            // next task.
            mTaskCancel.Dispose();
            mTaskCancel = new CancellationTokenSource();
        }

        /// <summary>
        /// Builds the index name of a category.
        /// </summary>
        /// <param name="catName"></param>
        /// <returns></returns>
        virtual protected string indexNameFromCatName(String catName)
        {
            // Appends _INDEX, turns hyphens into underscores and removes spaces, so MY-CAT A
            // becomes MY_CATA_INDEX. Names that differ only in hyphens versus underscores, or in
            // spaces, map to the same index name.
            StringBuilder indexName = new StringBuilder(string.Format("{0}_INDEX", catName));
            indexName.Replace('-', '_'); //sql server can't handle -'s.
            return indexName.Replace(" ", "").ToString();
        }

        #endregion // CachingAndEditing

        #region UpdatingMethods

        /// <summary>
        /// Updates non-ListDef fields of an existing table row in a table using the provided data.
        /// The function will locate a single row containing input data and then update
        /// all the remaining fields with new values.
        /// </summary>
        public bool updateEditTable(DataTable editTable, Dictionary<string, string> data)
        {
            try
            {
                // Only CATALOG, MANUFACTURER and ASSEMBLYCODE from data are used to find the row;
                // when none of them is present the lookup fails and false is returned.
                var result = new Dictionary<string, string>();

                // retrieve key value pairs that must be used to locate a single
                // row in the table.
                if (data.ContainsKey("CATALOG")) result["CATALOG"] = data["CATALOG"];
                if (data.ContainsKey("MANUFACTURER")) result["MANUFACTURER"] = data["MANUFACTURER"];
                if (data.ContainsKey("ASSEMBLYCODE")) result["ASSEMBLYCODE"] = data["ASSEMBLYCODE"];

                // The first matching row is changed even if several rows match.
                var row = FindRow(editTable, result);
                if (row == null) return false;

                // now we will use the key value pairs generated to search for the exact row within the table.
                foreach (var kvp in data)
                {
                    // Keys with no matching column are ignored, and empty or null values are
                    // written as DBNull.
                    if (editTable.Columns.Contains(kvp.Key))
                    {
                        // assume all columns defined with string type here, so that we do not have to determine column index
                        row[kvp.Key] = string.IsNullOrEmpty(kvp.Value) ? (object)DBNull.Value : kvp.Value;
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                // Every error, such as a type mismatch or a read-only column, is wrapped with the
                // table name and kept as the inner exception.
                throw new InvalidOperationException("Failed to update row in '" + editTable.TableName + "': " + ex.Message, ex);
            }
        }

        /// <summary>
        /// Inserts a new row into the table with new data.
        /// </summary>
        public bool insertEditTable(DataTable editTable, Dictionary<string, string> data)
        {
            try
            {
                // NewRow starts from the column defaults, such as UNDEFINED for CONDUCTORLIST, for
                // every column that data does not set.
                var row = editTable.NewRow();
                foreach (var kvp in data)
                {
                    if (editTable.Columns.Contains(kvp.Key))
                    {
                        // assume all columns defined with string type here, so that we do not have to determine column index
                        row[kvp.Key] = string.IsNullOrEmpty(kvp.Value) ? (object)DBNull.Value : kvp.Value;
                    }
                }
                // Rows.Add enforces the table's constraints and raises its row events, such as the
                // W0 handlers; failures come back as InvalidOperationException.
                editTable.Rows.Add(row);
                return true;
            }
            catch (Exception ex)
            {
                throw new InvalidOperationException("Failed to insert row into '" + editTable.TableName + "': " + ex.Message, ex);
            }
        }

        private static DataRow FindRow(DataTable table, Dictionary<string, string> conditions)
        {
            // Null or empty conditions return null, which means no row was found.
            if (conditions == null || !conditions.Any()) return null;

            try // There is a chance the filter wont work, if so, report back that null was found, which will inform higher layer verifications
            {
                // Build the filter expression
                IEnumerable<string> cons = conditions.Select(kv => $"[{kv.Key}] = '{kv.Value?.Replace("'", "''") ?? ""}'");
                // Each pair becomes [key] = 'value' with single quotes doubled, and the pairs are
                // joined by AND. CATALOG O'NEIL and MANUFACTURER AB give [CATALOG] = 'O''NEIL' AND
                // [MANUFACTURER] = 'AB', and a null value compares with ''.
                string filter = string.Join(" AND ", cons);

                // Select rows matching conditions
                return table.Select(filter).FirstOrDefault(); // there must be exactly one row
            }
            catch (Exception)
            {
                // A filter the DataTable cannot evaluate gives null, which callers treat as no
                // matching row.
                return null;
            }
        }

        /// <summary>
        /// Builds the edit table and view for a category, optionally reporting progress to the worker.
        /// </summary>
        /// <param name="bgWorker"></param>
        /// <param name="workEvArgs"></param>
        /// <param name="catName"></param>
        /// <param name="searchView"></param>
        /// <param name="colIndex"></param>
        /// <param name="sortDir"></param>
        /// <param name="favTable"></param>
        /// <param name="subAssmbQuery"></param>
        /// <returns></returns>
        public DataView createEditView(BackgroundWorker bgWorker, DoWorkEventArgs workEvArgs,
                                           string catName,
                                           DataView searchView, int colIndex, ListSortDirection? sortDir,
                                           DataTable favTable = null, string subAssmbQuery = null)
        {
            mCurEditCatName = catName;
            // Progress is reported only when both the worker and its event arguments are given.
            bool reportsProgress = bgWorker != null && workEvArgs != null;

            if (favTable == null && searchView == null)
            {
                // With no source rows, the edit table starts empty with the category schema and
                // the extended columns, and the fill steps below are skipped.
                mCurEditTable = new DataTable(catName);
                if (!buildDefaultEditTable(catName))
                {
                    System.Diagnostics.Trace.Assert(false, "Oops! Can't build an empty table!");
                    return null;
                }
                try
                {
                    // Schema errors are ignored, and the table from buildDefaultEditTable is used
                    // as it is.
                    populateSchema(ref mCurEditTable, catName);
                }
                catch (Exception){ }
            }
            else
            {
                if (string.IsNullOrWhiteSpace(subAssmbQuery))
                {
                    // Without a sub-assembly filter, favTable itself is used, so its columns and
                    // rows are changed by the steps below; searchView.ToTable makes a copy.
                    this.mCurEditTable = favTable != null? favTable : searchView.ToTable();
                }
                else
                {
                    if (favTable != null) this.mCurEditTable = favTable;
                    else //extra work
                    {
                        // Filters the cached category by the sub-assembly expression. It needs a
                        // cached table, and an invalid expression falls back to clearUpFilter,
                        // which yields no rows.
                        DataView dtView = new DataView(this.mCurCatTable);
                        try
                        {
                            dtView.RowFilter = subAssmbQuery;
                        }
                        catch (Exception)
                        {
                            dtView.RowFilter = null;
                            dtView.RowFilter = clearUpFilter;
                        }
                        this.mCurEditTable = dtView.ToTable();
                    }
                }
                // Counted before any extended column is added, so the extended offsets start right
                // after the category's own columns.
                mNumCompAttribs = mCurEditTable.Columns.Count;
                
                try
                {
                    populateSchema(ref mCurEditTable, catName);
                }
                catch (Exception){ }

                if (reportsProgress)
                {
                    if (bgWorker.CancellationPending)
                    {
                        workEvArgs.Cancel = true;
                        return null;
                    }
                    Thread.Sleep(10);
                    // Progress 10 marks the source rows as loaded.
                    bgWorker.ReportProgress(10);
                }

                // Pin lists fill progress up to 20 for W0, 50 for TRMS and 89 otherwise; the
                // category step then runs to 90, and the end reports 99.
                int prgsEndVal = catName == WIRE ? 20 : catName == PANEL ? 50 : 89;

                appendPinlistAttributes();
                // Columns are appended before filling because the fill writes by offset from
                // mNumCompAttribs; a cancel or failed fill returns null.
                if (!(reportsProgress ? fillPinlistRecords(bgWorker, workEvArgs, 10, prgsEndVal) : fillPinlistRecordsQuick()))
                {
                    return null;
                }

                // Adds CONDUCTORLIST for W0 or the six terminal columns for TRMS; other categories
                // get none.
                appendCategorySpecificAttributes(catName);
                if (!fillCategorySpecificRecords(catName, bgWorker, workEvArgs, prgsEndVal, 90))
                {
                    return null;
                }
            }

            this.mCurEditView = this.mCurEditTable.DefaultView;

            string sortingCriteria = string.Empty;
            if (colIndex >= 0 && sortDir.HasValue)
            {
                String colName = this.mCurEditTable.Columns[colIndex].ToString();
                // The column name is bracketed so names with spaces still sort, and only a valid
                // index with a direction sorts at all; an empty string clears any sort.
                sortingCriteria = "[" + colName + "]";
                if (sortDir.Value == ListSortDirection.Descending)
                    sortingCriteria += " DESC";
            }
            mCurEditView.Sort = sortingCriteria;

            // ToTable copies the rows into a new table in sorted order. AcceptChanges then marks
            // them all unchanged, so GetChanges in acceptEditChanges reports only the user's
            // edits.
            mCurEditTable = mCurEditView.ToTable();
            mCurEditTable.AcceptChanges();

            if (reportsProgress)
            {
                if (bgWorker.CancellationPending)
                {
                    workEvArgs.Cancel = true;
                    return null;
                }
                Thread.Sleep(5);
                bgWorker.ReportProgress(99);
            }

            if (WIRE == catName.Trim())
            {
                // Only W0 gets the per-row conductor cache and the event handlers that share it.
                this.mConductorLists = new Dictionary<DataRow, OrderedDictionary>(10);
                this.mCableEditTableEvents = new EditCableDataTableEvents(_parent, mConductorLists);

                // The handlers are attached to the final sorted table, so the fills done earlier
                // raise none of them.
                this.mCurEditTable.RowChanging += this.mCableEditTableEvents.RowChanging;
                this.mCurEditTable.RowChanged += this.mCableEditTableEvents.RowChanged;
                this.mCurEditTable.RowDeleting += this.mCableEditTableEvents.RowDeleting;
                this.mCurEditTable.RowDeleted += this.mCableEditTableEvents.RowDeleted;
                this.mCurEditTable.ColumnChanged += this.mCableEditTableEvents.ColumnChanged;
                this.mCurEditTable.ColumnChanging += this.mCableEditTableEvents.ColumnChanging;
            }

            return this.mCurEditView = this.mCurEditTable.DefaultView;
        }

        /// <summary>
        /// checks the max length of a part input
        /// </summary>
        /// <param name="value"></param>
        /// <param name="colIndex"></param>
        /// <returns>issue with value of the number of max characters that is permitted</returns>
        public string checkEditMaxLength(string value, int colIndex)
        {
            if (this.mCurEditTable == null)
            {
                // Returns -1 as text when no edit session exists, the column's MaxLength as text
                // when the value is longer, and an empty string when it fits; colIndex must be a
                // valid column.
                return "-1";
            }
            if (value.Length > this.mCurEditTable.Columns[colIndex].MaxLength)
            {
                return this.mCurEditTable.Columns[colIndex].MaxLength.ToString();
            }
            return string.Empty;
        }

        /// <summary>
        /// Writes the changes of the edit table to the database.
        /// </summary>
        /// <returns></returns>
        public bool acceptEditChanges()
        {
            var e = getErrorLog();
            // The log is cleared before writing, so only this commit's row errors decide the
            // result.
            e.Reset();

            try
            {
                // GetChanges returns null when nothing changed; then only clearEditData runs, and
                // the result depends on the log alone.
                DataTable modifiedTable = this.mCurEditTable.GetChanges();

                if (modifiedTable != null)
                {
                    // Only the first mNumCompAttribs columns go to the category table; the
                    // appended extended columns are written to their own tables below.
                    Collection<string> colNames = getColumnNamesFromTable(mCurEditTable, mNumCompAttribs);
                    if (colNames != null)
                    {
                        this.mDbStore.Update(modifiedTable, colNames, mCurEditCatName);
                    }
                }

                if (modifiedTable != null)
                {
                    // The pending changes are read again after the store update, before the side
                    // tables are committed.
                    modifiedTable = this.mCurEditTable.GetChanges();
                    // Pin lists are committed for every category; terminal data only for TRMS and
                    // conductor data only for W0.
                    commitPinListChanges(modifiedTable);

                    if (PANEL == mCurEditCatName)
                        commitTermPropsChanges(modifiedTable);
                    else if (WIRE == mCurEditCatName)
                        commitCablePropsChanges(modifiedTable);

                    // Indexes are rebuilt with createAlways so they match the data just written.
                    createIndexOnComponentCategory(this.mCurEditCatName, true);
                    indexPinlistCategories(true);
                    if (WIRE == mCurEditCatName)
                        createIndexOnCablePropsCategory(true);
                    else if (PANEL == mCurEditCatName)
                        indexTermPropsCategories(true);
                }
            }
            catch (Exception e1)
            {
                // Any exception returns false and skips clearEditData, so the edit table and its
                // pending changes stay in place.
                return false;
            }
            // A pass without exceptions ends the session and disposes the edit table, whatever the
            // row errors.
            clearEditData();
            return e.RowErrors.Count <= 0;
        }

        /// <summary>
        /// Discards the changes of the edit table.
        /// </summary>
        public void rejectEditChanges()
        {
            // Drops the edit table and its pending changes; nothing is written.
            clearEditData();
        }

        public bool insertConductorListRecord(CatalogItemID catId, String conductor, String gauge)
        {
            //This is a swollen case where the if-stmt can be ommitted
            // but I've written this way for better readability
            if (!String.IsNullOrWhiteSpace(conductor) ||
                !String.IsNullOrWhiteSpace(gauge))
            {
                // RECNUM is not supplied; the row gets CATALOG, MANUFACTURER, CONDUCTOR and GAUGE
                // in that order.
                OrderedDictionary values = new OrderedDictionary();
                values.Add(CABLE_PROPS_ATTRIBS[0], catId.CatalogNumber);
                values.Add(CABLE_PROPS_ATTRIBS[1], catId.Manufacturer);
                values.Add(CABLE_PROPS_ATTRIBS[2], conductor);
                values.Add(CABLE_PROPS_ATTRIBS[3], gauge);

                return insertRecord("_W0_CBLWIRES", values);
            }
            // When both conductor and gauge are blank, nothing is written and the result is false.
            return false;
        }

        public bool insertConductorListRecords(CatalogItemID catId, OrderedDictionary conductorGaugeDict)
        {
            if (conductorGaugeDict != null &&
                conductorGaugeDict.Count > 0)
            {
                // Keys are conductors and values gauges; a non-string key or value becomes null
                // through as. Single insert results are ignored, and the method returns true even
                // for a null or empty dictionary.
                IDictionaryEnumerator kvpEnum = conductorGaugeDict.GetEnumerator();
                while (kvpEnum.MoveNext())
                {
                    insertConductorListRecord(catId, kvpEnum.Key as string,
                                              kvpEnum.Value as string);
                }
            }
            return true;
        }

        public bool replaceConductorListRecords(CatalogItemID oldCatId, CatalogItemID newCatId,
                                                OrderedDictionary conductorGaugeDict)
        {
            // Deletes every conductor row of the old catalog and manufacturer, without checking
            // the result, then inserts the new set under the new id.
            deleteConductorListRecords(oldCatId);
            return insertConductorListRecords(newCatId, conductorGaugeDict);
        }

        public bool updateConductorListReferenceKey(CatalogItemID oldCatId,
                                                    CatalogItemID newCatId)
        {
            if (string.Compare(oldCatId.CatalogNumber, newCatId.CatalogNumber,
                                StringComparison.OrdinalIgnoreCase) == 0 &&
                string.Compare(oldCatId.Manufacturer, newCatId.Manufacturer,
                                StringComparison.OrdinalIgnoreCase) == 0)
            {
                // The same catalog and manufacturer, ignoring case, leave nothing to re-key; the
                // assembly code is not compared.
                return true;
            }

            Collection<Tuple<string, string, CompareOperator>> whereList =
                new Collection<Tuple<string, string, CompareOperator>>();

            whereList.Add(new Tuple<string, string, CompareOperator>(CABLE_PROPS_ATTRIBS[0],
                                                                        oldCatId.CatalogNumber, CompareOperator.Equal));
            whereList.Add(new Tuple<string, string, CompareOperator>(CABLE_PROPS_ATTRIBS[1],
                                                                        oldCatId.Manufacturer, CompareOperator.Equal));

            OrderedDictionary setList = new OrderedDictionary();
            setList.Add(CABLE_PROPS_ATTRIBS[0], newCatId.CatalogNumber);
            setList.Add(CABLE_PROPS_ATTRIBS[1], newCatId.Manufacturer);

            // Moves every conductor row of the old pair to the new pair in one UPDATE.
            return updateRecord("_W0_CBLWIRES", setList, whereList);
        }

        public bool updateConductorListRecord(CatalogItemID catId, String conductor,
                                              String gauge)
        {
            // The WHERE clause names only catalog and manufacturer, so every conductor row of that
            // cable gets the same conductor and gauge.
            Collection<Tuple<string, string, CompareOperator>> whereList =
                new Collection<Tuple<string, string, CompareOperator>>();

            whereList.Add(new Tuple<string, string, CompareOperator>(CABLE_PROPS_ATTRIBS[0],
                                                                        catId.CatalogNumber, CompareOperator.Equal));
            whereList.Add(new Tuple<string, string, CompareOperator>(CABLE_PROPS_ATTRIBS[1],
                                                                        catId.Manufacturer, CompareOperator.Equal));

            OrderedDictionary setList = new OrderedDictionary();
            setList.Add(CABLE_PROPS_ATTRIBS[2], conductor);
            setList.Add(CABLE_PROPS_ATTRIBS[3], gauge);

            return updateRecord("_W0_CBLWIRES", setList, whereList);
        }

        public bool deleteConductorListRecords(CatalogItemID catId)
        {
            Collection<Tuple<string, string, CompareOperator>> whereList =
                new Collection<Tuple<string, string, CompareOperator>>();

            whereList.Add(new Tuple<string, string, CompareOperator>(CABLE_PROPS_ATTRIBS[0],
                                                                        catId.CatalogNumber, CompareOperator.Equal));
            whereList.Add(new Tuple<string, string, CompareOperator>(CABLE_PROPS_ATTRIBS[1],
                                                                     catId.Manufacturer, CompareOperator.Equal));

            // Removes every conductor row of the catalog and manufacturer pair, whatever the
            // assembly code.
            return deleteRecord("_W0_CBLWIRES", whereList);
        }

        public bool getConductorList(DataRow row, out OrderedDictionary colorGauges)
        {
            colorGauges = null;
            // Works only during a W0 edit session, when the per-row cache exists.
            if (this.mConductorLists == null) return false;

            // Cached lists are keyed by the DataRow object, not by its values.
            if (this.mConductorLists.TryGetValue(row, out colorGauges))
            { //if it's cached in HT
                return true;
            }

            var cableCatNum = row[0] as string;
            var cableMfg = row[1] as string;
            // The empty dictionary is cached before the query runs, so later calls for this row
            // return it directly, even after a failed query.
            colorGauges = new OrderedDictionary(2); //creates either for the 
                                                    //cache or an empty dictionary
            mConductorLists[row] = colorGauges;

            // return an empty collection if no catalog+mfg is defined
            if (string.IsNullOrWhiteSpace(cableCatNum) ||
                string.IsNullOrWhiteSpace(cableMfg))
            {
                // A row with no catalog or manufacturer gets an empty list and true.
                return true;
            }
            //fetch from database
            String columns = "[CONDUCTOR], [GAUGE]";
            String where = String.Format("[CATALOG]={0} AND [MANUFACTURER] = {1}",
                                          queryBuilder.GetQuotedValue(cableCatNum, false),
                                          queryBuilder.GetQuotedValue(cableMfg, false));
            string queryQuery = queryBuilder.BuildSelectQuery("_W0_CBLWIRES", columns, where);
            DataTable wireListTable = null;

            try
            {
                if (!this.mDbStore.execQuery(queryQuery, ref wireListTable))
                {
                    return false;
                }
            }
            catch (AceDataAccessException e1)
            {
                return false;
            }

            foreach (DataRow match in wireListTable.Rows)
            {
                var conductor = match[0] as string;
                var gauge = match[1] as string;
                // The conductor is the key; when the table holds the same conductor twice, the
                // first gauge is kept.
                if (!colorGauges.Contains(conductor))
                    colorGauges.Add(conductor, gauge);
            }
            return true;
        }

        public void setConductorList(DataRow row, OrderedDictionary colorGauges)
        {
            // Replaces the cached list for this row and marks its status cell DEFINED or
            // UNDEFINED; writing the cell raises the W0 column events.
            mConductorLists[row] = colorGauges;
            row[getExtendedAttributeIndex(ExtendedEditAttrib.TERMPROP_LEVELS)] = colorGauges.Count == 0 ? "UNDEFINED" : "DEFINED";
        }

        private void commitCablePropsChanges(DataTable modifiedTable)
        {
            DataRowVersion rowVersion = DataRowVersion.Default;
            bool ProcessConductorLists = false;
            var oldCatalogs = new List<CatalogItemID>();

            // Conductor-list edits are processed only when at least one row's list was read or set
            // in this session.
            if (mConductorLists != null && mConductorLists.Count > 0)
                ProcessConductorLists = true;

            //1. Handle deleted entries
            if (modifiedTable != null && modifiedTable.Rows != null &&
                    modifiedTable.Rows.Count > 0)
            {
                foreach (DataRow row in modifiedTable.Rows)
                {
                    if (row.RowState == DataRowState.Deleted)
                    {
                        // A deleted row has only an Original version, so the old key comes from
                        // there, with column 7 as the assembly code; its conductor rows are then
                        // removed.
                        rowVersion = DataRowVersion.Original;

                        CatalogItemID oldCatId = new CatalogItemID();
                        oldCatId.CatalogNumber = row[0, rowVersion].ToString();
                        oldCatId.Manufacturer = row[1, rowVersion].ToString();
                        oldCatId.AssemblyCode = row[7, rowVersion].ToString();

                        deleteConductorListRecords(oldCatId);
                    }
                }
                foreach (DataRow row in modifiedTable.Rows)
                {
                    if (row.RowState == DataRowState.Modified)
                    {
                        // For a modified row, the Original version gives the old key and the
                        // Default version the current one.
                        rowVersion = DataRowVersion.Original;

                        CatalogItemID oldCatId = new CatalogItemID();
                        oldCatId.CatalogNumber = row[0, rowVersion].ToString();
                        oldCatId.Manufacturer = row[1, rowVersion].ToString();
                        oldCatId.AssemblyCode = row[7, rowVersion].ToString();

                        rowVersion = DataRowVersion.Default;

                        CatalogItemID newCatId = new CatalogItemID();
                        newCatId.CatalogNumber = row[0, rowVersion].ToString();
                        newCatId.Manufacturer = row[1, rowVersion].ToString();
                        newCatId.AssemblyCode = row[7, rowVersion].ToString();

                        //shortcut...so that we don't do any pointless look-ups
                        // we should ideally check the mConductorList for record set
                        // but if users hasn't make any edits in the list, then there's no
                        // reason to make any query updates in the db
                        if (!oldCatId.Equals(newCatId))
                        {
                            // Looks for a modified row in the conductor cache whose original key
                            // equals this one. If there is one, its list is rewritten in step 2a
                            // instead of re-keyed here.
                            bool oldCatManStayingAlive = false;
                            foreach (KeyValuePair<DataRow, OrderedDictionary> conLst in mConductorLists)
                            {
                                DataRow lstRow = conLst.Key;
                                OrderedDictionary ordLst = conLst.Value;

                                if (lstRow != null && ordLst != null && lstRow.RowState == DataRowState.Modified)
                                {
                                    rowVersion = DataRowVersion.Original;

                                    CatalogItemID curOldCatId = new CatalogItemID();
                                    curOldCatId.CatalogNumber = lstRow[0, rowVersion].ToString();
                                    curOldCatId.Manufacturer = lstRow[1, rowVersion].ToString();
                                    curOldCatId.AssemblyCode = lstRow[7, rowVersion].ToString();

                                    // 1. If there is a possibility that there are multiple updates to a single row 
                                    // in the underlying database then avoid saving to the original catalog in the wire list
                                    // 2. By default, let the records be created in the new catalog
                                    if (oldCatId.Equals(curOldCatId))
                                    {
                                        oldCatManStayingAlive = true;
                                        break;
                                    }
                                }
                            }
                            if (!oldCatManStayingAlive)
                            {
                                // Re-keys the stored conductor rows and remembers the old key so
                                // step 2a does not replace that list again.
                                updateConductorListReferenceKey(oldCatId, newCatId);
                                oldCatalogs.Add(oldCatId); //adding this later, because we need
                                // it for the next phase of the operation (1. also because I'm iterating on the collection)
                            }
                        }
                    }
                }
            }
            //2. if there are any changes to the user defined conductor lists, update them afresh
            if (ProcessConductorLists) 
            {
                //2a. Handle modification to the conductor lists
                foreach (KeyValuePair<DataRow, OrderedDictionary> conLst in mConductorLists)
                {
                    DataRow itemRow = conLst.Key;
                    OrderedDictionary itemConLst = conLst.Value;

                    // A modified row whose list was read or edited, and whose old key was not
                    // re-keyed above, has its conductor rows deleted under the old key and
                    // rewritten under the new one.
                    if (itemRow != null && itemConLst != null && itemRow.RowState == DataRowState.Modified)
                    {
                        rowVersion = DataRowVersion.Original;

                        CatalogItemID oldCatId = new CatalogItemID();
                        oldCatId.CatalogNumber = itemRow[0, rowVersion].ToString();
                        oldCatId.Manufacturer = itemRow[1, rowVersion].ToString();
                        oldCatId.AssemblyCode = itemRow[7, rowVersion].ToString();

                        rowVersion = DataRowVersion.Default;

                        CatalogItemID newCatId = new CatalogItemID();
                        newCatId.CatalogNumber = itemRow[0, rowVersion].ToString();
                        newCatId.Manufacturer = itemRow[1, rowVersion].ToString();
                        newCatId.AssemblyCode = itemRow[7, rowVersion].ToString();

                        // No need to handle the case where the catalog number is same...
                        // it'll be handled automatically above
                        if(!oldCatalogs.Contains(oldCatId))
                        {
                            replaceConductorListRecords(oldCatId, newCatId, itemConLst);
                        }
                    }
                }
                //2b. Finally the new inserts
                foreach (KeyValuePair<DataRow, OrderedDictionary> conLst in mConductorLists)
                {
                    DataRow itemRow = conLst.Key;
                    OrderedDictionary itemConLst = conLst.Value;
                    // Added rows insert their cached list under their key; added rows without a
                    // cached list get no conductor rows.
                    if (itemRow != null && itemConLst != null && itemRow.RowState == DataRowState.Added)
                    {
                        rowVersion = DataRowVersion.Default;

                        CatalogItemID newCatId = new CatalogItemID();
                        newCatId.CatalogNumber = itemRow[0, rowVersion].ToString();
                        newCatId.Manufacturer = itemRow[1, rowVersion].ToString();
                        newCatId.AssemblyCode = itemRow[7, rowVersion].ToString();

                        insertConductorListRecords(newCatId, itemConLst);
                    }
                }
            } //2. end
        }

        public bool get2dBlockNames(String catName, CatalogItemID catId, out OrderedDictionary blockNames)
        {
            blockNames = null;
            // Reads SYMBOL2D for the item. blockNames stays null for an invalid id, a missing row
            // or a failed query.
            return getSymbolNames(catName, catId, true, out blockNames);
        }

        public bool get3dPartNames(String catName, CatalogItemID catId, out OrderedDictionary partNames)
        {
            partNames = null;
            // Same as get2dBlockNames, but reads SYMBOL3D.
            return getSymbolNames(catName, catId, false, out partNames);
        }

        public bool add2dBlockNames(String catName, CatalogItemID catId, IList<String> blockNames,
                                    String blockComment = null, DataView viewForUpdate = null)
        {
            // An empty name list writes nothing and succeeds.
            if (blockNames.Count == 0) return true;

            OrderedDictionary currentBlockNames;
            // The existing names are read first so the update keeps them. The read's result is
            // ignored, and a null result starts an empty dictionary.
            get2dBlockNames(catName, catId, out currentBlockNames);
            if (currentBlockNames == null)
            {
                currentBlockNames = new OrderedDictionary(blockNames.Count);
            }

            foreach (String blockName in blockNames)
            {
                // Every name gets the shared comment; a name already present keeps its position
                // but takes the new comment.
                currentBlockNames[blockName] = blockComment;
            }
            return addSymbolName(catName, catId, true, currentBlockNames, viewForUpdate);
        }

        public bool add3dPartName(String catName, CatalogItemID catId, String partName,
                                    String partComment = null, DataView viewForUpdate = null)
        {
            OrderedDictionary currentPartNames;
            get3dPartNames(catName, catId, out currentPartNames);
            if (currentPartNames == null)
            {
                currentPartNames = new OrderedDictionary(1);
            }
            // The part name is merged into the existing set and the whole set written back, as for
            // 2D blocks.
            currentPartNames[partName] = partComment;
            return addSymbolName(catName, catId, false, currentPartNames, viewForUpdate);
        }

        public bool insertTermPropsRecord(CatalogItemID catId, String level, String levelDesription,
                                            String pinLeft, String pinRight, String wirePerConn,
                                            String internalJumper)
        {
            //This is a swollen case where the if-stmt can be ommitted
            // but I've written this way for better readability
            if (!String.IsNullOrWhiteSpace(level) ||
                    !String.IsNullOrWhiteSpace(levelDesription) ||
                        !String.IsNullOrWhiteSpace(pinLeft) ||
                            !String.IsNullOrWhiteSpace(pinRight) ||
                                !String.IsNullOrWhiteSpace(wirePerConn) ||
                                    !String.IsNullOrWhiteSpace(internalJumper))
            {
                // Written only when at least one field is non-blank, into the terminal table that
                // the utility names for this item; RECNUM is not supplied.
                string catName = DbCatalogStoreUtility.getTermPropsCategoryName(catId);

                OrderedDictionary values = new OrderedDictionary();
                values.Add(TERM_PROPS_ATTRIBS[1], catId.Manufacturer);
                values.Add(TERM_PROPS_ATTRIBS[2], catId.CatalogNumber);
                values.Add(TERM_PROPS_ATTRIBS[3], catId.AssemblyCode);
                values.Add(TERM_PROPS_ATTRIBS[4], level);
                values.Add(TERM_PROPS_ATTRIBS[5], levelDesription);
                values.Add(TERM_PROPS_ATTRIBS[6], pinLeft);
                values.Add(TERM_PROPS_ATTRIBS[7], pinRight);
                values.Add(TERM_PROPS_ATTRIBS[8], wirePerConn);
                values.Add(TERM_PROPS_ATTRIBS[9], internalJumper);

                return insertRecord(catName, values);
            }
            // All six fields blank: nothing is written and the result is false.
            return false;
        }

        public bool replaceTermPropsRecord(CatalogItemID oldCatId, CatalogItemID newCatId,
                                           String level, String levelDesription,
                                            String pinLeft, String pinRight, String wirePerConn,
                                            String internalJumper)
        {
            // Deletes the row under the old key without checking the result, then inserts under
            // the new key; the return value reflects only the insert.
            deleteTermPropsRecord(oldCatId);
            return insertTermPropsRecord(newCatId, level, levelDesription,
                                            pinLeft, pinRight, wirePerConn, internalJumper);
        }

        public bool updateTermPropsRecord(CatalogItemID catId, String level, String levelDesription,
                                            String pinLeft, String pinRight, String wirePerConn,
                                            String internalJumper)
        {
            string catName = DbCatalogStoreUtility.getTermPropsCategoryName(catId);

            // Matches manufacturer, catalog and assembly code; how an empty assembly code is
            // compared is left to the query builder.
            Collection<Tuple<string, string, CompareOperator>> whereList =
                new Collection<Tuple<string, string, CompareOperator>>();

            whereList.Add(new Tuple<string, string, CompareOperator>(TERM_PROPS_ATTRIBS[1],
                                                                        catId.Manufacturer, CompareOperator.Equal));
            whereList.Add(new Tuple<string, string, CompareOperator>(TERM_PROPS_ATTRIBS[2],
                                                                        catId.CatalogNumber, CompareOperator.Equal));
            whereList.Add(new Tuple<string, string, CompareOperator>(TERM_PROPS_ATTRIBS[3],
                                                                        catId.AssemblyCode, CompareOperator.Equal));

            OrderedDictionary setList = new OrderedDictionary();
            setList.Add(TERM_PROPS_ATTRIBS[4], level);
            setList.Add(TERM_PROPS_ATTRIBS[5], levelDesription);
            setList.Add(TERM_PROPS_ATTRIBS[6], pinLeft);
            setList.Add(TERM_PROPS_ATTRIBS[7], pinRight);
            setList.Add(TERM_PROPS_ATTRIBS[8], wirePerConn);
            setList.Add(TERM_PROPS_ATTRIBS[9], internalJumper);

            return updateRecord(catName, setList, whereList);
        }

        public bool deleteTermPropsRecord(CatalogItemID catId)
        {
            string catName = DbCatalogStoreUtility.getTermPropsCategoryName(catId);

            Collection<Tuple<string, string, CompareOperator>> whereList =
                new Collection<Tuple<string, string, CompareOperator>>();

            whereList.Add(new Tuple<string, string, CompareOperator>(TERM_PROPS_ATTRIBS[1],
                                                                        catId.Manufacturer, CompareOperator.Equal));
            whereList.Add(new Tuple<string, string, CompareOperator>(TERM_PROPS_ATTRIBS[2],
                                                                        catId.CatalogNumber, CompareOperator.Equal));
            whereList.Add(new Tuple<string, string, CompareOperator>(TERM_PROPS_ATTRIBS[3],
                                                                        catId.AssemblyCode, CompareOperator.Equal));
            // Deletes the row matched by manufacturer, catalog and assembly code in the table
            // named for this item.
            return deleteRecord(catName, whereList);
        }

        private void commitTermPropsChanges(DataTable modifiedTable)
        {
            if (modifiedTable != null && modifiedTable.Rows != null &&
                    modifiedTable.Rows.Count > 0)
            {
                // Positions of the six terminal columns, counted from the end of the category's
                // own columns.
                int levIdx = getExtendedAttributeIndex(ExtendedEditAttrib.TERMPROP_LEVELS);
                int levDescIdx = getExtendedAttributeIndex(ExtendedEditAttrib.TERMPROP_LEVEL_DESC);
                int pinLIdx = getExtendedAttributeIndex(ExtendedEditAttrib.TERMPROP_TPINL);
                int pinRIdx = getExtendedAttributeIndex(ExtendedEditAttrib.TERMPROP_TPINR);
                int wpcIdx = getExtendedAttributeIndex(ExtendedEditAttrib.TERMPROP_WIRE_CONN);
                int jumpIdx = getExtendedAttributeIndex(ExtendedEditAttrib.TERMPROP_INT_JUMPER);

                DataRowVersion rowVersion = DataRowVersion.Default;

                List<String> termPropsTableNames = new List<string>();
                // Lists the existing terminal tables so a missing destination is created from the
                // template at most once per commit.
                getTermPropsCategoryNames(ref termPropsTableNames);

                //Phase 1. Handle Deleted
                foreach (DataRow row in modifiedTable.Rows)
                {
                    if (row.RowState == DataRowState.Deleted)
                    {
                        // A deleted row's key comes from its Original version, and its terminal
                        // record is removed.
                        rowVersion = DataRowVersion.Original;

                        CatalogItemID oldCatId = new CatalogItemID();
                        oldCatId.CatalogNumber = row[0, rowVersion].ToString();
                        oldCatId.Manufacturer = row[1, rowVersion].ToString();
                        oldCatId.AssemblyCode = row[7, rowVersion].ToString();

                        deleteTermPropsRecord(oldCatId);
                    }
                }
                //Phase 2. Handle Changes
                foreach (DataRow row in modifiedTable.Rows)
                {
                    if (row.RowState == DataRowState.Modified)
                    {
                        rowVersion = DataRowVersion.Original;

                        CatalogItemID oldCatId = new CatalogItemID();
                        oldCatId.CatalogNumber = row[0, rowVersion].ToString();
                        oldCatId.Manufacturer = row[1, rowVersion].ToString();
                        oldCatId.AssemblyCode = row[7, rowVersion].ToString();

                        rowVersion = DataRowVersion.Default;

                        CatalogItemID newCatId = new CatalogItemID();
                        newCatId.CatalogNumber = row[0, rowVersion].ToString();
                        newCatId.Manufacturer = row[1, rowVersion].ToString();
                        newCatId.AssemblyCode = row[7, rowVersion].ToString();


                        // The destination table is derived from the row's current key, not its old
                        // one.
                        string catName = DbCatalogStoreUtility.getTermPropsCategoryName(newCatId);
                        if (!termPropsTableNames.Contains(catName))
                        {//ensure we have a destination
                            // A missing table is created by copying _TERMPROPS with contentsToo
                            // left at true; if the copy fails, the row is skipped.
                            if (!copyCategory(TERM_PROPS_TEMPLATE_CATEGORY, catName))
                            {
                                continue;
                            }
                            termPropsTableNames.Add(catName);
                        }
                        // Replace deletes under the old key and inserts the current values. An
                        // insert with all six fields blank writes nothing, so clearing the fields
                        // removes the record.
                        replaceTermPropsRecord(oldCatId, newCatId, row[levIdx, rowVersion].ToString(),
                                               row[levDescIdx, rowVersion].ToString(),
                                               row[pinLIdx, rowVersion].ToString(), row[pinRIdx, rowVersion].ToString(),
                                               row[wpcIdx, rowVersion].ToString(), row[jumpIdx, rowVersion].ToString());
                    }
                }

                //3. Insertions
                foreach (DataRow row in modifiedTable.Rows)
                {
                    if (row.RowState == DataRowState.Added)
                    {
                        rowVersion = DataRowVersion.Default;

                        CatalogItemID newCatId = new CatalogItemID();
                        newCatId.CatalogNumber = row[0, rowVersion].ToString();
                        newCatId.Manufacturer = row[1, rowVersion].ToString();
                        newCatId.AssemblyCode = row[7, rowVersion].ToString();

                        string catName = DbCatalogStoreUtility.getTermPropsCategoryName(newCatId);
                        if (!termPropsTableNames.Contains(catName))
                        {//ensure we have a destination
                            if (!copyCategory(TERM_PROPS_TEMPLATE_CATEGORY, catName))
                            {
                                continue;
                            }
                            termPropsTableNames.Add(catName);
                        }
                        // Added rows insert their current values; a row with all six fields blank
                        // writes nothing.
                        insertTermPropsRecord(newCatId, row[levIdx, rowVersion].ToString(),
                                              row[levDescIdx, rowVersion].ToString(),
                                              row[pinLIdx, rowVersion].ToString(), row[pinRIdx, rowVersion].ToString(),
                                              row[wpcIdx, rowVersion].ToString(), row[jumpIdx, rowVersion].ToString());
                    }
                }
            }
        }

        public bool insertPinListRecord(CatalogItemID catId, String coilPins, String pinList,
                                            String peerCoilPins, String peerPinList)
        {
            //This is a swollen case where the if-stmt can be ommitted
            // but I've written this way for better readability
            if (!String.IsNullOrWhiteSpace(coilPins) ||
                    !String.IsNullOrWhiteSpace(pinList) ||
                        !String.IsNullOrWhiteSpace(peerCoilPins) ||
                            !String.IsNullOrWhiteSpace(peerPinList))
            {
                // Written only when at least one of the four pin fields is non-blank, into the
                // pin-list table that the utility names for this item; RECNUM is not supplied.
                string catName = DbCatalogStoreUtility.getPinListCategoryName(catId);

                OrderedDictionary values = new OrderedDictionary();
                values.Add(PINLIST_ATTRIBS[1], catId.Manufacturer);
                values.Add(PINLIST_ATTRIBS[2], catId.CatalogNumber);
                values.Add(PINLIST_ATTRIBS[3], catId.AssemblyCode);
                values.Add(PINLIST_ATTRIBS[4], coilPins);
                values.Add(PINLIST_ATTRIBS[5], pinList);
                values.Add(PINLIST_ATTRIBS[6], peerCoilPins);
                values.Add(PINLIST_ATTRIBS[7], peerPinList);

                return insertRecord(catName, values);
            }
            return false;
        }

        public bool replacePinListRecord(CatalogItemID oldCatId, CatalogItemID newCatId, String coilPins, String pinList,
                                            String peerCoilPins, String peerPinList)
        {
            // Deletes under the old key without checking the result, then inserts under the new
            // one; with all four fields blank the record is removed and not written again.
            deletePinListRecord(oldCatId);
            return insertPinListRecord(newCatId, coilPins, pinList, peerCoilPins, peerPinList);
        }

        public bool updatePinListRecord(CatalogItemID catId, String coilPins, String pinList,
                                            String peerCoilPins, String peerPinList)
        {
            // Matches manufacturer, catalog and assembly code and sets the four pin-list fields.
            string catName = DbCatalogStoreUtility.getPinListCategoryName(catId);

            Collection<Tuple<string, string, CompareOperator>> whereList =
                new Collection<Tuple<string, string, CompareOperator>>();

            whereList.Add(new Tuple<string, string, CompareOperator>(PINLIST_ATTRIBS[1],
                                                                        catId.Manufacturer, CompareOperator.Equal));
            whereList.Add(new Tuple<string, string, CompareOperator>(PINLIST_ATTRIBS[2],
                                                                        catId.CatalogNumber, CompareOperator.Equal));
            whereList.Add(new Tuple<string, string, CompareOperator>(PINLIST_ATTRIBS[3],
                                                                        catId.AssemblyCode, CompareOperator.Equal));

            OrderedDictionary setList = new OrderedDictionary();
            setList.Add(PINLIST_ATTRIBS[4], coilPins);
            setList.Add(PINLIST_ATTRIBS[5], pinList);
            setList.Add(PINLIST_ATTRIBS[6], peerCoilPins);
            setList.Add(PINLIST_ATTRIBS[7], peerPinList);

            return updateRecord(catName, setList, whereList);
        }

        public bool deletePinListRecord(CatalogItemID catId)
        {
            string catName = DbCatalogStoreUtility.getPinListCategoryName(catId);

            Collection<Tuple<string, string, CompareOperator>> whereList =
                new Collection<Tuple<string, string, CompareOperator>>();

            whereList.Add(new Tuple<string, string, CompareOperator>(PINLIST_ATTRIBS[1],
                                                                        catId.Manufacturer, CompareOperator.Equal));
            whereList.Add(new Tuple<string, string, CompareOperator>(PINLIST_ATTRIBS[2],
                                                                        catId.CatalogNumber, CompareOperator.Equal));
            whereList.Add(new Tuple<string, string, CompareOperator>(PINLIST_ATTRIBS[3],
                                                                        catId.AssemblyCode, CompareOperator.Equal));
            // Deletes the row matched by manufacturer, catalog and assembly code in the pin-list
            // table named for this item.
            return deleteRecord(catName, whereList);
        }

        private void commitPinListChanges(DataTable modifiedTable)
        {
            if (modifiedTable != null && modifiedTable.Rows != null &&
                    modifiedTable.Rows.Count > 0)
            {
                // Positions of the four appended pin-list columns in the edit table.
                int coilIdx = getExtendedAttributeIndex(ExtendedEditAttrib.COILPINS);
                int plIdx = getExtendedAttributeIndex(ExtendedEditAttrib.PINLIST);
                int peerCoilIdx = getExtendedAttributeIndex(ExtendedEditAttrib.PEER_COILPINS);
                int peerPLIdx = getExtendedAttributeIndex(ExtendedEditAttrib.PEER_PINLIST);

                DataRowVersion rowVersion = DataRowVersion.Default;

                List<String> pinListTableNames = new List<string>();
                // Lists the existing pin-list tables so a missing destination is copied from
                // _PINLIST at most once per commit.
                getPinlistCategoryNames(ref pinListTableNames);

                //Phase 1. Handle Deleted
                foreach (DataRow row in modifiedTable.Rows)
                {
                    if (row.RowState == DataRowState.Deleted)
                    {
                        rowVersion = DataRowVersion.Original;

                        CatalogItemID oldCatId = new CatalogItemID();
                        oldCatId.CatalogNumber = row[0, rowVersion].ToString();
                        oldCatId.Manufacturer = row[1, rowVersion].ToString();
                        oldCatId.AssemblyCode = row[7, rowVersion].ToString();

                        deletePinListRecord(oldCatId);
                    }
                }
                
                //Phase 2. Migrate the contents of the existing table to the new one
                // and delete the reference to the original catalog
                foreach (DataRow row in modifiedTable.Rows)
                {
                    if (row.RowState == DataRowState.Modified)
                    {
                        rowVersion = DataRowVersion.Original;

                        CatalogItemID oldCatId = new CatalogItemID();
                        oldCatId.CatalogNumber = row[0, rowVersion].ToString();
                        oldCatId.Manufacturer = row[1, rowVersion].ToString();
                        oldCatId.AssemblyCode = row[7, rowVersion].ToString();

                        rowVersion = DataRowVersion.Default;

                        CatalogItemID newCatId = new CatalogItemID();
                        newCatId.CatalogNumber = row[0, rowVersion].ToString();
                        newCatId.Manufacturer = row[1, rowVersion].ToString();
                        newCatId.AssemblyCode = row[7, rowVersion].ToString();


                        // The destination table is derived from the row's current key; a missing
                        // one is copied from the template, and if that copy fails the row is
                        // skipped.
                        string catName = DbCatalogStoreUtility.getPinListCategoryName(newCatId);
                        if (!pinListTableNames.Contains(catName))
                        {//ensure we have a destination
                            if (!copyCategory(PINLIST_TEMPLATE_CATEGORY, catName))
                            {
                                continue;
                            }
                            pinListTableNames.Add(catName);
                        }
                        // Moves the pin list to the current key with the row's current values.
                        replacePinListRecord(oldCatId, newCatId, row[coilIdx, rowVersion].ToString(),
                                            row[plIdx, rowVersion].ToString(),
                                            row[peerCoilIdx, rowVersion].ToString(), row[peerPLIdx, rowVersion].ToString());
                    }
                }

                //3. Insertions
                foreach (DataRow row in modifiedTable.Rows)
                {
                    if (row.RowState == DataRowState.Added)
                    {
                        rowVersion = DataRowVersion.Default;

                        CatalogItemID newCatId = new CatalogItemID();
                        newCatId.CatalogNumber = row[0, rowVersion].ToString();
                        newCatId.Manufacturer = row[1, rowVersion].ToString();
                        newCatId.AssemblyCode = row[7, rowVersion].ToString();

                        string catName = DbCatalogStoreUtility.getPinListCategoryName(newCatId);
                        if (!pinListTableNames.Contains(catName))
                        {//ensure we have a destination
                            if (!copyCategory(PINLIST_TEMPLATE_CATEGORY, catName))
                            {
                                continue;
                            }
                            pinListTableNames.Add(catName);
                        }
                        // Added rows insert their current values; all four blank writes nothing.
                        insertPinListRecord(newCatId, row[coilIdx, rowVersion].ToString(),
                                            row[plIdx, rowVersion].ToString(),
                                            row[peerCoilIdx, rowVersion].ToString(), row[peerPLIdx, rowVersion].ToString());
                    }
                }
            }
        }

        /// <summary>
        /// Gets the index of the extended attribute in a edit table.
        /// </summary>
        /// <param name="attrib">AUTO_RECORD, COILPINS, PINLIST...</param>
        /// <returns>-1 if the edit table doesn't exist, otherwise returns the index.</returns>
        public int getExtendedAttributeIndex(ExtendedEditAttrib attrib)
        {
            if (this.mCurEditTable == null)
            {
                return -1;
            }
            // The enum's integer value is added to the count of the category's own columns, so
            // each extended index follows from the order in which the append methods added the
            // columns.
            return this.mNumCompAttribs + (int)attrib;
        }
        #endregion // UpdatingMethods

        #region LowLevelSQL

        public bool insertRecord(String catName, OrderedDictionary newValues)
        {
            string query = null;
            string queryValues = null;
            // The builder turns the ordered pairs into a column list and a value list; both must
            // be non-blank, or nothing runs and the result is false.
            if (queryBuilder.BuildQueryValuesExpression(newValues, out query, out queryValues) &&
                    !string.IsNullOrWhiteSpace(query) && !string.IsNullOrWhiteSpace(queryValues))
            {
                string queryQuery = queryBuilder.BuildInsertQuery(catName, query, queryValues);
                int recordsAffected = 0;

                if (mDbStore.executeNonQuery(queryQuery, ref recordsAffected))
                {
                    return true;
                }
            }
            return false;
        }

        public bool updateRecord(String catName, OrderedDictionary setValues,
                                 Collection<Tuple<string, string, CompareOperator>> whereValues)
        {
            string setString = queryBuilder.BuildQuerySetExpression(setValues);
            string whereString = queryBuilder.BuildQueryWhereExpression(null, whereValues, WhereUnionOp.And);

            // Table, SET and WHERE text must all be non-blank, so a blank WHERE never leads to an
            // UPDATE of the whole table.
            if (!string.IsNullOrWhiteSpace(catName) && !string.IsNullOrWhiteSpace(setString) && !string.IsNullOrWhiteSpace(whereString))
            {
                string updateQuery = queryBuilder.BuildUpdateQuery(catName, setString, whereString);
                int recordsAffected = 0;
                if (mDbStore.executeNonQuery(updateQuery, ref recordsAffected))
                {
                    return true;
                }
            }
            return false;
        }

        public bool deleteRecord(String catName,
                                    Collection<Tuple<string, string, CompareOperator>> whereValues)
        {
            string whereString = queryBuilder.BuildQueryWhereExpression(null, whereValues, WhereUnionOp.And);

            // Table and WHERE text must be non-blank, so a blank WHERE never leads to a DELETE of
            // the whole table.
            if (!string.IsNullOrWhiteSpace(catName) && !string.IsNullOrWhiteSpace(whereString))
            {
                string query = queryBuilder.BuildDeleteQuery(catName, whereString);
                int recordsAffected = 0;
                if (mDbStore.executeNonQuery(query, ref recordsAffected))
                {
                    return true;
                }
            }
            return false;
        }

        #endregion // LowLevelSQL

        #region UtilityFunctions

        protected bool fillPinlistRecordsQuick()
        {
            // No worker, so progress and cancel checks are skipped; 10 and 90 only feed the
            // step-size division.
            return fillPinlistRecords(null, null, 10, 90);
        }

        /// <summary>
        /// Fills the terminal properties columns of the edit table, one record at a time.
        /// </summary>
        /// <param name="startIndex"></param>
        /// <returns></returns>
        protected bool fillTerminalPropsRecordsQuick(int startIndex)
        {
            // One id object is reused and overwritten for every row.
            CatalogItemID itemId = new CatalogItemID();

            foreach (DataRow record in mCurEditTable.Rows)
            {
                itemId.CatalogNumber = record[0].ToString();
                itemId.Manufacturer = record[1].ToString();
                itemId.AssemblyCode = record[7].ToString();

                DataTable dtTermProp = new DataTable();
                getTermPropRecord(itemId, ref dtTermProp);

                if (dtTermProp.Rows.Count > 0)
                {
                    DataRow termProp = dtTermProp.Rows[0];
                    for (int i = 0; i < 6; i++)
                    {
                        // The six fields are written from startIndex on; rows with no terminal
                        // record keep their current values.
                        record[startIndex + i] = termProp[i].ToString();
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Fills the terminal properties columns of the edit table per manufacturer, reporting progress to the worker.
        /// </summary>
        /// <param name="bgWorker"></param>
        /// <param name="workEvArgs"></param>
        /// <param name="startIndex"></param>
        /// <param name="startProg"></param>
        /// <param name="endProg"></param>
        /// <returns></returns>
        protected bool fillTerminalPropsRecords(BackgroundWorker bgWorker, DoWorkEventArgs workEvArgs,
                                                       int startIndex, int startProg, int endProg)
        {
            //Since we are reading with indexAsmCode from another table,
            //having just three attributes that need to be read, we can optimize
            //for the process by dictionarizing the table and reading the dictionary
            //during attrib merge

            int totalRecords = mCurEditTable.Rows.Count;
            int recordCount = 0;
            // Rows per progress step; endProg must differ from startProg.
            int incFactor = totalRecords / (endProg - startProg);

            // Distinct manufacturers are taken by the MANUFACTURER column name rather than by
            // position.
            DataTable mfgTable = mCurEditTable.DefaultView.ToTable(true, "MANUFACTURER");
            DataTable dtTermProps = new DataTable();
            dtTermProps.MinimumCapacity = 50000;

            string whereTemplate = "[CATALOG]={0} AND [ASSEMBLYCODE]";

            DataView catalogs = mCurEditTable.DefaultView;

            foreach (DataRow mfg in mfgTable.Rows)
            {
                dtTermProps.Clear();
                string mfgName = mfg[0] as string;

                // Every terminal row of the manufacturer is read once and then searched in memory;
                // a manufacturer with none is skipped.
                getTermPropRecords(mfgName, ref dtTermProps);
                if (dtTermProps.Rows.Count == 0) continue;

                // The default view is filtered to this manufacturer. Only terminal columns change
                // in the loop, not MANUFACTURER, so no row leaves the filter while it is
                // enumerated.
                catalogs.RowFilter = string.Format("[MANUFACTURER]={0}",
                                    queryBuilder.GetQuotedValueForFilterExpression(mfgName, false));


                foreach (var catalog in catalogs)
                {
                    DataRow record = ((DataRowView)catalog).Row;
                    string assmCode = record[7].ToString();
                    // The in-memory filter tests catalog number and assembly code; a blank
                    // assembly code becomes IS NULL.
                    string where = string.Format(whereTemplate,
                                   queryBuilder.GetQuotedValueForFilterExpression(record[0].ToString(), false));

                    where += !string.IsNullOrWhiteSpace(assmCode) ?
                             string.Format("={0}", queryBuilder.GetQuotedValueForFilterExpression(assmCode, false)) :
                             string.Format(" IS NULL");

                    // When several terminal rows match, they are sorted by CATALOG and the first
                    // is used.
                    DataRow[] results = dtTermProps.Select(where, "CATALOG ASC");

                    if (results.Length != 0)
                    {
                        for (int i = 0; i < 6; i++)
                        {
                            // Columns 2 to 7 of the terminal row hold the six fields; as string
                            // gives null for DBNull.
                            record[startIndex + i] = results[0][i + 2] as string;
                        }
                    }
                    if (bgWorker != null)
                    {
                        if (incFactor > 0 && (++recordCount % incFactor) == 0)
                        {
                            if (bgWorker.CancellationPending)
                            {
                                workEvArgs.Cancel = true;
                                return false;
                            }
                            System.Threading.Thread.Sleep(5);
                            // Progress moves startProg directly, once per incFactor rows across
                            // all manufacturers.
                            bgWorker.ReportProgress(++startProg);
                        }
                    }
                }
                // The filter is removed after each manufacturer, so the default view is left
                // unfiltered at the end.
                catalogs.RowFilter = null;
            }
            return true;
        }

        protected bool getSymbolNames(String catName, CatalogItemID catId, bool is2D,
                                        out OrderedDictionary blockNames)
        {
            blockNames = null;
            if (!catId.IsValid)
            { //dummy catalog 'null' -> implies has no 2d blocks
                return true;
            }
            // is2D picks the 2D or 3D symbol column, and the first matching row is read.
            string fieldName = is2D ? "[SYMBOL2D]" : "[SYMBOL3D]";
            string query = "SELECT TOP 1 {0} FROM {1} WHERE [MANUFACTURER]={2} AND [CATALOG]={3} AND [ASSEMBLYCODE] ";
            query = string.Format(query, fieldName,
                                   queryBuilder.GetDbSafeName(catName),
                                   queryBuilder.GetQuotedValue(catId.Manufacturer, false),
                                   queryBuilder.GetQuotedValue(catId.CatalogNumber, false));
            //Special handling of AssemblyCode column which may be null
            query += string.IsNullOrWhiteSpace(catId.AssemblyCode) ?
                        "IS NULL;" : string.Format("={0};", queryBuilder.GetQuotedValue(catId.AssemblyCode, false));

            DataTable data = new DataTable();
            try
            {
                if (!mDbStore.execQuery(query, ref data)) return false;
            }
            catch (AceDataAccessException e1)
            {
                return false;
            }
            // No matching row: true with null names.
            if (data.Rows.Count == 0) return true;
            string blkOrPartString = data.Rows[0][0].ToString();
            // The stored text is parsed by CatalogStringBuilder, the same class that builds it in
            // addSymbolName.
            blockNames = CatalogStringBuilder.ParseSymbolString(blkOrPartString);
            return true;
        }

        public void updateCachedSymbolNames(String catName, CatalogItemID catId, bool is2D,
                                            String blockName, DataView viewForUpdate)
        {
            DataTable mpTable = viewForUpdate.Table;
            // viewForUpdate must not be null; a table with no rows is left alone.
            if (mpTable.Rows.Count == 0)
                return;

            string where = "[MANUFACTURER]={0} AND [CATALOG]={1} AND [ASSEMBLYCODE]";
            where = string.Format(where,
                                    queryBuilder.GetQuotedValueForFilterExpression(catId.Manufacturer, false),
                                    queryBuilder.GetQuotedValueForFilterExpression(catId.CatalogNumber, false));
            //Special handling of AssemblyCode column which may be null
            where += string.IsNullOrWhiteSpace(catId.AssemblyCode) ?
                        " IS NULL" : string.Format("={0}",
                                            queryBuilder.GetQuotedValueForFilterExpression(catId.AssemblyCode, false));

            DataRow[] rows = mpTable.Select(where);
            if ((rows == null) || (rows.Length == 0)) return;

            // Positions 16 and 17 of the view's table are used as the 2D and 3D symbol columns,
            // and only the first matching row is changed.
            int blkOrPartIndex = is2D ? 16 : 17;
            rows[0][blkOrPartIndex] = blockName;
            // AcceptChanges commits every pending change in that table, not just this cell, so
            // those rows no longer show up in GetChanges.
            mpTable.AcceptChanges();
        }

        protected bool addSymbolName(String catName, CatalogItemID catId, bool is2D,
                                   OrderedDictionary symbolNames, DataView viewForUpdate = null)
        {
            // Replaces the whole symbol string of the matching row with one built from all the
            // given names.
            string query = "UPDATE {0} SET {1}={2} WHERE [MANUFACTURER]={3} AND [CATALOG]={4} AND [ASSEMBLYCODE] ";
            query = string.Format(query, queryBuilder.GetDbSafeName(catName),
                                   is2D ? "[SYMBOL2D]" : "[SYMBOL3D]",
                                   queryBuilder.GetQuotedValue(
                                                CatalogStringBuilder.GenerateSymbolString(symbolNames), false),
                                   queryBuilder.GetQuotedValue(catId.Manufacturer, false),
                                   queryBuilder.GetQuotedValue(catId.CatalogNumber, false));

            //Special handling of AssemblyCode column which may be null
            query += string.IsNullOrWhiteSpace(catId.AssemblyCode) ?
                        "IS NULL;" : string.Format("={0};", queryBuilder.GetQuotedValue(catId.AssemblyCode, false));

            int recordsAffected = 0;
            if (mDbStore.executeNonQuery(query, ref recordsAffected))
            {
                // The cached view is updated only after the database write succeeded.
                if (viewForUpdate != null)
                    updateCachedSymbolNames(catName, catId, is2D,
                                            CatalogStringBuilder.GenerateSymbolString(symbolNames), viewForUpdate);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Releases the edit table and all the edit state.
        /// </summary>
        protected void clearEditData()
        {
            // Resets every edit-session field. The conductor cache and event handler are dropped
            // so the next session starts fresh, and the disposed table must not be used through an
            // old view.
            this.mCurEditView = null;
            if (this.mCurEditTable != null)
            {
                this.mCurEditTable.Dispose();
                this.mCurEditTable = null;
            }
            this.mCurEditCatName = null;
            this.mCableEditTableEvents = null;
            this.mConductorLists = null;
        }
        #endregion // UtilityFunctions
    }
}

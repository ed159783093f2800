using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.IO;
using System.Linq;
using Autodesk.Electrical.Database;

namespace Autodesk.Electrical.SharedControl
{
    /// <summary>
    /// The catalog grid: the database and category it shows, its rows, the search and the edit rows.
    /// The host control draws it.
    /// </summary>
    public class CatalogGrid
    {
        public delegate void OnChangeDatabaseHandler(bool primary, string dbFile);

        /// <summary>
        /// Raised when the user switches between the primary and the secondary database.
        /// </summary>
        public event OnChangeDatabaseHandler OnChangeDatabase;

        private CataLogSearch m_search;

        private static CatalogGridViewModel ViewModel
        {
            get { return CatalogGridViewModel.GetInstance(true); }
        }

        /// <summary>The categories of the open database.</summary>
        internal string[] Categories { get; private set; } = new string[0];
        internal string Category { get; private set; }
        /// <summary>The rows shown (the edit rows while editing).</summary>
        internal DataView View { get; private set; }
        internal bool IsEditing { get; private set; }
        /// <summary>The row the user works on.</summary>
        internal DataRowView CurrentRow { get; set; }

        /// <summary>
        /// Opens the database the environment names (primary or secondary, as searched) and reads its categories.
        /// </summary>
        /// <returns>false when the database file does not exist</returns>
        internal bool OpenDatabase()
        {
            CatalogGridViewModel viewModel = ViewModel;
            string path = viewModel.GetDatabasePath(!viewModel.SearchSecDb);
            AccessDbCatalogStore store = viewModel.CatalogStore;
            store.disconnect();
            Close();
            if (!File.Exists(path))
                return false;
            store.FileName = path;
            store.connect();
            Dictionary<string, string> categories = null;
            store.getComponentCategoryNames(ref categories);
            Categories = categories == null ? new string[0] : categories.Keys.OrderBy(c => c).ToArray();
            return true;
        }

        /// <summary>
        /// Switches to the primary or the secondary database.
        /// </summary>
        internal void SwitchDatabase(bool primary)
        {
            ViewModel.SearchSecDb = !primary;
            if (OpenDatabase() && OnChangeDatabase != null)
                OnChangeDatabase(primary, ViewModel.GetDatabasePath(primary));
        }

        /// <summary>
        /// Reads a category in the background; <paramref name="loaded"/> runs (on a worker thread) when its rows are there.
        /// </summary>
        internal void SelectCategory(string category, Action loaded)
        {
            Category = category;
            View = null;
            ViewModel.CatalogStore.clearCachedTable(); // the store's view of the last category reads no rows of this one
            m_search = new CataLogSearch(ViewModel.CatalogStore);
            m_search.prepareSearch(category, delegate { loaded(); });
        }

        /// <summary>
        /// Shows the rows of the category that match the search text (all rows for an empty text).
        /// </summary>
        internal DataView Search(string text)
        {
            if (m_search == null)
                return null;
            if (string.IsNullOrWhiteSpace(text) || !m_search.executeSearch(text))
                View = ViewModel.CatalogStore.selectCatalogEntriesLocal(Category, string.IsNullOrWhiteSpace(text) ? string.Empty : "false");
            else
                View = m_search.ResultView;
            IsEditing = false;
            ViewModel.CurCatalogView = View;
            return View;
        }

        /// <summary>
        /// Starts or ends editing the rows shown; ending with <paramref name="save"/> writes the changes.
        /// </summary>
        internal DataView Edit(bool start, bool save)
        {
            AccessDbCatalogStore store = ViewModel.CatalogStore;
            if (start && !IsEditing && Category != null)
            {
                View = store.createEditView(null, null, Category, View, 0, null);
                IsEditing = View != null;
                return View;
            }
            if (IsEditing)
            {
                if (save)
                    store.acceptEditChanges();
                else
                    store.rejectEditChanges();
            }
            return Search(null);
        }

        /// <summary>
        /// The 2D symbols of a row, with the DWG files found in the libraries.
        /// </summary>
        internal IList<SymbolData> GetSymbols(RowInfo row)
        {
            List<SymbolData> symbols = new List<SymbolData>();
            OrderedDictionary names;
            CatalogItemID catId = new CatalogItemID(row.Mfg, row.CatalogNum, row.AssemblyCode);
            if (!ViewModel.CatalogStore.get2dBlockNames(row.FamilyName, catId, out names) || names == null)
                return symbols;
            CatalogGridEnv env = ViewModel.CatalogEnvironment;
            foreach (string name in names.Keys)
            {
                string path = null;
                if (env.DwgFileSearchMode == CatalogGridEnv.FileSearchMode.Anywhere && Path.IsPathRooted(name) && File.Exists(name))
                    path = name;
                foreach (string lib in env.LibraryFullPaths)
                {
                    string file = Path.Combine(lib, Path.HasExtension(name) ? name : name + ".dwg");
                    if (path == null && File.Exists(file))
                        path = file;
                }
                symbols.Add(new SymbolData(name, path));
            }
            return symbols;
        }

        /// <summary>
        /// The rows the grid showed when a browse began.
        /// </summary>
        public DataView GetOldDataGridContext()
        {
            return View;
        }

        /// <summary>
        /// Adds the symbol name to the 2D symbols of the row being edited.
        /// </summary>
        public void Update2DSymRowData(string symbolName)
        {
            if (!IsEditing || CurrentRow == null || string.IsNullOrEmpty(symbolName))
                return;
            OrderedDictionary names = CatalogStringBuilder.ParseSymbolString(CurrentRow["SYMBOL2D"].ToString()) ?? new OrderedDictionary();
            CatalogGridEnv env = ViewModel.CatalogEnvironment;
            bool outsideLibraries = env.DwgFileSearchMode == CatalogGridEnv.FileSearchMode.Anywhere && Path.IsPathRooted(symbolName) &&
                                    !env.LibraryFullPaths.Any(lib => Path.GetRelativePath(lib, symbolName) == Path.GetFileName(symbolName));
            names[outsideLibraries ? symbolName : Path.GetFileNameWithoutExtension(symbolName)] = null;   // a file picked elsewhere keeps its folder
            CurrentRow["SYMBOL2D"] = CatalogStringBuilder.GenerateSymbolString(names);
        }

        /// <summary>
        /// The catalog row of a category table.
        /// </summary>
        public static RowInfo GetRowInfo(string tableName, DataRow row)
        {
            RowInfo rowInfo = new RowInfo();
            rowInfo.FamilyName = tableName;
            rowInfo.CatalogNum = GetText(row, "CATALOG");
            rowInfo.Mfg = GetText(row, "MANUFACTURER");
            rowInfo.AssemblyCode = GetText(row, "ASSEMBLYCODE");
            rowInfo.AssemblyList = GetText(row, "ASSEMBLYLIST");
            rowInfo.Desc = GetText(row, "DESCRIPTION");
            rowInfo.TextVal = GetText(row, "TEXTVALUE");
            rowInfo.Weblink = GetText(row, "WEBLINK");
            return rowInfo;
        }

        private static string GetText(DataRow row, string column)
        {
            return row.Table.Columns.Contains(column) ? row[column].ToString() : string.Empty;
        }

        /// <summary>
        /// Drops the rows (the store is closed by its owner).
        /// </summary>
        internal void Close()
        {
            Categories = new string[0];
            Category = null;
            View = null;
            IsEditing = false;
            CurrentRow = null;
            m_search = null;
            ViewModel.CurCatalogView = null;
        }
    }
}

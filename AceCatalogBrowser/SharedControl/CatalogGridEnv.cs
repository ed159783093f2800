using System.Collections.Generic;

namespace Autodesk.Electrical.SharedControl
{
    /// <summary>
    /// The settings a catalog grid works with: its databases, symbol libraries and search options.
    /// The host fills them (CatalogGridHostControl.GetCatalogGridEnv) from its active project.
    /// </summary>
    public class CatalogGridEnv
    {
        /// <summary>
        /// Use of the secondary catalog database (project setting, cast from its number).
        /// </summary>
        public enum SecDbMode
        {
            /// <summary>
            /// These numbers are the values the project setting holds; keep them when adding
            /// members.
            /// </summary>
            None = 0,
            /// <summary>Search the secondary database first.</summary>
            Search = 1
        }

        /// <summary>
        /// Miscellaneous category preference (project setting, cast from its number).
        /// </summary>
        public enum MiscCatMode
        {
            /// <summary>
            /// Casting from the project's number also accepts numbers that have no named member
            /// here.
            /// </summary>
            Default = 0
        }

        /// <summary>
        /// Where the DWG files of the 2D symbols are looked for.
        /// </summary>
        public enum FileSearchMode
        {
            /// <summary>In the library folders only.</summary>
            Search,
            /// <summary>A symbol given with a full path is taken from there, others from the library folders.</summary>
            Anywhere
        }

        public Mode ModeType { get; set; }
        public string PrimaryDbFullPath { get; set; }
        public string SecondaryDbFullPath { get; set; }
        public string TemplateDbFullPath { get; set; }
        public SecDbMode SecondaryDatabaseOptions { get; set; }
        public MiscCatMode MiscCatPreference { get; set; }
        public bool MiscCatChanged { get; set; }
        public bool IsInventorMode { get; set; }
        public bool IsDisplay2DSymbols { get; set; }
        /// <summary>
        /// This is empty by default, never null. The DWG lookup walks these folders in order, and
        /// the first folder that holds the file is used.
        /// </summary>
        public IEnumerable<string> LibraryFullPaths { get; set; } = new string[0];
        public FileSearchMode DwgFileSearchMode { get; set; }
        public CatLkupData CatalogLookupData { get; set; }
    }
}

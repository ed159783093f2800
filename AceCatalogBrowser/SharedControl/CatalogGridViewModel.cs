using System.Data;
using Autodesk.Electrical.Database;

namespace Autodesk.Electrical.SharedControl
{
    /// <summary>
    /// The process-wide catalog state: the catalog store of the active project, its environment and the current view.
    /// </summary>
    public class CatalogGridViewModel
    {
        /// <summary>
        /// One instance per process. It stays null until GetInstance(true) runs, and
        /// ReleaseInstance sets it back to null.
        /// </summary>
        private static CatalogGridViewModel s_instance;

        private readonly AccessDbCatalogStore m_catalogStore = new AccessDbCatalogStore();
        private CatalogGridEnv m_catalogEnvironment;

        /// <summary>
        /// Returns the instance; a new one takes the active project's settings from the registered association host.
        /// </summary>
        public static CatalogGridViewModel GetInstance(bool create)
        {
            // With create false, a missing instance is not made and the caller gets null.
            if (s_instance == null && create)
            {
                s_instance = new CatalogGridViewModel();
                // This runs after s_instance is assigned, so anything it reads back through
                // GetInstance gets this instance and does not make a second one.
                AssociateSymbolHost.ApplyActiveProjectSettings();
            }
            return s_instance;
        }

        /// <summary>
        /// Closes the store and drops the instance.
        /// </summary>
        internal static void ReleaseInstance()
        {
            if (s_instance != null)
                s_instance.m_catalogStore.disconnect();
            s_instance = null;
        }

        /// <summary>
        /// The catalog store; its file is the database path of the environment.
        /// </summary>
        public AccessDbCatalogStore CatalogStore
        {
            get { return m_catalogStore; }
        }

        public CatalogGridEnv CatalogEnvironment
        {
            get { return m_catalogEnvironment; }
            set
            {
                m_catalogEnvironment = value;
                // Recomputed on every assignment. It is true only in Search mode with a non-empty
                // secondary path, and a null environment sets it to false.
                SearchSecDb = value != null && value.SecondaryDatabaseOptions == CatalogGridEnv.SecDbMode.Search &&
                              !string.IsNullOrEmpty(value.SecondaryDbFullPath);
            }
        }

        /// <summary>
        /// The rows the grid shows.
        /// </summary>
        public DataView CurCatalogView { get; internal set; }

        /// <summary>
        /// True while the secondary database is searched instead of the primary one.
        /// </summary>
        public bool SearchSecDb { get; internal set; }

        /// <summary>
        /// The path of the primary (<paramref name="primary"/> true) or secondary catalog database, "" when not set.
        /// </summary>
        public string GetDatabasePath(bool primary)
        {
            if (m_catalogEnvironment == null)
                return string.Empty;
            return (primary ? m_catalogEnvironment.PrimaryDbFullPath : m_catalogEnvironment.SecondaryDbFullPath) ?? string.Empty;
        }
    }
}

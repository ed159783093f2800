using System;

namespace Autodesk.Electrical.Database
{
    /// <summary>
    /// Singleton that makes the catalog stores of the active database mode.
    /// </summary>
    public sealed class CatalogStoreFactory
    {
        /// <summary>
        /// Lazy with its default mode builds the instance once, even under concurrent first access.
        /// </summary>
        private static readonly Lazy<CatalogStoreFactory> mFactory = new Lazy<CatalogStoreFactory>(() => { return new CatalogStoreFactory(); });
        public static CatalogStoreFactory Instance => mFactory.Value;

        private CatalogStoreFactory()
        {
        }

        /// <summary>The database mode of the catalog and footprint databases.</summary>
        public DbStoreMode DbMode { get; set; } = DbStoreMode.AccessMode;

        /// <summary>Access: the footprint database file; SQL Server: its connection string.</summary>
        public string FootprintDbConnString { get; set; }

        /// <summary>
        /// Resolved on each access, so changing DbMode switches the builder returned.
        /// </summary>
        public IQueryBuilder ActiveQueryBuilder => QueryBuilderMgr.Instance.GetInstance(DbMode);

        public ICatalogStore CreateCatalogStore(string connContext)
        {
            // Uses DbMode as it is at call time.
            return CreateCatalogStore(DbMode, connContext);
        }

        public ICatalogStore CreateCatalogStore(DbStoreMode mode, string connContext)
        {
            switch (mode)
            {
                case DbStoreMode.AccessMode:
                    return new AccessDbCatalogStore(connContext);
                case DbStoreMode.SqlServerMode:
                    return new SqlDbCatalogStore(connContext);
            }
            // Any other mode yields null, so callers must check the result.
            return null;
        }
    }
}

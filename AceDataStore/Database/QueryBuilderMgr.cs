/*
 * Maps a DbStoreMode to an IQueryBuilder for Access or SQL Server, returning null for any other
 * mode. GetInstance is reached through the lazily created Instance and hands back whatever each
 * builder's own GetInstance returns. The static Create builds a new builder configured with the
 * whitespace flag.
 */
using System;

namespace Autodesk.Electrical.Database
{
    internal sealed class QueryBuilderMgr
    {
        private static readonly Lazy<QueryBuilderMgr> mQueryBuilderMgr = new Lazy<QueryBuilderMgr>(() => { return new QueryBuilderMgr(); });
        public static QueryBuilderMgr Instance => mQueryBuilderMgr.Value;

        private QueryBuilderMgr()
        {
        }

        public IQueryBuilder GetInstance(DbStoreMode mode)
        {
            IQueryBuilder queryBuilder = null;
            switch (mode)
            {
                case DbStoreMode.AccessMode:
                    queryBuilder = AccessQueryBuilder.GetInstance();
                    break;

                case DbStoreMode.SqlServerMode:
                    queryBuilder = SqlQueryBuilder.GetInstance();
                    break;
            }

            return queryBuilder;
        }

        /// <summary>
        /// Static, so it needs no Instance; each call returns a separate builder, unlike
        /// GetInstance.
        /// </summary>
        public static IQueryBuilder Create(DbStoreMode mode, bool allowWhiteSpace)
        {
            IQueryBuilder queryBuilder = null;
            switch (mode)
            {
                case DbStoreMode.AccessMode:
                    queryBuilder = new AccessQueryBuilder(allowWhiteSpace);
                    break;

                case DbStoreMode.SqlServerMode:
                    queryBuilder = new SqlQueryBuilder(allowWhiteSpace);
                    break;
            }

            return queryBuilder;
        }
    }
}

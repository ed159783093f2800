using System;
using System.Collections.Generic;
using System.Data.OleDb;
using System.Data.Common;
#if !ACE_BUILD_SERVICES
using Autodesk.Electrical.AutoCAD.PlatformDbWrappers;
using Autodesk.Electrical.Util;
using Autodesk.Electrical.Database;
#else
using Autodesk.Electrical.Database;
#endif


namespace Autodesk.Electrical.Data
{
    /// <summary>
    /// Utility class to manage the access/MSSQL parity of 
    /// queries.
    /// </summary>
    class AccessDBProjectData : DBProjectData
    {
        static HashSet<String> shemaTables = null;
        static HashSet<String> schemaIndexes = null;

        /// <summary>
        /// Access Connection string
        /// </summary>
        public AccessDBProjectData(String connContext, Boolean enableCache = true, Boolean isConnectionPool = false)
            : base(DbStoreMode.AccessMode, connContext, enableCache, isConnectionPool)
        {

        }

        protected override HashSet<String> SchemaTables
        {
            get
            {
                return shemaTables;
            }
            set
            {
                shemaTables = value;
            }
        }

        protected override HashSet<String> SchemaIndexes
        {
            get
            {
                return schemaIndexes;
            }
            set
            {
                schemaIndexes = value;
            }
        }

        protected override String GetDataSchemaResourcePath()
        {
            return "Autodesk.Electrical.AceDataStore.Resources.MSAccessProjectDBStructure.txt";
        }

        protected override String GetUpdateDataSchemaResourcePath()
        {
            return "Autodesk.Electrical.AceDataStore.Resources.MSAccessProjectDBUpdateQueries.txt";
        }
    }
}

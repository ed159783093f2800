/*
 * Specializes DbCatalogStoreImpl for SQL Server. The base class is built in SqlServerMode, and the
 * overrides supply a fixed page size, space-free index names, T-SQL CREATE TABLE commands for new
 * and miscellaneous category tables, and direct access to the store's command timeout. Both table
 * builders flatten a verbatim template, fill its placeholders with string.Format and run the
 * result through DbStore.executeNonQuery, returning only its success flag.
 */
using System;
using System.Data.Common;
using System.Text;
using AcDbStore = Autodesk.Electrical.Database.DataStore;

#region DERIVED_DB_STORE_IMPLEMENTATION

#region SQL_SERVER_IMPLEMENTATION
namespace Autodesk.Electrical.Database
{
    internal class SqlDbCatalogStoreImpl : DbCatalogStoreImpl
    {
        /// <summary>
        /// SqlDbCatalogStore passes itself here as Parent; the mode is fixed to SqlServerMode in
        /// both constructors.
        /// </summary>
        public SqlDbCatalogStoreImpl(ICatalogStore Parent)
            : base(Parent, DbStoreMode.SqlServerMode)
        { }

        public SqlDbCatalogStoreImpl(ICatalogStore Parent, string connString)
            : base(Parent, DbStoreMode.SqlServerMode, connString)
        { }

        /// <summary>
        /// Fixed value handed to the base class in place of its own page size.
        /// </summary>
        protected override int GetPageSize()
        {
            return 100000;
        }

        /// <summary>
        /// The catalog name is placed before the base name with a dollar sign between them, then
        /// every space in the result is replaced; for example, catName "Push Buttons" with base
        /// name "IDX" gives "Push_Buttons$IDX".
        /// </summary>
        protected override string indexNameFromCatName(string catName)
        {
            string prefix = base.indexNameFromCatName(catName);

            //to make catName safe for sql server, replace spaces with underscores
            StringBuilder sb = new StringBuilder(
                string.Format("{0}${1}", catName, prefix));

            sb.Replace(" ", "_");
            return sb.ToString(); ;
        }

        protected override bool createMiscCatTable(string miscCat)
        {
            // {0} receives miscCat exactly as passed, and this template defines no primary key
            // constraint; RECNUM is only an identity column starting at 1.
            const string createMiscCatTable = @"CREATE TABLE {0} (
            [CATALOG] nvarchar(60),
            [MANUFACTURER] nvarchar(24),
            [DESCRIPTION] nvarchar(150),
            [RATING] nvarchar(100),
            [TYPE] nvarchar(100),
            [MISCELLANEOUS1] nvarchar(100),
            [MISCELLANEOUS2] nvarchar(100),
            [ASSEMBLYCODE] nvarchar(60),
            [ASSEMBLYLIST] nvarchar(60),
            [ASSEMBLYQUANTITY] nvarchar(8),
            [USER1] nvarchar(100),
            [USER2] nvarchar(100),
            [USER3] nvarchar(100),
            [TEXTVALUE] nvarchar(255),
            [WEBLINK] nvarchar(255),
            [WDBLKNAM] nvarchar(60),
            [SYMBOL2D] nvarchar(max),
            [SYMBOL3D] nvarchar(max),
            [RECNUM] INT IDENTITY(1, 1) NOT NULL
            );";

            const String NEWLINE_STR = "\r\n";
            const String SPACE_STR = " ";

            // Any CRLF line breaks in the verbatim template become spaces, so the command is sent
            // as a single line.
            string _createMiscCatTable = createMiscCatTable.Replace(NEWLINE_STR, SPACE_STR);

            int n = 0;
            // n receives the count that executeNonQuery reports, but only the success flag is
            // returned.
            bool ok = DbStore.executeNonQuery(string.Format(_createMiscCatTable, miscCat), ref n);
            return ok;
        }

        public override bool createNewCatTable(string tableName)
        {
            //sql server db schema for category tables,    
            const string createTable = @"CREATE TABLE {0} (
                                [CATALOG] nvarchar(60),
                                [MANUFACTURER] nvarchar(24),
                                [DESCRIPTION] nvarchar(255),
                                [QUERY2] nvarchar(100),
                                [QUERY3] nvarchar(100),            
                                [MISC1] nvarchar(100),
                                [MISC2] nvarchar(100),
                                [ASSEMBLYCODE] nvarchar(60),
                                [ASSEMBLYLIST] nvarchar(60),
                                [ASSEMBLYQUANTITY] nvarchar(8),
                                [USER1] nvarchar(100),
                                [USER2] nvarchar(100),
                                [USER3] nvarchar(100),
                                [TEXTVALUE] nvarchar(255),
                                [WEBLINK] nvarchar(255),
                                [WDBLKNAM] nvarchar(60),
                                [SYMBOL2D] nvarchar(max),
                                [SYMBOL3D] nvarchar(max),
                                [RECNUM] INT IDENTITY(1, 1) NOT NULL,
                                constraint {1} PRIMARY KEY (RECNUM)
                            ) ;";

            const String NEWLINE_STR = "\r\n";
            const String SPACE_STR = " ";

            string _createTable = createTable.Replace(NEWLINE_STR, SPACE_STR);

            int n = 0;
            // Doubling ] keeps the name inside the T-SQL square brackets; for example, "a]b"
            // becomes table [a]]b] with key [PK_a]]b], and a null name gives [] and [PK_].
            tableName = (tableName ?? string.Empty).Replace("]", "]]");
            string pkName = string.Concat("[", "PK_", tableName, "]");
            tableName = "[" + tableName + "]";
            bool ok = DbStore.executeNonQuery(string.Format(_createTable, tableName, pkName), ref n);
            return ok;
        }

        /// <summary>
        /// Reads the timeout from DbStore each time, so a change made by setCommandTimeout is seen
        /// at once.
        /// </summary>
        public override int getCommandTimeout()
        {
            return DbStore.CommandTimeout;
        }

        public override void setCommandTimeout(int timeout)
        {
            DbStore.CommandTimeout = timeout;
        }
    }
    #endregion
}
#endregion

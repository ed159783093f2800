/*
 * Runs the catalog and footprint stores in SQL Server mode, where each connection string names a
 * file built from a test script plus the shared data-model script. The first test checks that
 * category names, entries, sub-assemblies, counts, local caching and footprint lookup give the
 * results the Access-mode test expects. The second checks that failed SQL surfaces as the store's
 * own exception types carrying the SQL Server error number, and that an unreachable database
 * raises a separate exception.
 */
using System.Data;
using Autodesk.Electrical.AceDataStore.Common;
using Autodesk.Electrical.Database;
using Xunit;

namespace AceDataStore.Tests
{
    /// <summary>SQL Server mode on the SqlClient stand-in (the database named by the connection string is a SQLite file).</summary>
    public class SqlServerModeTests
    {
        /// <summary>
        /// Builds the database from the given script, runs the data-model script on the same file,
        /// and returns a Data Source connection string pointing at it.
        /// </summary>
        internal static string SqlDb(string script)
        {
            string path = TestDb.Create(script);
            TestDb.Run(path, "sql_datamodel.sql");
            return "Data Source=" + path;
        }

        static CatalogItemID Id(string mfg, string cat, string assy = null) => new CatalogItemID(mfg, cat, assy);

        [Fact]
        public void SqlServer_mode_reads_the_catalog_and_footprints_as_Access_mode()
        {
            // Unlike the Access test there is no connect call; the store is queried straight after
            // construction.
            var store = new SqlDbCatalogStore(SqlDb("catalog.sql"));
            var descs = new Dictionary<string, string>();
            Assert.True(store.getComponentCategoryNames(ref descs));
            Assert.Equal("CR=Control relays", string.Join(" ", descs.Select(d => d.Key + "=" + d.Value)));
            Assert.Equal(new[] { "Contactor relay", "Relay with auxiliary contact", "Relay, 24VDC" },
                         store.getCatalogEntries("CR", new[] { Id("ab", "700-p200a1"), Id("AB", "700-P200A1", "KIT1"), Id("SIE", "3RH2122") }).Rows.Cast<DataRow>().Select(r => (string)r["DESCRIPTION"]).OrderBy(s => s, StringComparer.Ordinal));
            Assert.Equal(new[] { "AB 195-FA20 AUX20" }, store.getSubAssemblies(Id("AB", "700-P200A1", "KIT1"), "CR").Select(i => $"{i.Manufacturer} {i.CatalogNumber} {i.AssemblyCode}"));
            Assert.Equal(4, store.getCatalogRecordCount("CR"));
            // The first local select only starts caching and returns null; the filtered one
            // returns the cached view.
            Assert.Null(store.selectCatalogEntriesLocal("CR"));
            Assert.Equal(3, store.selectCatalogEntriesLocal("CR", "[MANUFACTURER]='AB'").Count);

            // The factory returns a general footprint store; the cast checks that SQL Server mode
            // yields the SQL store type.
            var footprints = (SqlDbFootprintStore)new FootprintStoreCreator().CreateFootprintStore(DbStoreMode.SqlServerMode, SqlDb("footprint.sql"));
            // Manufacturer plus catalog number and assembly code selects the kit's footprint block
            // name.
            Assert.Equal("FP_RELAY_KIT", footprints.getFootprintEntries("AB", new[] { new FootprintItemID("700-P200A1", "KIT1") }).Rows[0]["BLKNAM"]);
        }

        [Fact]
        public void Sql_errors_become_the_stores_exceptions()
        {
            var store = new SqlDbCatalogStore(SqlDb("catalog.sql"));
            // ErrorCode carries the SQL Server error number.
            Assert.Equal(208, Assert.Throws<AceDbSqlException>(() => store.getSchemaTable("NO_SUCH_CAT")).ErrorCode);   // invalid object name
            DataTable rows = null;                                                                                     // invalid column name: retried, then reported
            Assert.Equal(207, Assert.Throws<AceDbSqlException>(() => store.DbStore.execQuery("SELECT [NO_SUCH_COL] FROM [CR];", ref rows)).ErrorCode);
            Assert.Equal(207, Assert.Throws<AceDbSqlException>(() => store.DbStore.executeNonQueries(new[] { "UPDATE [CR] SET [NO_SUCH_COL] = 1;" })).ErrorCode);

            // A new GUID file name in the temp folder names no existing file, so connecting throws
            // the inaccessible-database exception rather than a SQL error.
            var missing = new SqlDbCatalogStore("Data Source=" + Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".db"));
            Assert.Throws<AceDbSqlDbInaccessibleException>(() => missing.DbStore.connect());
        }
    }
}

/*
 * Builds a footprint database from footprint.sql and opens it through FootprintStoreCreator, which
 * reads its path from the CatalogStoreFactory singleton. It then lists tables and schema, counts
 * and reads rows by item id, edits and inserts through an edit view, and adds a manufacturer
 * table.
 */
using System.Data;
using Autodesk.Electrical.Database;
using Xunit;

namespace AceDataStore.Tests
{
    /// <summary>The footprint database the store creator opens from the factory's settings.</summary>
    public class FootprintTests
    {
        /// <summary>
        /// A row without an assembly code shows as "700-P400A1/"; sorting makes row order
        /// irrelevant.
        /// </summary>
        static string Blocks(DataTable table) => string.Join(" ", table.Rows.Cast<DataRow>().Select(r => $"{r["CATALOG"]}/{r["ASSEMBLYCODE"]}={r["BLKNAM"]}").OrderBy(s => s));

        static IFootprintStore Open(string path)
        {
            // The path goes into a process-wide singleton, so every later CreateFootprintStore
            // uses it until it is set again.
            CatalogStoreFactory.Instance.FootprintDbConnString = path;
            return new FootprintStoreCreator().CreateFootprintStore();
        }

        [Fact]
        public void AccessDbFootprintStore_lists_reads_and_edits_footprints()
        {
            IFootprintStore store = Open(TestDb.Create("footprint.sql"));
            Assert.IsType<AccessDbFootprintStore>(store);
            // There is one table per manufacturer; "AB" is the only one in footprint.sql.
            Assert.Equal(new[] { "AB" }, store.getTableNames());
            Assert.Equal(new[] { "CATALOG", "ASSEMBLYCODE", "BLKNAM", "DESCRIPTION", "RECNUM" }, store.getTableSchema("AB").Columns.Cast<DataColumn>().Select(c => c.ColumnName));
            Assert.Equal(3, store.getFootprintRecordCount("AB"));

            // The lower-case catalog number still matches; the empty id matches nothing, so three
            // ids give two rows.
            FootprintItemID[] ids = { new FootprintItemID("700-p200a1"), new FootprintItemID("700-P200A1", "KIT1"), new FootprintItemID("") };
            DataTable entries = store.getFootprintEntries("AB", ids);
            Assert.Equal("700-P200A1/=FP_RELAY 700-P200A1/KIT1=FP_RELAY_KIT", Blocks(entries));
            Assert.Null(store.getFootprintEntries("NOSUCH", ids));            // a manufacturer without a footprint table

            DataView edit = store.createEditView("AB", entries.DefaultView);
            // Values are keyed by column name; the row with CATALOG 700-P200A1 and ASSEMBLYCODE
            // KIT1 gets the new BLKNAM. The insert gives no ASSEMBLYCODE, and its row reads back
            // with an empty one.
            Assert.True(store.updateEditTable(edit.Table, new Dictionary<string, string> { { "CATALOG", "700-P200A1" }, { "ASSEMBLYCODE", "KIT1" }, { "BLKNAM", "FP_KIT" } }));
            Assert.True(store.insertEditTable(edit.Table, new Dictionary<string, string> { { "CATALOG", "700-P400A1" }, { "BLKNAM", "FP_RELAY4" } }));
            Assert.True(store.acceptEditChanges());
            Assert.Equal("700-P200A1/KIT1=FP_KIT 700-P400A1/=FP_RELAY4",
                         Blocks(store.getFootprintEntries("AB", new[] { new FootprintItemID("700-P200A1", "KIT1"), new FootprintItemID("700-P400A1") })));

            // The new table shows up at once in getTableNames.
            Assert.True(store.createNewFootprintTable("PHX"));
            Assert.Contains("PHX", store.getTableNames());
        }
    }
}

/*
 * Runs the catalog store in Access mode against a database built from the catalog.sql script. One
 * store connects, lists categories, looks up entries, sub-assemblies and counts, caches a category
 * locally, adds 2D block names, edits rows through an edit view and commits them, then creates a
 * category table. The steps share that store and run in order, so later asserts depend on earlier
 * writes, such as the changed description and the added row. A second store from the factory then
 * checks that a failing statement is logged rather than thrown.
 */
using System.Collections.Specialized;
using System.Data;
using Autodesk.Electrical.Database;
using Xunit;

namespace AceDataStore.Tests
{
    /// <summary>The catalog database read and edited as AceCatalogBrowser and Mechatronics use it.</summary>
    public class CatalogStoreTests
    {
        /// <summary>
        /// Builds an item key from manufacturer, catalog number and an optional assembly code,
        /// which stays null when omitted.
        /// </summary>
        static CatalogItemID Id(string mfg, string cat, string assy = null) => new CatalogItemID(mfg, cat, assy);

        /// <summary>
        /// Joins an ordered dictionary's entries in insertion order as key=value pairs separated by
        /// semicolons, writing null for a missing value; for example HCR1→coil and HCR2→null give
        /// HCR1=coil;HCR2=null.
        /// </summary>
        static string Symbols(OrderedDictionary d) => string.Join(";", d.Cast<System.Collections.DictionaryEntry>().Select(e => e.Key + "=" + (e.Value ?? "null")));

        [Fact]
        public void AccessDbCatalogStore_reads_and_edits_the_catalog()
        {
            var store = new AccessDbCatalogStore(TestDb.Create("catalog.sql"));
            Assert.True(store.connect());

            // Filled by the store through ref; the same dictionary is passed again on the second
            // call below.
            var descs = new Dictionary<string, string>();
            Assert.True(store.getComponentCategoryNames(ref descs));
            Assert.Equal(new[] { "CR=Control relays" }, descs.Select(d => d.Key + "=" + d.Value));
            Assert.True(store.getComponentCategoryNames(ref descs));                // the first call made MISC_CAT
            Assert.Equal(new[] { "CR=Control relays", "MISC_CAT=Miscellaneous" }, descs.Select(d => d.Key + "=" + d.Value).OrderBy(s => s));

            // Lower-case keys still match, and a key with no row (XX NONE) adds nothing, so five
            // keys yield three rows.
            DataTable entries = store.getCatalogEntries("CR", new[] { Id("ab", "700-p200a1"), Id("AB", "700-P200A1", "kit1"), Id("SIE", "3RH2122"), Id("XX", "NONE"), Id("", "") });   // an invalid last item leaves no dangling OR
            Assert.Equal(new[] { "Contactor relay", "Relay with auxiliary contact", "Relay, 24VDC" }, entries.Rows.Cast<DataRow>().Select(r => (string)r["DESCRIPTION"]).OrderBy(s => s, StringComparer.Ordinal));
            Assert.Null(store.getCatalogEntry("NO_SUCH_CAT", Id("AB", "700-P200A1")));
            // The kit is requested here as KIT1 and above as kit1; either way one child item comes
            // back.
            Assert.Equal(new[] { "AB 195-FA20 AUX20" }, store.getSubAssemblies(Id("AB", "700-P200A1", "KIT1"), "CR").Select(i => $"{i.Manufacturer} {i.CatalogNumber} {i.AssemblyCode}"));
            // Four rows in CR while the AB filter below sees three, so one row is from another
            // manufacturer.
            Assert.Equal(4, store.getCatalogRecordCount("CR"));

            Assert.Null(store.selectCatalogEntriesLocal("CR"));                    // starts caching the category
            DataView view = store.selectCatalogEntriesLocal("CR", "[MANUFACTURER]='AB'");
            Assert.Equal(3, view.Count);
            // Passing the cached view lets the store update it as well; the null symbol list shows
            // up as HCR2=null below.
            Assert.True(store.add2dBlockNames("CR", Id("AB", "700-P200A1"), new[] { "HCR2" }, null, view));
            Assert.True(store.get2dBlockNames("CR", Id("AB", "700-P200A1"), out OrderedDictionary blocks));
            Assert.Equal("HCR1=coil;HCR2=null", Symbols(blocks));
            Assert.True(store.add2dBlockNames("CR", Id("SIE", "3RH2122"), new[] { "HCR3" }));    // no cached view to update

            DataView edit = store.createEditView(null, null, "CR", view, -1, null);
            // A null assembly code selects the base relay row rather than its kit.
            DataRowView relay = edit.Cast<DataRowView>().Single(r => r["CATALOG"].ToString() == "700-P200A1" && r["ASSEMBLYCODE"] is DBNull);
            Assert.Equal("A1,A2", relay["COILPINS"]);
            relay["DESCRIPTION"] = "Relay, 24VDC, 2 CO";
            relay.EndEdit();
            DataRowView added = edit.AddNew();
            added["CATALOG"] = "700-P400A1";
            added["MANUFACTURER"] = "SIE";                                  // its pin list goes to a copy of the template
            added["COILPINS"] = "A1,A2";
            added.EndEdit();
            // Commits the changed description and the new row together; the reads below confirm
            // each reached the database.
            Assert.True(store.acceptEditChanges());
            Assert.Equal("Relay, 24VDC, 2 CO", store.getCatalogEntry("CR", Id("AB", "700-P200A1")).Rows[0]["DESCRIPTION"]);
            Assert.Equal(1, store.getCatalogEntry("CR", Id("SIE", "700-P400A1")).Rows.Count);
            // The new row's pins are read back from the pin list table named after its
            // manufacturer.
            Assert.Equal("A1,A2", store.queryCatalogEntries("SELECT [COILPINS] FROM [_PINLIST_SIE] WHERE [CATALOG]='700-P400A1';").Rows[0][0]);

            Assert.True(store.createNewCatTable("NEW_CAT"));
            Assert.Contains("NEW_CAT", store.getCategoryNames());
            store.disconnect();

            var log = new Autodesk.Electrical.Data.ErrorDataLog();                  // a pooled connection is closed before the rollback
            DataStore pooled = DataStoreCreator.Instance.Create(DbStoreMode.AccessMode, TestDb.Create("catalog.sql"), log, false, false, true);
            Assert.True(pooled.connect());
            // The column does not exist, so the statement fails; the call returns false instead of
            // throwing and records the error in the log given at creation.
            Assert.False(pooled.executeNonQueries(new[] { "UPDATE [CR] SET [NO_SUCH_COL] = 1;" }));
            Assert.True(log.HasErrors);
        }
    }
}

/*
 * Builds a catalog from catalog.sql, prepares a search on the CR category, then checks which rows
 * each free-text search and each parametric search finds.
 */
using System.Data;
using Autodesk.Electrical.Database;
using Xunit;

namespace AceDataStore.Tests
{
    /// <summary>The catalog search on a cached category and by query.</summary>
    public class CatalogSearchTests
    {
        /// <summary>
        /// Sorting the pairs makes the check independent of row order; a row without an assembly
        /// code shows as "3RH2122/".
        /// </summary>
        static string Found(DataView view) => string.Join(" ", view.Cast<DataRowView>().Select(r => $"{r["CATALOG"]}/{r["ASSEMBLYCODE"]}").OrderBy(s => s));

        [Fact]
        public void CataLogSearch_finds_words_phrases_and_alternatives()
        {
            var store = new AccessDbCatalogStore(TestDb.Create("catalog.sql"));
            using var search = new CataLogSearch(store);
            Assert.True(search.prepareSearch("CR"));
            Assert.False(search.executeSearch("  "));                         // nothing to search for

            // Separate words must all match, a quoted phrase matches as a whole, and OR takes
            // either side; manufacturer and assembly code are searched as well as the text.
            Assert.True(search.executeSearch("relay"));                       // sub-assemblies (ASSEMBLYLIST set) left out
            Assert.Equal("3RH2122/ 700-P200A1/ 700-P200A1/KIT1", Found(search.ResultView));
            Assert.True(search.executeSearch("\"auxiliary contact\"", excludeSubassemblies: false));
            Assert.Equal("195-FA20/AUX20 700-P200A1/KIT1", Found(search.ResultView));
            Assert.True(search.executeSearch("sie OR kit1"));                   // a manufacturer, an assembly code
            Assert.Equal("3RH2122/ 700-P200A1/KIT1", Found(search.ResultView));
            Assert.False(search.executeSearch("relay 24VDC kit1"));            // every word must be found

            // The simple parametric search takes category, manufacturer and a catalog-number text
            // and lists the two 700 rows.
            Assert.True(search.executeParametricSearchSimple("CR", "AB", "700", null));
            Assert.Equal("700-P200A1/ 700-P200A1/KIT1", Found(search.ResultView));
            Assert.True(search.executeParametricSearch("CR", "SIE#\t#\t"));
            Assert.Equal("3RH2122/", Found(search.ResultView));
        }
    }
}

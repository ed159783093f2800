/*
 * Runs the catalog-browser plug-in end to end. The constructor gives each test a fresh project and
 * SQLite catalog, then initializes the extension application, and Dispose terminates it and clears
 * the project symbol. LISP tests pass a result buffer to AcadApp.Invoke, script the dialog answers
 * through console input, and then read SYMBOL2D straight from the catalog file. Grid tests drive
 * CatalogGrid directly and wait on an event for category loads. Console input, the active
 * document's LISP symbol and the view-model singleton are process-wide, so the assembly attribute
 * runs the tests one at a time.
 */
using System.Data;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Runtime;
using Autodesk.Electrical.AceCatalogBrowser;
using Autodesk.Electrical.SharedControl;
using Microsoft.Data.Sqlite;
using Xunit;
using AcadApp = Autodesk.AutoCAD.ApplicationServices.Core.Application;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace AceCatalogBrowser.Tests
{
    /// <summary>
    /// The plug-in in the host stand-in: loaded (ExtApp), its LISP functions called as the host calls them, on a test
    /// project whose catalog (&lt;project&gt;_cat.mdb beside the .wdp) is built from catalog.sql.
    /// </summary>
    public class PluginTests : IDisposable
    {
        private readonly IExtensionApplication m_app = new ExtApp();
        private readonly string m_catalog;

        public PluginTests()
        {
            // A new GUID folder per test keeps rows edited by one test out of every other test's
            // catalog.
            string dir = Path.Combine(Path.GetTempPath(), "AceCatalogBrowser.Tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            string project = Path.Combine(dir, "demo.wdp");
            // The project file stays empty; only its path matters, since the catalog is found
            // beside it as demo_cat.mdb.
            File.WriteAllText(project, "");
            m_catalog = Path.Combine(dir, "demo_cat.mdb");
            // With pooling off, disposing the connection closes the file instead of keeping it in
            // a pool.
            using (SqliteConnection conn = new SqliteConnection("Data Source=" + m_catalog + ";Pooling=False"))
            {
                conn.Open();
                using SqliteCommand cmd = conn.CreateCommand();
                // The whole schema and seed script runs as one command text.
                cmd.CommandText = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "catalog.sql"));
                cmd.ExecuteNonQuery();
            }
            // Set before Initialize so the registered host resolves this project's catalog, as the
            // load test checks.
            AcadApp.DocumentManager.MdiActiveDocument.SetLispSymbol("GBL_wd_prj", project);
            m_app.Initialize();
        }

        public void Dispose()
        {
            m_app.Terminate();
            AcadApp.DocumentManager.MdiActiveDocument.SetLispSymbol("GBL_wd_prj", null);
        }

        private static TypedValue Text(string value)
        {
            return new TypedValue((int)LispDataType.Text, value);
        }

        /// <summary>
        /// Runs a LISP function as the host does; the task dialogs it shows read their answers from <paramref name="answers"/>.
        /// </summary>
        private static TypedValue[] Lisp(string answers, params TypedValue[] call)
        {
            // Each newline-terminated line answers one dialog. An empty string leaves nothing to
            // read, so a test passes it when no question should be asked.
            Console.SetIn(new StringReader(answers));
            ResultBuffer result = AcadApp.Invoke(new ResultBuffer(call));
            // A null result buffer becomes null so tests can assert a nil answer.
            return result == null ? null : result.AsArray();
        }

        private string Symbol2D(string table, string catalog)
        {
            using SqliteConnection conn = new SqliteConnection("Data Source=" + m_catalog + ";Pooling=False");
            conn.Open();
            using SqliteCommand cmd = conn.CreateCommand();
            // The table is the family name (PB, CR). ExecuteScalar returns the first column of the
            // first row, and "as string" yields null for no row or a database null.
            cmd.CommandText = "SELECT SYMBOL2D FROM " + table + " WHERE CATALOG = $c";
            cmd.Parameters.AddWithValue("$c", catalog);
            return cmd.ExecuteScalar() as string;
        }

        [Fact]
        public void LoadRegistersTheHostsAndFollowsTheSystemVariables()
        {
            Assert.IsType<AssociateSymbolAceHost>(AssociateSymbolHost.Instance);
            // the registered host points the catalog state at the active project's catalog
            Assert.Equal(m_catalog, CatalogGridViewModel.GetInstance(true).CatalogStore.FileName);
            // Changing these system variables while loaded drives the plug-in's variable handling
            // before Terminate runs.
            AcadApp.SetSystemVariable("TILEMODE", (short)0);
            AcadApp.SetSystemVariable("CLEANSCREENSTATE", (short)1);

            m_app.Terminate();
            Assert.Null(AssociateSymbolHost.Instance);
            // GetInstance(false) only looks up the singleton, so null shows Terminate released it.
            Assert.Null(CatalogGridViewModel.GetInstance(false));
        }

        [Fact]
        public void AssociateSymbolStoresTheNameOnTheCatalogRowOnYes()
        {
            // 1001 answers Yes. The arguments are function, family, manufacturer, catalog number,
            // assembly code and symbol name.
            TypedValue[] result = Lisp("1001\n", Text("AEAssociateSymbol"), Text("PB"), Text("AB"), Text("800T-A"), Text(""), Text("HPB11"));

            // A single T atom is the success answer.
            Assert.Equal((int)LispDataType.T_atom, Assert.Single(result).TypeCode);
            Assert.Equal("HPB11", Symbol2D("PB", "800T-A"));
            // associated already: no question (no answer to read), nothing changes
            Lisp("", Text("AEAssociateSymbol"), Text("PB"), Text("ab"), Text("800t-a"), Text(""), Text("hpb11"));
            Assert.Equal("HPB11", Symbol2D("PB", "800T-A"));
        }

        [Theory]
        [InlineData("1002\n")] // No: insert without associating
        [InlineData("2\n")]    // Cancel
        public void AssociateSymbolStoresNothingWithoutYes(string answer)
        {
            Lisp(answer, Text("AEAssociateSymbol"), Text("PB"), Text("AB"), Text("800T-B"), Text(""), Text("HPB11"));
            // The seed data gives 800T-B the value HPB12, which must survive a No or a Cancel.
            Assert.Equal("HPB12", Symbol2D("PB", "800T-B"));
        }

        [Fact]
        public void AssociateBothOrientationsAddsTheOtherOrientation()
        {
            RowInfo row = new RowInfo { FamilyName = "PB", Mfg = "AB", CatalogNum = "800T-B", AssemblyCode = "" };
            Console.SetIn(new StringReader("1001\n"));
            // The final true argument adds the other orientation. The existing HPB12 stays first,
            // VPB11 is appended and then its counterpart HPB11, giving the three-entry list below.
            Assert.True(AssociateSymbolHost.Associate(row, new SymbolData("VPB11", null), null, null, true));
            Assert.Equal("HPB12;VPB11;HPB11", Symbol2D("PB", "800T-B"));
        }

        [Fact]
        public void AssociateSymbolWithTooFewArgumentsAnswersNil()
        {
            // Five values, one short of a full call, answer nil. 800T-A starts with no symbol, so
            // a null read shows nothing was stored.
            Assert.Null(Lisp("1001\n", Text("AEAssociateSymbol"), Text("PB"), Text("AB"), Text("800T-A"), Text("")));
            Assert.Null(Symbol2D("PB", "800T-A"));
        }

        [Fact]
        public void CatalogGridShowsTheRowsOfEachCategoryItSelects()
        {
            CatalogGrid grid = new CatalogGrid();
            Assert.True(grid.OpenDatabase());
            // PB repeats to check that reselecting a category reloads its rows; each category has
            // two rows in the seed data.
            foreach (string category in new[] { "PB", "CR", "PB" })
            {
                using ManualResetEventSlim loaded = new ManualResetEventSlim();
                grid.SelectCategory(category, loaded.Set);
                // The 10-second bound fails the test instead of hanging if the load never
                // completes.
                Assert.True(loaded.Wait(10000));
                Assert.Equal(2, grid.Search("").Count);
            }
        }

        [Fact]
        public void EditedRowKeepsTheFolderOfASymbolPickedOutsideTheLibraries()
        {
            string symbol = Path.Combine(Path.GetDirectoryName(m_catalog), "MYPB.dwg");
            File.WriteAllText(symbol, "");
            // Anywhere mode lets a drawing outside the symbol libraries be picked.
            CatalogGridViewModel.GetInstance(true).CatalogEnvironment.DwgFileSearchMode = CatalogGridEnv.FileSearchMode.Anywhere;
            CatalogGrid grid = new CatalogGrid();
            Assert.True(grid.OpenDatabase());
            using ManualResetEventSlim loaded = new ManualResetEventSlim();
            grid.SelectCategory("PB", loaded.Set);
            Assert.True(loaded.Wait(10000));
            grid.Search("");
            // Edit(true, false) opens editing and returns the rows to choose from; Edit(false,
            // true) below commits the change.
            grid.CurrentRow = grid.Edit(true, false).Cast<DataRowView>().Single(r => r["CATALOG"].ToString() == "800T-A");
            grid.Update2DSymRowData(symbol);
            grid.Edit(false, true);
            RowInfo row = new RowInfo { FamilyName = "PB", Mfg = "AB", CatalogNum = "800T-A", AssemblyCode = "" };
            // The stored image path keeps the full folder, not just the file name.
            Assert.Equal(symbol, Assert.Single(grid.GetSymbols(row)).ImagePath);
        }

        [Fact]
        public void CatLkupFindItemReturnsTheCatalogRow()
        {
            TypedValue[] result = Lisp("", Text("AECatLkupFindItem"), new TypedValue((int)LispDataType.ListBegin),
                Text("demo_cat"), Text("CR"), Text("700-p200a1"), Text("ab"), Text("KIT1"), new TypedValue((int)LispDataType.ListEnd));

            // Lower-case catalog and manufacturer still match, and the answer carries the stored
            // upper-case values.
            Assert.Equal(new[] { "demo_cat", "700-P200A1", "AB", "KIT1", "", "KIT", "", "1" }, result.Select(v => (string)v.Value));
        }

        [Fact]
        public void CatLkupFindItemAnswersNilForAnItemNotInTheCatalog()
        {
            // No AB-independent SIE row exists for this catalog number, so the lookup answers nil.
            Assert.Null(Lisp("", Text("AECatLkupFindItem"), new TypedValue((int)LispDataType.ListBegin),
                Text("demo_cat"), Text("CR"), Text("700-P200A1"), Text("SIE"), Text(""), new TypedValue((int)LispDataType.ListEnd)));
        }
    }
}

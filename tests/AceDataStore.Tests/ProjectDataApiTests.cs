/*
 * Runs ProjectDataManager in MS Access mode on project databases it makes itself inside GUID-named
 * folders under the current directory. The first test covers the drawing list: indexes,
 * properties, CRCs, settings, from-to flags, rename and delete. The second adds components, pins,
 * panel items, terminals and signals, then queries the related occurrences, loads a wire from
 * project_wires.sql and reads it back as a connection. The third checks that a folder that does
 * not exist gets no database and logs an error. DataMode and ConnectionContext are static, so each
 * test sets them first; xUnit runs the tests of one class one at a time.
 */
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using Autodesk.Electrical.Data;
using Xunit;
using P = Autodesk.Electrical.Data.ProjectPrimitives;

namespace AceDataStore.Tests
{
    /// <summary>
    /// The project data API (ProjectDataManager in MS Access mode) on a project database it makes
    /// from its embedded template and structure script. The manager upper-cases the MDB FOLDER and turns '/' into '\'
    /// (Windows paths): the tests give it a folder name beside the tests, which its rules accept.
    /// </summary>
    public class ProjectDataApiTests
    {
        /// <summary>
        /// Drawing ids use Windows paths; DWGNAME values are given with '/' and are expected back
        /// in this '\' form.
        /// </summary>
        const string Sch = @"C:\PROJ\SCH01.DWG", Pnl = @"C:\PROJ\PNL01.DWG";
        static readonly DrawingID SchId = new DrawingID(Sch), PnlId = new DrawingID(Pnl);

        /// <summary>MS Access mode on a new folder for the project databases.</summary>
        static string NewFolder()
        {
            // The name is upper-cased because the manager upper-cases the folder; it is relative,
            // so it lands in the current directory.
            string dir = "PRJ" + Guid.NewGuid().ToString("N").ToUpperInvariant();
            Directory.CreateDirectory(dir);
            ProjectDataManager.DataMode = DataMode.MSAccess;
            // The MDB FOLDER entry is where Create puts each project's database.
            ProjectDataManager.ConnectionContext = "MDB FOLDER=" + dir;
            return dir;
        }

        /// <summary>
        /// Sets each key's value on a new DataObject, in the order given.
        /// </summary>
        static DataObject<T> Row<T>(params (T key, string value)[] values) where T : Enum
        {
            var row = new DataObject<T>();
            foreach (var (key, value) in values)
                row.SetPropertyValue(key, value);
            return row;
        }

        static PropertiesTable Props(params string[][] rows)
        {
            // Each row is three strings, name first; the tests put some values in the second
            // column and others in the third.
            var table = new PropertiesTable(3);
            foreach (string[] row in rows)
                table.AddRow(row);
            return table;
        }

        /// <summary>
        /// Sorting the handles makes the expected strings independent of the order the queries
        /// return.
        /// </summary>
        static string Handles(IEnumerable<Occurrence> occs) => string.Join(" ", occs.Select(o => o.ID.EntityHandle).OrderBy(h => h));

        [Fact]
        public void ProjectDataManager_creates_a_project_database_and_keeps_its_drawings()
        {
            string folder = NewFolder();
            // The database is made as DEMO.mdb: the extension is dropped and the name upper-cased,
            // as the path on the next line shows.
            IProjectDataAPI data = ProjectDataManager.Create("demo.wdp");
            Assert.True(data.VerifyDataStructure());
            // The table is dropped behind the manager's back, so the next VerifyDataStructure has
            // to notice it is gone and make it again.
            TestDb.Run(Path.Combine(folder, "DEMO.mdb"), "DROP TABLE WNUM;");
            Assert.True(data.VerifyDataStructure());                        // makes the missing table again
            Assert.True(data.setDrawingIndex(SchId, 1));

            Assert.True(data.setDrawingIndex(PnlId, 2));
            Assert.True(data.setDrawingProperties(SchId, Props(new[] { "DWGIX", "1", "" }, new[] { "DWGNAME", "C:/PROJ/SCH01.DWG", "" },
                new[] { "STAMP", "2024-05-01 10:00:00", "" }, new[] { "SHEET", "", "01" }, new[] { "IEC_LOC", "", "CAB1" })));
            Assert.True(data.setDrawingProperties(PnlId, Props(new[] { "DWGIX", "2", "" }, new[] { "DWGNAME", "C:/PROJ/PNL01.DWG", "" },
                new[] { "STAMP", "2024-05-02 11:00:00", "" }, new[] { "SHEET", "", "02" }, new[] { "IEC_LOC", "", "CAB2" })));

            // DWGNAME was given with '/' and comes back as the '\' path in Sch.
            Assert.Equal(new[] { (1, Sch, "2024-05-01 10:00:00"), (2, Pnl, "2024-05-02 11:00:00") },
                         data.getAllDrawings().OrderBy(d => d.Index).Select(d => (d.Index, d.ID.DrawingPath, d.LastModifiedTime)));
            OrderedDictionary props = data.getDrawingProperties(PnlId, new Collection<string> { "SHEET", "IEC_LOC" });
            Assert.Equal(("02", "CAB2"), (props["SHEET"], props["IEC_LOC"]));

            Assert.True(data.setDrawingCRC(SchId, "1F2E"));
            Assert.Equal("1F2E", data.getDrawingCRC(SchId));
            // After the reset, every drawing's CRC reads "0", including PNL01, which never had one
            // set.
            Assert.True(data.resetCRC());
            Assert.Equal("0", data.getDrawingCRC(PnlId));

            Assert.True(data.UpdateSetting("IECmode", "0"));
            string value = null;
            Assert.True(data.GetSetting("IECmode", ref value));
            Assert.Equal("0", value);

            // The reset marks both drawings as needing the from-to update, and marking the update
            // done clears the list.
            Assert.True(data.resetFromToAll());
            Assert.Equal(new[] { Pnl, Sch }, data.getDrawingsReqFromToAllUpdate().Select(d => d.DrawingPath).OrderBy(p => p));
            Assert.True(data.setFromToAllUpdateDone());
            Assert.Empty(data.getDrawingsReqFromToAllUpdate());

            var renamed = new DrawingID(@"C:\PROJ\SCH01A.DWG");
            // The renamed drawing keeps index 1, and its stored name property follows the new
            // path.
            Assert.True(data.renameDrawing(SchId, renamed));
            Assert.Equal(1, data.getDrawingIndex(renamed));
            Assert.True(data.verifyDrawingNameProperty(renamed));

            // References are deleted before the drawing itself; SCH01A is the only name left.
            Assert.True(data.deleteAllReferencesToDrawing(PnlId));
            Assert.True(data.deleteDrawing(PnlId));
            Assert.Equal(new[] { $"1 {renamed.DrawingPath}" }, data.getAllDrawingNames().Select(d => $"{d.Key} {d.Value}"));
            Assert.False(data.ErrorDataLog.HasErrors);                       // every table the clean-up names is there
            // Remove drops the manager's entry for the project before the folder is deleted.
            Assert.True(ProjectDataManager.Remove("demo.wdp"));
            Directory.Delete(folder, true);
        }

        [Fact]
        public void Project_data_holds_components_terminals_signals_and_wires()
        {
            string folder = NewFolder();
            // A name without an extension gives WIRES.mdb.
            IProjectDataAPI data = ProjectDataManager.Create("WIRES");
            Assert.True(data.setDrawingIndex(SchId, 1));
            Assert.True(data.setDrawingIndex(PnlId, 2));

            // Both rows share tag CR1; kPar1Chld2 "1" marks the parent and "2" the child. The pin
            // rows point at the parent through kHdl "h=1A0".
            Assert.True(data.addObject(SchId, Row((P.Component.kPar1Chld2, "1"), (P.Component.kTagname, "CR1"), (P.Component.kEntityHandle, "h=1A0"),
                (P.Component.kCatalogNumber, "700-P200A1"), (P.Component.kManufacturer, "AB"), (P.Component.kDesc1, "CONTROL RELAY"))));
            Assert.True(data.addObject(SchId, Row((P.Component.kPar1Chld2, "2"), (P.Component.kTagname, "CR1"), (P.Component.kEntityHandle, "h=1B0"))));
            Assert.True(data.addObjects(SchId, new[] { Row((P.ComponentPins.kHdl, "h=1A0"), (P.ComponentPins.kTerm, "A1"), (P.ComponentPins.kXTermHdl, "h=1A1")),
                                                       Row((P.ComponentPins.kHdl, "h=1A0"), (P.ComponentPins.kTerm, "A2"), (P.ComponentPins.kXTermHdl, "h=1A2")) }));
            Assert.True(data.addObject(PnlId, Row((P.PanelComponent.kPar1Chld2, "1"), (P.PanelComponent.kTagname, "CR1"), (P.PanelComponent.kEntityHandle, "h=3A0"))));
            Assert.True(data.addObjects(SchId, new[] {
                Row((P.Terminal.kTagsTrip, "TB1"), (P.Terminal.kTermNumber, "1"), (P.Terminal.kLinkTerm, "LT1"), (P.Terminal.kEntityHandle, "h=4A0"), (P.Terminal.kPar1Chld2, "1"), (P.Terminal.kStripSequence, "1"), (P.Terminal.kTermLevel, "1")),
                Row((P.Terminal.kTagsTrip, "TB1"), (P.Terminal.kTermNumber, "2"), (P.Terminal.kLinkTerm, "LT2"), (P.Terminal.kEntityHandle, "h=4B0"), (P.Terminal.kPar1Chld2, "1"), (P.Terminal.kStripSequence, "2"), (P.Terminal.kTermLevel, "1")) }));
            Assert.True(data.addObject(PnlId, Row((P.PanelTerminal.kTagsTrip, "TB1"), (P.PanelTerminal.kTermNumber, "1"), (P.PanelTerminal.kLinkTerm, "LT1"),
                (P.PanelTerminal.kEntityHandle, "h=5A0"), (P.PanelTerminal.kPar1Chld2, "1"), (P.PanelTerminal.kStripSequence, "1"))));
            Assert.True(data.addObject(SchId, Row((P.Signal.kSignalCode, "X1"), (P.Signal.kType, "S"), (P.Signal.kEntityHandle, "h=7A0"))));
            Assert.True(data.addObject(PnlId, Row((P.Signal.kSignalCode, "X1"), (P.Signal.kType, "D"), (P.Signal.kEntityHandle, "h=7B0"))));

            OrderedDictionary occs = null;
            // occs[0] holds the CR1 occurrences; only the parent has CAT and pins, and a null Pins
            // list is printed as empty.
            Assert.True(data.getComponentOccs(SchId, OccType.GenericParent | OccType.GenericChild, true, new Collection<string> { "CAT", "DESC1" }, ref occs));
            var cr1 = ((Collection<ComponentOcc>)occs[0]).OrderBy(o => o.ID.EntityHandle).ToList();
            Assert.Equal(new[] { "h=1A0 GenericParent 700-P200A1 A1,A2", "h=1B0 GenericChild  " },
                         cr1.Select(o => $"{o.ID.EntityHandle} {o.OccurrenceType} {o.Attributes["CAT"]} {string.Join(",", o.Pins?.Select(p => p.Term) ?? new string[0])}"));
            // The child on the schematic and the panel occurrence of the same tag are related to
            // the parent; the parent itself is not in the list.
            Assert.Equal("h=1B0 h=3A0", Handles(data.getRelatedComponentOccs(OccType.GenericChild | OccType.GenericPanel, new OccID(Sch, "h=1A0"), false)));
            // Signals with the same code X1 pair the source on the schematic with the destination
            // on the panel.
            Assert.Equal("h=7B0", Handles(data.getRelatedComponentOccs(OccType.Destination, new OccID(Sch, "h=7A0"), false)));
            // Same strip gives the other terminal of TB1 and the panel terminal, leaving out h=4A0
            // itself. Same terminal gives terminal 1 in both drawings, h=4A0 included.
            Assert.Equal("h=4B0 h=5A0", Handles(data.getTerminalOccsInSameStrip(OccType.SchematicTerminal | OccType.PanelTerminal, new OccID(Sch, "h=4A0"))));
            Assert.Equal("h=4A0 h=5A0", Handles(data.getTerminalOccsForSameTerminal(OccType.SchematicTerminal | OccType.PanelTerminal, new OccID(Sch, "h=4A0"))));

            // Deleting the panel drawing's signals leaves the schematic source without a
            // destination.
            Assert.True(data.deleteObjects<P.Signal>(PnlId));
            Assert.Empty(data.getRelatedComponentOccs(OccType.Destination, new OccID(Sch, "h=7A0"), false));

            // The wire connections come from the from-to update, which the API does not write: a script puts one in.
            TestDb.Run(Path.Combine(folder, "WIRES.mdb"), "project_wires.sql");
            // Without the cache the drawing names are read by query.
            Assert.True(ProjectDataManager.Remove("WIRES"));
            data = ProjectDataManager.Create("WIRES", false);
            Collection<CompOccConn> conns = null;
            Assert.True(data.getComponentOccConns(new Collection<string> { "WIRENO" }, ref conns));
            var wire = conns.Single();
            // The one wire goes from CR1 pin A1 on the schematic to terminal 1 of TB1, with WIRENO
            // 101.
            Assert.Equal($"{Sch} h=1A0 A1 > {Sch} h=4A0 1 101", $"{wire.ConnPtAtStart.CompOccId.DrawingPath} {wire.ConnPtAtStart.CompOccId.EntityHandle} {wire.ConnPtAtStart.Name}"
                         + $" > {wire.ConnPtAtEnd.CompOccId.DrawingPath} {wire.ConnPtAtEnd.CompOccId.EntityHandle} {wire.ConnPtAtEnd.Name} {wire.Attributes["WIRENO"]}");
            // Remove runs before the folder is deleted, as in the first test.
            Assert.True(ProjectDataManager.Remove("WIRES"));
            Directory.Delete(folder, true);
        }

        [Fact]
        public void A_project_in_a_folder_that_does_not_exist_is_not_created()
        {
            ProjectDataManager.DataMode = DataMode.MSAccess;
            ProjectDataManager.ConnectionContext = "MDB FOLDER=NO_SUCH_FOLDER";
            // Create returns null instead of throwing, and the reason is read from the manager's
            // static error log.
            Assert.Null(ProjectDataManager.Create("DEMO"));
            Assert.Equal("Failed to create database: invalid path specified.", ProjectDataManager.ErrorDataLog.GetLastError().Message);
        }
    }
}

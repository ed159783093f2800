/*
 * Checks ProjectStore against a database built from project.sql: drawings and their properties,
 * component and terminal occurrences grouped by tag, wire connections, and the related-occurrence
 * lookups. The first test sets an operating mode and a category evaluator on a separate catalog
 * database, connects, and runs every query on that connection before disconnecting. The other two
 * tests cover a path with no file, which reads nothing, and a store queried without connect, where
 * catalog attributes and the wire layer appear whatever names the caller asks for.
 */
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using Autodesk.Electrical.Database;
using Xunit;

namespace AceDataStore.Tests
{
    /// <summary>The project database read as Mechatronics' DsToMtCoreDataMapper and LinkHelper read it.</summary>
    public class ProjectStoreTests
    {
        const string Sch = @"C:\PROJ\SCH01.DWG", Pnl = @"C:\PROJ\PNL01.DWG";
        const OccType Comps = OccType.GenericParent | OccType.GenericChild | OccType.GenericPanel;
        const OccType Terms = OccType.SchematicTerminal | OccType.PanelTerminal;

        // the attributes Mechatronics asks for (DsToMtDataConverter.ComponentProperties)
        static Collection<string> Props() => new Collection<string> { "CAT", "ASSYCODE", "DESC1", "DESC2", "DESC3", "MFG", "ITEM", "RATING1", "RATING2", "*CATALOGCATEGORY" };

        /// <summary>
        /// Joins the entity handles in sorted order, so a set of occurrences compares as one string
        /// whatever order the store returns them in; for example, h=5A0 and h=4A0 give "h=4A0
        /// h=5A0".
        /// </summary>
        static string Handles(IEnumerable<Occurrence> occs) => string.Join(" ", occs.Select(o => o.ID.EntityHandle).OrderBy(h => h));

        [Fact]
        public void ProjectStore_reads_back_the_project()
        {
            string catalog = TestDb.Create("catalog.sql");
            var store = new ProjectStore(TestDb.Create("project.sql"));
            store.OpMode = ProjectStoreOpMode.MultiBOM;
            // The same catalog file is passed for both arguments, and this is done before connect;
            // the "CR" values asserted later for *CATALOGCATEGORY come from this setup.
            store.initCategoryEvaluator(catalog, catalog);
            Assert.True(store.connect());

            // The store's drawing order isn't asserted, so the list is sorted by Index; after
            // sorting, dwgs[1] is the panel drawing.
            var dwgs = store.getAllDrawings().OrderBy(d => d.Index).ToList();
            Assert.Equal(new[] { (1, Sch, "2024-05-01 10:00:00"), (2, Pnl, "2024-05-02 11:00:00") },
                         dwgs.Select(d => (d.Index, d.ID.DrawingPath, d.LastModifiedTime)));
            OrderedDictionary props = store.getDrawingProperties(dwgs[1].ID, new Collection<string> { "IEC_INST", "IEC_LOC" });
            Assert.Equal(("PLANT", "CAB2"), (props["IEC_INST"], props["IEC_LOC"]));

            // occs starts null and is passed by ref for each drawing, so one dictionary gathers
            // both drawings; the panel's occurrences join the schematic's under the same key.
            OrderedDictionary occs = null;
            foreach (var dwg in dwgs)
                Assert.True(store.getComponentOccs(dwg.ID, Comps | Terms, true, Props(), ref occs));
            // The key is the tag plus the link term for terminal keys and nothing for other keys:
            // a relay gives "CR1/", and strip TB1 on link term LT1 gives "TB1/LT1".
            var byTag = occs.Cast<System.Collections.DictionaryEntry>().ToDictionary(e => ((ComponentTag)e.Key).Tag + "/" + ((e.Key as TerminalTag)?.LinkTerm),
                                                                                   e => (Collection<ComponentOcc>)e.Value);
            Assert.Equal(new[] { "CR1/", "PLC1/", "TB1/LT1", "TB1/LT2" }, byTag.Keys.OrderBy(k => k));   // the panel's "cr1" is CR1

            var cr1 = byTag["CR1/"];
            Assert.Equal(new[] { OccType.GenericParent, OccType.GenericChild, OccType.GenericPanel }, cr1.Select(o => o.OccurrenceType));
            Assert.Equal(new[] { "A1 h=1A1", "A2 h=1A2" }, cr1[0].Pins.Select(p => p.Term + " " + p.ID.EntityHandle));
            Assert.Equal(("700-P200A1", "AB", "CONTROL RELAY", "CR"), (cr1[0].Attributes["CAT"], cr1[0].Attributes["MFG"], cr1[0].Attributes["DESC1"], cr1[0].Attributes["*CATALOGCATEGORY"]));
            Assert.Equal("CR", cr1[2].Attributes["*CATALOGCATEGORY"]);
            // The occurrence's own attributes hold the requested catalog row, while
            // Component.Attributes holds the 195-FA20 row with its assembly code.
            Assert.Equal(("195-FA20", "AUX20"), (cr1[0].Component.Attributes["CAT"], cr1[0].Component.Attributes["ASSYCODE"]));
            var plc = byTag["PLC1/"].Single();
            Assert.Equal(OccGenericType.PLCIO, plc.OccurrenceGenericType);
            Assert.Equal(new[] { "1 IN 0 I:0/0", "2 IN 1 I:0/1" }, plc.Pins.Select(p => p.Term + " " + p.TermDesc + " " + p.Address));
            var lt1 = byTag["TB1/LT1"];
            Assert.Equal("h=4A0 h=4C0 h=5A0", Handles(lt1));
            var level2 = lt1.OfType<TerminalSchOcc>().Single(t => t.ID.EntityHandle == "h=4C0").Level;
            Assert.Equal(("L2", "3", "4"), (level2.Attributes["LABEL"], level2.Attributes["PINL"], level2.Attributes["PINR"]));

            Collection<CompOccConn> conns = null;
            Assert.True(store.getComponentOccConns(new Collection<string> { "WIRENO", "CBL_WCLR" }, ref conns));
            // The first connection has no cable, so its last two fields are empty. The second
            // starts on the panel drawing and carries a cable occurrence on the schematic.
            // WIRECOLOR and WIRESIZE are expected to be filled although they weren't among the
            // requested names.
            Assert.Equal(new[] { $"{Sch} h=1A0 A1 I > h=4A0 1 E 101 RED 2.5  ", $"{Pnl} h=3A0 A2  > h=5A0 1  102 BLK 1.0 {Sch} h=6A0" },
                         conns.Select(c => $"{c.ConnPtAtStart.CompOccId.DrawingPath} {c.ConnPtAtStart.CompOccId.EntityHandle} {c.ConnPtAtStart.Name} {c.ConnPtAtStart.Description}"
                                          + $" > {c.ConnPtAtEnd.CompOccId.EntityHandle} {c.ConnPtAtEnd.Name} {c.ConnPtAtEnd.Description}"
                                          + $" {c.Attributes["WIRENO"]} {c.Attributes["WIRECOLOR"]} {c.Attributes["WIRESIZE"]} {c.CableOccId?.DrawingPath} {c.CableOccId?.EntityHandle}"));

            // For the parent h=1A0, the related occurrences are its child h=1B0 and its panel
            // occurrence h=3A0; the queried occurrence itself is not returned.
            var related = store.getRelatedComponentOccs(Comps, new OccID(Sch, "h=1A0"), true, false, Props());
            Assert.Equal("h=1B0 h=3A0", Handles(related));
            Assert.Equal(("02", Pnl), (related.Single(o => o.OccurrenceType == OccType.GenericPanel).DwgAttributes["SHEET"], related.Single(o => o.OccurrenceType == OccType.GenericPanel).ID.DrawingPath));

            // The strip lookup leaves out the queried h=4A0 and brings in h=4B0, which is not one
            // of LT1's occurrences.
            Assert.Equal("h=4B0 h=4C0 h=5A0", Handles(store.getTerminalOccsInSameStrip(Terms, new OccID(Sch, "h=4A0"))));

            // Unlike the strip lookup, this one includes the queried occurrence; the ordinal sort
            // puts the PNL01 path first.
            var sameTerm = store.getTerminalOccsForSameTerminal(Terms, new OccID(Sch, "h=4A0"), Props());
            Assert.Equal(new[] { $"{Pnl} h=5A0", $"{Sch} h=4A0", $"{Sch} h=4C0" }, sameTerm.Select(t => t.ID.DrawingPath + " " + t.ID.EntityHandle).OrderBy(s => s));
            var terminal = (Terminal)sameTerm.First(t => t.OccurrenceType == OccType.SchematicTerminal).Component;
            // Levels are keyed by level number; level 2 has no TERM value, so its string ends in a
            // space.
            Assert.Equal(new[] { "1 L1 1", "2 L2 " }, terminal.Levels.OrderBy(l => l.Key).Select(l => $"{l.Key} {l.Value.Attributes["LABEL"]} {l.Value.Attributes["TERM"]}"));

            store.disconnect();
        }

        [Fact]
        public void ProjectStore_on_a_missing_file_reads_nothing()
        {
            var store = new ProjectStore(Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".mdb"));
            Assert.False(store.connect());
            // After a failed connect, getAllDrawings answers null, not an empty list.
            Assert.Null(store.getAllDrawings());
        }

        [Fact]
        public void Multi_catalog_row_and_wire_layer_are_read_whatever_attributes_the_caller_asks_for()
        {
            var store = new ProjectStore(TestDb.Create("project.sql"));
            OrderedDictionary occs = null;
            Assert.True(store.getComponentOccs(new DrawingID(Sch), OccType.GenericParent, false, new Collection<string> { "DESC1" }, ref occs));
            var parent = ((Collection<ComponentOcc>)occs[0]).Single(o => o.ID.EntityHandle == "h=1A0");
            // Only DESC1 was requested, with no connect call made, yet CAT, MFG and ASSYCODE from
            // the multi-catalog row are filled.
            Assert.Equal(("195-FA20", "AB", "AUX20"), (parent.Component.Attributes["CAT"], parent.Component.Attributes["MFG"], parent.Component.Attributes["ASSYCODE"]));

            Collection<CompOccConn> conns = null;
            Assert.True(store.getComponentOccConns(new Collection<string> { "WLAY1" }, ref conns));
            // These values are the color and size of the same two connections in the first test,
            // joined by an underscore: RED and 2.5 give "RED_2.5".
            Assert.Equal(new[] { "RED_2.5", "BLK_1.0" }, conns.Select(c => c.Attributes["WLAY1"]));
        }
    }
}

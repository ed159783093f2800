/*
 * Drives Application the way its callers feed and read it. UpdateDocuments turns drawing and
 * connection data into a Design, syncSnapshot exchanges it through a shared project file, and
 * ComponentAccessor, PairSubElements, GetWires and PairWires read the paired result. Two
 * ACEApplication participants, each with its own GUID and local store, share one project in a
 * per-test folder; the peer syncs first so that ACE's sync links the two designs by tag. Further
 * tests cover unlinking, saving and reopening, copying through a stream, the cases where sync
 * refuses to run, and the cancel check in background mode.
 */
using System.Collections.ObjectModel;
using System.Xml.Linq;
using Autodesk.Mechatronics.Core;
using Xunit;

namespace Mechatronics.Core.Tests
{
    /// <summary>
    /// The mechatronics model as Mechatronics feeds it (UpdateDocuments, syncSnapshot) and CommonCtrls reads it
    /// (ComponentAccessor, PairSubElements, GetWires, PairWires). The peer side is played by a second
    /// application on the same project file.
    /// </summary>
    public class DesignTests : IDisposable
    {
        /// <summary>
        /// One folder per test instance, so each test builds its project from scratch.
        /// </summary>
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "mtcore_" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            // Resets the shared buffer application that LinkedProject sets, so it does not reach
            // the next test.
            ApplicationMgr.Instance.SwitchBufferApplication(null);
            if (Directory.Exists(_folder))
                Directory.Delete(_folder, true);
        }

        #region Data as Mechatronics' DsToMtCoreDataMapper fills it

        /// <summary>
        /// Sets the tag, places the component in document docIndex at the given handle, and gives
        /// it one pin per index. The overload below makes a plain ComponentData, and Term passes a
        /// TerminalData.
        /// </summary>
        private static ComponentData Comp(ComponentData comp, string tag, int docIndex, long handle, params int[] pins)
        {
            comp.SetAttributeValue(ComponentData.NAME, tag);
            comp.DocHdl = new DocHdlData(docIndex, handle);
            comp.Pins = new Collection<ComponentPinData>(pins.Select(Pin).ToList());
            return comp;
        }

        private static ComponentData Comp(string tag, int docIndex, long handle, params int[] pins)
        {
            return Comp(new ComponentData(), tag, docIndex, handle, pins);
        }

        /// <summary>
        /// A terminal gets no ComponentPinData pins. Each level number becomes a level whose
        /// external pin is named "R" plus the number, so level "2" gives "R2"; its pin positions
        /// come from the levels.
        /// </summary>
        private static TerminalData Term(string strip, int docIndex, long handle, params string[] levelNumbers)
        {
            TerminalData term = (TerminalData)Comp(new TerminalData(), strip, docIndex, handle);
            term.LevelData = new Collection<TerminalLevelData>();
            foreach (string number in levelNumbers)
            {
                TerminalLevelData level = new TerminalLevelData();
                level.SetAttributeValue(TerminalLevelData.NUMBER, number);
                level.SetAttributeValue(TerminalLevelData.EXTERNALPINNAME, "R" + number);
                term.LevelData.Add(level);
            }
            return term;
        }

        private static ComponentPinData Pin(int index)
        {
            ComponentPinData pin = new ComponentPinData();
            pin.SetAttributeValue(ComponentPinData.INDEX, index);
            pin.SetAttributeValue(ComponentPinData.NAME, "P" + index);
            return pin;
        }

        private static DrawingData Drawing(int index, string inst, string loc, params ComponentData[] comps)
        {
            DrawingData drawing = new DrawingData();
            drawing.SetAttributeValue(DrawingData.INDEX, index);
            drawing.SetAttributeValue(DrawingData.NAME, index.ToString());
            drawing.SetAttributeValue(DrawingData.INSTALLATION, inst);
            drawing.SetAttributeValue(DrawingData.LOCATION, loc);
            drawing.Comps = new Collection<ComponentData>(comps);
            return drawing;
        }

        /// <summary>
        /// Both ends get fresh pins carrying only index and name, so a wire names its pin by
        /// position. For example, Wire(k1, 2, x1, 4) ends on X1's pin 4, the external pin of its
        /// second level.
        /// </summary>
        private static ConnectionData Wire(ComponentData from, int fromPin, ComponentData to, int toPin, string wireNo, string type = null, string cable = null, double? length = null)
        {
            ConnectionData conn = new ConnectionData(new ConnectionPtData(from, Pin(fromPin)), new ConnectionPtData(to, Pin(toPin)));
            conn.SetAttributeValue(ConnectionData.LENGTH, length);
            conn.SetAttributeValue(ConnectionData.WIRENO, wireNo);
            conn.SetAttributeValue(ConnectionData.CATALOGNUM, type);
            conn.SetAttributeValue(ConnectionData.CABLE, cable);
            return conn;
        }

        #endregion

        #region Helpers

        /// <summary>
        /// A participant of the shared project "link" in the test folder (created by the first one)
        /// </summary>
        private ACEApplication Participant(string guid)
        {
            // The first participant finds no project, so it saves one and reopens it; the second
            // participant opens the same file. Shared mode is set only after opening.
            ACEApplication app = new ACEApplication();
            app.SetProjectLocalGUID(guid);
            app.SetLocalStorePath(Path.Combine(_folder, guid));
            if (!app.OpenProject("link", _folder))
            {
                Assert.True(app.SaveProject());
                Assert.True(app.OpenProject("link", _folder));
            }
            app.SetProjectActivateMode(ProjectActivateMode.Shared);
            return app;
        }

        private static Component Find(Application app, string name, bool peerSide = false)
        {
            // Names match exactly. peerSide selects the peer-only component, and otherwise the
            // local or linked one, which matters once K1 is unlinked into two components.
            return app.CurrentDesign.GetComponents().Single(c => c.Name == name && (peerSide ? c.Id.IsPeer : !c.Id.IsPeer));
        }

        private static string Summary(Application app)
        {
            Design design = app.CurrentDesign;
            // Builds one entry per component with its type, name, link state, paired pin count and
            // local directed wire count, for example "Component K1 linked 3 pins 2 wires".
            return string.Join("; ", design.GetComponents().Select(c => string.Format("{0} {1} {2} {3} pins {4} wires",
                c.GetType().Name, c.Name, c.Id.IsLinked ? "linked" : c.Id.IsLocal ? "local" : "peer",
                c.PairSubElements(typeof(ComponentPin)).Count, design.GetWires<DirectedWire>(c.Id, false).Count)));
        }

        /// <summary>
        /// ACE: K1 (pins 1, 2), X1 (one level), M1; wires K1:1-X1:1 "101" of type T1, K1:2-X1:2 "102".
        /// Peer: K1 (pins 1, 3; another manufacturer), X1, M2; wires K1:1-X1:1 "101" of type T2, K1:1-M2:1 "103".
        /// The peer synchronizes first, then ACE.
        /// </summary>
        private (ACEApplication Ace, ACEApplication Peer) LinkedProject()
        {
            ACEApplication peer = Participant("inv");
            ComponentData k1 = Comp("K1", 1, 0x100, 1, 3);
            k1.SetAttributeValue(ComponentData.MFG, "Other");
            TerminalData x1 = Term("X1", 1, 0x101, "1");
            ComponentData m2 = Comp("M2", 1, 0x102, 1);
            peer.UpdateDocuments(new Collection<DrawingData> { Drawing(1, "+A", "L1", k1, x1, m2) },
                                 new Collection<ConnectionData> { Wire(k1, 1, x1, 1, "101", "T2"), Wire(k1, 1, m2, 1, "103", length: 2.5) }, null);
            Assert.Equal(AdMtErrorCodeMgd.ACE_EMS_OK, peer.syncSnapshot());

            // ACE's handles differ from the peer's, so the link cannot come from handles.
            ACEApplication ace = Participant("ace");
            k1 = Comp("K1", 1, 0x1A, 1, 2);
            k1.SetAttributeValue(ComponentData.MFG, "AB");
            x1 = Term("X1", 1, 0x1B, "1");
            // This logical name is read back after reopening in
            // SavedProject_OpensAgainWithTheSameDesign.
            ace.SetLogicalProjectName(@"C:\ace\plant.wdp");
            ace.UpdateDocuments(new Collection<DrawingData> { Drawing(1, "+A", "L1", k1, x1, Comp("M1", 1, 0x1C)) },
                                new Collection<ConnectionData> { Wire(k1, 1, x1, 1, "101", "T1"), Wire(k1, 2, x1, 2, "102") }, null);
            Assert.Equal(AdMtErrorCodeMgd.ACE_EMS_OK, ace.syncSnapshot());
            // ACE becomes the buffer application for the tests that use LinkedProject.
            ApplicationMgr.Instance.SwitchBufferApplication(ace);
            return (ace, peer);
        }

        #endregion

        [Fact]
        public void UpdateDocuments_TurnsDrawingsAndConnectionsIntoTheDesign()
        {
            ACEApplication app = new ACEApplication();
            ComponentData k1 = Comp("K1", 1, 0x10, 1, 2);
            ComponentData s1 = Comp("S1", 1, 0x11, 1);
            s1.SetAttributeValue(ComponentData.INSTCODE, "+B");
            TerminalData x1 = Term("X1", 2, 0x20, "1", "2");
            ComponentData w1 = Comp(new CableData(), "W1", 2, 0x21);
            app.UpdateDocuments(new Collection<DrawingData> { Drawing(1, "+A", "L1", k1, s1), Drawing(2, "+A", "L2", x1, w1) },
                                new Collection<ConnectionData> { Wire(k1, 2, x1, 4, "101"), Wire(s1, 1, k1, 1, "102", null, "W1") },
                                new Dictionary<int, string> { { 1, "a.dwg" }, { 2, "b.dwg" } });

            Design design = app.CurrentDesign;
            // Components are listed in drawing order, then in their order within each drawing;
            // TerminalData and CableData become Terminal and Cable.
            Assert.Equal(new[] { "Component K1", "Component S1", "Terminal X1", "Cable W1" }, design.GetComponents().Select(c => c.GetType().Name + " " + c.Name));
            Component k1Comp = Find(app, "K1");
            // Installation and location come from the drawing unless the component sets its own,
            // as S1 does with +B.
            Assert.Equal(("+A", "L1"), (k1Comp.Location.InstallationCode, k1Comp.Location.LocationCode));
            Assert.Equal("+B", Find(app, "S1").Location.InstallationCode);

            // a terminal's pins are its levels' internal (2n-1) and external (2n) pins
            Terminal term = (Terminal)Find(app, "X1");
            // get_LevelAt counts from 0, so index 1 is the second level, whose external pin is at
            // position 4 and named "R2" from its level data.
            Assert.Equal(2, term.NumOfLevels);
            Assert.Equal(4, term.get_LevelAt(1).ExternalPin.Position);
            Assert.Equal("R2", term.get_OverriddenPinName(4));

            // a pin's wires run from that pin
            Collection<DirectedWire> wires = design.GetWires<DirectedWire>(k1Comp.PairSubElements(typeof(ComponentPin))[1], false);
            DirectedWire wire = Assert.Single(wires);
            ComponentPin from = ComponentPin.Default, to = ComponentPin.Default;
            // GetPins fills both pins by ref, starting from ComponentPin.Default.
            Assert.True(wire.GetPins(ref from, ref to));
            Assert.Equal(("101", 2, 4, term.Id), (wire.Name, from.Position, to.Position, wire.ToCompId));
            // Asked from X1's second level, the same wire, with the same Id, is seen running
            // toward K1.
            DirectedWire seenFromLevel = Assert.Single(design.GetWires<DirectedWire>(term.PairSubElements(typeof(TerminalLevel))[1], false));
            Assert.Equal((k1Comp.Id, wire.Id), (seenFromLevel.ToCompId, seenFromLevel.Id));
            // Wire 102 names cable W1, so the cable holds it as an undirected wire.
            Assert.Equal("102", Assert.Single(design.GetWires<UndirectedWire>(Find(app, "W1").Id, false)).Name);

            // a drawing replaces the document of its index; documents no more in the project go
            app.UpdateDocuments(new Collection<DrawingData> { Drawing(1, "+A", "L1", k1) }, null, new Dictionary<int, string> { { 1, "a.dwg" } });
            Assert.Equal(new[] { "K1" }, design.GetComponents().Select(c => c.Name));
            Assert.True(Find(app, "K1").Id.LocalId == k1Comp.Id.LocalId, "an element keeps its id");
            // Removal matches the document name ignoring case: "A.DWG" removes "a.dwg", and K1
            // goes with it.
            app.RemoveDocuments(new Collection<string> { "A.DWG" });
            Assert.Empty(design.GetComponents());
        }

        [Fact]
        public void Sync_LinksComponentsByTagAndPairsTheirPinsAndWires()
        {
            (ACEApplication ace, ACEApplication peer) = LinkedProject();

            // K1 has 3 pin pairs from positions 1, 2 and 3 across the two sides, and 2 local
            // wires, 101 and 102. X1's single level gives its 2 pins. M1 and M2 have no
            // counterpart, so they stay local and peer.
            Assert.Equal("Component K1 linked 3 pins 2 wires; Terminal X1 linked 2 pins 2 wires; Component M1 local 0 pins 0 wires; "
                         + "Component M2 peer 1 pins 1 wires", Summary(ace));

            ComponentAccessor<Component> accessor = new ComponentAccessor<Component>();
            accessor.Open(Find(ace, "K1").Id);
            // NeutralComponent shows ACE's manufacturer; the differing manufacturer makes K1 fail
            // to match its peer, while X1 matches.
            Assert.Equal(("AB", "Other"), (accessor.NeutralComponent.Manufacturer, accessor.PeerComponent.Manufacturer));
            Assert.False(accessor.LocalComponent.IsMatchingWithPeer());
            accessor.Open(Find(ace, "X1").Id);
            Assert.True(accessor.LocalComponent.IsMatchingWithPeer());

            // pins pair by position: 1 with 1; 2 only here, 3 only on the peer
            Collection<CompositeElementId> pins = Find(ace, "K1").PairSubElements(typeof(ComponentPin));
            // Sub ids are zero-based, so pin 1 pairs as 0/0, and each one-sided pin shows "-" for
            // the side it lacks.
            Assert.Equal(new[] { "linked 0/0", "local 1/-", "peer -/1" }, pins.Select(p => (p.IsLinked ? "linked " : p.IsLocal ? "local " : "peer ")
                + (p.LocalSubId.HasValue ? p.LocalSubId.Value.Index.ToString() : "-") + "/" + (p.PeerSubId.HasValue ? p.PeerSubId.Value.Index.ToString() : "-")));

            // wires of pin 1: "101" on both sides goes to the linked X1:1 but differs in type; the peer's "103" has no counterpart
            Design design = ace.CurrentDesign;
            // false reads the local side's wires of the pin pair, and true reads the peer side's.
            Collection<DirectedWire> local = design.GetWires<DirectedWire>(pins[0], false);
            Collection<DirectedWire> peerWires = design.GetWires<DirectedWire>(pins[0], true);
            Assert.True(DirectedWire.PairWires(design, local, peerWires, out Collection<DirectedWirePair> pairs, out Collection<int> unpairedLocal, out Collection<int> unpairedPeer));
            DirectedWirePair pair = Assert.Single(pairs);
            // The two 101 wires pair and both reach the linked X1, but their types T1 and T2 keep
            // the wire properties from matching.
            Assert.Equal(("101", "101", true, false), (local[pair.LocalIndex].Name, peerWires[pair.PeerIndex].Name, pair.MatchingToComponent, pair.MatchingWireProperties));
            Assert.Empty(unpairedLocal);
            DirectedWire peerOnly = peerWires[Assert.Single(unpairedPeer)];
            // the routed length comes through the link file as text; a wire without one answers -1
            Assert.Equal(("103", 2.5, -1.0), (peerOnly.Name, peerOnly.Length, local[0].Length));
        }

        [Fact]
        public void UnlinkComponent_StaysUnlinkedThroughLaterSyncsOnBothSides()
        {
            (ACEApplication ace, ACEApplication peer) = LinkedProject();

            // The first call unlinks and answers true. A second call on the now local component
            // answers false, and K1 splits into a local component and a peer component.
            Assert.True(ace.UnlinkComponent(Find(ace, "K1").Id.LocalId));
            Assert.False(ace.UnlinkComponent(Find(ace, "K1").Id.LocalId));
            Assert.True(Find(ace, "K1").Id.IsLocal && Find(ace, "K1", true).Id.IsPeer);

            // Both sides sync again; the unlink holds on each side, while X1 stays linked.
            Assert.Equal(AdMtErrorCodeMgd.ACE_EMS_OK, ace.syncSnapshot());
            Assert.Equal(AdMtErrorCodeMgd.ACE_EMS_OK, peer.syncSnapshot());
            Assert.True(Find(ace, "K1").Id.IsLocal);
            Assert.True(Find(peer, "K1").Id.IsLocal && Find(peer, "X1").Id.IsLinked);
        }

        [Fact]
        public void SavedProject_OpensAgainWithTheSameDesign()
        {
            (ACEApplication ace, ACEApplication peer) = LinkedProject();
            // a refresh after the sync: only the local store holds it
            ace.UpdateDocuments(new Collection<DrawingData> { Drawing(2, "+A", "L2", Comp("M3", 2, 0x2A)) }, null, null);
            // The sync setting is saved with the project and read back as 2 after reopening.
            ace.SetSyncSetting(2);
            Assert.True(ace.SaveProject());

            // A fresh application with the same GUID and local store path reopens the project,
            // including M3, which only the local store holds.
            ACEApplication again = new ACEApplication();
            again.SetProjectLocalGUID("ace");
            again.SetLocalStorePath(Path.Combine(_folder, "ace"));
            Assert.True(again.OpenProject("link", _folder));
            Assert.Equal(Summary(ace), Summary(again));
            string logical = null;
            Assert.True(again.GetLogicalProjectName(ref logical));
            Assert.Equal((2, @"C:\ace\plant.wdp", ace.CurrentDesign.GetLastSynchronizedTime()),
                         (again.GetSyncSetting(), logical, again.CurrentDesign.GetLastSynchronizedTime()));

            // the copy a background application works on holds the same design too
            ACEApplication background = new ACEApplication();
            Assert.True(background.CopyFromStream(ace.CopyToStream()));
            Assert.Equal(Summary(ace), Summary(background));
            // A null stream is refused.
            Assert.False(background.CopyFromStream(null));
        }

        [Fact]
        public void Sync_RefusesWhatItCannotExchange()
        {
            ACEApplication missing = new ACEApplication();
            // For a project that doesn't exist, OpenProject answers false, and sync reports
            // NO_PROJECT even in shared mode.
            Assert.False(missing.OpenProject("nothing", _folder));
            missing.SetProjectActivateMode(ProjectActivateMode.Shared);
            Assert.Equal(AdMtErrorCodeMgd.ACE_EMS_NO_PROJECT, missing.syncSnapshot());

            ACEApplication ace = Participant("ace");
            // In AceLocal mode, sync is refused with LOCAL_MODE.
            ace.SetProjectActivateMode(ProjectActivateMode.AceLocal);
            Assert.True(ace.IsACELocalMode());
            Assert.Equal(AdMtErrorCodeMgd.ACE_EMS_LOCAL_MODE, ace.syncSnapshot());

            // a peer side written by another major version
            ace.SetProjectActivateMode(ProjectActivateMode.Shared);
            // A fresh "inv" participant syncs, so the project file holds its Side element for the
            // edit below.
            Assert.Equal(AdMtErrorCodeMgd.ACE_EMS_OK, Participant("inv").syncSnapshot());
            string file = Path.Combine(_folder, "link" + Autodesk.Mechatronics.Core.Application.ProjectFileExtension);
            XElement root = XElement.Load(file);
            // Rewrites the version attribute of the inv Side in the project XML; ace's next sync
            // reports a mismatch, and getMismatchedVersion returns the edited version.
            root.Elements("Side").Single(s => (string)s.Attribute("guid") == "inv").SetAttributeValue("version", "2.1");
            root.Save(file);
            Assert.Equal(AdMtErrorCodeMgd.ACE_EMS_VERSION_MISMATCH, ace.syncSnapshot());
            Assert.Equal(("2.1", "1.0"), (ace.getMismatchedVersion().getCurrentVersionStr(), new EMXVersionMgd().getCurrentVersionStr()));
        }

        [Fact]
        public void Sync_InTheBackgroundAsksWhetherToCancel()
        {
            ACEApplication ace = Participant("ace");
            int checks = 0;
            // The handler counts its calls and throws to cancel.
            ace.OnBufferAppCancelCheck += (s, e) => { checks++; throw new OperationCanceledException(); };
            Assert.Equal(AdMtErrorCodeMgd.ACE_EMS_OK, ace.syncSnapshot());
            // A sync in the default buffer status does not call the cancel check.
            Assert.Equal(0, checks);

            ace.SetBufferStatus(ApplicationBufferStatus.AdMtBackground);
            // In background status, sync calls the check once, and the handler's exception comes
            // out of syncSnapshot.
            Assert.Throws<OperationCanceledException>(() => ace.syncSnapshot());
            Assert.Equal(1, checks);
        }
    }
}

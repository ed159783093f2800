/*
 * Builds a linked project from two applications in a temporary folder, each publishing the same
 * small design with some differences and syncing. It then checks the grid rows that ComponentItem
 * and PinItem build for a component, a pin and a cable. Each row set holds a local row and the
 * peer row it is compared to, with a difference flag per cell and the properties that can be
 * exchanged. The application set as buffer application decides which side is local, and what can
 * be exchanged depends on whether that is the ACEApplication. Dispose clears the buffer
 * application and deletes the folder.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using Autodesk.Mechatronics.CommonCtrls;
using Autodesk.Mechatronics.CommonCtrls.Resources;
using Autodesk.Mechatronics.Core;
using Xunit;

namespace CommonCtrls.Tests
{
    /// <summary>
    /// The grid rows the Browser builds for its tree items from a linked mechatronics design. The ACE side and
    /// the Inventor side are two applications on one project file in a temporary folder.
    /// </summary>
    public class BrowserItemTests : IDisposable
    {
        /// <summary>
        /// A new folder per test instance keeps each test's project file and local stores apart.
        /// </summary>
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "commonctrls_" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            // ApplicationMgr.Instance is shared, so the buffer application a test sets is cleared
            // before the next test runs.
            ApplicationMgr.Instance.SwitchBufferApplication(null);
            if (Directory.Exists(_folder))
            {
                Directory.Delete(_folder, true);
            }
        }

        // the Inventor side of the link
        private class InventorApplication : Autodesk.Mechatronics.Core.Application
        {
        }

        #region Project

        /// <summary>
        /// The first participant finds no project, so it saves one and opens it again; later
        /// participants open the existing file. Each keeps its local store in a subfolder named by
        /// its GUID, and shared mode is set only after opening.
        /// </summary>
        private Autodesk.Mechatronics.Core.Application Participant(Autodesk.Mechatronics.Core.Application app, string guid)
        {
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

        /// <summary>
        /// Every component goes into document 1 at the given handle, with one pin per given index.
        /// </summary>
        private static ComponentData Comp(ComponentData comp, string tag, long handle, params int[] pins)
        {
            comp.SetAttributeValue(ComponentData.NAME, tag);
            comp.DocHdl = new DocHdlData(1, handle);
            comp.Pins = new Collection<ComponentPinData>(pins.Select(Pin).ToList());
            return comp;
        }

        /// <summary>
        /// A pin's name is its index as text, so pin 1 is named "1"; Wire builds fresh pins with
        /// this helper instead of taking the component's own pins.
        /// </summary>
        private static ComponentPinData Pin(int index)
        {
            ComponentPinData pin = new ComponentPinData();
            pin.SetAttributeValue(ComponentPinData.INDEX, index);
            pin.SetAttributeValue(ComponentPinData.NAME, index.ToString());
            return pin;
        }

        private static ConnectionData Wire(ComponentData from, int fromPin, ComponentData to, int toPin, string wireNo, string type, string cable = null)
        {
            ConnectionData conn = new ConnectionData(new ConnectionPtData(from, Pin(fromPin)), new ConnectionPtData(to, Pin(toPin)));
            conn.SetAttributeValue(ConnectionData.WIRENO, wireNo);
            conn.SetAttributeValue(ConnectionData.CATALOGNUM, type);
            conn.SetAttributeValue(ConnectionData.CABLE, cable);
            return conn;
        }

        // Both sides: K1 (pin 1), X1 (pin 1), cable W1; wire "101" K1:1-X1:1 and a W1 conductor "102".
        // ACE: K1 by AB in +B with rating 10A, wire type T1, conductor K1:1-X1:1.
        // Inventor: K1 by Other, wire type T2, conductor X1:1-K1:1 (drawn the other way).
        private void Publish(Autodesk.Mechatronics.Core.Application app, bool isAce)
        {
            // The peer side writes the tag in lower case; it still links with the ACE side's K1,
            // and Find matches it ignoring case.
            ComponentData k1 = Comp(new ComponentData(), isAce ? "K1" : "k1", 0x10, 1);
            ComponentData x1 = Comp(new ComponentData(), "X1", 0x11, 1);
            k1.SetAttributeValue(ComponentData.MFG, isAce ? "AB" : "Other");
            if (isAce)
            {
                k1.SetAttributeValue(ComponentData.INSTCODE, "+B");
                k1.SetAttributeValue(ComponentData.RATING1, "10A");
            }
            DrawingData drawing = new DrawingData();
            drawing.SetAttributeValue(DrawingData.INDEX, 1);
            drawing.SetAttributeValue(DrawingData.INSTALLATION, "+A");
            drawing.SetAttributeValue(DrawingData.LOCATION, "L1");
            drawing.Comps = new Collection<ComponentData> { k1, x1, Comp(new CableData(), "W1", 0x12) };
            // The second wire is W1's conductor, and the peer side gives its ends in the opposite
            // order, X1 to K1.
            Collection<ConnectionData> wires = new Collection<ConnectionData>
            {
                Wire(k1, 1, x1, 1, "101", isAce ? "T1" : "T2"),
                isAce ? Wire(k1, 1, x1, 1, "102", "T1", "W1") : Wire(x1, 1, k1, 1, "102", "T2", "W1"),
            };
            // Maps document index 1, the index every component here uses, to that side's file
            // name.
            app.UpdateDocuments(new Collection<DrawingData> { drawing }, wires, new Dictionary<int, string> { { 1, isAce ? "sheet1.dwg" : "machine.iam" } });
            Assert.Equal(AdMtErrorCodeMgd.ACE_EMS_OK, app.syncSnapshot());
        }

        private (Autodesk.Mechatronics.Core.Application Ace, Autodesk.Mechatronics.Core.Application Inv) LinkedProject()
        {
            // The peer publishes and syncs first, then ACE does, and the peer syncs once more, so
            // each side has synced after both snapshots exist.
            Autodesk.Mechatronics.Core.Application inv = Participant(new InventorApplication(), "inv");
            Publish(inv, false);
            Autodesk.Mechatronics.Core.Application ace = Participant(new ACEApplication(), "ace");
            Publish(ace, true);
            Assert.Equal(AdMtErrorCodeMgd.ACE_EMS_OK, inv.syncSnapshot());
            return (ace, inv);
        }

        private static Component Find(Autodesk.Mechatronics.Core.Application app, string name)
        {
            // Names are compared ignoring case so the peer's "k1" is found too; the assert fails
            // if the component did not link.
            Component comp = app.CurrentDesign.GetComponents().Single(c => string.Equals(c.Name, name, StringComparison.OrdinalIgnoreCase));
            Assert.True(comp.Id.IsLinked);
            return comp;
        }

        #endregion

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void LinkedComponentWithDifferences_GivesTwoComparedRows(bool isAceRunning)
        {
            (Autodesk.Mechatronics.Core.Application ace, Autodesk.Mechatronics.Core.Application inv) = LinkedProject();
            Autodesk.Mechatronics.Core.Application app = isAceRunning ? ace : inv;
            // The buffer application picks the side whose data is the local one in the rows built
            // below.
            ApplicationMgr.Instance.SwitchBufferApplication(app);

            ObservableCollectionEx<ComponentDetail> rows = ComponentItem.CreateInstance(Find(app, "K1")).GetComponentDetails();

            Assert.Equal(2, rows.Count);
            Assert.True(rows.HasDifferences);
            // The first row is the local one, and the second is the peer row it is compared to.
            ComponentDetail local = rows[0], peer = rows[1];
            Assert.Same(peer, local.ObjectComparedTo);
            Assert.True(local.ElementId.IsLocal && peer.ElementId.IsPeer);
            // tags are compared ignoring case; manufacturer and installation differ on both rows
            Assert.False(local.Tag.IsDifferent);
            Assert.True(local.Manufacturer.IsDifferent && peer.Manufacturer.IsDifferent);
            Assert.True(local.Installation.IsDifferent && peer.Installation.IsDifferent);
            // the rating is the ACE side's on both rows
            Assert.Equal(("10A", "10A"), (local.Rating1.Value, peer.Rating1.Value));

            // only Inventor takes over installation and location
            Assert.True(local.HasDiffPropsToExchange);
            // null yields all exchangeable differences together, while a column name yields only
            // that column's; the catalog number column yields None on either side.
            Assert.Equal(isAceRunning ? CompPropToExchange.Manufacturer : CompPropToExchange.Manufacturer | CompPropToExchange.Installation,
                         local.GetExchangablePropType(null));
            Assert.Equal(!isAceRunning, local.CanExchangeProp(StringResource.InstallationColumn));
            Assert.Equal(isAceRunning ? CompPropToExchange.None : CompPropToExchange.Installation,
                         local.GetExchangablePropType(StringResource.InstallationColumn));
            Assert.Equal(CompPropToExchange.None, local.GetExchangablePropType(StringResource.CatalogNoColumn));
        }

        [Fact]
        public void PinWiresWithOtherType_GiveTwoComparedRowsWithTypeToExchange()
        {
            (Autodesk.Mechatronics.Core.Application ace, _) = LinkedProject();
            ApplicationMgr.Instance.SwitchBufferApplication(ace);
            Component k1 = Find(ace, "K1");
            PinItem pin = PinItem.CreateInstance(k1.PairSubElements(typeof(ComponentPin))[0]);

            ObservableCollectionEx<WireConnection> rows = pin.GetWireConnections(new HashSet<CompositeElementId>(), new HashSet<CompositeElementId>());

            // Wire 102, W1's conductor, also starts at K1:1, so the row for 101 has to be picked
            // out by wire number.
            WireConnection local = rows.Single(r => r.ElementId.IsLocal && (string)r.WireNo.Value == "101");
            WireConnection peer = local.ObjectComparedTo;
            Assert.True(rows.HasDifferences);
            Assert.Contains(peer, rows);
            Assert.Equal(("K1", "1", "X1", "1"), (local.FromComponent.Value, local.FromPin.Value, local.ToComponent.Value, local.ToPin.Value));
            Assert.Equal(("T1", "T2"), (local.Type.Value, peer.Type.Value));
            Assert.True(local.Type.IsDifferent && peer.Type.IsDifferent);
            Assert.True(local.HasDiffPropsToExchange);
            Assert.Equal(WirePropToExchange.WireType, local.GetExchangablePropType(null));
            // Neither side's Wire call sets a color, so the color column offers nothing to
            // exchange.
            Assert.Equal(WirePropToExchange.None, local.GetExchangablePropType(StringResource.ColorColumn));
        }

        [Fact]
        public void CableConductorDrawnTheOtherWay_IsShownWithFromAndToSwapped()
        {
            (Autodesk.Mechatronics.Core.Application ace, _) = LinkedProject();
            ApplicationMgr.Instance.SwitchBufferApplication(ace);

            ObservableCollectionEx<WireConnection> rows = ComponentItem.CreateInstance(Find(ace, "W1"))
                .GetWireConnections(new HashSet<CompositeElementId>(), new HashSet<CompositeElementId>());

            // Only the 102 conductor carries the cable W1, so the cable has one local row and one
            // peer row.
            Assert.Equal(2, rows.Count);
            WireConnection local = rows[0], peer = rows[1];
            Assert.Same(peer, local.ObjectComparedTo);
            Assert.Equal(("K1", "X1"), (local.FromComponent.Value, local.ToComponent.Value));
            // The peer's conductor runs X1 to K1, yet its row reads K1 to X1 like the local row,
            // so From and To aren't flagged; the wire type still is.
            Assert.Equal(("K1", "X1"), (peer.FromComponent.Value, peer.ToComponent.Value));
            Assert.False(peer.FromComponent.IsDifferent || peer.ToComponent.IsDifferent);
            Assert.True(peer.Type.IsDifferent);
        }
    }
}

using System;
using System.Collections.ObjectModel;

namespace Autodesk.Mechatronics.Core
{
    public abstract class Connector
    {
        public CompositeElementId Id { get { return default(CompositeElementId); } }
        public CompositeElementId FromCompId { get { return default(CompositeElementId); } }
        public CompositeElementId ToCompId { get { return default(CompositeElementId); } }
        public string Name { get { return null; } }
        public string CatalogNumber { get { return null; } }
        public string Color { get { return null; } }
        public string Gauge { get { return null; } }
        public string Cable { get { return null; } }
        public string WireId { get { return null; } }
        public InstallationLocation CableInsLoc { get { return default(InstallationLocation); } }
        public double Length { get { return -1; } }
        public bool GetPins(ref ComponentPin fromPin, ref ComponentPin toPin) { throw new NotImplementedException(); }
    }

    public class DirectedWire : Connector
    {
        public static bool PairWires(Design design, Collection<DirectedWire> localWires, Collection<DirectedWire> peerWires,
                                     out Collection<DirectedWirePair> pairs, out Collection<int> unpairedLocal, out Collection<int> unpairedPeer)
        { throw new NotImplementedException(); }
    }

    public class UndirectedWire : Connector
    {
        public static bool PairWires(Design design, Collection<UndirectedWire> localWires, Collection<UndirectedWire> peerWires,
                                     ref Collection<UndirectedWirePair> pairs, ref Collection<int> unpairedLocal, ref Collection<int> unpairedPeer)
        { throw new NotImplementedException(); }
    }

    public class DirectedWirePair
    {
        public int LocalIndex { get; private set; }
        public int PeerIndex { get; private set; }
        public bool MatchingWireProperties { get; private set; }
        public bool MatchingToComponent { get; private set; }
    }

    public class UndirectedWirePair
    {
        public int LocalIndex { get; private set; }
        public int PeerIndex { get; private set; }
        public bool MatchingWireProperties { get; private set; }
    }
}

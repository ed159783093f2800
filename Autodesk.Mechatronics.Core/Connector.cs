using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;

namespace Autodesk.Mechatronics.Core
{
    /// <summary>
    /// A wire of one side of a design as stored: its two ends (component and pin position) and its attributes
    /// </summary>
    internal class Wire
    {
        public UIntPtr ElementId;
        public bool IsPeerSide;
        public ConnectionData Data;
        public Component Start;
        public int StartPin;
        public Component End;
        public int EndPin;
    }

    /// <summary>
    /// A wire seen from one of its ends (DirectedWire) or as a conductor of a cable (UndirectedWire)
    /// </summary>
    public abstract class Connector
    {
        #region Constructor

        internal Connector(Wire wire, bool reversed)
        {
            Wire = wire;
            FromComponent = reversed ? wire.End : wire.Start;
            FromPin = reversed ? wire.EndPin : wire.StartPin;
            ToComponent = reversed ? wire.Start : wire.End;
            ToPin = reversed ? wire.StartPin : wire.EndPin;
        }

        #endregion

        #region Internal members

        internal Wire Wire { get; private set; }

        internal Component FromComponent { get; private set; }

        internal int FromPin { get; private set; }

        internal Component ToComponent { get; private set; }

        internal int ToPin { get; private set; }

        private string GetAttribute(string key)
        {
            return Wire.Data.GetAttributeValue(key) as string;
        }

        /// <summary>
        /// True when both wires give the same wire type and cable (ignoring case)
        /// </summary>
        internal static bool MatchingProperties(Connector local, Connector peer)
        {
            return Component.Same(local.CatalogNumber, peer.CatalogNumber) && Component.Same(local.Cable, peer.Cable)
                && Component.Same(local.CableInsLoc.InstallationCode, peer.CableInsLoc.InstallationCode)
                && Component.Same(local.CableInsLoc.LocationCode, peer.CableInsLoc.LocationCode);
        }

        /// <summary>
        /// True when a local wire end and a peer wire end are on linked components and on pins of the same position
        /// </summary>
        internal static bool MatchingEnds(Design design, Component localComp, int localPin, Component peerComp, int peerPin)
        {
            return localComp != null && peerComp != null && design.GetLinkedComponent(localComp) == peerComp && localPin == peerPin;
        }

        /// <summary>
        /// Pairs each local wire with the first free peer wire that a rule accepts, trying the rules in turn;
        /// paired gets the local index, the peer index and the index of the rule
        /// </summary>
        /// <returns>true; false when no design is given</returns>
        internal static bool Pair<T>(Design design, Collection<T> localWires, Collection<T> peerWires, out Collection<int> unpairedLocal,
                                     out Collection<int> unpairedPeer, Action<int, int, int> paired, params Func<T, T, bool>[] rules) where T : Connector
        {
            unpairedLocal = new Collection<int>();
            unpairedPeer = new Collection<int>();
            if (design == null)
                return false;

            int localCount = localWires == null ? 0 : localWires.Count;
            int peerCount = peerWires == null ? 0 : peerWires.Count;
            bool[] localUsed = new bool[localCount];
            bool[] peerUsed = new bool[peerCount];
            for (int rule = 0; rule < rules.Length; rule++)
            {
                for (int i = 0; i < localCount; i++)
                {
                    for (int j = 0; !localUsed[i] && j < peerCount; j++)
                    {
                        if (!peerUsed[j] && rules[rule](localWires[i], peerWires[j]))
                        {
                            localUsed[i] = peerUsed[j] = true;
                            paired(i, j, rule);
                        }
                    }
                }
            }

            for (int i = 0; i < localCount; i++)
            {
                if (!localUsed[i])
                    unpairedLocal.Add(i);
            }
            for (int j = 0; j < peerCount; j++)
            {
                if (!peerUsed[j])
                    unpairedPeer.Add(j);
            }
            return true;
        }

        #endregion

        #region Public properties

        /// <summary>
        /// The wire's id on its side
        /// </summary>
        public CompositeElementId Id
        {
            get
            {
                CompositeElementId id = new CompositeElementId();
                if (Wire.IsPeerSide)
                    id.PeerId = Wire.ElementId;
                else
                    id.LocalId = Wire.ElementId;
                return id;
            }
        }

        public CompositeElementId FromCompId
        {
            get { return FromComponent == null ? default(CompositeElementId) : FromComponent.Id; }
        }

        public CompositeElementId ToCompId
        {
            get { return ToComponent == null ? default(CompositeElementId) : ToComponent.Id; }
        }

        /// <summary>
        /// The wire number
        /// </summary>
        public string Name
        {
            get { return GetAttribute(ConnectionData.WIRENO); }
        }

        /// <summary>
        /// The wire type
        /// </summary>
        public string CatalogNumber
        {
            get { return GetAttribute(ConnectionData.CATALOGNUM); }
        }

        /// <summary>
        /// The wire color, else the color of the cable conductor
        /// </summary>
        public string Color
        {
            get { return GetAttribute(ConnectionData.COLOR) ?? GetAttribute(ConnectionData.CABLECOLOR); }
        }

        public string Gauge
        {
            get { return GetAttribute(ConnectionData.GAUGE); }
        }

        /// <summary>
        /// The name of the cable the wire belongs to
        /// </summary>
        public string Cable
        {
            get { return GetAttribute(ConnectionData.CABLE); }
        }

        /// <summary>
        /// The id the mechanical side gives the wire; a wire made from documents has none (null)
        /// </summary>
        public string WireId
        {
            get { return GetAttribute(ConnectionData.WIREID); }
        }

        public InstallationLocation CableInsLoc
        {
            get
            {
                InstallationLocation location = new InstallationLocation();
                location.InstallationCode = GetAttribute(ConnectionData.CABLEINST);
                location.LocationCode = GetAttribute(ConnectionData.CABLELOC);
                return location;
            }
        }

        /// <summary>
        /// The routed length; a wire made from documents is not routed (-1)
        /// </summary>
        public double Length
        {
            get
            {
                object length = Wire.Data.GetAttributeValue(ConnectionData.LENGTH);
                return length == null ? -1 : Convert.ToDouble(length, CultureInfo.InvariantCulture);
            }
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Gets the pins of both ends
        /// </summary>
        /// <returns>false when an end has no component or pin</returns>
        public bool GetPins(ref ComponentPin fromPin, ref ComponentPin toPin)
        {
            int from = FromComponent == null ? -1 : FromComponent.Pins.FindIndex(p => p.Position == FromPin);
            int to = ToComponent == null ? -1 : ToComponent.Pins.FindIndex(p => p.Position == ToPin);
            if (from < 0 || to < 0)
                return false;

            fromPin = FromComponent.Pins[from];
            toPin = ToComponent.Pins[to];
            return true;
        }

        #endregion
    }

    /// <summary>
    /// A wire seen from the pin it was asked for: From is that pin, To is the other end
    /// </summary>
    public class DirectedWire : Connector
    {
        internal DirectedWire(Wire wire, bool reversed)
            : base(wire, reversed)
        {
        }

        /// <summary>
        /// Pairs the wires of a local pin with those of its linked peer pin: first the wires whose other ends match
        /// (linked components, same pin position), then the remaining wires with the same wire number.
        /// </summary>
        /// <returns>true; false when no design is given</returns>
        public static bool PairWires(Design design, Collection<DirectedWire> localWires, Collection<DirectedWire> peerWires,
                                     out Collection<DirectedWirePair> pairs, out Collection<int> unpairedLocal, out Collection<int> unpairedPeer)
        {
            Collection<DirectedWirePair> found = new Collection<DirectedWirePair>();
            pairs = found;
            return Pair(design, localWires, peerWires, out unpairedLocal, out unpairedPeer,
                        (i, j, rule) => found.Add(new DirectedWirePair(i, j, MatchingProperties(localWires[i], peerWires[j]), rule == 0)),
                        (local, peer) => MatchingEnds(design, local.ToComponent, local.ToPin, peer.ToComponent, peer.ToPin),
                        (local, peer) => !string.IsNullOrEmpty(local.Name) && Component.Same(local.Name, peer.Name));
        }
    }

    /// <summary>
    /// A conductor of a cable, from its first end to its second
    /// </summary>
    public class UndirectedWire : Connector
    {
        internal UndirectedWire(Wire wire)
            : base(wire, false)
        {
        }

        /// <summary>
        /// Pairs the local wires of a cable with the peer's: two wires pair when both ends match
        /// (linked components, same pin positions) in either direction.
        /// </summary>
        /// <returns>true; false when no design is given</returns>
        public static bool PairWires(Design design, Collection<UndirectedWire> localWires, Collection<UndirectedWire> peerWires,
                                     ref Collection<UndirectedWirePair> pairs, ref Collection<int> unpairedLocal, ref Collection<int> unpairedPeer)
        {
            Collection<UndirectedWirePair> found = new Collection<UndirectedWirePair>();
            pairs = found;
            return Pair(design, localWires, peerWires, out unpairedLocal, out unpairedPeer,
                        (i, j, rule) => found.Add(new UndirectedWirePair(i, j, MatchingProperties(localWires[i], peerWires[j]))),
                        (local, peer) => (MatchingEnds(design, local.FromComponent, local.FromPin, peer.FromComponent, peer.FromPin)
                                          && MatchingEnds(design, local.ToComponent, local.ToPin, peer.ToComponent, peer.ToPin))
                                         || (MatchingEnds(design, local.FromComponent, local.FromPin, peer.ToComponent, peer.ToPin)
                                             && MatchingEnds(design, local.ToComponent, local.ToPin, peer.FromComponent, peer.FromPin)));
        }
    }

    /// <summary>
    /// A local and a peer wire of a pin that were paired (indices into the collections given to PairWires)
    /// </summary>
    public class DirectedWirePair
    {
        internal DirectedWirePair(int localIndex, int peerIndex, bool matchingWireProperties, bool matchingToComponent)
        {
            LocalIndex = localIndex;
            PeerIndex = peerIndex;
            MatchingWireProperties = matchingWireProperties;
            MatchingToComponent = matchingToComponent;
        }

        public int LocalIndex { get; private set; }

        public int PeerIndex { get; private set; }

        public bool MatchingWireProperties { get; private set; }

        /// <summary>
        /// True when the other ends of both wires are on linked components and pins
        /// </summary>
        public bool MatchingToComponent { get; private set; }
    }

    /// <summary>
    /// A local and a peer wire of a cable that were paired (indices into the collections given to PairWires)
    /// </summary>
    public class UndirectedWirePair
    {
        internal UndirectedWirePair(int localIndex, int peerIndex, bool matchingWireProperties)
        {
            LocalIndex = localIndex;
            PeerIndex = peerIndex;
            MatchingWireProperties = matchingWireProperties;
        }

        public int LocalIndex { get; private set; }

        public int PeerIndex { get; private set; }

        public bool MatchingWireProperties { get; private set; }
    }
}

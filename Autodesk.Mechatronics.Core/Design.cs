/*
 * Turns each side's stored documents and connections into components and wires, and links local
 * components to peer components. SideData.AssignKeys gives every component a key; BuildSide
 * creates the components and wires, and IdFor maps each key to an element id that stays the same
 * across rebuilds. Rebuild first restores the links recorded in Links, and AutoLink then adds
 * links by matching names. Unlink removes a link and records it in Unlinked so that AutoLink skips
 * that pair. GetComponents and GetWires read the lists that the last Rebuild built.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Autodesk.Mechatronics.Core
{
    /// <summary>
    /// A document (drawing) of one side: its index, name, default installation/location and components
    /// </summary>
    internal class Document
    {
        public int Index;
        public string Name;
        /// <summary>
        /// Fallback codes: Component.Location uses these for any installation or location code that
        /// the component leaves unset.
        /// </summary>
        public InstallationLocation Location;
        public Collection<ComponentData> Comps = new Collection<ComponentData>();
    }

    /// <summary>
    /// What one side of a link holds: its project, its documents and its connections
    /// </summary>
    internal class SideData
    {
        public string ProjectName;
        /// <summary>
        /// Keyed by document index, so documents are visited in index order; that order decides
        /// which duplicate key stays plain and which gets a "~n" suffix.
        /// </summary>
        public SortedDictionary<int, Document> Documents = new SortedDictionary<int, Document>();
        public Collection<ConnectionData> Connections = new Collection<ConnectionData>();

        /// <summary>
        /// The element key of each component: its document entity (drawing index and handle), else its tag,
        /// with the display name that replaces its tag; a repeated key gets a "~n" suffix
        /// </summary>
        public Dictionary<ComponentData, string> AssignKeys()
        {
            // Reference equality gives value-equal component objects separate keys, and the
            // ContainsKey filter below keys an object listed in two documents only once.
            Dictionary<ComponentData, string> keys = new Dictionary<ComponentData, string>(ReferenceEqualityComparer.Instance);
            HashSet<string> used = new HashSet<string>();
            foreach (Document doc in Documents.Values)
            {
                foreach (ComponentData comp in doc.Comps.Where(c => c != null && !keys.ContainsKey(c)))
                {
                    string key = BaseKey(comp);
                    string unique = key;
                    // HashSet.Add returns false for a key already taken, so the suffix climbs from
                    // 2: three components with base key "tag:K1" get "tag:K1", "tag:K1~2" and
                    // "tag:K1~3".
                    for (int n = 2; !used.Add(unique); n++)
                        unique = key + "~" + n;
                    keys[comp] = unique;
                }
            }
            return keys;
        }

        public static string BaseKey(ComponentData comp)
        {
            // A valid document handle gives the drawing index and the handle in hex (index 3,
            // handle 255 gives "3:FF"); otherwise the tag is used, and a null tag gives just
            // "tag:".
            string key = comp.DocHdl != null && comp.DocHdl.IsValid()
                ? comp.DocHdl.DocIndex + ":" + comp.DocHdl.Handle.ToString("X")
                : "tag:" + (comp.GetAttributeValue(ComponentData.NAME) as string);
            // Only a boxed true counts. Two components with the same tag but different replacing
            // display names get different keys.
            if (true.Equals(comp.GetAttributeValue(ComponentData.ISDISPLACEID)))
                key += "|" + (comp.GetAttributeValue(ComponentData.DISPNAME) as string);
            return key;
        }
    }

    /// <summary>
    /// The design of an application: its local side (from its documents), the peer side (from the last
    /// synchronization) and the links between local and peer components
    /// </summary>
    public class Design
    {
        #region Private members

        /// <summary>
        /// One map per side from key to id. The maps are never cleared here, so a key keeps its id
        /// across every Rebuild.
        /// </summary>
        private readonly Dictionary<string, UIntPtr> _localIds = new Dictionary<string, UIntPtr>();
        private readonly Dictionary<string, UIntPtr> _peerIds = new Dictionary<string, UIntPtr>();
        /// <summary>
        /// Shared by both sides and by wires, so no two elements get the same id. The first id is
        /// 1, so UIntPtr.Zero is never issued.
        /// </summary>
        private ulong _lastId;
        /// <summary>
        /// Both sides' components, looked up by id. Rebuild clears it.
        /// </summary>
        private readonly Dictionary<UIntPtr, Component> _components = new Dictionary<UIntPtr, Component>();
        /// <summary>
        /// Holds each link in both directions (local to peer and peer to local).
        /// </summary>
        private readonly Dictionary<Component, Component> _linked = new Dictionary<Component, Component>();
        private List<Component> _localComps = new List<Component>();
        private List<Component> _peerComps = new List<Component>();
        private List<Wire> _localWires = new List<Wire>();
        private List<Wire> _peerWires = new List<Wire>();

        #endregion

        #region Internal members

        internal Design()
        {
        }

        internal SideData LocalData = new SideData();
        internal SideData PeerData = new SideData();

        /// <summary>
        /// Links and links undone, as (local key, peer key)
        /// </summary>
        internal HashSet<(string Local, string Peer)> Links = new HashSet<(string Local, string Peer)>();
        /// <summary>
        /// Pairs the user unlinked; AutoLink never relinks them, even when names match.
        /// </summary>
        internal HashSet<(string Local, string Peer)> Unlinked = new HashSet<(string Local, string Peer)>();

        /// <summary>
        /// Left unset, this is DateTime.MinValue, which GetLastSynchronizedTime reports as never
        /// synchronized.
        /// </summary>
        internal DateTime LastSynchronizedTime;

        /// <summary>
        /// Builds both sides' components and wires from their data and links them; ids stay those of the same keys
        /// </summary>
        internal void Rebuild()
        {
            _components.Clear();
            // Links are rebuilt only from the Links set, so stale component objects from the last
            // build cannot stay linked.
            _linked.Clear();
            Dictionary<string, Component> localByKey = BuildSide(LocalData, false, out _localComps, out _localWires);
            Dictionary<string, Component> peerByKey = BuildSide(PeerData, true, out _peerComps, out _peerWires);

            Component local, peer;
            // The ContainsKey checks keep every component in at most one link. When two stored
            // links share a key, whichever the set enumerates first wins.
            foreach ((string Local, string Peer) link in Links)
            {
                if (localByKey.TryGetValue(link.Local, out local) && peerByKey.TryGetValue(link.Peer, out peer)
                    && !_linked.ContainsKey(local) && !_linked.ContainsKey(peer))
                {
                    Link(local, peer);
                }
            }
        }

        /// <summary>
        /// Links the unlinked local and peer components of the same kind and name (and display name),
        /// except the pairs unlinked before, and drops the links whose components are gone
        /// </summary>
        internal void AutoLink()
        {
            // Removes recorded links whose local or peer key no longer exists after the last
            // Rebuild.
            Links.RemoveWhere(l => !_localComps.Any(c => c.Key == l.Local) || !_peerComps.Any(c => c.Key == l.Peer));
            // Components with an empty or null name are never auto-linked.
            foreach (Component local in _localComps.Where(c => !_linked.ContainsKey(c) && !string.IsNullOrEmpty(c.Name)))
            {
                // Takes the first free peer in build order of the exact same runtime type, so a
                // Terminal never links to a TerminalAccessory. The name and the display name must
                // both match, ignoring case.
                Component peer = _peerComps.FirstOrDefault(p => !_linked.ContainsKey(p) && p.GetType() == local.GetType()
                                                               && Component.Same(p.Name, local.Name) && Component.Same(p.DisplayName, local.DisplayName)
                                                               && !Unlinked.Contains((local.Key, p.Key)));
                if (peer != null)
                {
                    // Recording the pair in Links lets the next Rebuild restore this link.
                    Links.Add((local.Key, peer.Key));
                    Link(local, peer);
                }
            }
        }

        /// <summary>
        /// Undoes the link of a local component
        /// </summary>
        /// <returns>true if the component was linked</returns>
        internal bool Unlink(UIntPtr localId)
        {
            // Only a local id can be unlinked. A peer id finds nothing here and the method returns
            // false.
            Component local = FindComponent(localId, false);
            Component peer = local == null ? null : GetLinkedComponent(local);
            if (peer == null)
                return false;

            Links.Remove((local.Key, peer.Key));
            Unlinked.Add((local.Key, peer.Key));
            _linked.Remove(local);
            _linked.Remove(peer);
            return true;
        }

        internal Component FindComponent(UIntPtr id, bool peer)
        {
            Component comp;
            // The side check makes a local id asked for as a peer return null, and the reverse as
            // well.
            return id != UIntPtr.Zero && _components.TryGetValue(id, out comp) && comp.IsPeerSide == peer ? comp : null;
        }

        internal Component GetLinkedComponent(Component comp)
        {
            Component other;
            return _linked.TryGetValue(comp, out other) ? other : null;
        }

        internal CompositeElementId GetCompositeId(Component comp)
        {
            Component other = GetLinkedComponent(comp);
            CompositeElementId id = new CompositeElementId();
            // For an unlinked component, the missing side's id is UIntPtr.Zero.
            id.LocalId = comp.IsPeerSide ? (other == null ? UIntPtr.Zero : other.ElementId) : comp.ElementId;
            id.PeerId = comp.IsPeerSide ? comp.ElementId : (other == null ? UIntPtr.Zero : other.ElementId);
            return id;
        }

        #endregion

        #region Private methods

        private void Link(Component local, Component peer)
        {
            // Stored both ways so that GetLinkedComponent works from either side.
            _linked[local] = peer;
            _linked[peer] = local;
        }

        private UIntPtr IdFor(string key, bool peer)
        {
            Dictionary<string, UIntPtr> ids = peer ? _peerIds : _localIds;
            UIntPtr id;
            if (!ids.TryGetValue(key, out id))
            {
                id = new UIntPtr(++_lastId);
                ids[key] = id;
            }
            return id;
        }

        private Dictionary<string, Component> BuildSide(SideData data, bool peer, out List<Component> comps, out List<Wire> wires)
        {
            comps = new List<Component>();
            wires = new List<Wire>();
            // Every component reached below has a key here, because AssignKeys walks the same
            // documents with the same null and duplicate filter.
            Dictionary<ComponentData, string> keys = data.AssignKeys();
            Dictionary<ComponentData, Component> byData = new Dictionary<ComponentData, Component>(ReferenceEqualityComparer.Instance);
            Dictionary<string, Component> byKey = new Dictionary<string, Component>();
            foreach (Document doc in data.Documents.Values)
            {
                foreach (ComponentData compData in doc.Comps.Where(c => c != null && !byData.ContainsKey(c)))
                {
                    string key = keys[compData];
                    Component comp = CreateComponent(compData, doc.Location, peer, IdFor(key, peer), key);
                    comps.Add(comp);
                    byData[compData] = comp;
                    byKey[key] = comp;
                    // A rebuilt component replaces the old one under its reused id.
                    _components[comp.ElementId] = comp;
                }
            }

            HashSet<string> wireKeys = new HashSet<string>();
            foreach (ConnectionData conn in data.Connections.Where(c => c != null))
            {
                Wire wire = new Wire();
                wire.IsPeerSide = peer;
                wire.Data = conn;
                wire.Start = Resolve(conn.Start, byData, byKey, out wire.StartPin);
                wire.End = Resolve(conn.End, byData, byKey, out wire.EndPin);
                // A wire is dropped only when neither end resolves; a wire with one resolved end
                // is kept.
                if (wire.Start == null && wire.End == null)
                    continue;

                // The key joins both ends' keys, their pin positions and the wire number, for
                // example "wire:tag:K1/3-tag:K2/5:W10"; a null part formats as empty. Identical
                // wires get "~2", "~3" and so on in connection order.
                string key = string.Format("wire:{0}/{1}-{2}/{3}:{4}", wire.Start == null ? null : wire.Start.Key, wire.StartPin,
                                           wire.End == null ? null : wire.End.Key, wire.EndPin, conn.GetAttributeValue(ConnectionData.WIRENO));
                string unique = key;
                for (int n = 2; !wireKeys.Add(unique); n++)
                    unique = key + "~" + n;
                // Keying the id by this string keeps a wire's id stable across rebuilds as long as
                // its ends and number stay the same.
                wire.ElementId = IdFor(unique, peer);
                wires.Add(wire);
            }
            return byKey;
        }

        private static Component Resolve(ConnectionPtData point, Dictionary<ComponentData, Component> byData, Dictionary<string, Component> byKey, out int pinPosition)
        {
            // An end with no pin, or with a non-integer index, gets position 0.
            pinPosition = 0;
            if (point == null || point.Component == null)
                return null;

            object index = point.Pin == null ? null : point.Pin.GetAttributeValue(ComponentPinData.INDEX);
            if (index is int)
                pinPosition = (int)index;

            Component comp;
            // The object lookup is tried first. Otherwise the end matches by base key, which finds
            // only the component that got the unsuffixed key.
            if (byData.TryGetValue(point.Component, out comp) || byKey.TryGetValue(SideData.BaseKey(point.Component), out comp))
                return comp;
            return null;
        }

        private Component CreateComponent(ComponentData data, InstallationLocation documentLocation, bool peer, UIntPtr id, string key)
        {
            TerminalData terminal = data as TerminalData;
            // The accessory check must come before the plain terminal check, since both are built
            // from TerminalData.
            if (terminal != null && terminal.GetAttributeValue(TerminalData.ACCESSORYNAME) != null)
                return new TerminalAccessory(this, terminal, documentLocation, peer, id, key);
            if (terminal != null)
                return new Terminal(this, terminal, documentLocation, peer, id, key);
            if (data is CableData)
                return new Cable(this, (CableData)data, documentLocation, peer, id, key);
            return new Component(this, data, documentLocation, peer, id, key);
        }

        #endregion

        #region Public methods

        /// <summary>
        /// The wires of a component's pin (id with a ComponentPin or TerminalLevel sub-id; DirectedWire, from that pin)
        /// or of a cable (UndirectedWire). For a linked id peerSide picks the side; a one-sided id gives its own side.
        /// </summary>
        /// <returns>the wires, or null when the id names no component</returns>
        public Collection<T> GetWires<T>(CompositeElementId id, bool peerSide) where T : Connector
        {
            // For an id with one side only, peerSide is ignored.
            bool usePeer = id.IsLinked ? peerSide : id.IsPeer;
            Component comp = FindComponent(usePeer ? id.PeerId : id.LocalId, usePeer);
            if (comp == null)
                return null;

            Collection<T> result = new Collection<T>();
            List<Wire> wires = usePeer ? _peerWires : _localWires;
            if (typeof(T) == typeof(UndirectedWire))
            {
                foreach (Wire wire in wires)
                {
                    string cable = wire.Data.GetAttributeValue(ConnectionData.CABLE) as string;
                    // Matches on the component's own installation and location attributes, not the
                    // document fallback. Because Same treats null and empty as equal, a wire with
                    // no cable codes matches a cable with none.
                    if (!string.IsNullOrEmpty(cable) && Component.Same(cable, comp.Name)
                        && Component.Same(wire.Data.GetAttributeValue(ConnectionData.CABLEINST) as string, comp.GetAttribute(ComponentData.INSTCODE))
                        && Component.Same(wire.Data.GetAttributeValue(ConnectionData.CABLELOC) as string, comp.GetAttribute(ComponentData.LOCCODE)))
                    {
                        result.Add(new UndirectedWire(wire) as T);
                    }
                }
                return result;
            }

            SubElementId? subId = usePeer ? id.PeerSubId : id.LocalSubId;
            // Staying null means there is no usable sub-id, so every wire on the component is
            // returned.
            HashSet<int> positions = null;
            if (subId.HasValue && subId.Value.Type == typeof(ComponentPin))
            {
                // An index past the pin list throws ArgumentOutOfRangeException from the list
                // indexer.
                positions = new HashSet<int> { comp.get_PinAt(subId.Value.Index).Position };
            }
            else if (subId.HasValue && subId.Value.Type == typeof(TerminalLevel) && comp is Terminal)
            {
                TerminalLevel level = ((Terminal)comp).get_LevelAt(subId.Value.Index);
                // A level stands for both its internal pin and its external pin.
                positions = new HashSet<int> { level.InternalPin.Position, level.ExternalPin.Position };
            }

            foreach (Wire wire in wires)
            {
                T connector = null;
                // The start end is checked first. A wire with both ends on this component gives
                // one DirectedWire, from its start when the start pin qualifies.
                if (wire.Start == comp && (positions == null || positions.Contains(wire.StartPin)))
                    connector = new DirectedWire(wire, false) as T;
                else if (wire.End == comp && (positions == null || positions.Contains(wire.EndPin)))
                    connector = new DirectedWire(wire, true) as T;
                if (connector != null)
                    result.Add(connector);
            }
            return result;
        }

        /// <summary>
        /// The components of the design, one per element: the local ones (linked or not) and the peer ones
        /// that are not linked
        /// </summary>
        public Collection<Component> GetComponents()
        {
            // Local components come first, then peer components. A linked peer is left out because
            // its local partner already stands for it.
            return new Collection<Component>(_localComps.Concat(_peerComps.Where(p => !_linked.ContainsKey(p))).ToList());
        }

        /// <summary>
        /// The time of the last synchronization with the peer (DateTime.MinValue: never)
        /// </summary>
        public DateTime GetLastSynchronizedTime()
        {
            return LastSynchronizedTime;
        }

        /// <summary>
        /// Sets the time of the last synchronization in memory only (a synchronization sets and saves its own)
        /// </summary>
        public void SetTempNativeLastSynchronizedTime(DateTime time)
        {
            LastSynchronizedTime = time;
        }

        #endregion
    }
}

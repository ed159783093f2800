/*
 * Builds the detail rows that a browser tree item shows for one design element: component
 * properties and the wire connections at its pins. The element's composite id can link a local
 * side and a peer side. When both sides exist and differ, each method returns a local row and a
 * peer row, cross-linked through ObjectComparedTo and with IsDifferent set on each field whose
 * values differ. GetComponentDetails handles component fields. For wires,
 * GetWireConnectionsFromPin collects the wires at a pin and pairs them.
 * GetWireConnectionsFromPairedWires then turns each pair into rows through GetWireConnectionData,
 * syncs fields from the master side to the other, and marks differences.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Media;
using Autodesk.Mechatronics.Core;

namespace Autodesk.Mechatronics.CommonCtrls
{
    /// <summary>
    /// Represents a design element item 
    /// </summary>
    internal abstract class DesignElementItem : BrowserTreeItemData
    {
        /// <summary>
        /// Starts as the default id and is set by the constructor. It is read by every lookup
        /// below, so a null id makes GetComponentDetails return null.
        /// </summary>
        protected CompositeElementId _elementId = default(CompositeElementId);

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="elementId"></param>
        protected DesignElementItem(CompositeElementId elementId)
        {
            _elementId = elementId;
        }

        /// <summary>
        /// Gets composite element id
        /// </summary>
        public CompositeElementId ElementId
        {
            get
            {
                return _elementId;
            }

            // The setter stores the value through SetProperty with the name "ElementId". It then
            // calls ForceNotifyChanges on every set, whatever SetProperty did with the value.
            set
            {
                SetProperty<CompositeElementId>(ref _elementId, value, "ElementId");
                ForceNotifyChanges();
            }
        }

        /// <summary>
        /// Gets component details
        /// </summary>
        /// <returns></returns>
        public override ObservableCollectionEx<ComponentDetail> GetComponentDetails()
        {
            // With no element there is nothing to open, so callers get null rather than an empty
            // collection.
            if (this._elementId.IsNull)
            {
                return null;
            }

            // Stays null until the rows are fully built, so an exception thrown before that point
            // makes the method return null.
            ObservableCollectionEx<ComponentDetail> compDetailsCollection = null;

            try
            {
                // The neutral component fills the local row; the peer component is read from the
                // same accessor and may be null.
                var compAccessor = new ComponentAccessor<Component>();
                compAccessor.Open(_elementId);
                Component localComponent = compAccessor.NeutralComponent;
                Component peerComponent = compAccessor.PeerComponent;

                ComponentDetail peerCompDetails = null;

                // The local row is always built, whether or not the element is linked or has a
                // peer.
                ComponentDetail localCompDetails = new ComponentDetail(null);
                
                localCompDetails.ElementId = this._elementId;
                localCompDetails.Tag.Value = localComponent.Name;
                localCompDetails.Manufacturer.Value = localComponent.Manufacturer;
                localCompDetails.CatalogNo.Value = localComponent.CatalogNumber;
                localCompDetails.Description1.Value = localComponent.Description1;
                localCompDetails.ItemNo.Value = localComponent.ItemNumber;
                localCompDetails.AssemblyCode.Value = localComponent.AssemblyCode;
                localCompDetails.Category.Value = localComponent.Category;
                localCompDetails.Rating1.Value = localComponent.Rating1;
                localCompDetails.Rating2.Value = localComponent.Rating2;
                localCompDetails.Description2.Value = localComponent.Description2;
                localCompDetails.Description3.Value = localComponent.Description3;
                localCompDetails.Installation.Value = localComponent.Location.InstallationCode;
                localCompDetails.Location.Value = localComponent.Location.LocationCode;

                // A peer row is made only when the id is linked, a peer component exists and
                // IsMatchingWithPeer reports a mismatch. Otherwise the result holds only the local
                // row.
                if (_elementId.IsLinked)
                {
                    if ((null != peerComponent)
                        && (false == localComponent.IsMatchingWithPeer()))
                    {
                        // Peer Component
                        peerCompDetails = new ComponentDetail(localCompDetails);
                        peerCompDetails.Tag.Value = peerComponent.Name;
                        // Comparisons ignore case with ordinal rules, so "K1" and "k1" count as
                        // equal and set no flag.
                        if (false == string.Equals(localComponent.Name, peerComponent.Name,
                                                   StringComparison.OrdinalIgnoreCase))
                        {
                            localCompDetails.Tag.IsDifferent = true;
                            peerCompDetails.Tag.IsDifferent = true;
                        }
                        peerCompDetails.Manufacturer.Value = peerComponent.Manufacturer;
                        if (false == string.Equals(localComponent.Manufacturer, peerComponent.Manufacturer,
                                                                           StringComparison.OrdinalIgnoreCase))
                        {
                            localCompDetails.Manufacturer.IsDifferent = true;
                            peerCompDetails.Manufacturer.IsDifferent = true;
                        }
                        peerCompDetails.CatalogNo.Value = peerComponent.CatalogNumber;
                        if (false == string.Equals(localComponent.CatalogNumber, peerComponent.CatalogNumber,
                                                                           StringComparison.OrdinalIgnoreCase))
                        {
                            localCompDetails.CatalogNo.IsDifferent = true;
                            peerCompDetails.CatalogNo.IsDifferent = true;
                        }
                        peerCompDetails.Description1.Value = peerComponent.Description1;
                        if (false == string.Equals(localComponent.Description1, peerComponent.Description1,
                                                                           StringComparison.OrdinalIgnoreCase))
                        {
                            localCompDetails.Description1.IsDifferent = true;
                            peerCompDetails.Description1.IsDifferent = true;
                        }
                        // ItemNo, Rating1 and Rating2 are copied without any comparison.
                        // SyncProperties later overwrites the slave side's values of these fields
                        // with the master side's.
                        peerCompDetails.ItemNo.Value = peerComponent.ItemNumber;
                        peerCompDetails.AssemblyCode.Value = peerComponent.AssemblyCode;
                        if (false == string.Equals(localComponent.AssemblyCode, peerComponent.AssemblyCode,
                                                                           StringComparison.OrdinalIgnoreCase))
                        {
                            localCompDetails.AssemblyCode.IsDifferent = true;
                            peerCompDetails.AssemblyCode.IsDifferent = true;
                        }
                        peerCompDetails.Category.Value = peerComponent.Category;
                        // A Category mismatch is not flagged when the local component reports
                        // IsPairedJackConnector, even if the text differs.
                        if (false == string.Equals(localComponent.Category, peerComponent.Category,
                                                                           StringComparison.OrdinalIgnoreCase)
                            && false == localComponent.IsPairedJackConnector())
                        {
                            localCompDetails.Category.IsDifferent = true;
                            peerCompDetails.Category.IsDifferent = true;
                        }
                        peerCompDetails.Rating1.Value = peerComponent.Rating1;
                        peerCompDetails.Rating2.Value = peerComponent.Rating2;
                        peerCompDetails.Description2.Value = peerComponent.Description2;
                        if (false == string.Equals(localComponent.Description2, peerComponent.Description2,
                                                                           StringComparison.OrdinalIgnoreCase))
                        {
                            localCompDetails.Description2.IsDifferent = true;
                            peerCompDetails.Description2.IsDifferent = true;
                        }
                        peerCompDetails.Description3.Value = peerComponent.Description3;
                        if (false == string.Equals(localComponent.Description3, peerComponent.Description3,
                                                                           StringComparison.OrdinalIgnoreCase))
                        {
                            localCompDetails.Description3.IsDifferent = true;
                            peerCompDetails.Description3.IsDifferent = true;
                        }
                        peerCompDetails.Installation.Value = peerComponent.Location.InstallationCode;
                        {
                            if (false == string.Equals(localComponent.Location.InstallationCode,
                                                                               peerComponent.Location.InstallationCode,
                                                                               StringComparison.OrdinalIgnoreCase))
                            {
                                localCompDetails.Installation.IsDifferent = true;
                                peerCompDetails.Installation.IsDifferent = true;
                            }
                            peerCompDetails.Location.Value = peerComponent.Location.LocationCode;
                            {
                                if (false == string.Equals(localComponent.Location.LocationCode,
                                                                                   peerComponent.Location.LocationCode,
                                                                                   StringComparison.OrdinalIgnoreCase))
                                {
                                    localCompDetails.Location.IsDifferent = true;
                                    peerCompDetails.Location.IsDifferent = true;
                                }

                                // After the comparisons, each row's id is narrowed to its own
                                // side. The local row keeps only LocalId, because PeerId is
                                // zeroed. The peer row keeps only PeerId, because LocalId is
                                // zeroed.
                                var localId = _elementId;
                                localId.PeerId = UIntPtr.Zero;
                                localCompDetails.ElementId = localId;
                                var peerId = _elementId;
                                peerId.LocalId = UIntPtr.Zero;
                                peerCompDetails.ElementId = peerId;
                            }
                        }
                    }
                }

                // From here the rows are packed: the local row first, then the peer row if there
                // is one.
                compDetailsCollection = new ObservableCollectionEx<ComponentDetail>();

                // HasDifferences uses the local row's HasDiffPropsToExchange plus the Location and
                // Installation flags. It is computed before SyncProperties runs.
                if    ((true == localCompDetails.HasDiffPropsToExchange)
                    || (true == localCompDetails.Location.IsDifferent)
                    || (true == localCompDetails.Installation.IsDifferent))
                {
                    compDetailsCollection.HasDifferences = true;
                }
                compDetailsCollection.Add(localCompDetails);

                // Syncing and linking the rows happen only when a peer row exists. The local row
                // then points to the peer row through ObjectComparedTo.
                if (null != peerCompDetails)
                {
                    SyncProperties(localCompDetails, peerCompDetails);
                    localCompDetails.ObjectComparedTo = peerCompDetails;
                    compDetailsCollection.Add(peerCompDetails);
                }
            }
            catch (System.Exception)
            {
            }
            
            // Returns null for a null id or an early exception, one row when there is no
            // mismatching peer, and two rows otherwise.
            return compDetailsCollection;
        }

        /// <summary>
        /// gets the wire connection data for the given wire
        /// </summary>
        /// <param name="baseWire">the given wire</param>
        /// <returns></returns>
        protected WireConnection GetWireConnectionData(Connector baseWire)
        {
            // A null wire yields null. Callers in this class pass only wires they have already
            // checked for null.
            if (null == baseWire)
            { 
                return null;
            }

            // Plain wire fields are copied straight from the connector into the row's values.
            WireConnection wireConn = new WireConnection(null);
            wireConn.ElementId = baseWire.Id;
            wireConn.WireNo.Value = baseWire.Name;
            wireConn.Type.Value = baseWire.CatalogNumber;
            wireConn.Color.Value = baseWire.Color;
            wireConn.Gauge.Value = baseWire.Gauge;
            wireConn.Cable.Value = baseWire.Cable;
            wireConn.CableInstallation.Value = baseWire.CableInsLoc.InstallationCode;
            wireConn.CableLocation.Value = baseWire.CableInsLoc.LocationCode;
            wireConn.WireId.Value = baseWire.WireId;
            // Length is set only when it is zero or more, so a negative length leaves the field at
            // its initial value.
            if (baseWire.Length >= 0) 
                wireConn.Length.Value = baseWire.Length.ToString();

            ComponentPin fromPin = ComponentPin.Default;
            ComponentPin toPin = ComponentPin.Default;
            // Pins are read once for both ends. If GetPins returns false, the From and To pin
            // fields stay unset, though component names and locations are still filled.
            bool havePins = baseWire.GetPins(ref fromPin, ref toPin);

            // A null from-component id skips the whole from side: location, installation,
            // component and pin.
            if (false == baseWire.FromCompId.IsNull)
            {
                var fromComponentAccessor = new ComponentAccessor<Component>();
                fromComponentAccessor.Open(baseWire.FromCompId);
                Component fromComponent = fromComponentAccessor.NeutralComponent;
                wireConn.FromLocation.Value = fromComponent.Location.LocationCode;
                wireConn.FromInstallation.Value = fromComponent.Location.InstallationCode;
                // An overridden component name, when not null or empty, wins over DisplayName.
                string fromCompName = string.IsNullOrEmpty(fromComponent.OverriddenName) ? fromComponent.DisplayName
                                                                                         : fromComponent.OverriddenName;
                wireConn.FromComponent.Value = fromCompName;
                
                if (true == havePins)
                {
                    // An overridden pin name is looked up by the pin's position on the component.
                    // When it is null or empty, the pin's own name is used.
                    string fromPinOverriddenName = fromComponent.get_OverriddenPinName(fromPin.Position);
                    if (string.IsNullOrEmpty(fromPinOverriddenName) == false)
                    {
                        wireConn.FromPin.Value = fromPinOverriddenName;
                    }
                    else
                    {
                        wireConn.FromPin.Value = fromPin.Name;
                    }
                }
            }

            // The to side mirrors the from side, using ToCompId, toPin and the to component's
            // overridden names.
            if (false == baseWire.ToCompId.IsNull)
            {
                var toComponentAccessor = new ComponentAccessor<Component>();
                toComponentAccessor.Open(baseWire.ToCompId);
                Component toComponent = toComponentAccessor.NeutralComponent;
                wireConn.ToLocation.Value = toComponent.Location.LocationCode;
                wireConn.ToInstallation.Value = toComponent.Location.InstallationCode;
                string toCompName = string.IsNullOrEmpty(toComponent.OverriddenName) ? toComponent.DisplayName
                                                                                     : toComponent.OverriddenName;
                wireConn.ToComponent.Value = toCompName;
                
                if (true == havePins)
                {
                    string toPinOverriddenName = toComponent.get_OverriddenPinName(toPin.Position);
                    if (string.IsNullOrEmpty(toPinOverriddenName) == false)
                    {
                        wireConn.ToPin.Value = toPinOverriddenName;
                    }
                    else
                    {
                        wireConn.ToPin.Value = toPin.Name;
                    }
                }
            }

            // IsDirected reflects the connector's runtime type, not a stored flag.
            wireConn.IsDirected = (baseWire is DirectedWire);

            return wireConn;
        }

        /// <summary>
        /// gets wire connections
        /// </summary>
        /// <param name="pinIndex"></param>
        /// <param name="peerPinIndex"></param>
        /// <param name="localWireConnIds"></param>
        /// <param name="peerWireConnIds"></param>
        /// <returns></returns>
        protected ObservableCollectionEx<WireConnection> GetWireConnectionsFromPin(uint pinIndex, uint? peerPinIndex, 
                                                                                   HashSet<CompositeElementId> localWireConnIds, 
                                                                                   HashSet<CompositeElementId> peerWireConnIds)
        {
            // Collects wire pairs at the pin. An exception part way through keeps the pairs
            // gathered so far, and they are still turned into rows at the end.
            Collection<BaseWirePair> pairedWires = new Collection<BaseWirePair>();

            try
            {
                var componentAccessor = new ComponentAccessor<Component>();
                componentAccessor.Open(_elementId);

                // The pin id is the element id with a ComponentPin sub-element id of index
                // pinIndex added on the side or sides that apply.
                CompositeElementId pinId = _elementId;
                SubElementId subId = new SubElementId();
                subId.Type = typeof(ComponentPin);
                subId.Index = pinIndex;
                // A linked element gets the local pin index on the local side. It gets the peer
                // pin index on the peer side only when that index is not null and not
                // uint.MaxValue. Either of those values leaves the peer side with no pin.
                if (true == _elementId.IsLinked)
                {
                    pinId.LocalSubId = subId;
                    if (peerPinIndex != null && peerPinIndex != uint.MaxValue)
                    {
                        subId.Index = peerPinIndex.Value;
                        pinId.PeerSubId = subId;
                    }
                    else
                        pinId.PeerSubId = null;

                    // GetWires is called twice, with false and then with true, and the two lists
                    // are what PairWires matches against each other.
                    Collection<DirectedWire> localWires = ApplicationMgr.Instance.ActiveApplication.CurrentDesign.GetWires<DirectedWire>(pinId, false);
                    Collection<DirectedWire> peerWires = ApplicationMgr.Instance.ActiveApplication.CurrentDesign.GetWires<DirectedWire>(pinId, true);

                    Collection<DirectedWirePair> pairedWirePairs = null;
                    Collection<int> unpairedLocalWireIndices = null;
                    Collection<int> unpairedPeerWireIndices = null;
                    // PairWires returns pairs as index pairs into the two lists, plus the indices
                    // it could not pair. If it returns false, nothing is added and the method ends
                    // up returning null.
                    if (true == DirectedWire.PairWires(ApplicationMgr.Instance.ActiveApplication.CurrentDesign, localWires, peerWires,
                                                       out pairedWirePairs, out unpairedLocalWireIndices, out unpairedPeerWireIndices))
                    {
                        if (null != pairedWirePairs)
                        {
                            foreach (DirectedWirePair wirePair in pairedWirePairs)
                            {
                                DirectedWire localWire = localWires[wirePair.LocalIndex];
                                DirectedWire peerWire = peerWires[wirePair.PeerIndex];
                                // Each matched pair keeps the two wires along with the
                                // MatchingWireProperties and MatchingToComponent results of the
                                // pairing.
                                BaseWirePair baseWirePair = new BaseWirePair(localWire, peerWire,
                                                                             wirePair.MatchingWireProperties, 
                                                                             wirePair.MatchingToComponent);
                                pairedWires.Add(baseWirePair);
                            }
                        }

                        if (null != unpairedLocalWireIndices)
                        {
                            foreach (int localIndex in unpairedLocalWireIndices)
                            {
                                var localWire = localWires[localIndex];
                                // Unpaired wires become one-sided pairs; null entries in the lists
                                // are skipped.
                                if (localWire != null)
                                {
                                    pairedWires.Add(new BaseWirePair(localWire, null, false, false));
                                }
                            }
                        }

                        if (null != unpairedPeerWireIndices)
                        {
                            foreach (int peerIndex in unpairedPeerWireIndices)
                            {
                                var peerWire = peerWires[peerIndex];
                                if (peerWire != null)
                                {
                                    pairedWires.Add(new BaseWirePair(null, peerWire, false, false));
                                }
                            }
                        }
                    }
                }
                else
                {
                    // For an element that is not linked, the pin sub-id goes on whichever side the
                    // id belongs to, and the other side is cleared.
                    if (pinId.IsLocal)
                    {
                        pinId.LocalSubId = subId;
                        pinId.PeerSubId = null;
                    }
                    else
                    {
                        pinId.LocalSubId = null;
                        pinId.PeerSubId = subId;
                    }
                    
                    Collection<DirectedWire> wires = ApplicationMgr.Instance.ActiveApplication.CurrentDesign.GetWires<DirectedWire>(pinId, false);
                    if ((null != wires) && (wires.Count > 0))
                    {
                        foreach (DirectedWire wire in wires)
                        {
                            // Every wire here is one-sided: it is placed in the peer slot when the
                            // pin id is on the peer side, and in the local slot otherwise.
                            BaseWirePair unPairedWire = pinId.IsPeer ? new BaseWirePair(null, wire, false, false) : new BaseWirePair(wire, null, false, false);
                            pairedWires.Add(unPairedWire);
                        }
                    }
                }
            }
            catch (System.Exception)
            {
            }

            // Both id sets are passed through so rows already produced for other pins are not
            // repeated.
            return GetWireConnectionsFromPairedWires(pairedWires, localWireConnIds, peerWireConnIds);
        }

        /// <summary>
        /// gets the wire connections from the given paired/unpaired wire list
        /// </summary>
        /// <param name="pairedWires"></param>
        /// <param name="localWireConnIds"></param>
        /// <param name="peerWireConnIds"></param>
        /// <returns></returns>
        protected ObservableCollectionEx<WireConnection> GetWireConnectionsFromPairedWires(Collection<BaseWirePair> pairedWires,
                                                                                           HashSet<CompositeElementId> localWireConnIds, 
                                                                                           HashSet<CompositeElementId> peerWireConnIds)
        {
            // A null or empty list gives null, the same as when every wire turns out to be a
            // duplicate.
            if ((null == pairedWires) || (pairedWires.Count == 0))
            {
                return null;
            }

            ObservableCollectionEx<WireConnection> wireConnectionsCollection = new ObservableCollectionEx<WireConnection>();

            // The two sets record ids already emitted. When a caller reuses the same sets, a wire
            // seen at an earlier pin is skipped here. The sets must be non-null whenever any wire
            // is present.
            foreach (BaseWirePair baseWirePair in pairedWires)
            {
                if ((null != baseWirePair.LocalWire) && (null != baseWirePair.PeerWire))
                {
                    WireConnection localConn = GetWireConnectionData(baseWirePair.LocalWire);
                    WireConnection peerConn = GetWireConnectionData(baseWirePair.PeerWire);
                    // A pair is handled only if its local id is new. If the local wire was already
                    // emitted, the peer wire of this pair is skipped too, and it is not added to
                    // peerWireConnIds.
                    if (localWireConnIds.Add(localConn.ElementId))
                    {
                        wireConnectionsCollection.Add(localConn);
                        // Length, WireId and WireNo are synced only when the connected components
                        // match, and this happens before any comparison below.
                        if (true == baseWirePair.ConnectedCompsMatched)
                        {
                            SyncWireProperties(localConn, peerConn);
                        }
                        // A pair that matches fully is shown as one row. The peer's PeerId is
                        // merged into the local row's id, and the peer row is dropped.
                        if (    (true == baseWirePair.ConnectedCompsMatched)
                             && (true == baseWirePair.WirePropsMatched)
                             && (true == baseWirePair.ConnectedCompsInsLocMatched))
                        {
                            var wireConnId = localConn.ElementId;
                            wireConnId.PeerId = peerConn.ElementId.PeerId;
                            localConn.ElementId = wireConnId;
                        }
                        else
                        {
                            // Any mismatch flags the collection and links the two rows to each
                            // other through ObjectComparedTo.
                            wireConnectionsCollection.HasDifferences = true;
                            peerConn.ObjectComparedTo = localConn;
                            // The peer row's From and To ends are swapped before
                            // GetWirePropertiesDiff runs, so its From fields are compared with the
                            // local From fields. Without the swap, a wire drawn in reverse would
                            // show every end field as different.
                            if (true == baseWirePair.ConnectedCompsSwapped)
                            {
                                peerConn.SwapFromTo();
                            }
                            localConn.ObjectComparedTo = peerConn;
                            // The peer row is added only if its id is new, but the local row is
                            // added either way.
                            if (peerWireConnIds.Add(peerConn.ElementId))
                            {
                                wireConnectionsCollection.Add(peerConn);
                            }
                            // This must follow the ObjectComparedTo link above, because the diff
                            // reads the peer row from that property.
                            GetWirePropertiesDiff(localConn);
                        }
                    }

                }
                else if ((null != baseWirePair.LocalWire) || (null != baseWirePair.PeerWire))
                {
                    // A one-sided pair adds its row only if the wire's id is new in the matching
                    // set: localWireConnIds for local wires, peerWireConnIds for peer wires.
                    bool isLocal = null != baseWirePair.LocalWire;


                    Connector baseWire = 
                        isLocal ? baseWirePair.LocalWire: baseWirePair.PeerWire;
                    WireConnection wireConn = GetWireConnectionData(baseWire);

                    if (isLocal) {
                        if (localWireConnIds.Add(wireConn.ElementId))
                        {
                            wireConnectionsCollection.Add(wireConn);                        
                        }
                    }
                    else {
                        if (peerWireConnIds.Add(wireConn.ElementId))
                        {
                            wireConnectionsCollection.Add(wireConn);
                        }
                    }
                }
            }

            // Returns null rather than an empty collection when every wire was a duplicate.
            if (wireConnectionsCollection.Count <= 0)
            {
                return null;
            }

            return wireConnectionsCollection;
        }

        /// <summary>
        /// Compares 12 text fields of a wire row with the row in its ObjectComparedTo: type, cable,
        /// cable installation and location, and the installation, location, component and pin at
        /// each end. When two values differ, it sets IsDifferent on both rows. It does nothing for
        /// a null row or a row with no comparison target.
        /// </summary>
        private void GetWirePropertiesDiff(WireConnection localConn)
        {
            if (null != localConn)
            {
                
                WireConnection peerConn = localConn.ObjectComparedTo;
                if (peerConn != null)
                {
                    // Each value is read with "as string", so a value that is not a string reads
                    // as null. Two nulls compare as equal, while a null and a string differ.
                    string localType = localConn.Type.Value as string;
                    string peerType = peerConn.Type.Value as string;
                    // Ordinal comparison that ignores case, so "AWG14" and "awg14" leave Type
                    // unflagged.
                    if (false == string.Equals(localType, peerType, StringComparison.OrdinalIgnoreCase))
                    {
                        localConn.Type.IsDifferent = true;
                        peerConn.Type.IsDifferent = true;
                    }

                  
                    string localCable = localConn.Cable.Value as string;
                    string peerCable = peerConn.Cable.Value as string;
                    if (false == string.Equals(localCable, peerCable, StringComparison.OrdinalIgnoreCase))
                    {
                        localConn.Cable.IsDifferent = true;
                        peerConn.Cable.IsDifferent = true;
                    }

                    
                    string localCableInstallation = localConn.CableInstallation.Value as string;
                    string peerCableInstallation = peerConn.CableInstallation.Value as string;
                    if (false == string.Equals(localCableInstallation, peerCableInstallation, StringComparison.OrdinalIgnoreCase))
                    {
                        localConn.CableInstallation.IsDifferent = true;
                        peerConn.CableInstallation.IsDifferent = true;
                    }

                  
                    string localCableLocation = localConn.CableLocation.Value as string;
                    string peerCableLocation = peerConn.CableLocation.Value as string;
                    if (false == string.Equals(localCableLocation, peerCableLocation, StringComparison.OrdinalIgnoreCase))
                    {
                        localConn.CableLocation.IsDifferent = true;
                        peerConn.CableLocation.IsDifferent = true;
                    }

                    
                    // The From and To fields are compared after any swap done by the caller, so
                    // ends are matched in the same orientation.
                    string localFromInstallation = localConn.FromInstallation.Value as string;
                    string peerFromInstallation = peerConn.FromInstallation.Value as string;
                    if (false == string.Equals(localFromInstallation, peerFromInstallation, StringComparison.OrdinalIgnoreCase))
                    {
                        localConn.FromInstallation.IsDifferent = true;
                        peerConn.FromInstallation.IsDifferent = true;
                    }

             
                    string localFromLocation = localConn.FromLocation.Value as string;
                    string peerFromLocation = peerConn.FromLocation.Value as string;
                    if (false == string.Equals(localFromLocation, peerFromLocation, StringComparison.OrdinalIgnoreCase))
                    {
                        localConn.FromLocation.IsDifferent = true;
                        peerConn.FromLocation.IsDifferent = true;
                    }
                   

                   
                    string localToInstallation = localConn.ToInstallation.Value as string;
                    string peerToInstallation = peerConn.ToInstallation.Value as string;
                    if (false == string.Equals(localToInstallation, peerToInstallation, StringComparison.OrdinalIgnoreCase))
                    {
                        localConn.ToInstallation.IsDifferent = true;
                        peerConn.ToInstallation.IsDifferent = true;
                    }

                   
                    string localToLocation = localConn.ToLocation.Value as string;
                    string peerToLocation = peerConn.ToLocation.Value as string;
                    if (false == string.Equals(localToLocation, peerToLocation, StringComparison.OrdinalIgnoreCase))
                    {
                        localConn.ToLocation.IsDifferent = true;
                        peerConn.ToLocation.IsDifferent = true;
                    }
                   
                    
                    string localToComponent = localConn.ToComponent.Value as string;
                    string peerToComponent = peerConn.ToComponent.Value as string;
                    if (false == string.Equals(localToComponent, peerToComponent, StringComparison.OrdinalIgnoreCase))
                    {
                        localConn.ToComponent.IsDifferent = true;
                        peerConn.ToComponent.IsDifferent = true;
                    }

                   
                    string localToPin = localConn.ToPin.Value as string;
                    string peerToPin = peerConn.ToPin.Value as string;
                    if (false == string.Equals(localToPin, peerToPin, StringComparison.OrdinalIgnoreCase))
                    {
                        localConn.ToPin.IsDifferent = true;
                        peerConn.ToPin.IsDifferent = true;
                    }

                  
                    string localFromComponent = localConn.FromComponent.Value as string;
                    string peerFromComponent = peerConn.FromComponent.Value as string;
                    if (false == string.Equals(localFromComponent, peerFromComponent, StringComparison.OrdinalIgnoreCase))
                    {
                        localConn.FromComponent.IsDifferent = true;
                        peerConn.FromComponent.IsDifferent = true;
                    }

                    
                    string localFromPin = localConn.FromPin.Value as string;
                    string peerFromPin = peerConn.FromPin.Value as string;
                    if (false == string.Equals(localFromPin, peerFromPin, StringComparison.OrdinalIgnoreCase))
                    {
                        localConn.FromPin.IsDifferent = true;
                        peerConn.FromPin.IsDifferent = true;
                    }
                }
            }
        }

        /// <summary>
        /// The direction of the sync depends on Util.IsAceRunning. When it is true, the local row
        /// is master and the peer row is slave; otherwise the roles are reversed.
        /// </summary>
        private void SyncWireProperties(WireConnection localConn, WireConnection peerConn)
        {
            if ((null != localConn) && (null != peerConn))
            {
                WireConnection masterWire = Util.IsAceRunning ? localConn : peerConn;
                WireConnection slaveWire = Util.IsAceRunning ? peerConn : localConn;
                
                // Length and WireId flow from the slave row into the master row, and WireNo flows
                // from the master row into the slave row. For example, when IsAceRunning is true,
                // the local row takes the peer's Length and WireId, and the peer row takes the
                // local WireNo.
                masterWire.Length.Value = slaveWire.Length.Value;
                masterWire.WireId.Value = slaveWire.WireId.Value;
                slaveWire.WireNo.Value = masterWire.WireNo.Value;
            }
        }

        /// <summary>
        /// Uses the same master and slave choice as SyncWireProperties, based on Util.IsAceRunning,
        /// and does nothing if either row is null.
        /// </summary>
        private void SyncProperties(ComponentDetail localCompDetails, ComponentDetail peerCompDetails)
        {
            if ((null != localCompDetails) && (null != peerCompDetails))
            {
                ComponentDetail masterComp = Util.IsAceRunning ? localCompDetails : peerCompDetails;
                ComponentDetail slaveComp = Util.IsAceRunning ? peerCompDetails : localCompDetails;
                
                // Only Rating1, Rating2 and ItemNo are copied, and only from master to slave. For
                // example, when IsAceRunning is false, the local row's ratings and item number are
                // replaced by the peer's. Those three fields are not compared when the rows are
                // built, so this copy sets their values without raising difference flags.
                slaveComp.Rating1.Value = masterComp.Rating1.Value;
                slaveComp.Rating2.Value = masterComp.Rating2.Value;
                slaveComp.ItemNo.Value = masterComp.ItemNo.Value;
            }
        }
    }
}

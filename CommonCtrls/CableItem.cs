/*
 * Represents a cable in the browser tree. It picks a cable state icon from whether the element ID
 * is local, peer or linked. It clears the per-column difference flags that the base class sets on
 * a two-entry detail list. It builds the cable's wire connections. For a linked ID, it fetches two
 * wire lists from the current design and lets UndirectedWire.PairWires split them into matched
 * pairs plus local-only and peer-only indexes, each wrapped as a BaseWirePair. For a local or peer
 * ID, every wire goes on that one side alone. The pairs then pass to the inherited
 * GetWireConnectionsFromPairedWires, and a cable never has child items in the tree.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Controls;
using System.Windows.Media;

using Autodesk.Mechatronics.CommonCtrls.Resources;
using Autodesk.Mechatronics.Core;

namespace Autodesk.Mechatronics.CommonCtrls
{
    // This class is for handling cables.
    // Note: Cables are handled by special processing.
    internal class CableItem : ComponentItem
    {
        #region Ctors
        public CableItem(CompositeElementId elementId)
            : base(elementId)
        {

        }
        #endregion // Ctors

        #region Public properties
        // Representing ImageSource per element ID state
        public override ImageSource StateImageSource
        {
            get
            {
                // A null element ID gets no state icon at all.
                if (_elementId.IsNull)
                {
                    return null;
                }

                if (_elementId.IsLocal)
                    return Util.LocalCableImageSource;
                else if (_elementId.IsPeer)
                    return Util.PeerCableImageSource;
                else if (_elementId.IsLinked)
                {
                    // A linked cable that Util.IsLinkModified reports as modified shows the
                    // modified icon instead of the plain linked one.
                    if (!Util.IsLinkModified(_elementId))
                        return Util.LinkedCableImageSource;
                    else
                        return Util.ModifiedCableImageSource;
                }
                // Reached when the ID is none of local, peer or linked.
                return null;
            }
        }

        public override Type ComponentType
        {
            get
            {
                return typeof(Cable);
            }
        }
        #endregion // Public properties

        #region Public members
        public override ObservableCollectionEx<ComponentDetail> GetComponentDetails()
        {
            // Since cables don't have detailed columns, remove all difference emphasis that's set in the base class
            ObservableCollectionEx<ComponentDetail> compDetails = base.GetComponentDetails();
            // Only a two-entry list has its flags cleared here, the same local/peer shape that
            // GetTTDiffDesc reads. A null list or one with any other count is returned exactly as
            // the base built it.
            if (compDetails != null && compDetails.Count == 2)
            {
                foreach (ComponentDetail detail in compDetails)
                {
                    detail.Tag.IsDifferent = false;
                    detail.Manufacturer.IsDifferent = false;
                    detail.Description1.IsDifferent = false;
                    detail.ItemNo.IsDifferent = false;
                    detail.AssemblyCode.IsDifferent = false;
                    detail.Category.IsDifferent = false;
                    detail.Rating1.IsDifferent = false;
                    detail.Rating2.IsDifferent = false;
                    detail.Description2.IsDifferent = false;
                    detail.Description3.IsDifferent = false;
                    detail.Installation.IsDifferent = false;
                    detail.Location.IsDifferent = false;
                }
            }

            return compDetails;
        }

        public override ObservableCollectionEx<WireConnection> GetWireConnections(HashSet<CompositeElementId> localWireConnIds,
            HashSet<CompositeElementId> peerWireConnIds)
        {
            // Collects every pairing before conversion. If a linked cable's wires cannot be
            // paired, this stays empty and the empty list is still converted below.
            Collection<BaseWirePair> wirePairs = new Collection<BaseWirePair>();
            try
            {
                ComponentAccessor<Cable> accessor = new ComponentAccessor<Cable>();
                // The opened accessor is not read afterwards. If opening throws, control jumps to
                // the catch and the method returns null.
                accessor.Open(_elementId);

                if (_elementId.IsLinked)
                {
                    // The false and true arguments fill the two lists that PairWires compares,
                    // passed to it as the local and peer sides.
                    Collection<UndirectedWire> localWires = ApplicationMgr.Instance.ActiveApplication.CurrentDesign.GetWires<UndirectedWire>(_elementId, false);
                    Collection<UndirectedWire> peerWires = ApplicationMgr.Instance.ActiveApplication.CurrentDesign.GetWires<UndirectedWire>(_elementId, true);

                    Collection<UndirectedWirePair> commonWires = null;
                    Collection<int> localOnlyWireIndexes = null;
                    Collection<int> peerOnlyWireIndexes = null;
                    // PairWires fills the three ref collections: matched pairs holding an index
                    // into each list with a MatchingWireProperties flag, and the indexes of wires
                    // present on only one side. When it returns false, nothing is added to
                    // wirePairs.
                    if (UndirectedWire.PairWires(ApplicationMgr.Instance.ActiveApplication.CurrentDesign, localWires, peerWires,
                        ref commonWires, ref localOnlyWireIndexes, ref peerOnlyWireIndexes))
                    {
                        if (commonWires != null)
                        {
                            foreach (UndirectedWirePair commonWire in commonWires)
                            {
                                UndirectedWire localWire = localWires[commonWire.LocalIndex];
                                UndirectedWire peerWire = peerWires[commonWire.PeerIndex];

                                // The third argument carries whether the two wires' properties
                                // matched, and the final true marks the pair as present on both
                                // sides.
                                BaseWirePair wirePair = new BaseWirePair(localWire, peerWire, commonWire.MatchingWireProperties, true);
                                wirePairs.Add(wirePair);
                            }
                        }
                        if (localOnlyWireIndexes != null)
                        {
                            foreach (int localOnlyWireIndex in localOnlyWireIndexes)
                            {
                                UndirectedWire localWire = localWires[localOnlyWireIndex];
                                if (localWire != null)
                                {
                                    // One-sided pairs put null on the missing side and false for
                                    // both flags. For example, local-only index 2 becomes
                                    // (localWires[2], null, false, false).
                                    wirePairs.Add(new BaseWirePair(localWire, null, false, false));
                                }
                            }
                        }
                        if (peerOnlyWireIndexes != null)
                        {
                            foreach (int peerOnlyWireIndex in peerOnlyWireIndexes)
                            {
                                UndirectedWire peerWire = peerWires[peerOnlyWireIndex];
                                if (peerWire != null)
                                {
                                    wirePairs.Add(new BaseWirePair(null, peerWire, false, false));
                                }
                            }
                        }
                    }
                }
                else // LOCAL/PEER
                {
                    // An unlinked ID has a single wire list fetched with false. Whether each wire
                    // lands on the local or peer side of its pair is decided by the ID's state,
                    // not by this fetch.
                    Collection<UndirectedWire> wires = ApplicationMgr.Instance.ActiveApplication.CurrentDesign.GetWires<UndirectedWire>(_elementId, false);
                    if (wires != null && 0 < wires.Count)
                    {
                        foreach (UndirectedWire wire in wires)
                        {
                            BaseWirePair wirePair = _elementId.IsPeer ? new BaseWirePair(null, wire, false, false) : new BaseWirePair(wire, null, false, false);
                            wirePairs.Add(wirePair);
                        }
                    }
                }

                // Converts the pairs into WireConnection items. The two ID sets are handed through
                // unchanged to the inherited helper.
                return GetWireConnectionsFromPairedWires(wirePairs, localWireConnIds, peerWireConnIds);
            }
            catch (System.Exception ex)
            {
            }

            // Reached only after an exception above, so callers get null rather than an empty
            // collection.
            return null;
        }
        #endregion // Public members

        #region Protected methods
        /// <summary>
        /// Returning null means PopulateChildItems adds nothing. It also means
        /// AreComponentChildItemsMatched sees zero new children, matching only when the existing
        /// child list is empty.
        /// </summary>
        protected override ObservableCollectionEx<BrowserTreeItemData> GenerateChildItems(Component comp)
        {
            return null;
        }
        #endregion // Protected methods
    }
}

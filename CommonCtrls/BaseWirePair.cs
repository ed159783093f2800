using System;
using Autodesk.Mechatronics.Core;

namespace Autodesk.Mechatronics.CommonCtrls
{
    /// <summary>
    /// A local wire and its peer wire (either may be null when the wire exists on one side only),
    /// with what the pairing found about them.
    /// </summary>
    internal class BaseWirePair
    {
        /// <summary>
        /// Either wire may be null. With one side missing, ConnectedCompsSwapped and
        /// ConnectedCompsInsLocMatched stay false.
        /// </summary>
        public BaseWirePair(Connector localWire, Connector peerWire, bool wirePropsMatched, bool connectedCompsMatched)
        {
            LocalWire = localWire;
            PeerWire = peerWire;
            WirePropsMatched = wirePropsMatched;
            ConnectedCompsMatched = connectedCompsMatched;

            if (localWire != null && peerWire != null)
            {
                // the peer wire runs the other way if the local wire starts where the peer wire ends
                ConnectedCompsSwapped = !localWire.FromCompId.Equals(peerWire.FromCompId)
                                     && localWire.FromCompId.Equals(peerWire.ToCompId);
                // Each local end is compared with the matching peer end after any swap. For
                // example, local A→B against peer B→A is swapped, so local From (A) is checked
                // against peer To (A).
                ConnectedCompsInsLocMatched =
                    IsInsLocMatched(localWire.FromCompId, ConnectedCompsSwapped ? peerWire.ToCompId : peerWire.FromCompId)
                    && IsInsLocMatched(localWire.ToCompId, ConnectedCompsSwapped ? peerWire.FromCompId : peerWire.ToCompId);
            }
        }

        public Connector LocalWire { get; private set; }

        public Connector PeerWire { get; private set; }

        public bool WirePropsMatched { get; private set; }

        public bool ConnectedCompsMatched { get; private set; }

        public bool ConnectedCompsInsLocMatched { get; private set; }

        public bool ConnectedCompsSwapped { get; private set; }

        // true if the local component at one end and the peer component at the same end
        // stand in the same installation and location
        private static bool IsInsLocMatched(CompositeElementId localCompId, CompositeElementId peerCompId)
        {
            // Open ends match each other but not a connected end. Two unconnected ends count as
            // matched; one unconnected end does not.
            if (localCompId.IsNull || peerCompId.IsNull)
            {
                return localCompId.IsNull && peerCompId.IsNull;
            }

            ComponentAccessor<Component> localAccessor = new ComponentAccessor<Component>();
            localAccessor.Open(localCompId);
            ComponentAccessor<Component> peerAccessor = new ComponentAccessor<Component>();
            peerAccessor.Open(peerCompId);
            // Each side falls back to its neutral component when it has no side-specific one.
            Component local = localAccessor.LocalComponent ?? localAccessor.NeutralComponent;
            Component peer = peerAccessor.PeerComponent ?? peerAccessor.NeutralComponent;
            // Installation and location codes are compared ignoring case, and both must match.
            return string.Equals(local.Location.InstallationCode, peer.Location.InstallationCode, StringComparison.OrdinalIgnoreCase)
                && string.Equals(local.Location.LocationCode, peer.Location.LocationCode, StringComparison.OrdinalIgnoreCase);
        }
    }
}

/*
 * Base for a component's child items, exposing the sub-element's position from its local or peer
 * sub-ID and choosing a pin or link-state icon. ComponentItem compares children by these indexes
 * when it consolidates. Subclasses supply IsLinkModified.
 */
using System;
using System.Windows.Media;

using Autodesk.Mechatronics.Core;

namespace Autodesk.Mechatronics.CommonCtrls
{
    internal abstract class ComponentSubItem : DesignElementItem
    {
        #region Public properties
        public uint Index
        {
            get
            {
                // A peer ID reads its peer sub-ID, while local and linked IDs read the local one.
                // So for a linked item, Index is the local position and PeerIndex is the peer
                // position.
                if (ElementId.IsPeer)
                {
                    return ElementId.PeerSubId.Value.Index;
                }

                return ElementId.LocalSubId.Value.Index;
            }
        }

        public uint PeerIndex
        {
            get
            {
                if (!ElementId.IsLinked)
                {
                    // Only linked items carry a peer position alongside the local one, so any
                    // other ID throws.
                    throw new NotSupportedException();
                }

                return ElementId.PeerSubId.Value.Index;
            }
        }

        protected abstract bool IsLinkModified { get; }

        public override ImageSource StateImageSource
        {
            get
            {
                // Local and peer items get pin icons. Linked items reuse the component icons, and
                // any other ID gets none.
                if (_elementId.IsLocal)
                    return Util.LocalPinImageSource;
                else if (_elementId.IsPeer)
                    return Util.PeerPinImageSource;
                else if (_elementId.IsLinked)
                {
                    if (!IsLinkModified)
                        return Util.LinkedCompImageSource;
                    else
                        return Util.ModifiedCompImageSource;
                }
                return null;
            }
        }
        #endregion // Public properties

        #region Ctors
        protected ComponentSubItem(CompositeElementId elementId)
            : base(elementId)
        {

        }
        #endregion // Ctors
    }
}

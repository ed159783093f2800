/*
 * Defines tree items for a terminal level and a component pin, each built from a composite element
 * id plus an index into its component's levels or pins. Each item opens its component through a
 * new ComponentAccessor on every call to build a display description. Each also resolves the pins
 * involved into local indexes, and peer indexes for linked elements, which it passes to the shared
 * base-class wire lookup. Failures while reading are swallowed and become an empty description or
 * a null result.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using Autodesk.Mechatronics.Core;
using System.ComponentModel;
using Autodesk.Mechatronics.CoreUtilities;
using Autodesk.Mechatronics.Resources;

namespace Autodesk.Mechatronics.CommonCtrls
{
    #region TreeViewExElements components

    #region TerminalLevelItem

    /// <summary>
    /// Extended TerminalLevel to represent TreeViewEx class.
    /// </summary>
    internal class TerminalLevelItem : ComponentSubItem
    {
        /// <summary>
        /// Construction is private so that this factory can fill the cached description right after
        /// the item is made. Callers must go through CreateInstance.
        /// </summary>
        public static TerminalLevelItem CreateInstance(CompositeElementId elementId)
        {
            TerminalLevelItem tlItem = new TerminalLevelItem(elementId);
            tlItem.UpdateCachedDescription();
            return tlItem;
        }

        private TerminalLevelItem(CompositeElementId elementId)
            : base(elementId)
        {
        }

        public override ItemDescription Description
        {
            get
            {
                try
                {
                    ComponentAccessor<Core.Terminal> terminalAccessor = new ComponentAccessor<Core.Terminal>();
                    terminalAccessor.Open(_elementId);
                    TerminalLevel tl = terminalAccessor.NeutralComponent.get_LevelAt(Index);

                    string acTextFormattedDesc = AcTextBlock.ConvertToWellFormedAcText(tl.Number);

                    if (String.IsNullOrEmpty(acTextFormattedDesc))
                    {
                        // An empty terminal number is shown as the undefined marker rather than
                        // left blank.
                        acTextFormattedDesc = Util.UndefinedMarker;
                    }

                    // Example: a level at Index 2 with an empty number and no label reads as the
                    // undefined marker followed by ": L3".
                    acTextFormattedDesc += ": L" + (Index + 1).ToString(); // Show a simple level number, not the array index.
                    if (!String.IsNullOrEmpty(tl.Label))
                    {
                        acTextFormattedDesc += " {" + AcTextBlock.ConvertToWellFormedAcText(tl.Label) + "}";
                    }

                    return new ItemDescription(acTextFormattedDesc);
                }
                catch (Exception)
                {
                }
                // Any exception while opening the terminal or reading the level gives an empty
                // description instead of propagating.
                return new ItemDescription("");
            }
        }

        public override ObservableCollectionEx<ComponentDetail> GetComponentDetails()
        {
            // Component details belong to the whole terminal, so a level defers to its parent
            // TerminalItem. It returns null when the parent is of some other type.
            TerminalItem ti = Parent as TerminalItem;
            if (ti == null)
            {
                return null;
            }
            return ti.GetComponentDetails();
        }

        public override ObservableCollectionEx<WireConnection> GetWireConnections(
            HashSet<CompositeElementId> localWireConnIds, HashSet<CompositeElementId> peerWireConnIds)
        {
            try
            {
                ComponentAccessor<Core.Terminal> terminalAccessor = new ComponentAccessor<Core.Terminal>();
                terminalAccessor.Open(_elementId);
                TerminalLevel tl = terminalAccessor.NeutralComponent.get_LevelAt(Index);
                // A level has an external and an internal pin. Both are converted from pin objects
                // to pin indexes because GetWireConnectionsFromPin works on indexes.
                uint externalLocalIndex = terminalAccessor.NeutralComponent.get_PinIndex(tl.ExternalPin);
                uint internalLocalIndex = terminalAccessor.NeutralComponent.get_PinIndex(tl.InternalPin);

                uint? externalPeerIndex = null;
                uint? internalPeerIndex = null;
                // Peer indexes exist only for linked elements. PeerIndex picks the level on the
                // peer component and can differ from Index.
                if (_elementId.IsLinked)
                {
                    TerminalLevel peerTl = terminalAccessor.PeerComponent.get_LevelAt(PeerIndex);
                    externalPeerIndex = terminalAccessor.PeerComponent.get_PinIndex(peerTl.ExternalPin);
                    internalPeerIndex = terminalAccessor.PeerComponent.get_PinIndex(peerTl.InternalPin);
                }

                ObservableCollectionEx<WireConnection> externalWireConnections = GetWireConnectionsFromPin(
                    externalLocalIndex, externalPeerIndex, localWireConnIds, peerWireConnIds);
                ObservableCollectionEx<WireConnection> internalWireConnections = GetWireConnectionsFromPin(
                    internalLocalIndex, internalPeerIndex, localWireConnIds, peerWireConnIds);

                // External wires form the result when present, and internal wires are appended to
                // that same collection. If the external lookup gives null, the internal result is
                // returned as is, which may itself be null.
                if (externalWireConnections == null)
                {
                    return internalWireConnections;
                }
                else
                {
                    // Make sure to add all internal wires as well.
                    if (internalWireConnections != null)
                    {
                        foreach (WireConnection wc in internalWireConnections)
                        {
                            externalWireConnections.Add(wc);
                        }
                    }
                    return externalWireConnections;
                }
            }
            catch (Exception)
            {
            }
            // Reached only after an exception has been caught.
            return null;
        }

        protected override bool IsLinkModified
        {
            get
            {
                // An unlinked level never counts as modified. Otherwise the answer comes from
                // Util.IsSubElementLinkModified for the TerminalLevel at Index and PeerIndex.
                return _elementId.IsLinked &&
                       Util.IsSubElementLinkModified(_elementId, typeof(TerminalLevel), Index, PeerIndex);
            }
        }
    }

    #endregion

    #region PinItem

    /// <summary>
    /// Extended ComponentPin to represent TreeViewEx class.
    /// </summary>
    internal class PinItem : ComponentSubItem
    {
        /// <summary>
        /// Uses the same factory pattern as TerminalLevelItem, so the cached description is filled
        /// at creation.
        /// </summary>
        public static PinItem CreateInstance(CompositeElementId elementId)
        {
            PinItem pinItem = new PinItem(elementId);
            pinItem.UpdateCachedDescription();
            return pinItem;
        }

        private PinItem(CompositeElementId elementId)
            : base(elementId)
        {
        }

        /// <summary>
        /// Returns PinName or PosName depending on whether there is PinName or not.
        /// Can be overridden to return different desc. for various items.
        /// </summary>
        public override ItemDescription Description
        {
            get
            {
                try
                {
                    ComponentAccessor<Core.Component> componentAccessor = new ComponentAccessor<Core.Component>();
                    componentAccessor.Open(_elementId);
                    ComponentPin pin = componentAccessor.NeutralComponent.get_PinAt(Index);

                    // Compose PinText.
                    string pinText = null;
                    // A named pin shows its name. An unnamed pin with a positive position shows
                    // the undefined marker and PinNodeLabel formatted with that position. With no
                    // name and a position of 0, pinText stays null.
                    if (!String.IsNullOrEmpty(pin.Name))
                    {
                        pinText = AcTextBlock.ConvertToWellFormedAcText(pin.Name);
                    }
                    else if (pin.Position > 0)
                    {
                        pinText = Util.UndefinedMarker + " ";
                        pinText += String.Format(Autodesk.Mechatronics.CommonCtrls.Resources.StringResource.PinNodeLabel, pin.Position.ToString());
                    }

                    // The address is appended in parentheses in every case. Concatenating onto a
                    // null pinText gives just " (address)", and with no address either, null is
                    // passed to ItemDescription.
                    if (!String.IsNullOrEmpty(pin.Address))
                    {
                        pinText += String.Format(" ({0})", AcTextBlock.ConvertToWellFormedAcText(pin.Address));
                    }

                    return new ItemDescription(pinText);
                }
                catch (Exception)
                {
                }
                return new ItemDescription("");
            }
        }

        public override string ToolTipText
        {
            get
            {
                try
                {
                    ComponentAccessor<Core.Component> componentAccessor = new ComponentAccessor<Core.Component>();
                    componentAccessor.Open(_elementId);
                    ComponentPin pin = componentAccessor.NeutralComponent.get_PinAt(Index);
                    // The tooltip uses only the pin name, even when the description fell back to
                    // the position.
                    return String.Format(Autodesk.Mechatronics.CommonCtrls.Resources.StringResource.PinNumberTTFormat, AcTextBlock.ConvertToWellFormedAcText(pin.Name));
                }
                catch (Exception)
                {
                }
                return null;
            }
        }

        public override ObservableCollectionEx<WireConnection> GetWireConnections(
            HashSet<CompositeElementId> localWireConnIds, HashSet<CompositeElementId> peerWireConnIds)
        {
            try
            {
                // A pin item's Index is already the local pin index, so no pin lookup is needed as
                // it is for a terminal level. PeerIndex serves as the peer pin index only when the
                // element is linked.
                uint? peerPinIndex = null;
                if (_elementId.IsLinked)
                {
                    peerPinIndex = PeerIndex;
                }

                return GetWireConnectionsFromPin(Index, peerPinIndex, localWireConnIds, peerWireConnIds);
            }
            catch (Exception)
            {
            }
            return null;
        }

        protected override bool IsLinkModified
        {
            get
            {
                // Unlinked pins never count as modified. Linked ones defer to
                // Util.IsSubElementLinkModified for the ComponentPin at Index and PeerIndex.
                return _elementId.IsLinked &&
                       Util.IsSubElementLinkModified(_elementId, typeof(ComponentPin), Index, PeerIndex);
                
            }
        }
    }

    #endregion

    #endregion
}

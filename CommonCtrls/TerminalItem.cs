/*
 * Represents a terminal strip component in the browser tree. Its label joins the tag strip to the
 * formatted terminal numbers, and its sort key starts with the terminal group and the tag strip so
 * it groups with accessories on the same strip. Its children are one TerminalLevelItem per paired
 * terminal level rather than pins. Its detail rows gain terminal-strip and terminal-number columns
 * from the neutral and peer terminals, each marked different on both rows when the two sides
 * disagree beyond letter case. Its tooltip uses a terminal strip label in the tag slot.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

using Autodesk.Mechatronics.CommonCtrls.Resources;
using Autodesk.Mechatronics.Core;

namespace Autodesk.Mechatronics.CommonCtrls
{
    // This class is for handling terminal strips.
    // Subclasses of this class must override the following methods if using a custom terminal.
    //   ComponentType ... property
    //   GenerateChildItems
    internal class TerminalItem : ComponentItem
    {
        public TerminalItem(CompositeElementId elementId)
            : base(elementId)
        {

        }

        #region Public properties
        public override ItemDescription Description
        {
            get
            {
                try
                {
                    ComponentAccessor<Terminal> accessor = new ComponentAccessor<Terminal>();
                    accessor.Open(_elementId);
                    string itemDesc = FormatTerminalDescription(accessor.NeutralComponent);

                    // Same shape of key as accessories, differing only in the third entry, which
                    // orders terminals against accessories on the same strip.
                    List<object> sortKey = new List<object> { ItemSortOrder.TerminalGroup, accessor.NeutralComponent.TagStrip, ItemSortOrder.Terminal };
                    return new ItemDescription(itemDesc, sortKey);
                }
                catch (System.Exception ex)
                {
                }

                // On failure the item still gets a non-null, empty label with no sort key.
                return new ItemDescription(String.Empty, null);
            }
        }

        public override Type ComponentType
        {
            get
            {
                return typeof(Terminal);
            }
        }
        #endregion // Public properties

        #region Public members
        public override ObservableCollectionEx<ComponentDetail> GetComponentDetails()
        {
            ObservableCollectionEx<ComponentDetail> compDetails = base.GetComponentDetails();
            if (compDetails != null && compDetails.Count > 0)
            {
                try
                {
                    ComponentAccessor<Terminal> accessor = new ComponentAccessor<Terminal>();
                    accessor.Open(_elementId);

                    ComponentDetail neutralCompDtl = compDetails[0];
                    neutralCompDtl.TerminalStrip.Value = accessor.NeutralComponent.TagStrip;
                    // Unlike accessories, Tag is left unchanged and TerminalNo comes from the
                    // formatted terminal numbers.
                    neutralCompDtl.TerminalNo.Value = Util.FormatTerminalNumbers(accessor.NeutralComponent);

                    if (compDetails.Count == 2)
                    {
                        compDetails.HasDifferences = true;
                        ComponentDetail peerCompDtl = compDetails[1];
                        // Without a peer terminal, the second row's strip and number columns stay
                        // unset, although HasDifferences is already true.
                        if (accessor.PeerComponent != null)
                        {
                            peerCompDtl.TerminalStrip.Value = accessor.PeerComponent.TagStrip;
                            if (!String.Equals(accessor.NeutralComponent.TagStrip, accessor.PeerComponent.TagStrip, StringComparison.OrdinalIgnoreCase))
                            {
                                neutralCompDtl.TerminalStrip.IsDifferent = true;
                                peerCompDtl.TerminalStrip.IsDifferent = true;
                            }
                            peerCompDtl.TerminalNo.Value = Util.FormatTerminalNumbers(accessor.PeerComponent);
                            // Both number columns are marked only when the formatted strings
                            // differ beyond letter case.
                            if (!String.Equals(neutralCompDtl.TerminalNo.Value as string, peerCompDtl.TerminalNo.Value as string, StringComparison.OrdinalIgnoreCase))
                            {
                                neutralCompDtl.TerminalNo.IsDifferent = true;
                                peerCompDtl.TerminalNo.IsDifferent = true;
                            }
                        }
                    }
                }
                catch (System.Exception ex)
                {
                }
            }

            return compDetails;
        }
        #endregion // Public members

        #region Protected Properties
        protected override bool CanSortChildren
        {
            get
            {
                return false;
            }
        }
        #endregion // Protected Properties

        #region Protected methods
        protected override string TagOverride
        {
            get
            {
                // Supplies the terminal strip label for the tag slot of the base tooltip format.
                return StringResource.TerminalTagStrip;
            }
        }

        protected override ObservableCollectionEx<BrowserTreeItemData> GenerateChildItems(Autodesk.Mechatronics.Core.Component comp)
        {
            // The cast gives null for a non-Terminal component, which the helper turns into an
            // empty collection.
            return GenerateTerminalLevelItems(comp as Terminal);
        }
        #endregion // Protected methods

        #region Private methods
        private ObservableCollectionEx<BrowserTreeItemData> GenerateTerminalLevelItems(Terminal term)
        {
            ObservableCollectionEx<BrowserTreeItemData> levelItems = new ObservableCollectionEx<BrowserTreeItemData>();

            if (term != null)
            {
                // Each paired level ID becomes one TerminalLevelItem, in the returned order. A
                // null pairing list gives null, while a null terminal gives an empty collection.
                Collection<CompositeElementId> levelSubElementIds = term.PairSubElements(typeof(TerminalLevel));
                if (levelSubElementIds == null)
                {
                    return null;
                }

                foreach (CompositeElementId levelSubElementId in levelSubElementIds)
                {
                    levelItems.Add(TerminalLevelItem.CreateInstance(levelSubElementId));
                }
            }

            return levelItems;
        }

        /// <summary>
        /// Returns null for a null terminal. The strip is converted before the emptiness test, so a
        /// strip that converts to empty counts as undefined.
        /// </summary>
        private static string FormatTerminalDescription(Terminal term)
        {
            if (term == null)
            {
                return null;
            }

            string tagStrip = AcTextBlock.ConvertToWellFormedAcText(term.TagStrip);

            // Undefined tag strip
            if (String.IsNullOrEmpty(tagStrip))
            {
                // With no strip, the label is the undefined marker plus braces holding the
                // category (default 'TRMS'), a dash and the blank-strip text.
                tagStrip = Util.UndefinedMarker;
                string category = term.Category;
                if (String.IsNullOrEmpty(category))
                {
                    category = "TRMS";
                }
                tagStrip += String.Format(" {{{0} - {1}}}", category, StringResource.BlankTagStripTermDesc);
            }
            // Defined tag strip with terminal levels
            else if (0 < term.NumOfLevels)
            {
                // With at least one level, the suffix is the formatted terminal numbers. With
                // NumOfLevels 0 or less, the undefined marker takes their place.
                tagStrip += _colonMarker + Util.FormatTerminalNumbers(term);
            }
            // Defined tag strip with no levels
            else
            {
                tagStrip += _colonMarker + Util.UndefinedMarker;
            }

            return tagStrip;
        }
        #endregion // Private methods
    }
}

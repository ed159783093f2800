/*
 * Represents a terminal strip accessory in the browser tree. Its label joins the tag strip to the
 * accessory name, and its sort key starts with the terminal group and the tag strip so it sorts
 * alongside terminals of the same strip. Its detail rows move the tag value into the
 * terminal-number column and fill a terminal-strip column. When a second row exists, the strip
 * column is marked different on both rows if the two strips differ beyond letter case.
 */
using System;
using System.Collections.Generic;

using Autodesk.Mechatronics.CommonCtrls.Resources;
using Autodesk.Mechatronics.Core;

namespace Autodesk.Mechatronics.CommonCtrls
{
    // This class is for handling terminal strip accessories.
    internal class TerminalAccessoryItem : ComponentAccessoryItem
    {
        public TerminalAccessoryItem(CompositeElementId elementId)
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
                    ComponentAccessor<TerminalAccessory> accessor = new ComponentAccessor<TerminalAccessory>();
                    accessor.Open(_elementId);
                    string itemDesc = FormatTerminalAccessoryDescription(accessor.NeutralComponent);

                    // Sort key: terminal group, then tag strip, then the accessory rank, so items
                    // sharing a strip sort together and are ordered within the strip by the third
                    // entry.
                    List<object> sortKey = new List<object> { ItemSortOrder.TerminalGroup, accessor.NeutralComponent.TagStrip, ItemSortOrder.TerminalAccessory };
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
                return typeof(TerminalAccessory);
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
                    ComponentAccessor<TerminalAccessory> accessor = new ComponentAccessor<TerminalAccessory>();
                    accessor.Open(_elementId);

                    ComponentDetail neutralCompDtl = compDetails[0];
                    // The first row takes its strip from the neutral component and moves its Tag
                    // value into TerminalNo, leaving Tag empty.
                    neutralCompDtl.TerminalStrip.Value = accessor.NeutralComponent.TagStrip;
                    neutralCompDtl.TerminalNo.Value = neutralCompDtl.Tag.Value;
                    neutralCompDtl.Tag.Value = String.Empty;

                    if (compDetails.Count == 2)
                    {
                        // A second row sets HasDifferences before any comparison. Its TerminalNo
                        // and Tag get the same move as the first row.
                        compDetails.HasDifferences = true;
                        ComponentDetail peerCompDtl = compDetails[1];
                        peerCompDtl.TerminalStrip.Value = accessor.PeerComponent.TagStrip;
                        // Strips that differ only in case, such as 'X1' and 'x1', are not marked
                        // different.
                        if (!String.Equals(accessor.NeutralComponent.TagStrip, accessor.PeerComponent.TagStrip, StringComparison.OrdinalIgnoreCase))
                        {
                            neutralCompDtl.TerminalStrip.IsDifferent = true;
                            peerCompDtl.TerminalStrip.IsDifferent = true;
                        }
                        peerCompDtl.TerminalNo.Value = peerCompDtl.Tag.Value;
                        peerCompDtl.Tag.Value = String.Empty;
                    }
                }
                catch (System.Exception ex)
                {
                }
            }

            return compDetails;
        }
        #endregion // Public members

        #region Private methods
        /// <summary>
        /// Returns null for a null accessory rather than an empty string.
        /// </summary>
        private string FormatTerminalAccessoryDescription(TerminalAccessory termAccessory)
        {
            if (termAccessory == null)
            {
                return null;
            }

            string tagStrip = termAccessory.TagStrip;

            // Undefined tag strip
            if (String.IsNullOrEmpty(tagStrip))
            {
                // With no strip, the label is the undefined marker plus braces holding the
                // category (default 'TRMS'), a dash and the blank-strip text.
                tagStrip = Util.UndefinedMarker;
                string category = termAccessory.Category;
                if (String.IsNullOrEmpty(category))
                {
                    category = "TRMS";
                }
                tagStrip += String.Format(" {{{0} - {1}}}", category, StringResource.BlankTagStripTermDesc);
            }
            // Defined tag strip with a name
            else if (!String.IsNullOrEmpty(termAccessory.Name))
            {
                // Example: strip 'X1' with name 'END' gives 'X1', then _colonMarker, then 'END'.
                tagStrip += _colonMarker + termAccessory.Name;
            }
            // Defined tag strip with undefined name
            else
            {
                tagStrip += _colonMarker + Util.UndefinedMarker;
            }

            return tagStrip;
        }
        #endregion // Private methods
    }
}

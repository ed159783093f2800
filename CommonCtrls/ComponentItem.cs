/*
 * Builds the browser tree item for a design component and supplies its label, tooltip,
 * context-menu key, state icon and child items. The static CreateInstance factory picks a
 * TerminalItem, TerminalAccessoryItem, CableItem or plain ComponentItem from the component's
 * runtime type and caches its description at once. Each property opens a ComponentAccessor on the
 * stored element ID and reads the neutral component, or both local and peer components for a
 * modified link. A modified link's tooltip lists up to three differing columns taken from
 * GetComponentDetails. PopulateChildItems either rebuilds Children from the overridable
 * GenerateChildItems (one PinItem per paired pin by default) or, when consolidating, checks that
 * freshly generated children still line up with the existing ones and only refreshes them.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows.Controls;
using System.Windows.Media;

using Autodesk.Mechatronics.CommonCtrls.Resources;
using Autodesk.Mechatronics.Core;

namespace Autodesk.Mechatronics.CommonCtrls
{
    // This class is for handling ordinary components.
    // Subclasses of this class must override the following methods if using a custom component.
    //   ComponentType ... property
    //   GenerateChildItems
    internal class ComponentItem : DesignElementItem
    {
        /// <summary>
        /// A null component gives a null item. Otherwise the class follows the runtime type, and
        /// anything that is not a Terminal, TerminalAccessory or Cable falls back to a plain
        /// ComponentItem.
        /// </summary>
        public static ComponentItem CreateInstance(Component comp)
        {
            if (comp == null)
            {
                return null;
            }

            CompositeElementId elementId = comp.Id;
            ComponentItem instanceItem = null;
            if (comp is Terminal)
            {
                instanceItem = new TerminalItem(elementId);
            }
            else if (comp is TerminalAccessory)
            {
                instanceItem = new TerminalAccessoryItem(elementId);
            }
            else if (comp is Cable)
            {
                instanceItem = new CableItem(elementId);
            }
            else
            {
                instanceItem = new ComponentItem(elementId);
            }

            // This will be used later when sorting or filtering is done.
            // Both sorting and filtering functions will avoid opening neutral file...
            if (instanceItem != null)
            {
                instanceItem.UpdateCachedDescription();
            }

            return instanceItem;
        }

        #region Ctors
        /// <summary>
        /// Protected, so items are normally made through CreateInstance, which also primes the
        /// cached description.
        /// </summary>
        protected ComponentItem(CompositeElementId elementId)
            : base(elementId)
        {

        }
        #endregion // Ctors

        #region Public properties
        // Description of the item that is visible to the user.
        public override ItemDescription Description
        {
            get
            {
                // The component is reopened on every read. If opening or formatting throws, the
                // label is null rather than an empty description.
                try
                {
                    ComponentAccessor<Component> accessor = new ComponentAccessor<Component>();
                    accessor.Open(_elementId);

                    string itemDesc = FormatComponentDescription(accessor.NeutralComponent);

                    // Ordinary components get no sort key, whereas terminals and terminal
                    // accessories pass a grouping key.
                    return new ItemDescription(itemDesc, null);
                }
                catch (System.Exception ex)
                {
                }

                return null;
            }
        }

        // Tooltip text
        public override string ToolTipText
        {
            get
            {
                try
                {
                    string ttText = String.Empty;
                    ComponentAccessor<Component> accessor = new ComponentAccessor<Component>();
                    accessor.Open(_elementId);
                    // Regular tooltip text of components
                    if (Util.IsLinkModified(_elementId) == false)
                    {
                        // Unmodified items, including unlinked ones, show the neutral component's
                        // own fields. A modified link takes the else branch and shows a header
                        // followed by the differing columns.
                        Component curComp = accessor.NeutralComponent;
                        string descMarker = String.Empty;
                        if (_elementId.IsPeer)
                        {
                            descMarker = Util.UnlinkedCompsMarker;
                        }
                        else if (_elementId.IsLocal)
                        {
                            descMarker = Util.LocalCompsMarker;
                        }
                        else if (_elementId.IsLinked)
                        {
                            descMarker = Autodesk.Mechatronics.CommonCtrls.Resources.StringResource.LinkedComps;
                        }
                        // The marker gets a trailing space only when non-empty, so a tooltip with
                        // no marker does not start with a blank.
                        if (!String.IsNullOrEmpty(descMarker))
                        {
                            descMarker = descMarker + " ";
                        }
                        string description = curComp.Description1;
                        // linesOfDesc counts non-empty description lines so that line breaks go
                        // only between lines. Example: Description1 empty, Description2 'A',
                        // Description3 'B' gives 'A', a break, then 'B', with a count of 2.
                        int linesOfDesc = String.IsNullOrEmpty(description) ? 0 : 1;
                        Action<string> addCompResultText = s =>
                        {
                            if (!String.IsNullOrEmpty(s))
                            {
                                if (linesOfDesc > 0)
                                {
                                    description += "\r\n";
                                }

                                description += s;
                                linesOfDesc++;
                            }
                        };
                        addCompResultText(curComp.Description2);
                        addCompResultText(curComp.Description3);
                        // With two or more lines, a leading break moves the whole block below its
                        // label. A single line stays on the label's line.
                        if (linesOfDesc > 1)
                        {
                            description = "\r\n" + description;
                        }
                        // The arguments fill the resource format's placeholders in this order:
                        // marker, tag override, this item's Description label, manufacturer,
                        // catalog number, assembly code and the assembled description text.
                        ttText = String.Format(Autodesk.Mechatronics.CommonCtrls.Resources.StringResource.ComponentTTFormat, descMarker, TagOverride, Description,
                            curComp.Manufacturer, curComp.CatalogNumber, curComp.AssemblyCode,
                            description);
                        // Each rating is appended on its own line after its resource label, and
                        // only when it is set.
                        if (!String.IsNullOrEmpty(curComp.Rating1))
                        {
                            ttText += "\r\n" + Autodesk.Mechatronics.CommonCtrls.Resources.StringResource.CompRating1 + curComp.Rating1;
                        }
                        if (!String.IsNullOrEmpty(curComp.Rating2))
                        {
                            ttText += "\r\n" + Autodesk.Mechatronics.CommonCtrls.Resources.StringResource.CompRating2 + curComp.Rating2;
                        }
                    }
                    // Display difference for modified links
                    else if (accessor.LocalComponent != null && accessor.PeerComponent != null)
                    {
                        // Reached only for a modified link with both sides present. A modified
                        // link missing either side returns the initial empty string.
                        ttText = String.Format(Autodesk.Mechatronics.CommonCtrls.Resources.StringResource.ModifiedComponentTT_HeaderFormat,
                            Autodesk.Mechatronics.CommonCtrls.Resources.StringResource.LinkedWithDiffComps, Description);
                        // When GetTTDiffDesc gives null or empty, the tooltip stays as the header
                        // alone.
                        string tempStr = GetTTDiffDesc();
                        if (!String.IsNullOrEmpty(tempStr))
                        {
                            ttText += tempStr;
                        }
                    }

                    return ttText;
                }
                catch (System.Exception ex)
                {
                }

                // Any exception while opening or formatting yields null, so no tooltip text is
                // returned.
                return null;
            }
        }

        // ID to lookup context menu items
        // By default, an item will use the context menu resource registered for Component type.
        // Make sure to add an entry to context menu resource if using a custom type of component.
        public override string ContextMenuKey
        {
            get
            {
                // Every non-null ID maps to the same menu key, terminals and cables included,
                // since none of them overrides this property.
                if (!_elementId.IsNull)
                    return "NewCompMenu";
                else
                    return null;
            }
        }

        // Representing ImageSource per element ID state
        public override System.Windows.Media.ImageSource StateImageSource
        {
            get
            {
                // Same state-to-icon choice as the cable item, but with component icons.
                if (_elementId.IsNull)
                {
                    return null;
                }

                if (_elementId.IsLocal)
                    return Util.LocalCompImageSource;
                else if (_elementId.IsPeer)
                    return Util.PeerCompImageSource;
                else if (_elementId.IsLinked)
                {
                    if (!Util.IsLinkModified(_elementId))
                        return Util.LinkedCompImageSource;
                    else
                        return Util.ModifiedCompImageSource;
                }
                return null;
            }
        }

        // Type of component stored in design file.
        // Subclasses that need to handle components specific to customers must override this property
        // e.g. AutoCAD - Terminal, TerminalAccessory, Cable
        // e.g. Inventor - Component
        public virtual Type ComponentType
        {
            get
            {
                return typeof(Component);
            }
        }
        #endregion // Public properties

        #region Public members
        // Default processing for populating child items for regular items
        public bool PopulateChildItems(bool consolidateExisting)
        {
            // Returns true when children were rebuilt or refreshed. Returns false when
            // consolidation finds a mismatch or when any step throws, which tells the caller the
            // existing children were left as they were.
            try
            {
                ComponentAccessor<Component> accessor = new ComponentAccessor<Component>();
                accessor.Open(_elementId);

                Component comp = accessor.NeutralComponent;

                // Check if child items are already populated but need to be updated
                if (consolidateExisting)
                {
                    // A difference in count, element ID or index means the children cannot be
                    // refreshed in place. The method returns false before touching them.
                    if (!AreComponentChildItemsMatched(Children, comp))
                    {
                        return false;
                    }

                    // Refreshes this item and every child. A child whose cached description
                    // changed goes through EditItem and CommitEdit on the children view, so the
                    // view re-evaluates it against sorting and filtering that read that cached
                    // description.
                    ForceNotifyChanges();
                    if (Children != null && 0 < Children.Count)
                    {
                        foreach (var child in Children)
                        {
                            child.ForceNotifyChanges();
                            if (child.UpdateCachedDescription())
                            {
                                ChildrenView.EditItem(child);
                                ChildrenView.CommitEdit();
                            }
                        }
                    }

                    return true;
                }
                else
                {
                    // The rebuild path discards existing children first, so calling it twice does
                    // not duplicate them.
                    if (Children.Count > 0)
                    {
                        Children.Clear();
                    }

                    // GenerateChildItems is virtual: pins by default, terminal levels for
                    // terminals, and null for cables and accessories, which leaves Children empty.
                    ObservableCollectionEx<BrowserTreeItemData> childItems = GenerateChildItems(comp);
                    if (childItems != null)
                    {
                        foreach (BrowserTreeItemData childItem in childItems)
                        {
                            // Each child gets this item as its Parent before being added.
                            childItem.Parent = this;
                            Children.Add(childItem);
                        }
                    }

                    EnableChildrenView(true);
                    return true;
                }
            }
            catch (System.Exception ex)
            {
            }

            // Reached only after an exception.
            return false;
        }
        #endregion // Public members

        #region Protected properties
        //  A component can optionally have tag strip info
        //  when displaying a component's tag strip information in the ComponentItem UI area
        //  we need to leverage this info if it is present.
        protected virtual string TagOverride
        {
            get
            {
                // Fills the tag slot of the tooltip format with a generic label. TerminalItem
                // substitutes a terminal strip label.
                return Autodesk.Mechatronics.CommonCtrls.Resources.StringResource.GenericComponentTag;
            }
        }
        #endregion // Protected properties

        #region Protected virtual methods
        // Retrieving child items. Subclasses need to override this to implement their own behavior.
        protected virtual ObservableCollectionEx<BrowserTreeItemData> GenerateChildItems(Component comp)
        {
            return GeneratePinItems(comp);
        }
        #endregion // Protected virtual methods

        #region Private methods
        // The shared method for formatting component description string
        private static string FormatComponentDescription(Component comp)
        {
            // A null component gives an empty label rather than null.
            if (comp == null)
            {
                return String.Empty;
            }

            // The display name is converted before the emptiness test, so a name that converts to
            // empty also counts as undefined.
            string itemDesc = AcTextBlock.ConvertToWellFormedAcText(comp.DisplayName);
            if (String.IsNullOrEmpty(itemDesc))
            {
                itemDesc = Util.UndefinedMarker;
                if (!String.IsNullOrEmpty(comp.Category))
                {
                    // Doubled braces are literal, so a category of 'PB' appends ' {PB}' after the
                    // undefined marker.
                    itemDesc += String.Format(" {{{0}}}", comp.Category);
                }
            }
            return itemDesc;
        }

        private string GetTTDiffDesc()
        {
            // If this item is the consolidated one for local and peer components combined
            ObservableCollectionEx<ComponentDetail> compDetails = GetComponentDetails();
            // Works only on exactly two details, one local and one peer, in either order. Any
            // other shape returns null.
            if (compDetails != null && compDetails.Count == 2)
            {
                // Identify the pairings
                ComponentDetail localDetail = null;
                ComponentDetail peerDetail = null;
                if (compDetails[0].ElementId.IsLocal && compDetails[1].ElementId.IsPeer)
                {
                    localDetail = compDetails[0];
                    peerDetail = compDetails[1];
                }
                else if (compDetails[0].ElementId.IsPeer && compDetails[1].ElementId.IsLocal)
                {
                    localDetail = compDetails[1];
                    peerDetail = compDetails[0];
                }

                if (localDetail != null && peerDetail != null)
                {
                    // Every differing column passes through AppendTTDiffDesc in this fixed order.
                    // diffCount rises for each one, but only the first _tooltipMaxDiff (3) are
                    // written out. Example: five differing columns give three written blocks and a
                    // diffCount of 5.
                    int diffCount = 0;
                    string ttDiffDesc = String.Empty;

                    if (localDetail.Tag.IsDifferent)
                    {
                        diffCount = AppendTTDiffDesc(ref ttDiffDesc, Autodesk.Mechatronics.CommonCtrls.Resources.StringResource.TagColumn,
                            localDetail.Tag.Value as string, peerDetail.Tag.Value as string, diffCount);
                    }
                    if (localDetail.TerminalStrip.IsDifferent)
                    {
                        diffCount = AppendTTDiffDesc(ref ttDiffDesc, Autodesk.Mechatronics.CommonCtrls.Resources.StringResource.TerminalStripColumn,
                            localDetail.TerminalStrip.Value as string, peerDetail.TerminalStrip.Value as string, diffCount);
                    }
                    if (localDetail.TerminalNo.IsDifferent)
                    {
                        diffCount = AppendTTDiffDesc(ref ttDiffDesc, Autodesk.Mechatronics.CommonCtrls.Resources.StringResource.TerminalNoColumn,
                            localDetail.TerminalNo.Value as string, peerDetail.TerminalNo.Value as string, diffCount);
                    }
                    if (localDetail.Manufacturer.IsDifferent)
                    {
                        diffCount = AppendTTDiffDesc(ref ttDiffDesc, Autodesk.Mechatronics.CommonCtrls.Resources.StringResource.ManufacturerColumn,
                            localDetail.Manufacturer.Value as string, peerDetail.Manufacturer.Value as string, diffCount);
                    }
                    if (localDetail.CatalogNo.IsDifferent)
                    {
                        diffCount = AppendTTDiffDesc(ref ttDiffDesc, Autodesk.Mechatronics.CommonCtrls.Resources.StringResource.CatalogNoColumn,
                            localDetail.CatalogNo.Value as string, peerDetail.CatalogNo.Value as string, diffCount);
                    }
                    if (localDetail.AssemblyCode.IsDifferent)
                    {
                        diffCount = AppendTTDiffDesc(ref ttDiffDesc, Autodesk.Mechatronics.CommonCtrls.Resources.StringResource.AssemblyCodeColumn,
                            localDetail.AssemblyCode.Value as string, peerDetail.AssemblyCode.Value as string, diffCount);
                    }
                    if (localDetail.Installation.IsDifferent)
                    {
                        diffCount = AppendTTDiffDesc(ref ttDiffDesc, Autodesk.Mechatronics.CommonCtrls.Resources.StringResource.InstallationColumn,
                            localDetail.Installation.Value as string, peerDetail.Installation.Value as string, diffCount);
                    }
                    if (localDetail.Location.IsDifferent)
                    {
                        diffCount = AppendTTDiffDesc(ref ttDiffDesc, Autodesk.Mechatronics.CommonCtrls.Resources.StringResource.LocationColumn,
                            localDetail.Location.Value as string, peerDetail.Location.Value as string, diffCount);
                    }
                    if (localDetail.Description1.IsDifferent)
                    {
                        diffCount = AppendTTDiffDesc(ref ttDiffDesc, Autodesk.Mechatronics.CommonCtrls.Resources.StringResource.Description1Column,
                            localDetail.Description1.Value as string, peerDetail.Description1.Value as string, diffCount);
                    }
                    if (localDetail.Description2.IsDifferent)
                    {
                        diffCount = AppendTTDiffDesc(ref ttDiffDesc, Autodesk.Mechatronics.CommonCtrls.Resources.StringResource.Description2Column,
                            localDetail.Description2.Value as string, peerDetail.Description2.Value as string, diffCount);
                    }
                    if (localDetail.Description3.IsDifferent)
                    {
                        diffCount = AppendTTDiffDesc(ref ttDiffDesc, Autodesk.Mechatronics.CommonCtrls.Resources.StringResource.Description3Column,
                            localDetail.Description3.Value as string, peerDetail.Description3.Value as string, diffCount);
                    }
                    if (localDetail.Rating1.IsDifferent)
                    {
                        diffCount = AppendTTDiffDesc(ref ttDiffDesc, Autodesk.Mechatronics.CommonCtrls.Resources.StringResource.Rating1Column,
                            localDetail.Rating1.Value as string, peerDetail.Rating1.Value as string, diffCount);
                    }
                    if (localDetail.Rating2.IsDifferent)
                    {
                        diffCount = AppendTTDiffDesc(ref ttDiffDesc, Autodesk.Mechatronics.CommonCtrls.Resources.StringResource.Rating2Column,
                            localDetail.Rating2.Value as string, peerDetail.Rating2.Value as string, diffCount);
                    }
                    if (localDetail.Category.IsDifferent)
                    {
                        diffCount = AppendTTDiffDesc(ref ttDiffDesc, Autodesk.Mechatronics.CommonCtrls.Resources.StringResource.CategoryColumn,
                            localDetail.Category.Value as string, peerDetail.Category.Value as string, diffCount);
                    }
                    if (localDetail.ItemNo.IsDifferent)
                    {
                        diffCount = AppendTTDiffDesc(ref ttDiffDesc, Autodesk.Mechatronics.CommonCtrls.Resources.StringResource.ItemNoColumn,
                            localDetail.ItemNo.Value as string, peerDetail.ItemNo.Value as string, diffCount);
                    }

                    // The note is added only when some differences were left out. With exactly
                    // three differences, all are shown and no note appears.
                    if (diffCount > _tooltipMaxDiff)
                    {
                        ttDiffDesc += "\n\n";
                        ttDiffDesc += Autodesk.Mechatronics.CommonCtrls.Resources.StringResource.ModifiedComponentTT_More;
                    }

                    return ttDiffDesc;
                }
            }

            return null;
        }

        /// <summary>
        /// With a null accumulator, nothing is written or counted. Otherwise each call counts one
        /// difference, even past the cap or when the formatted text is empty, so the caller's count
        /// covers every differing column.
        /// </summary>
        private int AppendTTDiffDesc(ref string allDiffDesc, string propertyName, string localPropertyValue, string peerPropertyValue,
            int currentDiffCount)
        {
            if (allDiffDesc != null)
            {
                if (currentDiffCount < _tooltipMaxDiff)
                {
                    string desc = FormatTTDiffDesc(propertyName, localPropertyValue, peerPropertyValue);
                    if (!String.IsNullOrEmpty(desc))
                    {
                        // Each block is preceded by a blank line, so the section also starts with
                        // one right after the header.
                        allDiffDesc += "\n\n";
                        allDiffDesc += desc;
                    }
                }

                return ++currentDiffCount;
            }

            return currentDiffCount;
        }

        private string FormatTTDiffDesc(string propertyName, string localPropertyValue, string peerPropertyValue)
        {
            // An empty property name yields null, which AppendTTDiffDesc skips while still
            // counting the difference.
            if (!string.IsNullOrEmpty(propertyName))
            {
                string localValue = string.Empty;
                string peerValue = string.Empty;

                // Null values are normalised to empty strings so the formats never receive null.
                if (!string.IsNullOrEmpty(localPropertyValue))
                {
                    localValue = localPropertyValue;
                }

                if (!string.IsNullOrEmpty(peerPropertyValue))
                {
                    peerValue = peerPropertyValue;
                }

                string localFormat = null;
                string peerFormat = null;
                // IsAceRunning swaps which resource format labels which line. The local value uses
                // the Ace format when it is true and the Inv format otherwise, and the peer value
                // takes the other one.
                if (Util.IsAceRunning)
                {
                    localFormat = Autodesk.Mechatronics.CommonCtrls.Resources.StringResource.ModifiedComponentTT_DiffAceFormat;
                    peerFormat = Autodesk.Mechatronics.CommonCtrls.Resources.StringResource.ModifiedComponentTT_DiffInvFormat;
                }
                else
                {
                    localFormat = Autodesk.Mechatronics.CommonCtrls.Resources.StringResource.ModifiedComponentTT_DiffInvFormat;
                    peerFormat = Autodesk.Mechatronics.CommonCtrls.Resources.StringResource.ModifiedComponentTT_DiffAceFormat;
                }

                // The result is two lines, local first, each formatted from the property name and
                // that side's value.
                string ttDiffDesc = string.Format(localFormat, propertyName, localValue);
                ttDiffDesc += "\n";
                ttDiffDesc += string.Format(peerFormat, propertyName, peerValue);

                return ttDiffDesc;
            }

            return null;
        }

        // Retrieving pin items and their respective unique IDs.
        private ObservableCollectionEx<BrowserTreeItemData> GeneratePinItems(Component comp)
        {
            // A null component yields an empty collection, while a null pairing list yields null.
            // PopulateChildItems and AreComponentChildItemsMatched treat both as having no
            // children.
            ObservableCollectionEx<BrowserTreeItemData> pinItems = new ObservableCollectionEx<BrowserTreeItemData>();

            if (comp != null)
            {
                // Each paired pin ID becomes one PinItem, in the order PairSubElements returns.
                // That order matters because consolidation compares children by position.
                Collection<CompositeElementId> pinSubElementIds = comp.PairSubElements(typeof(ComponentPin));
                if (pinSubElementIds == null)
                {
                    return null;
                }

                foreach (CompositeElementId pinSubElementId in pinSubElementIds)
                {
                    pinItems.Add(PinItem.CreateInstance(pinSubElementId));
                }
            }

            return pinItems;
        }

        // Check if current comp's pin items are the same
        private bool AreComponentChildItemsMatched(ObservableCollectionEx<BrowserTreeItemData> origChildItems, Component newComp)
        {
            // Null inputs or a different count mean no match. Two empty lists count as matched.
            if (origChildItems != null && newComp != null)
            {
                // Regenerates children from the new component purely to compare them. These new
                // items are discarded either way.
                ObservableCollectionEx<BrowserTreeItemData> newChildItems = GenerateChildItems(newComp);
                int newChildItemsCnt = newChildItems == null ? 0 : newChildItems.Count;

                if (newChildItemsCnt == origChildItems.Count)
                {
                    for (int i = 0; i < newChildItemsCnt; i++)
                    {
                        ComponentSubItem origPin = origChildItems[i] as ComponentSubItem;
                        ComponentSubItem newPin = newChildItems[i] as ComponentSubItem;
                        // A position matches when the element IDs are equal, the Index values
                        // agree, and for linked IDs the PeerIndex values agree too. PeerIndex is
                        // read only for linked IDs because it throws NotSupportedException
                        // otherwise.
                        if (!(origPin.ElementId.Equals(newPin.ElementId) && origPin.Index == newPin.Index &&
                            (!origPin.ElementId.IsLinked || origPin.PeerIndex == newPin.PeerIndex)))
                        {
                            return false;
                        }
                    }

                    return true;
                }
            }

            return false;
        }
        #endregion // Private methods

        #region Private members
        /// <summary>
        /// Cap on how many differing columns are written into a modified-link tooltip. Any beyond
        /// it are only counted and trigger the "more" note.
        /// </summary>
        static private int _tooltipMaxDiff = 3;
        #endregion // Private members
    }
}

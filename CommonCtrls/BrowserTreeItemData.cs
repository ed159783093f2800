using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;
using Autodesk.Mechatronics.Core;

namespace Autodesk.Mechatronics.CommonCtrls
{
    /// <summary>
    /// Sort groups of the tree items that carry a sort key.
    /// </summary>
    internal enum ItemSortOrder
    {
        /// <summary>
        /// The order of the members is the order of the sort groups, so changing it reorders them.
        /// </summary>
        TerminalGroup,
        Terminal,
        TerminalAccessory
    }

    /// <summary>
    /// Text of a tree item, with the key it is sorted by.
    /// </summary>
    internal class ItemDescription : IComparable<ItemDescription>
    {
        private readonly string _text;
        private readonly List<object> _sortKey;

        public ItemDescription(string text)
            : this(text, null)
        {
        }

        public ItemDescription(string text, List<object> sortKey)
        {
            _text = text ?? string.Empty;
            _sortKey = sortKey;
        }

        public override string ToString()
        {
            return _text;
        }

        /// <summary>
        /// Items without a sort key come first, by text; items with one are ordered by its
        /// elements (text ignoring case, numbers by value), then by text.
        /// </summary>
        public int CompareTo(ItemDescription other)
        {
            if (other == null)
            {
                return 1;
            }

            // false sorts before true, so items without a sort key come before items with one.
            int result = (_sortKey != null).CompareTo(other._sortKey != null);
            if (result == 0 && _sortKey != null)
            {
                // Keys are compared element by element, up to the shorter length. If only one side
                // holds text at a position, the other side is compared as empty text.
                for (int i = 0; result == 0 && i < Math.Min(_sortKey.Count, other._sortKey.Count); i++)
                {
                    string text = _sortKey[i] as string;
                    string otherText = other._sortKey[i] as string;
                    result = (text != null || otherText != null)
                        ? CompareText(text, otherText)
                        : Comparer<object>.Default.Compare(_sortKey[i], other._sortKey[i]);
                }
                // When one key is a prefix of the other, the shorter key comes first: [T, 3]
                // before [T, 3, 2].
                if (result == 0)
                {
                    result = _sortKey.Count.CompareTo(other._sortKey.Count);
                }
            }
            // Equal keys, or no keys on either side, fall back to the text.
            return result != 0 ? result : CompareText(_text, other._text);
        }

        private static int CompareText(string text, string otherText)
        {
            // NumericOrdering compares digit runs by value, so "X2" sorts before "X10". Null text
            // is treated as empty.
            return CultureInfo.CurrentCulture.CompareInfo.Compare(text ?? string.Empty, otherText ?? string.Empty,
                CompareOptions.IgnoreCase | CompareOptions.NumericOrdering);
        }
    }

    /// <summary>
    /// Base of the Browser's tree items: children, their sorted and filtered view, expansion, selection and search.
    /// </summary>
    internal class BrowserTreeItemData : BindableBase
    {
        protected const string _colonMarker = ": ";

        private readonly ObservableCollectionEx<BrowserTreeItemData> _children = new ObservableCollectionEx<BrowserTreeItemData>();
        private ListCollectionView _childrenView;
        private BrowserTreeItemData _parent;
        private ItemDescription _cachedDescription;
        private bool _isExpanded;
        private bool _isSelected;
        /// <summary>
        /// Starts true so that every item shows before any search has run.
        /// </summary>
        private bool _isSearchMatched = true;

        #region Virtual members

        public virtual ItemDescription Description
        {
            get { return null; }
        }

        public virtual string ToolTipText
        {
            get { return null; }
        }

        public virtual string ContextMenuKey
        {
            get { return null; }
        }

        public virtual ImageSource StateImageSource
        {
            get { return null; }
        }

        protected virtual bool CanSortChildren
        {
            get { return true; }
        }

        public virtual ObservableCollectionEx<ComponentDetail> GetComponentDetails()
        {
            return null;
        }

        public virtual ObservableCollectionEx<WireConnection> GetWireConnections(HashSet<CompositeElementId> localWireConnIds,
            HashSet<CompositeElementId> peerWireConnIds)
        {
            return null;
        }

        #endregion

        #region Tree

        public BrowserTreeItemData Parent
        {
            get { return _parent; }
            set { _parent = value; }
        }

        public ObservableCollectionEx<BrowserTreeItemData> Children
        {
            get { return _children; }
        }

        /// <summary>
        /// The children as the tree shows them: sorted by their cached description (unless the item keeps
        /// their order) and filtered by the last search. Null until enabled.
        /// </summary>
        public ListCollectionView ChildrenView
        {
            get { return _childrenView; }
        }

        public void EnableChildrenView(bool enable)
        {
            ListCollectionView view = null;
            if (enable)
            {
                // Re-enabling keeps the existing view and only resets its sort and filter.
                // Disabling sets the view to null.
                view = _childrenView ?? new ListCollectionView(_children);
                if (CanSortChildren)
                {
                    // The sort reads only the cached description, so UpdateCachedDescription must
                    // run before an item is added. An item with no cached description sorts first.
                    view.CustomSort = Comparer<BrowserTreeItemData>.Create(
                        (x, y) => x._cachedDescription == null ? (y._cachedDescription == null ? 0 : -1) : x._cachedDescription.CompareTo(y._cachedDescription));
                }
                // The view does not watch this flag, so Search calls Refresh after changing it.
                view.Filter = child => ((BrowserTreeItemData)child)._isSearchMatched;
            }
            SetProperty(ref _childrenView, view, "ChildrenView");
        }

        public bool IsExpanded
        {
            get { return _isExpanded; }
            set { SetProperty(ref _isExpanded, value, "IsExpanded"); }
        }

        public bool IsSelected
        {
            get { return _isSelected; }
            set { SetProperty(ref _isSelected, value, "IsSelected"); }
        }

        public void ExpandOrCollapseRecursively(bool isExpanding)
        {
            IsExpanded = isExpanding;
            foreach (BrowserTreeItemData child in _children)
            {
                child.ExpandOrCollapseRecursively(isExpanding);
            }
        }

        #endregion

        #region Description

        /// <summary>
        /// Caches the description that sorting and searching use (they do not open the design).
        /// </summary>
        /// <returns>true if it changed</returns>
        public bool UpdateCachedDescription()
        {
            ItemDescription description = Description;
            // Only the texts are compared, so a change in sort key alone reports no change.
            // Convert.ToString turns null into "", so a null description and an empty one count as
            // equal.
            bool changed = !string.Equals(Convert.ToString(_cachedDescription), Convert.ToString(description), StringComparison.Ordinal);
            _cachedDescription = description;
            return changed;
        }

        /// <summary>
        /// Tells the tree to read the shown values again.
        /// </summary>
        public void ForceNotifyChanges()
        {
            OnPropertyChanged("Description");
            OnPropertyChanged("ToolTipText");
            OnPropertyChanged("StateImageSource");
        }

        #endregion

        #region Search

        /// <summary>
        /// Shows the items whose description holds the text, with their ancestors and all their
        /// descendants; an empty text shows everything. Ancestors of matches are expanded.
        /// </summary>
        /// <returns>true if the item is shown</returns>
        public bool Search(string text)
        {
            // Matching is a case-insensitive substring test on the cached description. A null or
            // empty text matches every item.
            bool isMatched = string.IsNullOrEmpty(text)
                || (_cachedDescription != null && _cachedDescription.ToString().IndexOf(text, StringComparison.CurrentCultureIgnoreCase) >= 0);
            bool isChildMatched = false;
            // Every child is visited, even after a match, so that each child's flag is reset.
            foreach (BrowserTreeItemData child in _children)
            {
                // Once this item matches, its descendants are searched with null, so all of them
                // show.
                isChildMatched |= child.Search(isMatched ? null : text);
            }
            // Ancestors of matches are expanded. Clearing the search collapses nothing.
            if (!string.IsNullOrEmpty(text) && isChildMatched)
            {
                IsExpanded = true;
            }

            // The children must already be searched before this refresh, so that the view filters
            // on their new flags.
            _isSearchMatched = isMatched || isChildMatched;
            if (_childrenView != null)
            {
                _childrenView.Refresh();
            }
            return _isSearchMatched;
        }

        #endregion
    }

    /// <summary>
    /// Tree node of an installation or of a location; an empty name shows as undefined.
    /// </summary>
    internal abstract class InstLocGroup : BrowserTreeItemData
    {
        protected InstLocGroup(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }

        public override ItemDescription Description
        {
            get { return new ItemDescription(string.IsNullOrEmpty(Name) ? Util.UndefinedMarker : Name); }
        }

        public override string ContextMenuKey
        {
            get { return "InstLctMenu"; }
        }
    }

    /// <summary>
    /// Tree node of an installation; its children are LocationGroups.
    /// </summary>
    internal class InstallationGroup : InstLocGroup
    {
        public InstallationGroup(string name)
            : base(name)
        {
        }
    }

    /// <summary>
    /// Tree node of a location within its installation (its Parent); its children are component items.
    /// </summary>
    internal class LocationGroup : InstLocGroup
    {
        public LocationGroup(string name)
            : base(name)
        {
        }
    }
}

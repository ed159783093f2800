/*
 * Builds and holds the Browser's state. This includes a tree of installation, location and
 * component items read from the active application's current design, the detail and wire rows of
 * the selected tree item, and status flags set through SetProperty. LoadDesignData runs at
 * construction. It runs again, on the dispatcher captured at construction, whenever the followed
 * application raises OnDesignLoaded; that handler then raises OnEndSync or OnEndRefresh depending
 * on CurrentStatus. The tree is filtered by per-project settings read from StorageManager under a
 * key hashed from the project path and name. Selecting by id walks the tree, expands the ancestors
 * and marks the item selected.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Threading;
using Autodesk.Mechatronics.Core;

namespace Autodesk.Mechatronics.CommonCtrls
{
    /// <summary>
    /// What the Browser shows.
    /// </summary>
    public enum BrowserStatus
    {
        Online,
        /// <summary>
        /// When CurrentStatus is SyncingData, the design-loaded handler raises OnEndSync instead of
        /// OnEndRefresh.
        /// </summary>
        SyncingData,
        LoadingData
    }

    /// <summary>
    /// The Browser's view model: the tree of the active mechatronics design (installations, locations,
    /// components), the grids of the selected item, the settings and the Browser's state.
    /// </summary>
    internal class BrowserViewModel : BindableBase
    {
        /// <summary>
        /// Set by each constructor call, so GetInstance returns the view model constructed last;
        /// nothing in this class clears it.
        /// </summary>
        private static BrowserViewModel _instance;

        private readonly BrowserSettings _browserSettings;
        /// <summary>
        /// Captured when the view model is constructed, so Application_OnDesignLoaded runs its work
        /// on the constructing thread, whatever thread raises OnDesignLoaded.
        /// </summary>
        private readonly Dispatcher _dispatcher = Dispatcher.CurrentDispatcher;
        /// <summary>
        /// The application whose OnDesignLoaded is subscribed; LoadDesignData moves the
        /// subscription when the active application changes, so only one application is followed at
        /// a time.
        /// </summary>
        private Autodesk.Mechatronics.Core.Application _application;
        /// <summary>
        /// Readonly, so anything holding RootItem keeps the same object while LoadDesignData clears
        /// and refills its children; its children are the installation groups.
        /// </summary>
        private readonly BrowserTreeItemData _rootItem = new BrowserTreeItemData();
        /// <summary>
        /// The last item passed to OnSelectedItemChanged; ClearSelection and IsSelectedById read
        /// it.
        /// </summary>
        private BrowserTreeItemData _selectedItem;
        private ObservableCollectionEx<ComponentDetail> _componentDetails;
        private ObservableCollectionEx<WireConnection> _wireConnections;
        private BrowserStatus _currentStatus = BrowserStatus.Online;
        private string _lastLocalRefreshTime;
        private string _searchText;
        /// <summary>
        /// The search applied to the tree; LoadDesignData applies it again after each rebuild when
        /// it is not empty.
        /// </summary>
        private string _textSearched;
        private bool _isInteractiveCommandRunning;
        private bool _isRefreshing;
        private bool _suppressCompSelectEvent;
        private bool _canInsertOrAssignComponent;
        private bool _isLinkedComponent;
        private bool _canCreateConnectionOnComponent;
        private bool _isInventorComponent;
        private bool _isSearchResultEmpty;

        public BrowserViewModel()
        {
            // Set before LoadDesignData below, so GetInstance already returns this instance during
            // the first load.
            _instance = this;
            _browserSettings = new BrowserSettings();
            _rootItem.EnableChildrenView(true);
            // Builds the first tree; with no active application or no design the tree stays empty
            // and the active project settings are set to null.
            LoadDesignData();
        }

        /// <summary>
        /// The view model of the Browser created last, or null.
        /// </summary>
        public static BrowserViewModel GetInstance()
        {
            return _instance;
        }

        #region Events

        public event EventHandler<EventArgs> OnBeginRefresh;

        /// <summary>
        /// Raised from Application_OnDesignLoaded after the tree is rebuilt, unless CurrentStatus
        /// is SyncingData, in which case OnEndSync is raised instead.
        /// </summary>
        public event EventHandler<EventArgs> OnEndRefresh;

        public event EventHandler<EventArgs> OnBeginSync;

        public event EventHandler<EventArgs> OnEndSync;

        #endregion

        #region Properties

        public BrowserSettings BrowserSettings
        {
            get { return _browserSettings; }
        }

        public BrowserTreeItemData RootItem
        {
            get { return _rootItem; }
        }

        public bool IsAceRunning
        {
            // Read from Util on every get; there is no setter and no change notification for it
            // here.
            get { return Util.IsAceRunning; }
        }

        /// <summary>
        /// Rows of the detail grid for the selected item.
        /// </summary>
        public ObservableCollectionEx<ComponentDetail> ComponentDetails
        {
            get { return _componentDetails; }
            // Replaced only by OnSelectedItemChanged; null when nothing is selected.
            private set { SetProperty(ref _componentDetails, value, "ComponentDetails"); }
        }

        /// <summary>
        /// Rows of the wire grid for the selected item.
        /// </summary>
        public ObservableCollectionEx<WireConnection> WireConnections
        {
            get { return _wireConnections; }
            private set { SetProperty(ref _wireConnections, value, "WireConnections"); }
        }

        public BrowserStatus CurrentStatus
        {
            get { return _currentStatus; }
            set { SetProperty(ref _currentStatus, value, "CurrentStatus"); }
        }

        public string LastLocalRefreshTime
        {
            get { return _lastLocalRefreshTime; }
            set { SetProperty(ref _lastLocalRefreshTime, value, "LastLocalRefreshTime"); }
        }

        public string SearchText
        {
            get { return _searchText; }
            set { SetProperty(ref _searchText, value, "SearchText"); }
        }

        public string TextSearched
        {
            get { return _textSearched; }
            set { SetProperty(ref _textSearched, value, "TextSearched"); }
        }

        public bool IsInteractiveCommandRunning
        {
            get { return _isInteractiveCommandRunning; }
            set { SetProperty(ref _isInteractiveCommandRunning, value, "IsInteractiveCommandRunning"); }
        }

        public bool IsRefreshing
        {
            get { return _isRefreshing; }
            set { SetProperty(ref _isRefreshing, value, "IsRefreshing"); }
        }

        public bool SuppressCompSelectEvent
        {
            get { return _suppressCompSelectEvent; }
            set { SetProperty(ref _suppressCompSelectEvent, value, "SuppressCompSelectEvent"); }
        }

        public bool CanInsertOrAssignComponent
        {
            get { return _canInsertOrAssignComponent; }
            set { SetProperty(ref _canInsertOrAssignComponent, value, "CanInsertOrAssignComponent"); }
        }

        public bool IsLinkedComponent
        {
            get { return _isLinkedComponent; }
            set { SetProperty(ref _isLinkedComponent, value, "IsLinkedComponent"); }
        }

        public bool CanCreateConnectionOnComponent
        {
            get { return _canCreateConnectionOnComponent; }
            set { SetProperty(ref _canCreateConnectionOnComponent, value, "CanCreateConnectionOnComponent"); }
        }

        public bool IsInventorComponent
        {
            get { return _isInventorComponent; }
            set { SetProperty(ref _isInventorComponent, value, "IsInventorComponent"); }
        }

        public bool IsSearchResultEmpty
        {
            get { return _isSearchResultEmpty; }
            set { SetProperty(ref _isSearchResultEmpty, value, "IsSearchResultEmpty"); }
        }

        #endregion

        #region Design

        /// <summary>
        /// (Re)builds the tree from the active design: installation > location > component (with its pins or
        /// terminal levels), keeping the components the project's filters let through.
        /// </summary>
        public void LoadDesignData()
        {
            // Clears the selection and both grids before the items are removed, so no grid keeps
            // rows of an item that is no longer in the tree.
            OnSelectedItemChanged(null);
            _rootItem.Children.Clear();

            // follow the design of the active application
            Autodesk.Mechatronics.Core.Application app = ApplicationMgr.Instance.ActiveApplication;
            // The handler is moved only when the application changes. Unsubscribing the old
            // application first stops it from triggering reloads, and the reference check keeps
            // repeated loads from subscribing the same application twice.
            if (app != _application)
            {
                if (_application != null)
                {
                    _application.OnDesignLoaded -= Application_OnDesignLoaded;
                }
                _application = app;
                if (_application != null)
                {
                    _application.OnDesignLoaded += Application_OnDesignLoaded;
                }
            }

            // Without a design the project settings are dropped and the tree stays empty; the
            // subscription made above is kept, so a later design load rebuilds the tree.
            Design design = (app == null) ? null : app.CurrentDesign;
            if (design == null)
            {
                _browserSettings.ActiveProjectSettings = null;
                return;
            }

            PerProjectSettings settings = GetProjectSettings(app);
            // Keyed ignoring case, so installation codes "A1" and "a1" share one group; a new
            // dictionary for each load matches the root that was just cleared.
            Dictionary<string, InstallationGroup> installations = new Dictionary<string, InstallationGroup>(StringComparer.OrdinalIgnoreCase);
            HashSet<CompositeElementId> loadedIds = new HashSet<CompositeElementId>();
            foreach (Component comp in design.GetComponents())
            {
                // a linked component and its peer make one item
                if (!loadedIds.Add(comp.Id))
                {
                    continue;
                }

                // Null codes become empty strings, so components without an installation or
                // location fall into a group with an empty name and match a stored entry with
                // empty codes.
                string installation = comp.Location.InstallationCode ?? string.Empty;
                string location = comp.Location.LocationCode ?? string.Empty;
                // Linear search over the stored entries for each component, matching both codes
                // while ignoring case.
                PersInstLoc insLoc = settings.InstallationLocations.Find(
                    x => string.Equals(x.Installation, installation, StringComparison.OrdinalIgnoreCase)
                      && string.Equals(x.Location, location, StringComparison.OrdinalIgnoreCase));
                if (insLoc == null)
                {
                    // new ones are appended: the filter window writes its entries back by index
                    insLoc = new PersInstLoc { Installation = installation, Location = location, IsChecked = true };
                    settings.InstallationLocations.Add(insLoc);
                }

                // A component passes only if its installation/location entry is checked and its
                // link-state bit is in ComponentStates. For example, ComponentStates =
                // LocalOnly|Linked (5) and a peer-only component give 5 & 2 = 0, so the component
                // is skipped. An id that is none of local, peer or linked yields Undefined (0) and
                // is always skipped.
                if (!insLoc.IsChecked || (settings.ComponentStates & GetComponentState(comp.Id)) == CompState.Undefined)
                {
                    continue;
                }

                ComponentItem item = ComponentItem.CreateInstance(comp);
                item.PopulateChildItems(false);
                // Groups are created on first use, so a group appears only when at least one
                // component in it passes the filters; groups follow the order in which their first
                // component comes from GetComponents.
                LocationGroup locationGroup = GetLocationGroup(installations, installation, location);
                item.Parent = locationGroup;
                locationGroup.Children.Add(item);
            }

            // Applies the last search to the rebuilt items again; a null or empty search leaves
            // the tree unfiltered by text.
            if (!string.IsNullOrEmpty(_textSearched))
            {
                _rootItem.Search(_textSearched);
            }
        }

        // the design was loaded again (refresh, sync): show it and end the refresh or sync animation
        private void Application_OnDesignLoaded(object sender, EventArgs e)
        {
            // BeginInvoke queues the reload instead of running it inline, so the handler returns
            // at once and the tree is changed only on the dispatcher's thread.
            _dispatcher.BeginInvoke((Action)delegate
            {
                LoadDesignData();
                // Chosen after LoadDesignData from CurrentStatus: SyncingData ends a sync, and any
                // other status (Online or LoadingData) ends a refresh. The delegate is copied to a
                // local first, so the null check and the call use the same value.
                EventHandler<EventArgs> listenerDelegate = (CurrentStatus == BrowserStatus.SyncingData) ? OnEndSync : OnEndRefresh;
                if (listenerDelegate != null)
                {
                    listenerDelegate(this, EventArgs.Empty);
                }
            });
        }

        // the filters of the project are stored under a GUID made from its path and name
        private PerProjectSettings GetProjectSettings(Autodesk.Mechatronics.Core.Application app)
        {
            string name = null;
            string path = null;
            // Both values come back by ref and may stay null; the hash below replaces null with
            // empty strings.
            app.GetProjectName(ref name);
            app.GetProjectPath(ref path);
            // Path and name are combined and upper-cased before hashing, so the same project
            // opened with different letter case gets the same key. MD5 yields exactly the 16 bytes
            // the Guid constructor needs, and the Guid's string form names the settings file.
            string projectGuid = new Guid(MD5.HashData(Encoding.UTF8.GetBytes(
                Path.Combine(path ?? string.Empty, name ?? string.Empty).ToUpperInvariant()))).ToString();
            PerProjectSettings settings = _browserSettings.ActiveProjectSettings;
            // Reuses the cached settings while the same project stays open, so entries that
            // LoadDesignData appends build up in memory; a different key triggers a read from
            // storage.
            if (settings == null || settings.ProjectGUID != projectGuid)
            {
                using (Stream stream = StorageManager.Instance.GetPerProjectStreamForRead(projectGuid))
                {
                    // A missing file gives a null stream, and unreadable XML gives null from
                    // LoadFrom; in both cases new default settings are used below.
                    settings = (stream == null) ? null : PersistentObject.LoadFrom<PerProjectSettings>(stream);
                }
                settings = settings ?? new PerProjectSettings();
                // Set for loaded settings as well as new defaults, so the cached key matches this
                // project and the check above reuses it next time.
                settings.ProjectGUID = projectGuid;
                _browserSettings.ActiveProjectSettings = settings;
            }
            return settings;
        }

        private LocationGroup GetLocationGroup(Dictionary<string, InstallationGroup> installations, string installation, string location)
        {
            InstallationGroup installationGroup;
            if (!installations.TryGetValue(installation, out installationGroup))
            {
                installationGroup = new InstallationGroup(installation);
                installationGroup.Parent = _rootItem;
                installationGroup.UpdateCachedDescription();
                installationGroup.EnableChildrenView(true);
                installations.Add(installation, installationGroup);
                _rootItem.Children.Add(installationGroup);
            }

            // Location groups are matched by a linear scan of the installation's children that
            // ignores case, so each location appears once under its installation.
            foreach (LocationGroup group in installationGroup.Children)
            {
                if (string.Equals(group.Name, location, StringComparison.OrdinalIgnoreCase))
                {
                    return group;
                }
            }

            LocationGroup locationGroup = new LocationGroup(location);
            locationGroup.Parent = installationGroup;
            locationGroup.UpdateCachedDescription();
            locationGroup.EnableChildrenView(true);
            installationGroup.Children.Add(locationGroup);
            return locationGroup;
        }

        /// <summary>
        /// Checked in the order local, peer, linked, so an id reporting more than one of these gets
        /// the first match; a linked id is further split by whether Util reports the link as
        /// modified.
        /// </summary>
        private static CompState GetComponentState(CompositeElementId elementId)
        {
            if (elementId.IsLocal)
            {
                return CompState.LocalOnly;
            }
            if (elementId.IsPeer)
            {
                return CompState.PeerOnly;
            }
            if (elementId.IsLinked)
            {
                return Util.IsLinkModified(elementId) ? CompState.LinkedModified : CompState.Linked;
            }
            return CompState.Undefined;
        }

        #endregion

        #region Selection

        /// <summary>
        /// Fills the grids for the item selected in the tree (null: none).
        /// </summary>
        public void OnSelectedItemChanged(BrowserTreeItemData item)
        {
            // Stored before the null check, so ClearSelection and IsSelectedById see null after a
            // deselection.
            _selectedItem = item;
            if (item == null)
            {
                ComponentDetails = null;
                WireConnections = null;
                return;
            }

            ComponentDetails = item.GetComponentDetails();

            // a component without wires of its own shows those of its pins or terminal levels, each once
            HashSet<CompositeElementId> localWireConnIds = new HashSet<CompositeElementId>();
            HashSet<CompositeElementId> peerWireConnIds = new HashSet<CompositeElementId>();
            ObservableCollectionEx<WireConnection> wireConnections = item.GetWireConnections(localWireConnIds, peerWireConnIds);
            // Children are consulted only when the item itself returns null; an empty but non-null
            // collection from the item is shown as it is.
            if (wireConnections == null)
            {
                foreach (BrowserTreeItemData child in item.Children)
                {
                    ObservableCollectionEx<WireConnection> childConnections = child.GetWireConnections(localWireConnIds, peerWireConnIds);
                    if (childConnections == null)
                    {
                        continue;
                    }
                    // Created lazily, so WireConnections stays null when every child also returns
                    // null.
                    if (wireConnections == null)
                    {
                        wireConnections = new ObservableCollectionEx<WireConnection>();
                    }
                    foreach (WireConnection connection in childConnections)
                    {
                        wireConnections.Add(connection);
                    }
                    // The merged rows are marked as having differences if the rows of any child
                    // had them.
                    wireConnections.HasDifferences |= childConnections.HasDifferences;
                }
            }
            WireConnections = wireConnections;
        }

        public void ClearSelection()
        {
            if (_selectedItem != null)
            {
                // Clears the tree item's flag as well as the grids; with nothing selected, only
                // the grids are cleared.
                _selectedItem.IsSelected = false;
            }
            OnSelectedItemChanged(null);
        }

        /// <summary>
        /// True if the selected item is the component with this local (or peer) id.
        /// </summary>
        public bool IsSelectedById(ulong id, bool isLocal)
        {
            ComponentItem compItem = _selectedItem as ComponentItem;
            // Only component items can match; any other kind of selected item gives false.
            return compItem != null && HasId(compItem, id, isLocal);
        }

        /// <summary>
        /// Selects the component with this local (or peer) id, expanding the tree to it.
        /// </summary>
        /// <returns>false if the tree does not show it</returns>
        public bool SelectById(ulong id, bool isLocal)
        {
            // Takes the first match in depth-first order over the whole tree.
            ComponentItem compItem = FindComponentItem(_rootItem, id, isLocal);
            if (compItem == null)
            {
                return false;
            }

            // Expands every ancestor up to the root, so the item can be seen once it is selected.
            for (BrowserTreeItemData parent = compItem.Parent; parent != null; parent = parent.Parent)
            {
                parent.IsExpanded = true;
            }
            compItem.IsSelected = true;
            return true;
        }

        /// <summary>
        /// Depth-first search that does not descend into component items, so their children are
        /// never matched.
        /// </summary>
        private static ComponentItem FindComponentItem(BrowserTreeItemData item, ulong id, bool isLocal)
        {
            foreach (BrowserTreeItemData child in item.Children)
            {
                ComponentItem compItem = child as ComponentItem;
                if (compItem != null)
                {
                    if (HasId(compItem, id, isLocal))
                    {
                        return compItem;
                    }
                    continue;
                }

                compItem = FindComponentItem(child, id, isLocal);
                if (compItem != null)
                {
                    return compItem;
                }
            }
            return null;
        }

        private static bool HasId(ComponentItem compItem, ulong id, bool isLocal)
        {
            // Compares against the local or the peer part of the id. A zero part means the
            // component has none and never matches, so an id of 0 is never found. Example: isLocal
            // true with LocalId 42 and id 42 matches; isLocal false with a zero PeerId does not.
            UIntPtr elementId = isLocal ? compItem.ElementId.LocalId : compItem.ElementId.PeerId;
            return elementId != UIntPtr.Zero && elementId == new UIntPtr(id);
        }

        #endregion
    }
}

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Autodesk.Mechatronics.Core
{
    /// <summary>
    /// A pin of a component: its position (the 1-based pin number), name and address
    /// </summary>
    public struct ComponentPin
    {
        internal ComponentPin(int position, string name, string address)
            : this()
        {
            Position = position;
            Name = name;
            Address = address;
        }

        /// <summary>
        /// The pin of no component (position 0)
        /// </summary>
        public static ComponentPin Default
        {
            get { return new ComponentPin(); }
        }

        public string Name { get; private set; }

        public int Position { get; private set; }

        public string Address { get; private set; }
    }

    /// <summary>
    /// A level of a terminal: its number, label and its internal and external pins
    /// </summary>
    public class TerminalLevel
    {
        internal TerminalLevel(TerminalLevelData data, int levelIndex)
        {
            Data = data;
            Number = data.GetAttributeValue(TerminalLevelData.NUMBER) as string;
            Label = data.GetAttributeValue(TerminalLevelData.LABEL) as string;
            // level n (1-based) has the internal pin 2n-1 and the external pin 2n
            InternalPin = new ComponentPin(levelIndex * 2 + 1, Number, null);
            ExternalPin = new ComponentPin(levelIndex * 2 + 2, Number, null);
        }

        internal TerminalLevelData Data { get; private set; }

        public string Number { get; private set; }

        public string Label { get; private set; }

        public ComponentPin ExternalPin { get; private set; }

        public ComponentPin InternalPin { get; private set; }
    }

    /// <summary>
    /// A component of one side of a design (local or peer)
    /// </summary>
    public class Component
    {
        #region Constructor

        internal Component(Design design, ComponentData data, InstallationLocation documentLocation, bool isPeer, UIntPtr elementId, string key)
        {
            Design = design;
            Data = data;
            DocumentLocation = documentLocation;
            IsPeerSide = isPeer;
            ElementId = elementId;
            Key = key;
            Pins = CreatePins();
        }

        #endregion

        #region Internal members

        internal Design Design { get; private set; }

        internal ComponentData Data { get; private set; }

        internal InstallationLocation DocumentLocation { get; private set; }

        internal bool IsPeerSide { get; private set; }

        internal UIntPtr ElementId { get; private set; }

        internal string Key { get; private set; }

        internal List<ComponentPin> Pins { get; private set; }

        /// <summary>
        /// The pins of the component, ordered by position
        /// </summary>
        protected virtual List<ComponentPin> CreatePins()
        {
            List<ComponentPin> pins = new List<ComponentPin>();
            if (Data.Pins != null)
            {
                foreach (ComponentPinData pinData in Data.Pins)
                {
                    if (pinData != null)
                    {
                        object index = pinData.GetAttributeValue(ComponentPinData.INDEX);
                        pins.Add(new ComponentPin(index is int ? (int)index : 0,
                                                  pinData.GetAttributeValue(ComponentPinData.NAME) as string,
                                                  pinData.GetAttributeValue(ComponentPinData.ADDR) as string));
                    }
                }
            }
            return pins.OrderBy(p => p.Position).ToList();
        }

        /// <summary>
        /// Compares the linked properties with the peer's, ignoring case
        /// </summary>
        protected virtual bool MatchesPeer(Component other)
        {
            return Same(Name, other.Name) && Same(Manufacturer, other.Manufacturer) && Same(CatalogNumber, other.CatalogNumber)
                && Same(Description1, other.Description1) && Same(Description2, other.Description2) && Same(Description3, other.Description3)
                && Same(AssemblyCode, other.AssemblyCode)
                && (Same(Category, other.Category) || IsPairedJackConnector())
                && Same(Location.InstallationCode, other.Location.InstallationCode)
                && Same(Location.LocationCode, other.Location.LocationCode);
        }

        internal static bool Same(string a, string b)
        {
            return string.Equals(a ?? string.Empty, b ?? string.Empty, StringComparison.OrdinalIgnoreCase);
        }

        internal string GetAttribute(string key)
        {
            return Data.GetAttributeValue(key) as string;
        }

        #endregion

        #region Public properties

        /// <summary>
        /// The component's id with the id of its linked peer, if any
        /// </summary>
        public CompositeElementId Id
        {
            get { return Design.GetCompositeId(this); }
        }

        public virtual string Name
        {
            get { return GetAttribute(ComponentData.NAME); }
        }

        public string Manufacturer
        {
            get { return GetAttribute(ComponentData.MFG); }
        }

        public string CatalogNumber
        {
            get { return GetAttribute(ComponentData.CATALOGNUM); }
        }

        public string Description1
        {
            get { return GetAttribute(ComponentData.DESC1); }
        }

        public string Description2
        {
            get { return GetAttribute(ComponentData.DESC2); }
        }

        public string Description3
        {
            get { return GetAttribute(ComponentData.DESC3); }
        }

        public string ItemNumber
        {
            get { return GetAttribute(ComponentData.ITEM); }
        }

        public string AssemblyCode
        {
            get { return GetAttribute(ComponentData.ASSMCODE); }
        }

        public string Category
        {
            get { return GetAttribute(ComponentData.CATEGORY); }
        }

        public string Rating1
        {
            get { return GetAttribute(ComponentData.RATING1); }
        }

        public string Rating2
        {
            get { return GetAttribute(ComponentData.RATING2); }
        }

        /// <summary>
        /// The name shown for the component: the display name that replaces the tag, else the tag
        /// </summary>
        public string DisplayName
        {
            get { return string.IsNullOrEmpty(OverriddenName) ? Name : OverriddenName; }
        }

        /// <summary>
        /// The display name that replaces the tag (e.g. the plug or jack of a paired connector), else null
        /// </summary>
        public string OverriddenName
        {
            get { return true.Equals(Data.GetAttributeValue(ComponentData.ISDISPLACEID)) ? GetAttribute(ComponentData.DISPNAME) : null; }
        }

        /// <summary>
        /// The component's installation and location; a code the component does not set is its document's
        /// </summary>
        public InstallationLocation Location
        {
            get
            {
                InstallationLocation location = new InstallationLocation();
                location.InstallationCode = GetAttribute(ComponentData.INSTCODE) ?? DocumentLocation.InstallationCode;
                location.LocationCode = GetAttribute(ComponentData.LOCCODE) ?? DocumentLocation.LocationCode;
                return location;
            }
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Returns false when the component is linked and its linked properties differ from the peer's
        /// </summary>
        public bool IsMatchingWithPeer()
        {
            Component other = Design.GetLinkedComponent(this);
            return other == null || MatchesPeer(other);
        }

        /// <summary>
        /// Returns true for the jack half of a paired plug/jack connector
        /// </summary>
        public bool IsPairedJackConnector()
        {
            string displayName = OverriddenName;
            return Data is ConnectorCompData && displayName != null && displayName.EndsWith("[J]", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// The name that overrides the name of the pin at the given position, or null
        /// </summary>
        public virtual string get_OverriddenPinName(int position)
        {
            return null;
        }

        /// <summary>
        /// The pin at the given index
        /// </summary>
        public ComponentPin get_PinAt(uint index)
        {
            return Pins[(int)index];
        }

        /// <summary>
        /// Pairs the sub-elements (typeof(ComponentPin) or typeof(TerminalLevel)) of the component and of its linked peer:
        /// pins by position, levels by index. An element on one side only carries that side's id and sub-id.
        /// </summary>
        public Collection<CompositeElementId> PairSubElements(Type subElementType)
        {
            Component local = IsPeerSide ? Design.GetLinkedComponent(this) : this;
            Component peer = IsPeerSide ? this : Design.GetLinkedComponent(this);

            Func<Component, int> count;
            Func<Component, int, int, bool> matches;
            if (subElementType == typeof(ComponentPin))
            {
                count = c => c.Pins.Count;
                matches = (c, i, j) => local.Pins[i].Position == c.Pins[j].Position;
            }
            else if (subElementType == typeof(TerminalLevel))
            {
                count = c => c is Terminal ? ((Terminal)c).NumOfLevels : 0;
                matches = (c, i, j) => i == j;
            }
            else
            {
                return null;
            }

            Collection<CompositeElementId> ids = new Collection<CompositeElementId>();
            HashSet<int> pairedPeerIndices = new HashSet<int>();
            if (local != null)
            {
                for (int i = 0; i < count(local); i++)
                {
                    CompositeElementId id = new CompositeElementId();
                    id.LocalId = local.ElementId;
                    id.LocalSubId = SubId(subElementType, i);
                    for (int j = 0; peer != null && j < count(peer); j++)
                    {
                        if (!pairedPeerIndices.Contains(j) && matches(peer, i, j))
                        {
                            pairedPeerIndices.Add(j);
                            id.PeerId = peer.ElementId;
                            id.PeerSubId = SubId(subElementType, j);
                            break;
                        }
                    }
                    ids.Add(id);
                }
            }
            for (int j = 0; peer != null && j < count(peer); j++)
            {
                if (!pairedPeerIndices.Contains(j))
                {
                    CompositeElementId id = new CompositeElementId();
                    id.PeerId = peer.ElementId;
                    id.PeerSubId = SubId(subElementType, j);
                    ids.Add(id);
                }
            }
            return ids;
        }

        private static SubElementId SubId(Type type, int index)
        {
            SubElementId subId = new SubElementId();
            subId.Type = type;
            subId.Index = (uint)index;
            return subId;
        }

        #endregion
    }

    /// <summary>
    /// A terminal of a strip, with its levels; its pins are the levels' internal and external pins
    /// </summary>
    public class Terminal : Component
    {
        private List<TerminalLevel> _levels;

        internal Terminal(Design design, TerminalData data, InstallationLocation documentLocation, bool isPeer, UIntPtr elementId, string key)
            : base(design, data, documentLocation, isPeer, elementId, key)
        {
        }

        private List<TerminalLevel> Levels
        {
            get
            {
                if (_levels == null)
                {
                    _levels = new List<TerminalLevel>();
                    Collection<TerminalLevelData> levelData = ((TerminalData)Data).LevelData;
                    if (levelData != null)
                    {
                        foreach (TerminalLevelData level in levelData.Where(l => l != null))
                            _levels.Add(new TerminalLevel(level, _levels.Count));
                    }
                }
                return _levels;
            }
        }

        protected override List<ComponentPin> CreatePins()
        {
            List<ComponentPin> pins = new List<ComponentPin>();
            foreach (TerminalLevel level in Levels)
            {
                pins.Add(level.InternalPin);
                pins.Add(level.ExternalPin);
            }
            return pins;
        }

        protected override bool MatchesPeer(Component other)
        {
            Terminal peer = other as Terminal;
            return base.MatchesPeer(other) && peer != null && Same(TagStrip, peer.TagStrip)
                && NumOfLevels == peer.NumOfLevels
                && Levels.Select((l, i) => Same(l.Number, peer.Levels[i].Number)).All(b => b);
        }

        /// <summary>
        /// The tag of the terminal's strip
        /// </summary>
        public string TagStrip
        {
            get { return GetAttribute(ComponentData.NAME); }
        }

        public int NumOfLevels
        {
            get { return Levels.Count; }
        }

        public TerminalLevel get_LevelAt(uint index)
        {
            return Levels[(int)index];
        }

        /// <summary>
        /// The index of the given pin among the terminal's pins, or uint.MaxValue
        /// </summary>
        public uint get_PinIndex(ComponentPin pin)
        {
            int index = Pins.FindIndex(p => p.Position == pin.Position);
            return index < 0 ? uint.MaxValue : (uint)index;
        }

        /// <summary>
        /// The pin name that the level gives its internal (odd position) or external (even position) pin
        /// </summary>
        public override string get_OverriddenPinName(int position)
        {
            int levelIndex = (position - 1) / 2;
            if (position < 1 || levelIndex >= Levels.Count)
                return null;

            return Levels[levelIndex].Data.GetAttributeValue(position % 2 == 1 ? TerminalLevelData.INTERNALPINNAME
                                                                                : TerminalLevelData.EXTERNALPINNAME) as string;
        }
    }

    /// <summary>
    /// An accessory of a terminal strip; its name is the accessory's name
    /// </summary>
    public class TerminalAccessory : Component
    {
        internal TerminalAccessory(Design design, TerminalData data, InstallationLocation documentLocation, bool isPeer, UIntPtr elementId, string key)
            : base(design, data, documentLocation, isPeer, elementId, key)
        {
        }

        protected override bool MatchesPeer(Component other)
        {
            TerminalAccessory peer = other as TerminalAccessory;
            return base.MatchesPeer(other) && peer != null && Same(TagStrip, peer.TagStrip);
        }

        public override string Name
        {
            get { return GetAttribute(TerminalData.ACCESSORYNAME); }
        }

        /// <summary>
        /// The tag of the accessory's strip
        /// </summary>
        public string TagStrip
        {
            get { return GetAttribute(ComponentData.NAME); }
        }
    }

    /// <summary>
    /// A cable; its wires name it in their CABLE attribute
    /// </summary>
    public class Cable : Component
    {
        internal Cable(Design design, CableData data, InstallationLocation documentLocation, bool isPeer, UIntPtr elementId, string key)
            : base(design, data, documentLocation, isPeer, elementId, key)
        {
        }
    }

    /// <summary>
    /// Opens the local and peer components of a composite id in the active application's current design
    /// </summary>
    /// <typeparam name="T">the kind of component wanted; a component of another kind reads as null</typeparam>
    public class ComponentAccessor<T> where T : Component
    {
        /// <summary>
        /// Opens the components of the given id (an id with sub-ids opens their component)
        /// </summary>
        /// <exception cref="InvalidOperationException">there is no active application or design</exception>
        public void Open(CompositeElementId id)
        {
            Application app = ApplicationMgr.Instance.ActiveApplication;
            if (app == null || app.CurrentDesign == null)
                throw new InvalidOperationException("There is no active mechatronics design.");

            LocalComponent = app.CurrentDesign.FindComponent(id.LocalId, false) as T;
            PeerComponent = app.CurrentDesign.FindComponent(id.PeerId, true) as T;
        }

        /// <summary>
        /// The local component if any, else the peer component
        /// </summary>
        public T NeutralComponent
        {
            get { return LocalComponent ?? PeerComponent; }
        }

        public T LocalComponent { get; private set; }

        public T PeerComponent { get; private set; }
    }
}

using System;
using System.Collections.ObjectModel;

namespace Autodesk.Mechatronics.Core
{
    public struct ComponentPin
    {
        public static ComponentPin Default { get { return new ComponentPin(); } }
        public string Name { get; private set; }
        public int Position { get; private set; }
        public string Address { get; private set; }
    }

    public class TerminalLevel
    {
        public string Number { get; private set; }
        public string Label { get; private set; }
        public ComponentPin ExternalPin { get; private set; }
        public ComponentPin InternalPin { get; private set; }
    }

    public class Component
    {
        public CompositeElementId Id { get { return default(CompositeElementId); } }
        public virtual string Name { get { return null; } }
        public string Manufacturer { get { return null; } }
        public string CatalogNumber { get { return null; } }
        public string Description1 { get { return null; } }
        public string Description2 { get { return null; } }
        public string Description3 { get { return null; } }
        public string ItemNumber { get { return null; } }
        public string AssemblyCode { get { return null; } }
        public string Category { get { return null; } }
        public string Rating1 { get { return null; } }
        public string Rating2 { get { return null; } }
        public string DisplayName { get { return null; } }
        public string OverriddenName { get { return null; } }
        public InstallationLocation Location { get { return default(InstallationLocation); } }
        public bool IsMatchingWithPeer() { throw new NotImplementedException(); }
        public bool IsPairedJackConnector() { throw new NotImplementedException(); }
        public virtual string get_OverriddenPinName(int position) { throw new NotImplementedException(); }
        public ComponentPin get_PinAt(uint index) { throw new NotImplementedException(); }
        public Collection<CompositeElementId> PairSubElements(Type subElementType) { throw new NotImplementedException(); }
    }

    public class Terminal : Component
    {
        public string TagStrip { get { return null; } }
        public int NumOfLevels { get { return 0; } }
        public TerminalLevel get_LevelAt(uint index) { throw new NotImplementedException(); }
        public uint get_PinIndex(ComponentPin pin) { throw new NotImplementedException(); }
    }

    public class TerminalAccessory : Component
    {
        public string TagStrip { get { return null; } }
    }

    public class Cable : Component
    {
    }

    public class ComponentAccessor<T> where T : Component
    {
        public ComponentAccessor() { }
        public void Open(CompositeElementId id) { throw new NotImplementedException(); }
        public T NeutralComponent { get { return null; } }
        public T LocalComponent { get { return null; } }
        public T PeerComponent { get { return null; } }
    }
}

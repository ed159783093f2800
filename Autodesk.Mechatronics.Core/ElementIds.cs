using System;

namespace Autodesk.Mechatronics.Core
{
    /// <summary>
    /// Identifies a sub-element of a component: its kind (typeof(ComponentPin) or typeof(TerminalLevel))
    /// and its index among the component's sub-elements of that kind
    /// </summary>
    public struct SubElementId
    {
        public Type Type { get; set; }

        public uint Index { get; set; }
    }

    /// <summary>
    /// Pairs an element of the local design with its peer on the other side of the link.
    /// UIntPtr.Zero marks an absent side.
    /// </summary>
    public struct CompositeElementId
    {
        public UIntPtr LocalId { get; set; }

        public UIntPtr PeerId { get; set; }

        public SubElementId? LocalSubId { get; set; }

        public SubElementId? PeerSubId { get; set; }

        public bool IsNull
        {
            get { return LocalId == UIntPtr.Zero && PeerId == UIntPtr.Zero; }
        }

        public bool IsLocal
        {
            get { return LocalId != UIntPtr.Zero && PeerId == UIntPtr.Zero; }
        }

        public bool IsPeer
        {
            get { return LocalId == UIntPtr.Zero && PeerId != UIntPtr.Zero; }
        }

        public bool IsLinked
        {
            get { return LocalId != UIntPtr.Zero && PeerId != UIntPtr.Zero; }
        }
    }

    /// <summary>
    /// Installation and location codes of a component or cable
    /// </summary>
    public struct InstallationLocation
    {
        public string InstallationCode { get; set; }

        public string LocationCode { get; set; }
    }

    /// <summary>
    /// A point of the mechatronics model
    /// </summary>
    public struct DPoint
    {
    }

    /// <summary>
    /// Component properties that can be taken over from the other side of a link
    /// </summary>
    [Flags]
    public enum CompPropToExchange
    {
        None = 0,
        Manufacturer = 0x1,
        CatalogNo = 0x2,
        Category = 0x4,
        AssemblyCode = 0x8,
        Description1 = 0x10,
        Description2 = 0x20,
        Description3 = 0x40,
        Installation = 0x80,
        Location = 0x100
    }

    /// <summary>
    /// Wire properties that can be taken over from the other side of a link
    /// </summary>
    [Flags]
    public enum WirePropToExchange
    {
        None = 0,
        WireType = 0x1
    }
}

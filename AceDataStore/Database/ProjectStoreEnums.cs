using System;
using System.Data.OleDb;

namespace Autodesk.Electrical.Database
{
     /// <summary>
    /// Enumeration of the flags indicating whether the store is operated in a specific mode.
    /// </summary>
    [Flags]
    public enum ProjectStoreOpMode
    {
        /// <summary>
        /// default
        /// </summary>
        None,

        /// <summary>
        /// for constructing bills of material for the electrical design.
        /// </summary>
        MultiBOM = 0x0001
    }
    /// <summary>
    /// Enumeration of types of the occurrences of the parts. As currently, AcelDb supports generic 
    /// components, we need this only for the flat design views (panels, termninal strips etc.)
    /// </summary>
    [Flags]
    public enum OccType
    {
        /// <summary>
        /// Undefined type
        /// </summary>
        Unknown = 0,
        /// <summary>
        /// Generic Device in a panel
        /// </summary>
        GenericPanel = 1,
        /// <summary>
        /// Parent Generic Device
        /// </summary>
        GenericParent = 2,
        /// <summary>
        /// Child Generic Device
        /// </summary>
        GenericChild = 4,
        /// <summary>
        /// Source in a panel.
        /// </summary>
        Source = 8,
        /// <summary>
        /// Destination in a panel.
        /// </summary>
        Destination = 16,
        /// <summary>
        /// Standalone Source
        /// </summary>
        SourceStandalone = 32,
        /// <summary>
        /// Stanalone Destination
        /// </summary>
        DestinationStandalone = 64,
        /// <summary>
        /// Terminal on a panel
        /// </summary>
        PanelTerminal = 128,
        /// <summary>
        /// Schematic Terminal
        /// </summary>
        SchematicTerminal = 256,
        /// <summary>
        /// Schematic Pin
        /// </summary>
        SchematicPin = 512,
        /// <summary>
        /// All components in a panel
        /// </summary>
        AllComponents = GenericPanel | GenericParent | GenericChild | Source | Destination | SourceStandalone | DestinationStandalone | PanelTerminal | SchematicTerminal,
        /// <summary>
        /// Names of the older vocabulary, as the mechatronics plug-in spells them.
        /// </summary>
        occTypePanel = GenericPanel, occTypeSchematic = GenericParent, occTypePlaceholder = GenericChild,
        /// <summary>
        /// This is 8|16|32|64, which is 120. AllComponents is 511: it is every flag except
        /// SchematicPin (512).
        /// </summary>
        occTypeMisc = Source | Destination | SourceStandalone | DestinationStandalone,
        /// <summary>
        /// Aliases share values with the primary names. Enum.ToString on a shared value may return
        /// either name, so compare values rather than strings.
        /// </summary>
        LogCompInstance = GenericPanel | GenericParent | GenericChild, PanelCompInstance = GenericPanel,
        /// <summary>
        /// Terminal is 128|256, which is 384. It matches a panel terminal or a schematic terminal.
        /// </summary>
        Terminal = PanelTerminal | SchematicTerminal, SchTerminal = SchematicTerminal, TerminalDiagram = PanelTerminal,
        /// <summary>
        /// Connector and Plug here mean GenericParent and GenericChild. They do not mean the
        /// OccGenericType members of the same name.
        /// </summary>
        Connector = GenericParent, Plug = GenericChild, ALL_COMPONENTS = AllComponents
    }

    /// <summary>
    /// The values are powers of two, but the enum has no [Flags] attribute. A combined value
    /// therefore prints as a number, not as joined names.
    /// </summary>
    public enum OccGenericType
    {
        /// <summary>
        /// default
        /// </summary>
        Unknown = 0,
        /// <summary>
        /// Cable part
        /// </summary>
        Cable = 0x1,
        /// <summary>
        /// Basic Connector part
        /// </summary>
        BasicConnector = 0x2,
        /// <summary>
        /// Parameterized Connector part
        /// </summary>
        ParaConnector = 0x4,
        /// <summary>
        /// Wired IO Module part
        /// </summary>
        PLCIO = 0x8,
        /// <summary>
        /// Names of the older vocabulary, as the mechatronics plug-in spells them.
        /// </summary>
        UNDEFINED = Unknown, NULL = Unknown, PLC = PLCIO,
        /// <summary>
        /// In this enum, Connector equals BasicConnector (2) and Plug equals ParaConnector (4).
        /// Parsing either the alias or the primary name gives the same value.
        /// </summary>
        Connector = BasicConnector, Plug = ParaConnector, CONNECTORPLUG = BasicConnector, CONNECTORMATE = ParaConnector
    }
}

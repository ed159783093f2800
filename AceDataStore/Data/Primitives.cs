/*
 * Defines shared enumerations for the data layer and, in a nested namespace, one enum per stored
 * table whose members stand for its columns. OccType is a bit-flag set of occurrence kinds, and
 * DataType and DataMode name column types and storage back ends. Each ProjectPrimitives enum
 * carries an EnumMapping name on the type. Each member carries an EnumValueMapping giving a column
 * name, a DataType and a number. That number is -1 on every kLongVarChar member and positive on
 * every kVarChar member.
 */
namespace Autodesk.Electrical.Data
{
    using ProjectPrimitives;
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Security.Permissions;
    
    /// <summary>
    /// Read-only contract of three string values; it declares no setters, so implementers decide
    /// how the values are produced.
    /// </summary>
    public interface ITag
    {
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.UsageRules", "CA2214:DoNotCallOverridableMethodsInConstructors")]
        string Tag { get; }
        string Installation { get; }
        string Location { get; }
    }
    
    /// <summary>
    /// Each named member owns one bit, so values combine with |. AllComponents ORs bits 0 through 8
    /// to 511 (0x1FF) and leaves out SchematicPin (bit 9, value 512). As a result, AllComponents
    /// &amp; SchematicPin is 0, and a test against AllComponents never matches a pin.
    /// </summary>
    [Flags]
    public enum OccType
    {
        Unknown                 = (0),
        GenericPanel            = (1<<0),
        GenericParent           = (1<<1),
        GenericChild            = (1<<2),
        Source                  = (1<<3),
        Destination             = (1<<4),
        SourceStandalone        = (1<<5),
        DestinationStandalone   = (1<<6),
        PanelTerminal           = (1<<7),
        SchematicTerminal       = (1<<8),
        SchematicPin            = (1<<9),        
        AllComponents           = (GenericPanel|GenericParent|GenericChild|Source|
                                   Destination|SourceStandalone|DestinationStandalone|
                                   PanelTerminal|SchematicTerminal)        
    }

    /// <summary>
    /// The values are the distinct single bits 1, 2, 4 and 8, with Unknown at 0.
    /// </summary>
    public enum OccGenericType
    {
        Unknown                 = 0,
        Cable                   = (1<<0),
        BasicConnector          = (1<<1),
        ParaConnector           = (1<<2),
        PLCIO                   = (1<<3)
    }

    /// <summary>
    /// These are the column type codes passed as the second argument of every EnumValueMapping
    /// below.
    /// </summary>
    public enum DataType : int
    {
        kVarChar        = 0,
        kLongVarChar    = 1,
        kInteger        = 2
    }

    /// <summary>
    /// Unknown sits at -1, so zero is MSAccess; a DataMode field that was never assigned therefore
    /// reads as MSAccess, not Unknown.
    /// </summary>
    public enum DataMode : int
    {
        Unknown         = -1,
        MSAccess        = 0,
        SqlServer       = 1
    }
}

namespace Autodesk.Electrical.Data.ProjectPrimitives
{
    /// <summary>
    /// Every ProjectPrimitives enum here begins with kEntityHandle = 0 mapped to HDL, kVarChar, 18.
    /// The other members follow in declared order.
    /// </summary>
    [EnumMapping("AIPCOMP")]
    public enum AIPConnector
    {
        [EnumValueMapping("HDL", DataType.kVarChar, 18)]              
        kEntityHandle           = 0,
        [EnumValueMapping("NAME", DataType.kVarChar, 255)]                 
        kName                   = 1,
        [EnumValueMapping("VALUE", DataType.kLongVarChar, -1)]              
        kValue                  = 2, 
        [EnumValueMapping("NODHDL", DataType.kVarChar, 18)]             
        kNODHdl                 = 3,
        [EnumValueMapping("ISATT", DataType.kVarChar, 1)]           
        kIsAtt                  = 4,
        [EnumValueMapping("ISCMP", DataType.kVarChar, 1)]           
        kIsCMP                  = 5       
    }

    /// <summary>
    /// AIPDef has no VALUE column, and its KEYWORD and TYPE columns are both kVarChar.
    /// </summary>
    [EnumMapping("AIPDEF")]
    public enum AIPDef
    {
        [EnumValueMapping("HDL", DataType.kVarChar, 18)]        
        kEntityHandle           = 0,
        [EnumValueMapping("NAME", DataType.kVarChar, 255)]                 
        kName                   = 1,
        [EnumValueMapping("KEYWORD", DataType.kVarChar, 255)]             
        kKeyWord                = 2,
        [EnumValueMapping("TYPE", DataType.kVarChar, 50)]               
        kType                   = 3       
    }

    /// <summary>
    /// AIPDefProp shares HDL, NAME, VALUE and ISATT with AIPConnector but has no NODHDL or ISCMP.
    /// ISATT is member 3 here but 4 in AIPConnector, so integer member values cannot be carried
    /// from one enum to another.
    /// </summary>
    [EnumMapping("AIPDEFPROP")]
    public enum AIPDefProp
    {
        [EnumValueMapping("HDL", DataType.kVarChar, 18)]              
        kEntityHandle           = 0,
        [EnumValueMapping("NAME", DataType.kVarChar, 255)]                 
        kName                   = 1,
        [EnumValueMapping("VALUE", DataType.kLongVarChar, -1)]              
        kValue                  = 2, 
        [EnumValueMapping("ISATT", DataType.kVarChar, 1)]           
        kIsAtt                    = 3        
    }

    /// <summary>
    /// Only ATTR_VAL is kLongVarChar with -1; ATTR_TAG is kVarChar with 64.
    /// </summary>
    [EnumMapping("BLOCK_ATTR")]
    public enum BlockAttribute
    {
        [EnumValueMapping("HDL", DataType.kVarChar, 18)]               
        kEntityHandle           = 0,
        [EnumValueMapping("ATTR_TAG", DataType.kVarChar, 64)]               
        kAttributeTag           = 1,
        [EnumValueMapping("ATTR_VAL", DataType.kLongVarChar, -1)]              
        kAttributeValue         = 2   
    }

    [EnumMapping("BLOCK_NAME")]
    public enum BlockName
    {
        [EnumValueMapping("HDL", DataType.kVarChar, 18)]               
        kEntityHandle           = 0,
        [EnumValueMapping("BLKNAME", DataType.kVarChar, 255)]               
        kBlockName              = 1    
    }

    /// <summary>
    /// Every column except HDL is kLongVarChar with -1, so this enum holds four long-text columns
    /// per handle.
    /// </summary>
    [EnumMapping("CIRCBLDR")]
    public enum CircuitBuilder
    {
        [EnumValueMapping("HDL", DataType.kVarChar, 18)]               
        kEntityHandle           = 0,
        [EnumValueMapping("CIRCSELECT", DataType.kLongVarChar, -1)]               
        kCircSelect             = 1,
        [EnumValueMapping("CIRCPARAMS", DataType.kLongVarChar, -1)]                
        kCircParams             = 2,
        [EnumValueMapping("CIRCPARAMS2", DataType.kLongVarChar, -1)]               
        kCircParams2            = 3,
        [EnumValueMapping("CIRCCODES", DataType.kLongVarChar, -1)]                
        kCircCodes              = 4        
    }

}

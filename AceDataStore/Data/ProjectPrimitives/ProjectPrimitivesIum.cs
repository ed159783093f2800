/*
 * Adds more enums in the same form, each mapped to a name through EnumMapping, with every member
 * carrying a field name, DataType and size. The members are numbered implicitly from 0 in
 * declaration order, so reordering them changes their numeric values.
 */
namespace Autodesk.Electrical.Data.ProjectPrimitives
{
    /// <summary>
    /// WDLEV is 128 characters, and CATEGORY is 3 here, unlike its width in other enums.
    /// </summary>
    [
        EnumMapping("PNLWDLEV")
    ]
    public enum PnlWDLev
    {
        [EnumValueMapping("TAGNAME", DataType.kVarChar, 255)]
        kTagName,

        [EnumValueMapping("INST", DataType.kVarChar, 255)]
        kInst,

        [EnumValueMapping("LOC", DataType.kVarChar, 255)]
        kLoc,

        [EnumValueMapping("WDLEV", DataType.kVarChar, 128)]
        kWdLev,

        [EnumValueMapping("HDL", DataType.kVarChar, 18)]
        kEntityHandle,

        [EnumValueMapping("CATEGORY", DataType.kVarChar, 3)]
        kCategory
    }

    /// <summary>
    /// PosList holds POS1 to POS12 as twelve 36-character fields. Counting from kPar1Chld2 = 0,
    /// they run from ordinal 4 to 15, which puts kHdl at 16 and kCategory at 17.
    /// </summary>
    [
        EnumMapping("POSLIST")
    ]
    public enum PosList
    {
        [EnumValueMapping("PAR1_CHLD2", DataType.kVarChar, 3)]
        kPar1Chld2,

        [EnumValueMapping("TAGNAME", DataType.kVarChar, 255)]
        kTagName,

        [EnumValueMapping("INST", DataType.kVarChar, 255)]
        kInst,

        [EnumValueMapping("LOC", DataType.kVarChar, 255)]
        kLoc,

        [EnumValueMapping("POS1", DataType.kVarChar, 36)]
        kPos1,

        [EnumValueMapping("POS2", DataType.kVarChar, 36)]
        kPos2,

        [EnumValueMapping("POS3", DataType.kVarChar, 36)]
        kPos3,

        [EnumValueMapping("POS4", DataType.kVarChar, 36)]
        kPos4,

        [EnumValueMapping("POS5", DataType.kVarChar, 36)]
        kPos5,

        [EnumValueMapping("POS6", DataType.kVarChar, 36)]
        kPos6,

        [EnumValueMapping("POS7", DataType.kVarChar, 36)]
        kPos7,

        [EnumValueMapping("POS8", DataType.kVarChar, 36)]
        kPos8,

        [EnumValueMapping("POS9", DataType.kVarChar, 36)]
        kPos9,

        [EnumValueMapping("POS10", DataType.kVarChar, 36)]
        kPos10,

        [EnumValueMapping("POS11", DataType.kVarChar, 36)]
        kPos11,

        [EnumValueMapping("POS12", DataType.kVarChar, 36)]
        kPos12,

        [EnumValueMapping("HDL", DataType.kVarChar, 18)]
        kHdl,

        [EnumValueMapping("CATEGORY", DataType.kVarChar, 4)]
        kCategory
    }

    /// <summary>
    /// TITLE is the only kLongVarChar field in TableReport and carries size -1. SECTION and PROJECT
    /// are 8 characters each.
    /// </summary>
    [
        EnumMapping("TABREPORT")
    ]
    public enum TableReport
    {
        [EnumValueMapping("TYPE", DataType.kVarChar, 60)]
        kType,

        [EnumValueMapping("SET_FILE", DataType.kVarChar, 60)]
        kSetFile,

        [EnumValueMapping("SECTION", DataType.kVarChar, 8)]
        kSection,

        [EnumValueMapping("PROJECT", DataType.kVarChar, 8)]
        kProject,

        [EnumValueMapping("IMPORT", DataType.kVarChar, 60)]
        kImport,

        [EnumValueMapping("HDL", DataType.kVarChar, 18)]
        kEntityHandle,

        [EnumValueMapping("SETTINGS", DataType.kVarChar, 255)]
        kSettings,

        [EnumValueMapping("TOGGLES", DataType.kVarChar, 60)]
        kToggles,

        [EnumValueMapping("COLWIDS", DataType.kVarChar, 128)]
        kColwids,

        [EnumValueMapping("TITLE", DataType.kLongVarChar, -1)]
        kTitle
    }

    /// <summary>
    /// User stores a 3-character SUFFIX and a 255-character DATA field against an 18-character
    /// handle.
    /// </summary>
    [
        EnumMapping("USER")
    ]
    public enum User
    {
        [EnumValueMapping("SUFFIX", DataType.kVarChar, 3)]
        kSuffix,

        [EnumValueMapping("DATA", DataType.kVarChar, 255)]
        kData,

        [EnumValueMapping("HDL", DataType.kVarChar, 18)]
        kEntityHandle
    }

    /// <summary>
    /// WireConnectionData has a single member, kConnections, at ordinal 0, typed kLongVarChar with
    /// size -1.
    /// </summary>
    [
        EnumMapping("WDATA")
    ]
    public enum WireConnectionData
    {
        [EnumValueMapping("CONNECTIONS", DataType.kLongVarChar, -1)]
        kConnections
    }

    /// <summary>
    /// WireError keeps X, Y and Z as 16-character text, narrower than the 20 used for XTERM_X to
    /// XTERM_Z in ComponentPins.
    /// </summary>
    [
        EnumMapping("WIRE_ERR")
    ]
    public enum WireError
    {
        [EnumValueMapping("WIRENO", DataType.kVarChar, 24)]
        kWireNo,

        [EnumValueMapping("HDL", DataType.kVarChar, 18)]
        kEntityHandle,

        [EnumValueMapping("X", DataType.kVarChar, 16)]
        kX,

        [EnumValueMapping("Y", DataType.kVarChar, 16)]
        kY,

        [EnumValueMapping("Z", DataType.kVarChar, 16)]
        kZ,

        [EnumValueMapping("WIRELAY", DataType.kVarChar, 255)]
        kWireLayer
    }
}

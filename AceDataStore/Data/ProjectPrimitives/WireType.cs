/*
 * Maps the columns of the WIRETYPE table to enum members. kUserCount is the only integer column,
 * and its length is given as -1 where the varchar columns give a width.
 */
namespace Autodesk.Electrical.Data.ProjectPrimitives
{
    [EnumMapping("WIRETYPE")]
    public enum WireType
    {
        [EnumValueMapping("LAYNAME", DataType.kVarChar, 255)]
        kLayerName,
        [EnumValueMapping("WIRECOLOR", DataType.kVarChar, 255)]
        kWireColor,
        [EnumValueMapping("WIRESIZE", DataType.kVarChar, 255)]
        kWireSize,
        [EnumValueMapping("TYPE", DataType.kVarChar, 255)]
        kType,
        [EnumValueMapping("USERCOUNT", DataType.kInteger, -1)]
        kUserCount,
        [EnumValueMapping("FLAG", DataType.kVarChar, 8)]
        kFlag
    }
}

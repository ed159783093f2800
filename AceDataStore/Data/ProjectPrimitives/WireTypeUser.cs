/*
 * Maps the WIRETYPE_USR table: a layer name, an integer USER column and a VALUE string.
 */
namespace Autodesk.Electrical.Data.ProjectPrimitives
{
    [EnumMapping("WIRETYPE_USR")]
    public enum WireTypeUser
    {
        [EnumValueMapping("LAYNAME", DataType.kVarChar, 255)]
        kLayerName,
        [EnumValueMapping("USER", DataType.kInteger, -1)]
        kUser,
        [EnumValueMapping("VALUE", DataType.kVarChar, 255)]
        kValue
    }
}

/*
 * Maps the columns of the WIRESEG table to enum members through attributes. Every column is
 * varchar, so the start and end X, Y and Z coordinates are stored as text 16 wide, not as numbers.
 */
namespace Autodesk.Electrical.Data.ProjectPrimitives
{
    [EnumMapping("WIRESEG")]
    public enum WireSegment
    {
        [EnumValueMapping("HDL", DataType.kVarChar, 18)]
        kEntityHandle,
        [EnumValueMapping("NETSEG", DataType.kVarChar, 10)]
        kNetSegment,
        /// <summary>
        /// Has the same WIRENO name and width of 24 as WireNo.kWireNo.
        /// </summary>
        [EnumValueMapping("WIRENO", DataType.kVarChar, 24)]
        kWireNo,
        [EnumValueMapping("WIRENOHDL", DataType.kVarChar, 18)]
        kWireNoEntityHandle,
        [EnumValueMapping("STARTX", DataType.kVarChar, 16)]
        kStartX,
        [EnumValueMapping("STARTY", DataType.kVarChar, 16)]
        kStartY,
        [EnumValueMapping("STARTZ", DataType.kVarChar, 16)]
        kStartZ,
        [EnumValueMapping("ENDX", DataType.kVarChar, 16)]
        kEndX,
        [EnumValueMapping("ENDY", DataType.kVarChar, 16)]
        kEndY,
        [EnumValueMapping("ENDZ", DataType.kVarChar, 16)]
        kEndZ,
        [EnumValueMapping("LAYNAME", DataType.kVarChar, 255)]
        kLayerName
    }
}

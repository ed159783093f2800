/*
 * Maps the columns of the WNUM table to enum members through attributes. Each attribute gives a
 * column name, a data type and a length. Member order sets each enum's integer value, starting
 * from zero.
 */
namespace Autodesk.Electrical.Data.ProjectPrimitives
{
    [EnumMapping("WNUM")]
    public enum WireNo
    {
        [EnumValueMapping("WIRENO", DataType.kVarChar, 24)]
        kWireNo,
        [EnumValueMapping("HDL", DataType.kVarChar, 18)]
        kHDL,
        /// <summary>
        /// W01USER through W10USER all have the same varchar type and width of 60.
        /// </summary>
        [EnumValueMapping("W01USER", DataType.kVarChar, 60)]
        kW01User,
        [EnumValueMapping("W02USER", DataType.kVarChar, 60)]
        kW02User,
        [EnumValueMapping("W03USER", DataType.kVarChar, 60)]
        kW03User,
        [EnumValueMapping("W04USER", DataType.kVarChar, 60)]
        kW04User,
        [EnumValueMapping("W05USER", DataType.kVarChar, 60)]
        kW05User,
        [EnumValueMapping("W06USER", DataType.kVarChar, 60)]
        kW06User,
        [EnumValueMapping("W07USER", DataType.kVarChar, 60)]
        kW07User,
        [EnumValueMapping("W08USER", DataType.kVarChar, 60)]
        kW08User,
        [EnumValueMapping("W09USER", DataType.kVarChar, 60)]
        kW09User,
        [EnumValueMapping("W10USER", DataType.kVarChar, 60)]
        kW10User,
        [EnumValueMapping("FLAGS", DataType.kVarChar, 10)]
        kFlags
    }
}

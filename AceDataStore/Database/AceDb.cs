/*
 * Declares enums for table kinds and database kinds. Members take implicit values in the order
 * they are declared. Each enum starts with UNKNOWN, which is zero and so the default value.
 */
namespace Autodesk.Electrical.Database
{
    public enum AceTableType
    {
        UNKNOWN,
        CAT_COMPONENT,
        CAT_PIN_LIST,
        CAT_CABLE_WIRE_CONDUCTOR_LIST,
        CAT_LIST_BOX_DEF,
        CAT_TERM_PROPS,
        CAT_XREF_GRAPHICS,
        CAT_FAMILY_DESC,
        PLC_STYLE,
        PLC_MANUF,
        PLC_DATA,
        PLC,
        PLC_MSG,
        PLC_MANUF_ALIAS,
        FP_FOO,
        CAT_VERSION,
        CAT_LIST_BOX_DEF_2011
    }

    public enum AceDbType
    {
        UNKNOWN,
        CATALOG,
        FOOTPRINT,
        PLC,
    }

}

/*
 * Argument type of getExtendedAttributeIndex. CONDUCTORLIST is set to 4, the same value as
 * TERMPROP_LEVELS, so the two compare equal.
 */
namespace Autodesk.Electrical.Database
{
    public enum ExtendedEditAttrib
    {
        COILPINS,
        PINLIST,
        PEER_COILPINS,
        PEER_PINLIST,
        TERMPROP_LEVELS,
        TERMPROP_LEVEL_DESC,
        TERMPROP_TPINL,
        TERMPROP_TPINR,
        TERMPROP_WIRE_CONN,
        TERMPROP_INT_JUMPER,
        CONDUCTORLIST = 4
    }
}

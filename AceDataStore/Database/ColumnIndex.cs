/*
 * Members take implicit values from CATALOGNUM at 0 to RECNUM at 18, so inserting or reordering a
 * member shifts every index after it.
 */
namespace Autodesk.Electrical.Database
{
    // These are the indexes for the SDLCATXX.MDB file
    public enum ColumnIndex
    {
        CATALOGNUM,
        MANUFACTURER,
        DESCRIPTION,
        TYPE,
        STYLE,
        CONTACTS,
        MISCELLANEOUS2,
        ASSEMBLYCODE,
        ASSEMBLYLIST,
        ASSEMBLYQUANTITY,
        USER1,
        USER2,
        USER3,
        TEXTVAL,
        WEBLINK,
        WDBLKNAME,
        SYMBOL2D,
        SYMBOL3D,
        RECNUM
    }
}

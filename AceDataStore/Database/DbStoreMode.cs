/*
 * Two store modes; AccessMode is zero and so the default value.
 */
namespace Autodesk.Electrical.Database
{
    public enum DbStoreMode
    {
        AccessMode,
        SqlServerMode,
    }
}

/*
 * Callback type that takes an ICatalogStore; selectCatalogEntriesLocal accepts one as an optional
 * argument.
 */
namespace Autodesk.Electrical.Database
{
    public delegate void CacheTaskComplete(ICatalogStore catalogStore);
}

/*
 * Exposes a read-only tag string together with its installation and location strings.
 */
namespace Autodesk.Electrical.Database
{
    public interface ITag
    {
        string Tag { get; }
        string Installation { get; }
        string Location { get; }
    }
}

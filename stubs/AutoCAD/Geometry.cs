// Stand-in for the AutoCAD host API (Autodesk.AutoCAD.Geometry, .Internal, .Interop): the plug-ins only name these
// (alias targets, imported namespaces); no member is called.
namespace Autodesk.AutoCAD.Geometry
{
    /// <summary>
    /// Holds no coordinates, unlike AutoCAD's Point3d.
    /// </summary>
    public struct Point3d
    {
    }

    public struct Vector3d
    {
    }

    public struct Matrix3d
    {
    }
}

namespace Autodesk.AutoCAD.Internal
{
    internal static class NamespaceHolder
    {
    }
}

namespace Autodesk.AutoCAD.Interop
{
    internal static class NamespaceHolder
    {
    }
}

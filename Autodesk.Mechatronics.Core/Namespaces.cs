// Namespaces that the plug-in's files import while naming none of their types: a namespace only
// exists for a referencing assembly when it holds a type, so each holds an empty internal class.

namespace Autodesk.Mechatronics.Core.Commands
{
    internal static class NamespaceMarker
    {
    }
}

namespace Autodesk.Mechatronics.UiCommon
{
    internal static class NamespaceMarker
    {
    }
}

// Names that the files reach by using directives and use nothing from: the namespaces below are
// declared empty, and the Database types are the targets of using-aliases in Mechatronics' DsToMtCoreDataMapper.
namespace Autodesk.Electrical.DataService { }
namespace Autodesk.Electrical.Settings { }
namespace Autodesk.Electrical.DataBase { }
namespace Autodesk.Electrical.LegacyBehavior { }

namespace Autodesk.Electrical.Database
{
    /// <summary>
    /// These types are declared with no members, so other code can name them but gets no named
    /// values or fields from them.
    /// </summary>
    public enum AxisType { }
    public enum CenterlineType { }
    public enum ConduitType { }
    public enum PinView { }
    public enum PowerRail { }
    public struct XPoint { }
}

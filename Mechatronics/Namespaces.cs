// Namespaces that Mechatronics' files import without using a type of them.
namespace Autodesk.Electrical.Database.Managed { }
namespace Autodesk.Electrical.Commands { }
namespace Autodesk.Electrical.Attributes { }
namespace Autodesk.Mechatronics.Core.Commands { }
namespace Autodesk.Mechatronics.UiCommon { }

// Namespaces the Browser's files import; none of their members is needed.
namespace Autodesk.Mechatronics.CoreUtilities { }
namespace Autodesk.Mechatronics.Resources { }
namespace Autodesk.Mechatronics.Managed.Serialization { }
namespace Autodesk.Mechatronics.Connectivity.ApplicationInterface { }
namespace Autodesk.Mechatronics.Controls { }
namespace Autodesk.Mechatronics.UI.Windows { }
namespace Autodesk.Mechatronics.ExceptionTypes { }
namespace Autodesk.Mechatronics.Core.MessageLog { }

/*
 * Declares the two AcceptDiffsMode values, Single and Bulk, with no behavior.
 */
#region "Namespace Imports "
using System;
#endregion

namespace Autodesk.Electrical.Mechatronics
{
   enum AcceptDiffsMode
   {
      Single,
      Bulk,
   }
}

#region "Namespace Imports "
using System;
#endregion

namespace Autodesk.Electrical.Mechatronics
{
   /// <summary>
   /// Identifies what Type of EMX data update operation to be carried out.
   /// </summary>
   public enum EMXDataUpdateCommandType
   {
      /// <summary>
      /// Implies operation to be EMX data Local refresh operation.
      /// </summary>
      LOCALREFRESH=0,

      /// <summary>
      /// Implies operation to be EMX data Share sync operation.
      /// </summary>
      SHARESYNC
   }
}

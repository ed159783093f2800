using System;

namespace Autodesk.ACE
{
    /// <summary>
    /// Where the ACE task dialogs (AceMt.*, Standard.*) are defined.
    /// </summary>
    public static class AceTaskDialogsRef
    {
        /// <summary>
        /// The file that carries the ACE task dialog definitions.
        /// </summary>
        public static string Source()
        {
            return typeof(AceTaskDialogsRef).Assembly.Location;
        }
    }
}

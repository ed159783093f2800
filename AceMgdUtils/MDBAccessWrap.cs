using System;
using System.Collections.Generic;
using Autodesk.ACE;

namespace AceMgdUtils
{
    /// <summary>
    /// ACE's access to the project database and its messages.
    /// </summary>
    public class MDBAccessWrap
    {
        /// <summary>
        /// Tells the user that the mechatronics data of the other side has another version than ours.
        /// </summary>
        /// <param name="ourVersionKey">dialog variable of our version</param>
        /// <param name="ourVersion">our version</param>
        /// <param name="theirVersionKey">dialog variable of the other side's version</param>
        /// <param name="theirVersion">the other side's version</param>
        public void showEMXVersionError(string ourVersionKey, string ourVersion, string theirVersionKey, string theirVersion)
        {
            Dictionary<string, string> variables = new Dictionary<string, string>
            {
                { ourVersionKey, ourVersion },
                { theirVersionKey, theirVersion }
            };
            Autodesk.Windows.TaskDialog.CreateFromFile(AceTaskDialogsRef.Source(), "AceMt.MechatronicsSynFailedDueToVersionMismatch", variables)
                .Show(Autodesk.AutoCAD.ApplicationServices.Core.Application.MainWindow.Handle);
        }
    }
}

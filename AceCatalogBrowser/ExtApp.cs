/*
 * Hooks the plug-in into AutoCAD's load and unload cycle. On load it subscribes to system-variable
 * changes, captures the current TILEMODE into bTilemode, and constructs the task-dialog,
 * file-dialog and associate-symbol host objects. On unload it terminates AppModule and releases
 * those hosts. While loaded, sysvarChanged forwards CLEANSCREENSTATE changes to PaletteHost and
 * keeps bTilemode in step with TILEMODE.
 */
using System;
using System.Windows;

using Autodesk.Electrical.SharedControl.Resources;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Internal;
using acadApp = Autodesk.AutoCAD.ApplicationServices.Application;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.Electrical.SharedControl;

namespace Autodesk.Electrical.AceCatalogBrowser
{
    /// <summary>
    /// ExtApp.
    /// </summary>
    public class ExtApp : IExtensionApplication
    {
        /// <summary>
        /// Is tilemode on 
        /// </summary>
        private bool bTilemode = true;

        #region IExtensionApplication Members

        /// <summary>
        /// Initialize.
        /// </summary>
        public void Initialize()
        {
            // Add an eventhandler to monitor for changes in sysvars 
            Autodesk.AutoCAD.ApplicationServices.Core.Application.SystemVariableChanged +=
             new SystemVariableChangedEventHandler(sysvarChanged);

            // Get the TILEMODE boolean
            try
            {
                // This is required to reflect the initial value
                bTilemode = (int.Parse(Autodesk.AutoCAD.ApplicationServices.Core.Application.
                    GetSystemVariable("TILEMODE").ToString()) == 1);
            }
            catch (Autodesk.AutoCAD.Runtime.Exception e)
            {
                // If AutoCAD refuses the read, the error status is taken as text and bTilemode
                // keeps its default of true.
                string message = e.ErrorStatus.ToString();
            }

            // The three hosts are constructed without keeping a reference. Terminate later calls
            // ReleaseInstance on AssociateSymbolHost, FileDialogHost and TaskDialogHost.
            new TaskDialogAceHost();
            new FileDialogAceHost();

            new AssociateSymbolAceHost();
        }

        /// <summary>
        /// Terminate
        /// </summary>
        public void Terminate()
        {
            //remove connections
            AppModule.Terminate();
            // Hosts are released in the reverse of the order in which Initialize constructed them.
            AssociateSymbolHost.ReleaseInstance();
            FileDialogHost.ReleaseInstance();
            TaskDialogHost.ReleaseInstance();
        }

        #endregion IExtensionApplication Members

        /// <summary>
        /// Handler to monitor sysvar changes
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void sysvarChanged(object sender, Autodesk.AutoCAD.ApplicationServices.SystemVariableChangedEventArgs e)
        {
            // Events where the value did not actually change are ignored.
            if (!e.Changed)
                return;

            switch (e.Name)
            {
                // Only CLEANSCREENSTATE and TILEMODE are handled, and every other variable passes
                // through the switch untouched.
                case "CLEANSCREENSTATE":
                    PaletteHost.SendCleanScreen();
                    break;
                case "TILEMODE":
                    // TILEMODE is read back as an object, converted to text and parsed, so 1 gives
                    // true and 0 gives false.
                    bTilemode = (int.Parse(Autodesk.AutoCAD.ApplicationServices.Core.Application.GetSystemVariable("TILEMODE").
                            ToString()) == 1);
                    break;
            }
        }
    }
}

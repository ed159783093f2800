/*
 * Registers AutoCAD commands in the AceCatalogCommands group that open or close the catalog
 * browser palette and show its icon menus. The open and close commands first pass their own
 * command name to the native sendCommandCIP export in AceUtils.dll, then hand off to PaletteHost.
 * The three icon-menu commands call PaletteHost or ElectroMechanicalDlg directly.
 */
using System.Windows;
using System.Runtime.InteropServices;

using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.Interop;
using acadApp = Autodesk.AutoCAD.ApplicationServices.Application;

using Autodesk.Electrical.SharedControl.Resources;
using Autodesk.Electrical.SharedControl;

namespace Autodesk.Electrical.AceCatalogBrowser
{
    /// <summary>
    /// Commands.
    /// </summary>
    public class Commands
    {
        /// <summary>
        /// send command to AutoCAD.
        /// </summary>
        /// <param name="args"></param>
        /// <returns></returns>
        [DllImport("AceUtils.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        static extern bool sendCommandCIP(string args);
        /// <summary>
        /// Open catalog browser
        /// </summary>
        [CommandMethod("AceCatalogCommands", "AECATALOGOPEN", "AECATALOGOPEN", CommandFlags.Transparent)]  // Modes            
        public void CatalogOpen()
        {
            // The boolean result of the native call is ignored, so the palette opens whether or
            // not that call succeeds.
            sendCommandCIP("AECATALOGOPEN");
            if (firstInvoke_)
            {
                firstInvoke_ = false;
            }
            PaletteHost.CatalogBrowserOpen();
        }
        /// <summary>
        /// Close catalog browser
        /// </summary>
        [CommandMethod("AceCatalogCommands", "AECATALOGCLOSE", "AECATALOGCLOSE", CommandFlags.Transparent)]  // Modes            
        public void CatalogClose()
        {
            // As in CatalogOpen, the native call comes first, and its result does not stop the
            // palette from closing.
            sendCommandCIP("AECATALOGCLOSE");
            PaletteHost.CatalogBrowserClose();
        }
        /// <summary>
        /// NoHistory keeps this command out of the command history, and Transparent lets it run
        /// while another command is active.
        /// </summary>
        [CommandMethod("AceCatalogCommands", "AECATALOGICONMENU", "AECATALOGICONMENU", CommandFlags.NoHistory | CommandFlags.Transparent)]
        public void CatalogIconMenu()
        {

            PaletteHost.CatalogIconMenu();

        }
        [CommandMethod("AceCatalogCommands", "AECATALOGBROWSEICONMENU", "AECATALOGBROWSEICONMENU", CommandFlags.NoHistory | CommandFlags.Transparent)]
        public void CatalogBrowseIconMenu()
        {

            PaletteHost.CatalogBrowseIconMenu();

        }
        [CommandMethod("AceCatalogCommands", "AEEMXCATALOGICONMENU", "AEEMXCATALOGICONMENU", CommandFlags.NoHistory | CommandFlags.Transparent)]
        public void EMXCatalogIconMenu()
        {
            ElectroMechanicalDlg.CatalogIconMenu();
        }

        /// <summary>
        /// Starts true and is cleared by the first CatalogOpen call. Being static, it is shared by
        /// every Commands instance.
        /// </summary>
        private static bool firstInvoke_ = true;
    }
}

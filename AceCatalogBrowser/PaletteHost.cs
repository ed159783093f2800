using Autodesk.AutoCAD.Windows;
using Autodesk.Electrical.SharedControl;
using Autodesk.Electrical.SharedControl.Resources;

namespace Autodesk.Electrical.AceCatalogBrowser
{
    /// <summary>
    /// The catalog browser palette: an AutoCAD palette set with one catalog control in browse mode.
    /// </summary>
    internal static class PaletteHost
    {
        /// <summary>
        /// Created on the first open and then kept. Closing only hides the palette, so the next
        /// open reuses the same control.
        /// </summary>
        private static PaletteSet s_paletteSet;
        private static CatalogControl s_catalogControl;
        /// <summary>The palette was hidden for a modal window.</summary>
        private static bool s_hiddenForWindow;
        /// <summary>The palette was hidden for the clean screen state.</summary>
        private static bool s_hiddenForCleanScreen;

        internal static void CatalogBrowserOpen()
        {
            if (s_paletteSet == null)
            {
                s_catalogControl = new CatalogControl(null, Mode.Browse);
                s_paletteSet = new PaletteSet(SharedStringResource.catalogBrowserTitle);
                s_paletteSet.AddVisual(SharedStringResource.catalogBrowserTitle, s_catalogControl);
            }
            s_paletteSet.Visible = true;
        }

        internal static void CatalogBrowserClose()
        {
            if (s_paletteSet == null)
                return;
            s_paletteSet.Visible = false;
            s_catalogControl.OnClosing();
        }

        /// <summary>
        /// Hides the palette while a modal catalog window is up.
        /// </summary>
        internal static void CloseCatalogBrowserPalette()
        {
            // Records whether this call did the hiding, so OpenCatalogBrowserPalette shows again
            // only a palette that was visible. A second call before reopening finds it hidden and
            // clears the flag.
            s_hiddenForWindow = s_paletteSet != null && s_paletteSet.Visible;
            if (s_hiddenForWindow)
                s_paletteSet.Visible = false;
        }

        /// <summary>
        /// Shows the palette again if CloseCatalogBrowserPalette hid it.
        /// </summary>
        internal static void OpenCatalogBrowserPalette()
        {
            if (s_hiddenForWindow)
                s_paletteSet.Visible = true;
            s_hiddenForWindow = false;
        }

        /// <summary>
        /// The symbol icon menu of the palette's Browse button (AECATALOGICONMENU).
        /// </summary>
        internal static void CatalogIconMenu()
        {
            // Does nothing until the palette has been opened once.
            if (s_catalogControl != null)
                s_catalogControl.BrowseInsertSymbol();
        }

        /// <summary>
        /// The symbol icon menu for the 2D symbol of an edited row (AECATALOGBROWSEICONMENU).
        /// </summary>
        internal static void CatalogBrowseIconMenu()
        {
            if (s_catalogControl != null)
                s_catalogControl.BrowseSelectSymbol();
        }

        /// <summary>
        /// Follows CLEANSCREENSTATE: hides the palette while the clean screen is on, shows it again after.
        /// </summary>
        internal static void SendCleanScreen()
        {
            if (s_paletteSet == null)
                return;
            // A nonzero CLEANSCREENSTATE means clean screen is on. The palette is shown again only
            // if this method hid it, so a palette the user had closed stays closed.
            bool cleanScreen = int.Parse(Autodesk.AutoCAD.ApplicationServices.Core.Application.GetSystemVariable("CLEANSCREENSTATE").ToString()) != 0;
            if (cleanScreen && s_paletteSet.Visible)
            {
                s_hiddenForCleanScreen = true;
                s_paletteSet.Visible = false;
            }
            else if (!cleanScreen && s_hiddenForCleanScreen)
            {
                s_hiddenForCleanScreen = false;
                s_paletteSet.Visible = true;
            }
        }
    }
}

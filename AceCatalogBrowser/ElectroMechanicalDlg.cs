/*
 * Shows the electromechanical symbol browser as a modal window and reports the entities created
 * while the user inserts a symbol. ShowDialog closes the catalog browser palette, builds the
 * window in Emx mode, hooks three catalog control events, and reopens the palette once the modal
 * call returns. The insert event closes the window and starts a DatabaseMonitor on the active
 * document's database. The insert-complete event stops that monitor, keeps the valid ids of
 * objects that are not erased, unhooks the events and passes the ids to OnInsertionComplete. The
 * browse-cancel event unhooks the events and shows the dialog again.
 */
using Autodesk.Electrical.AceCatalogBrowser;
using Autodesk.Electrical.SharedControl;
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Runtime;
using Application = Autodesk.AutoCAD.ApplicationServices.Application;
using System.Collections.ObjectModel;

namespace Autodesk.Electrical.AceCatalogBrowser
{
    public class ElectroMechanicalDlg
    {
        public delegate void ElectroMechanicalEventhandler(Collection<ObjectId> insertedSymbolIds);
        public ElectroMechanicalEventhandler OnInsertionComplete;
        /// <summary>
        /// Static, so CatalogIconMenu can reach the window that ShowDialog created most recently;
        /// each ShowDialog call replaces it.
        /// </summary>
        private static WindowedHost m_emxDlg;

        // INSERT-SYMBOL
        private DatabaseMonitor m_monitor = new DatabaseMonitor();

        private CatLkupData m_catalogData;
        /// <summary>
        /// ElectroMechanicalDlg constructor
        /// </summary>
        /// <param name="catalogData">CatLkupData object containing parameters like DWG file name, Project settings, Initial search text etc.</param>
        public ElectroMechanicalDlg(CatLkupData catalogData = null)
        {
            m_catalogData = catalogData;
        }

        /// <summary>
        /// Shows Electro-mechanical equipment symbol browser window.
        /// </summary>
        /// <returns>The dialog result that specifies 
        ///whether the activity was accepted or cancelled.</returns>
        public bool? ShowDialog()
        {
            PaletteHost.CloseCatalogBrowserPalette();
            m_emxDlg = new WindowedHost(Mode.Emx,null);
            // The handlers are hooked before the modal call so that the control's insert and
            // cancel events reach this object.
            RegisterEvents();
           
            m_emxDlg.SetCatalogData(m_catalogData);

            var result = m_emxDlg.ShowDialog();

            // Only a false result unhooks the events here; otherwise they stay hooked until
            // OnClosing runs from OnInsertSymbolComplete or OnBrowseSymbolCancel.
            if (result == false)
            {
                OnClosing();
            }
            // Reopens the palette that was closed at the start of this method.
            PaletteHost.OpenCatalogBrowserPalette();
            return result;
            
        }

        public void OnClosing()
        {
            if (m_emxDlg.GetCatalogControl() != null)
            {
                m_emxDlg.GetCatalogControl().OnClosing();
            }
            UnregisterEvents();
        }

        /// <summary>
        /// Unregister Insert Symbol and Insert Symbol Complete events
        /// </summary>
        private void UnregisterEvents()
        {
            // Same null check as RegisterEvents; in C#, removing a handler that was never added
            // has no effect.
            if (m_emxDlg.GetCatalogControl() != null)
            {
                m_emxDlg.GetCatalogControl().OnCatalogCtrl_InsertSymbol -= OnInsertSymbol;
                m_emxDlg.GetCatalogControl().OnCatalogCtrl_InsertSymbolComplete -= OnInsertSymbolComplete;
                m_emxDlg.GetCatalogControl().OnCatalogCtrl_BrowseSymbolCancel -= OnBrowseSymbolCancel;
            }
        }


        /// <summary>
        /// Asks the current window's control to browse for a symbol and insert it; it depends on
        /// ShowDialog having set m_emxDlg first.
        /// </summary>
        internal static void CatalogIconMenu()
        {
            if (m_emxDlg.GetCatalogControl() != null)
            {
                m_emxDlg.GetCatalogControl().BrowseInsertSymbol();
            }
        }

        /// <summary>
        /// Register events Insert Symbol and Insert Symbol Complete
        /// </summary>
        private void RegisterEvents()
        {
            if (m_emxDlg.GetCatalogControl() != null)
            {
                m_emxDlg.GetCatalogControl().OnCatalogCtrl_InsertSymbol += OnInsertSymbol;
                m_emxDlg.GetCatalogControl().OnCatalogCtrl_InsertSymbolComplete += OnInsertSymbolComplete;
                m_emxDlg.GetCatalogControl().OnCatalogCtrl_BrowseSymbolCancel += OnBrowseSymbolCancel;
            }
        }

        /// <summary>
        /// Event handler for Cancel Insert Symbol/Select button  
        /// </summary>
        private void OnBrowseSymbolCancel()
        {
            OnClosing();
            // The old window's handlers are removed first, because ShowDialog builds a new window
            // and hooks its control again.
            ShowDialog();
        }
        /// <summary>
        /// Event handler for "Insert Symbol" button
        /// </summary>
        private void OnInsertSymbol()
        {
            // INSERT-SYMBOL
            m_emxDlg.CloseWindow(false);
            // Monitoring starts only when a document is active; a new monitor replaces any earlier
            // one so that ids from a previous insertion are not reused.
            if (Application.DocumentManager.MdiActiveDocument != null)
            {
                m_monitor = new DatabaseMonitor();
                m_monitor.BeginMonitoring(Application.DocumentManager.MdiActiveDocument.Database);
            }
        }

        /// <summary>
        /// Event handler for "Insert Symbol Complete" button
        /// </summary>

        // INSERT-SYMBOL
        private void OnInsertSymbolComplete()
        {
            Collection<ObjectId> insertedEquipmentIds = new Collection<ObjectId>();
            // m_monitor is null after a finished insertion until OnInsertSymbol creates another;
            // in that case an empty collection is passed on.
            if (m_monitor != null)
            {
                m_monitor.EndMonitoring();

                foreach (ObjectId entityId in m_monitor.DirtyEntitIds)
                {
                    // Invalid ids, and ids of objects that are erased by this point, such as those
                    // recorded by the erase handler, are left out of the result.
                    if (entityId.IsValid && !entityId.IsErased)
                    {
                        insertedEquipmentIds.Add(entityId);
                    }
                }
                m_monitor = null;
            }
            // The control's events are unhooked before subscribers are told, so work a subscriber
            // does cannot re-enter these handlers.
            OnClosing();
            if(OnInsertionComplete != null)
            {
                 OnInsertionComplete(insertedEquipmentIds);
            }
        }
    }
}

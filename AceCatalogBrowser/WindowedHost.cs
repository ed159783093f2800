using System.IO;
using System.Windows;
using System.Windows.Interop;
using Autodesk.Electrical.Database;
using Autodesk.Electrical.SharedControl;
using Autodesk.Electrical.SharedControl.Resources;

namespace Autodesk.Electrical.AceCatalogBrowser
{
    /// <summary>
    /// A modal window holding a catalog control: the catalog lookup of the LISP API and the electro-mechanical window.
    /// Made with no mode it shows nothing and serves the database check.
    /// </summary>
    public class WindowedHost : Window, ICatalogControlHost
    {
        private CatalogControl m_catalogControl;

        /// <summary>
        /// Used only for ValidateDatabase. No title, size, owner or content is set.
        /// </summary>
        public WindowedHost()
        {
        }

        public WindowedHost(Mode modeType, CatLkupData catalogData)
        {
            Title = SharedStringResource.catalogBrowserTitle;
            Width = 900;
            Height = 600;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            // The AutoCAD main window becomes the owner. CenterOwner needs an owner, and the owner
            // keeps the modal window above it.
            new WindowInteropHelper(this).Owner = Autodesk.AutoCAD.ApplicationServices.Core.Application.MainWindow.Handle;
            m_catalogControl = new CatalogControl(this, modeType, catalogData);
            Content = m_catalogControl;
        }

        /// <summary>
        /// Checks the active project's catalog database against the template catalog database.
        /// The control made for it keeps the connection open until its OnClosing.
        /// </summary>
        /// <returns>false when the catalog is missing or its tables differ from the template's</returns>
        public bool ValidateDatabase()
        {
            // A control made by the mode constructor is reused. Only a window built without a mode
            // makes one here.
            if (m_catalogControl == null)
                m_catalogControl = new CatalogControl(this);
            CatalogGridViewModel catalogGridModel = CatalogGridViewModel.GetInstance(true);
            // The check covers the database being searched: the secondary one when SearchSecDb is
            // set, otherwise the primary. With no environment the path is "" and File.Exists
            // returns false.
            if (!File.Exists(catalogGridModel.GetDatabasePath(!catalogGridModel.SearchSecDb)))
                return false;
            // CatalogEnvironment is non-null here, because the existing path checked above can
            // only have come from it.
            string templateDbPath = catalogGridModel.CatalogEnvironment.TemplateDbFullPath;
            // A missing template counts as valid, since there is nothing to compare the tables
            // against.
            if (!File.Exists(templateDbPath))
                return true;
            AceDatabaseValidator validator = new AceDbValidatorCreator().CreateAceDatabaseValidator(DbStoreMode.AccessMode, templateDbPath);
            return validator.validate(catalogGridModel.CatalogStore, AceDbType.CATALOG);
        }

        public CatalogControl GetCatalogControl()
        {
            return m_catalogControl;
        }

        public RowInfo GetSelectedCatalogItem()
        {
            // This needs a control, so call it only after the mode constructor or after
            // ValidateDatabase.
            return m_catalogControl.SelectedRowInfo;
        }

        public void SetCatalogData(CatLkupData catalogData)
        {
            m_catalogControl.SetCatalogData(catalogData);
        }

        /// <summary>
        /// Ends the modal window: ShowDialog returns true unless <paramref name="cancelled"/>.
        /// </summary>
        public void CloseWindow(bool cancelled)
        {
            // Skipped while the window is not visible, as for the validation-only window. WPF
            // accepts DialogResult only on a window opened with ShowDialog.
            if (IsVisible)
                DialogResult = !cancelled;
        }
    }
}

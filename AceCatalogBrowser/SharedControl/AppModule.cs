namespace Autodesk.Electrical.SharedControl
{
    /// <summary>
    /// The module's life time.
    /// </summary>
    public static class AppModule
    {
        /// <summary>
        /// Closes the catalog connection and drops the catalog state (host unloads).
        /// </summary>
        public static void Terminate()
        {
            // Only the grid view model is released here; the registered AssociateSymbolHost stays
            // as it is.
            CatalogGridViewModel.ReleaseInstance();
        }
    }
}

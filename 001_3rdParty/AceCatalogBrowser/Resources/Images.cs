namespace Autodesk.Electrical.AceCatalogBrowser.Resources
{
    /// <summary>
    /// The embedded thumbnail images of the plug-in: "Autodesk.Electrical.AceCatalogBrowser.Resources.Images.*.jpg"
    /// (the files beside this one; CatalogControl reads them by name).
    /// </summary>
    internal static class Images
    {
    }
}

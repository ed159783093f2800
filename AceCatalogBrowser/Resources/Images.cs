// The namespace CatalogControl imports; the thumbnails beside this file are embedded under it (see the .csproj).
namespace Autodesk.Electrical.AceCatalogBrowser.Resources { }

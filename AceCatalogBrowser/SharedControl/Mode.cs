namespace Autodesk.Electrical.SharedControl
{
    /// <summary>
    /// The ways a catalog grid is hosted.
    /// </summary>
    public enum Mode
    {
        /// <summary>The catalog browser palette.</summary>
        Browse,
        /// <summary>The catalog edit mode of a grid.</summary>
        Edit,
        /// <summary>The catalog lookup dialog of the LISP API.</summary>
        CATALOG_LOOKUP,
        /// <summary>The electro-mechanical equipment window.</summary>
        Emx,
        /// <summary>Symbol association without a grid.</summary>
        Castor
    }

    /// <summary>
    /// A window that holds a catalog grid host control.
    /// </summary>
    public interface ICatalogControlHost
    {
        /// <summary>
        /// Ends the window.
        /// </summary>
        /// <param name="cancelled">false when the user accepted (a lookup item chosen, an insertion started)</param>
        void CloseWindow(bool cancelled);
    }
}

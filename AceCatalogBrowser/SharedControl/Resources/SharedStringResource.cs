/*
 * Holds the catalog grid's user texts as read-only properties. TaskDialogHost.Popup uses two of
 * them as built-in texts and splits any message at its first 'അ'.
 */
namespace Autodesk.Electrical.SharedControl.Resources
{
    /// <summary>
    /// The texts of the catalog grid. A task dialog text is "header" + 'അ' + "content".
    /// </summary>
    public static class SharedStringResource
    {
        public static string taskDlgInvalidCatDbHeader => "The catalog database is not valid.";
        public static string taskDlgInvalidCatDbMessage => "The catalog database does not match the tables of the template catalog database.";
        public static string taskDlgACEHelpMessage => "See \"Catalog database\" in the AutoCAD Electrical help.";
        /// <summary>
        /// Popup shows this when OneBtnNote1 is given a null message.
        /// </summary>
        public static string taskDlgCommandActive => "A command is active.അFinish or cancel the current command, then try again.";
        public static string taskDlgSymbolCommandNotSupported => "The symbol could not be inserted.അThe symbol insertion command is not supported here.";
        /// <summary>
        /// The caller must fill the three placeholders before Popup. All three sit before the
        /// separator, so they appear in the header.
        /// </summary>
        public static string taskDlgAssociateSymbol => "Associate symbol {0} with catalog item {1} ({2})?അYes associates and inserts, No inserts only.";
        public static string catalogBrowserTitle => "Catalog Browser";
    }
}

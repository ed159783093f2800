using System.Windows;

namespace Autodesk.Electrical.SharedControl
{
    /// <summary>
    /// Lets the user pick a symbol file for the catalog grid through the registered host.
    /// </summary>
    public abstract class FileDialogHost
    {
        /// <summary>
        /// The answer of a browse whose result comes later (through the host's icon menu command).
        /// </summary>
        public const string IconMenuCall = "ICONMENUCALL";

        /// <summary>
        /// The host constructed last is the one used. A second subclass instance replaces the
        /// first.
        /// </summary>
        private static FileDialogHost s_instance;

        protected FileDialogHost()
        {
            // Registration happens in the base constructor, which runs before the subclass
            // constructor body.
            s_instance = this;
        }

        public static void ReleaseInstance()
        {
            s_instance = null;
        }

        /// <summary>
        /// Asks for a file.
        /// </summary>
        /// <returns>the file, <see cref="IconMenuCall"/>, or null/"" when nothing was chosen or no host is registered</returns>
        public static string BrowseFile(string title, string filter, bool isLookupMode, Window win)
        {
            // With no host registered the answer is null, which looks the same as a browse where
            // nothing was chosen.
            return s_instance == null ? null : s_instance.BrowseFileInternal(title, filter, isLookupMode, win);
        }

        /// <summary>
        /// Asks for a file in the host's way.
        /// </summary>
        /// <param name="isLookupMode">the caller is a modal lookup window</param>
        /// <param name="win">the calling window</param>
        protected abstract string BrowseFileInternal(string title, string filter, bool isLookupMode, Window win);
    }
}

using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Electrical.AceCatalogBrowser
{
    /// <summary>
    /// Helpers of the catalog browser.
    /// </summary>
    internal static class Util
    {
        /// <summary>
        /// The folders of a library setting ("folder;folder;...").
        /// </summary>
        internal static IEnumerable<string> ParseLibPaths(string libPaths)
        {
            if (string.IsNullOrEmpty(libPaths))
                return new string[0];
            // Each entry is trimmed before expansion, and empties are dropped after it, so "a; ;b"
            // gives ["a","b"]. An unset variable stays as written, percent signs included.
            return libPaths.Split(';').Select(p => Environment.ExpandEnvironmentVariables(p.Trim())).Where(p => p.Length > 0).ToList();
        }

        /// <summary>
        /// Tests an entry of a command list against the name a lock-mode change reports: only the release of the
        /// document lock at the command's end ('#'-prefixed name) matches.
        /// </summary>
        internal static Predicate<string> ByCommandName(string globalCommandName)
        {
            // This is a prefix match after '#' that ignores case, so entry "QS" also matches
            // "#QSAVE". A null name matches no entry.
            return entry => globalCommandName != null &&
                            globalCommandName.StartsWith("#" + entry, StringComparison.OrdinalIgnoreCase);
        }
    }
}

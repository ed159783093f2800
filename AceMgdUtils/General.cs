using System;
using System.Globalization;
using Autodesk.AutoCAD.ApplicationServices;

namespace AceMgdUtils
{
    /// <summary>
    /// ACE globals and the product language.
    /// </summary>
    public class General
    {
        /// <summary>
        /// The value of an ACE LISP global in the active document as text; "" when it is not set.
        /// </summary>
        public static string GetCachedGblValue(string name)
        {
            Document document = Application.DocumentManager.MdiActiveDocument;
            object value = document == null ? null : document.GetLispSymbol(name);
            return Convert.ToString(value, CultureInfo.InvariantCulture) ?? string.Empty;
        }

        /// <summary>
        /// The product's language folder name, e.g. en-US.
        /// </summary>
        public static string GetCurrentLanguage()
        {
            string name = CultureInfo.CurrentUICulture.Name;
            return string.IsNullOrEmpty(name) ? "en-US" : name;
        }
    }
}

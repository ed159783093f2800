/*
 * Builds upper-cased pin-list and TERMPROPS category names for a catalog item by putting its
 * manufacturer into a fixed name pattern.
 */
using System;
using System.Data.Common;

namespace Autodesk.Electrical.Database
{
    public static class DbCatalogStoreUtility
    {
        static String PINLIST_CATEGORY_FMT = "_PINLIST_{0}";
        static String TERM_PROPS_CATEGORY_FMT = "_TERMPROPS_{0}";
        public static string getPinListCategoryName(CatalogItemID catId)
        {
            // Example: manufacturer xyz gives _PINLIST_XYZ.
            return string.Format(PINLIST_CATEGORY_FMT, catId.Manufacturer).ToUpper();
        }
        public static string getTermPropsCategoryName(CatalogItemID catId)
        {
            return string.Format(TERM_PROPS_CATEGORY_FMT, catId.Manufacturer).ToUpper();
        }
    }
}

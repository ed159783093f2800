/*
 * Recognises the catalog list box definition table: name equal to _LISTBOX_DEF ignoring case, at
 * least 18 columns, and Int32 at index 17. No further column checks are made, as validate is
 * inherited unchanged.
 */
using System;
using System.Data;

namespace Autodesk.Electrical.Database
{
    public class SQLListBoxDefTableValidator : SQLTableValidator
    {
        private static string TABLE_NAME = "_LISTBOX_DEF";
        private static int COL_NUM = 18;

        public override AceTableType TableType { get { return AceTableType.CAT_LIST_BOX_DEF; } }

        public static bool isThisType(DataTable table)
        {
            bool bRet = false;

            if (string.Compare(table.TableName, TABLE_NAME, StringComparison.OrdinalIgnoreCase) == 0)
            {
                DataColumnCollection cols = table.Columns;
                if (cols.Count >= COL_NUM)
                {
                    bRet = SQLTableValidator.isFieldLongType(cols, 17);
                }
            }

            return bRet;
        }
    }
}

/*
 * Recognises _TERMPROPS tables by a case-insensitive name prefix, so any name starting with
 * _TERMPROPS matches if it has at least nine columns and an Int32 column 0. The length test keeps
 * Substring from throwing on shorter names.
 */
using System;
using System.Data;

namespace Autodesk.Electrical.Database
{
    public class SQLTermPropsTableValidator : SQLTableValidator
    {
 
        private static string TABLE_NAME = "_TERMPROPS";
        private static int COL_NUM = 9;

        public override AceTableType TableType { get { return AceTableType.CAT_TERM_PROPS; } }

        public static bool isThisType(DataTable table)
        {
            bool bRet = false;

            if (table.TableName.Length >= TABLE_NAME.Length && string.Compare(table.TableName.Substring(0, TABLE_NAME.Length), TABLE_NAME, StringComparison.OrdinalIgnoreCase) == 0)
            {
                DataColumnCollection cols = table.Columns;
                if (cols.Count >= COL_NUM)
                {
                    bRet = SQLTableValidator.isFieldLongType(cols, 0);
                }
            }

            return bRet;
        }
    }
}

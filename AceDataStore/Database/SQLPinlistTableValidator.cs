/*
 * Recognises pin list tables by a name prefix rather than a whole name, so _PINLIST and
 * _PINLIST_ABC both qualify, ignoring case.
 */
using System;
using System.Data;

namespace Autodesk.Electrical.Database
{
    public class SQLPinlistTableValidator : SQLTableValidator
    {
        private static string TABLE_NAME = "_PINLIST";
        private static int COL_NUM = 8;

        public override AceTableType TableType { get { return AceTableType.CAT_PIN_LIST; } }

        public static bool isThisType(DataTable table)
        {
            bool bRet = false;

            // The length test keeps Substring from throwing on shorter names; unlike the other
            // validators the column count must be exactly eight.
            if (table.TableName.Length >= TABLE_NAME.Length && String.Compare(table.TableName.Substring(0, TABLE_NAME.Length), TABLE_NAME, StringComparison.OrdinalIgnoreCase) == 0)
            {
                DataColumnCollection cols = table.Columns;
                if (cols.Count == COL_NUM)
                {
                    bRet = SQLTableValidator.isFieldLongType(cols, 0);
                }
            }

            return bRet;
        }
    }
}

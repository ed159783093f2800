/*
 * Recognises the catalog family description table by the name _FAMILY_DESCRIPTION ignoring case,
 * at least three columns and an Int32 first column; the inherited validate accepts any such table
 * without checking column names.
 */
using System;
using System.Data;

namespace Autodesk.Electrical.Database
{
    public class SQLFamilyDescTableValidator : SQLTableValidator
    {
        private static string TABLE_NAME = "_FAMILY_DESCRIPTION";
        private static int COL_NUM = 3;

        public override AceTableType TableType { get { return AceTableType.CAT_FAMILY_DESC; } }

        public static bool isThisType(DataTable table)
        {
            bool bRet = false;

            if (string.Compare(table.TableName, TABLE_NAME, StringComparison.OrdinalIgnoreCase) == 0)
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

/*
 * Recognises the catalog cable wire conductor list: the name must equal _W0_CBLWIRES ignoring
 * case, there must be at least five columns, and column 4 must be Int32. The inherited validate
 * makes no column-name checks.
 */
using System;
using System.Data;

namespace Autodesk.Electrical.Database
{
    public class SQLConductorTableValidator : SQLTableValidator
    {
        private static string TABLE_NAME = "_W0_CBLWIRES";
        private static int COL_NUM = 5;

        public override AceTableType TableType { get { return AceTableType.CAT_CABLE_WIRE_CONDUCTOR_LIST; } }

        public static bool isThisType(DataTable table)
        {
            bool bRet = false;

            if (string.Compare(table.TableName, TABLE_NAME, StringComparison.OrdinalIgnoreCase) == 0)
            {
                DataColumnCollection cols = table.Columns;
                if (cols.Count >= COL_NUM)
                {
                    bRet = SQLTableValidator.isFieldLongType(cols, 4);
                }
            }

            return bRet;
        }
    }
}

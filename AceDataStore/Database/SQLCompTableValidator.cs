/*
 * Recognises and checks catalog component tables. isThisType accepts a table by column count and
 * column type alone, without looking at its name. validate then checks that the columns up to
 * RECNUM carry the standard names at their fixed positions. The name check ignores case, but
 * finding RECNUM needs an exact, case-sensitive match.
 */
using System;
using System.Collections.Generic;
using System.Data;

namespace Autodesk.Electrical.Database
{
    public class SQLCompTableValidator : SQLTableValidator
    {
        /// <summary>
        /// A component table needs at least this many columns so that index 18 exists for the
        /// RECNUM type check.
        /// </summary>
        private static int VERSION_2015_COL_NUM = 19;
        /// <summary>
        /// Maps a column ordinal to its required name; ordinals missing from the map, such as 3 to
        /// 6 and 10 to 12, accept any name.
        /// </summary>
        private readonly Dictionary<int, String> StandardColumnNameList = new Dictionary<int, string>()
        {
            {0, "CATALOG"},
            {1, "MANUFACTURER"},
            {2, "DESCRIPTION"},
            {7, "ASSEMBLYCODE"},
            {8, "ASSEMBLYLIST"},
            {9, "ASSEMBLYQUANTITY"},
            {13, "TEXTVALUE"},
            {14, "WEBLINK"},
            {15, "WDBLKNAM"},
            {16, "SYMBOL2D"},
            {17, "SYMBOL3D"},
            {18, "RECNUM"},
        };

        public override AceTableType TableType { get { return AceTableType.CAT_COMPONENT; } }

        public static bool isThisType(DataTable table)
        {
            return isType2015(table);
        }
        /// <summary>
        /// The comp table has a RECNUM column at index 18, and it's Int32 type.
        /// </summary>
        /// <param name="table"></param>
        /// <returns></returns>
        public static bool isType2015(DataTable table)
        {
            bool bRet = false;

            DataColumnCollection cols = table.Columns;
            if (cols.Count >= VERSION_2015_COL_NUM)
            {
                bRet = SQLTableValidator.isFieldLongType(cols, 18);
            }

            return bRet;
        }

        /// <summary>
        /// Returns the ordinal of the first column whose name equals colName exactly, or -1 when
        /// none does, which validate treats as failure.
        /// </summary>
        protected int getIndexByColName(DataTable table, String colName)
        {
            int nIndex = -1;

            foreach (DataColumn col in table.Columns)
            {
                if (col.ColumnName == colName)
                {
                    nIndex = col.Ordinal;
                    break;
                }
            }

            return nIndex;
        }

        //Validate the standard column names up to RECNUM.
        public override bool validate(DataTable table)
        {
            bool bRet = false;

            int nRECNUMIndex = getIndexByColName(table, "RECNUM");
            if(nRECNUMIndex == -1)
            {
                return bRet;
            }

            bRet = true;
            // With RECNUM at ordinal 18, columns 0 to 18 are checked, so column 7 must be
            // ASSEMBLYCODE; if RECNUM sat at ordinal 5, only ordinals 0, 1 and 2 would be
            // name-checked.
            for(int i = 0; i <= nRECNUMIndex; i++)
            {
                DataColumn col = table.Columns[i];
                if (!validateColumnName(col))
                {
                    bRet = false;
                    break;
                }
            }
            
            return bRet;
        }

        private bool validateColumnName(DataColumn col)
        {
            string strColName = string.Empty;
            if (StandardColumnNameList.ContainsKey(col.Ordinal))
            {
                strColName = StandardColumnNameList[col.Ordinal];
                return col.ColumnName.Equals(strColName, StringComparison.InvariantCultureIgnoreCase);
            }
            return true;
        }
    }
}

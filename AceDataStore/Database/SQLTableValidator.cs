/*
 * Base type for catalog table validators, and the dispatcher that classifies a table by its
 * schema. DetectTableType tries each validator's static isThisType in a fixed order and returns
 * the first match. The caller then gets a validator of that type and calls validate, which here
 * accepts every table unless a subclass overrides it.
 */
using System;
using System.Data;


namespace Autodesk.Electrical.Database
{
    public class SQLTableValidator
    {
        public virtual AceTableType TableType
        {
            get
            {
                return AceTableType.UNKNOWN;
            }
        }

        public static AceTableType DetectTableType(DataTable table, AceDbType type)
        {
            // Only catalog databases are classified; every other database type gives UNKNOWN.
            if (type == AceDbType.CATALOG)
            {
                return DetectCatTableType(table);
            }

            return AceTableType.UNKNOWN;
        }

        /// <summary>
        /// Order matters because the component test ignores the name: a table named _LISTBOX_DEF
        /// with 19 columns and an Int32 column 18 is reported as CAT_COMPONENT.
        /// </summary>
        private static AceTableType DetectCatTableType(DataTable table)
        {
            if (SQLCompTableValidator.isThisType(table))
            {
                return AceTableType.CAT_COMPONENT;
            }
            else if (SQLPinlistTableValidator.isThisType(table))
            {
                return AceTableType.CAT_PIN_LIST;
            }
            else if (SQLFamilyDescTableValidator.isThisType(table))
            {
                return AceTableType.CAT_FAMILY_DESC;
            }
            else if (SQLListBoxDefTableValidator.isThisType(table))
            {
                return AceTableType.CAT_LIST_BOX_DEF;
            }
            else if (SQLTermPropsTableValidator.isThisType(table))
            {
                return AceTableType.CAT_TERM_PROPS;
            }
            else if (SQLXRefGraphicsTableValidator.isThisType(table))
            {
                return AceTableType.CAT_XREF_GRAPHICS;
            }
            else if (SQLConductorTableValidator.isThisType(table))
            {
                return AceTableType.CAT_CABLE_WIRE_CONDUCTOR_LIST;
            }
            else if (SQLVersionTableValidator.isThisType(table))
            {
                return AceTableType.CAT_VERSION;
            }

            return AceTableType.UNKNOWN;
        }

        public virtual bool validate(DataTable table)
        {
            return true;
        }

        /// <summary>
        /// Check if a field is Int32.
        /// </summary>
        /// <param name="cols"></param>
        /// <param name="index"></param>
        /// <returns></returns>
        public static bool isFieldLongType(DataColumnCollection cols, int index)
        {
            // Compares the column's type exactly, so Int64 or Int16 columns fail; callers check
            // the column count first so the index is in range.
            return cols[index].DataType == typeof(System.Int32);
        }
    }
}

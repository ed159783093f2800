using System;
using System.Collections.Generic;
using System.Data;

namespace Autodesk.Electrical.Database
{
    ///<summary>
    /// Validates the schema of an Access catalog table against the tables of the
    /// same type in a template catalog (the standards).
    ///</summary>
    public abstract class AceTableValidator
    {
        private readonly List<DataTable> mStandards = new List<DataTable>();

        /// <summary>
        /// A null standard is skipped, which leaves a validator with no standards until addStandard
        /// is called.
        /// </summary>
        protected AceTableValidator(DataTable standard)
        {
            addStandard(standard);
        }

        public abstract AceTableType TableType { get; }

        /// <summary>The catalog tables are told apart by the same rules as in SQL Server mode.</summary>
        public static AceTableType DetectTableType(DataTable table, AceDbType type)
        {
            return SQLTableValidator.DetectTableType(table, type);
        }

        /// <summary>Adds one more template table the validated tables may match.</summary>
        public void addStandard(DataTable standard)
        {
            if (standard != null)
                mStandards.Add(standard);
        }

        ///<summary>
        /// A table is valid when it holds every column of one of the standards at the same
        /// position and of the same type. Otherwise the differences from the closest standard go to the log.
        ///</summary>
        public bool validate(DataTable table, ValidationLog log)
        {
            // A null table is invalid, and nothing is logged for it.
            if (table == null)
                return false;

            List<string> closest = null;
            foreach (DataTable standard in mStandards)
            {
                List<string> errors = compare(standard, table);
                if (errors.Count == 0)
                    return true;
                // Strict less-than keeps the first of several equally close standards.
                if (closest == null || errors.Count < closest.Count)
                    closest = errors;
            }

            if (log != null && closest != null)
            {
                foreach (string error in closest)
                    log.addError(error);
            }
            // With no standards the loop never runs and closest stays null, so any non-null table
            // counts as valid.
            return closest == null;
        }

        private static List<string> compare(DataTable standard, DataTable table)
        {
            List<string> errors = new List<string>();
            // Only the standard's columns are checked, so extra columns in the table are accepted.
            // Each column gives at most one error, and position is checked before type.
            foreach (DataColumn stdCol in standard.Columns)
            {
                DataColumn col = table.Columns[stdCol.ColumnName];
                if (col == null)
                    errors.Add(string.Format("[{0}] lacks the column [{1}]", table.TableName, stdCol.ColumnName));
                else if (col.Ordinal != stdCol.Ordinal)
                    errors.Add(string.Format("[{0}].[{1}] is column {2}, expected {3}", table.TableName, col.ColumnName, col.Ordinal, stdCol.Ordinal));
                else if (col.DataType != stdCol.DataType)
                    errors.Add(string.Format("[{0}].[{1}] is of type {2}, expected {3}", table.TableName, col.ColumnName, col.DataType.Name, stdCol.DataType.Name));
            }
            return errors;
        }

        /// <summary>
        /// Check if a field is Int32.
        /// </summary>
        public static bool isFieldLongType(DataColumnCollection cols, int index)
        {
            return cols[index].DataType == typeof(Int32);
        }

        /// <summary>
        /// Check if a field is text that holds at least the given number of characters.
        /// </summary>
        public static bool isFieldTextType(DataColumnCollection cols, int index, int length)
        {
            DataColumn col = cols[index];
            // MaxLength is -1 when unlimited, which passes any length. An index outside the
            // collection makes the indexer throw.
            return col.DataType == typeof(string) && (col.MaxLength < 0 || col.MaxLength >= length);
        }
    }
}

/*
 * Builds SQL text for Access databases from table names, column names and values. Names go through
 * GetDbSafeName, which wraps them in square brackets unless they already start with one. Values go
 * through GetQuotedValue, which doubles single quotes and turns blanks into NULL. The expression
 * builders produce SET, WHERE and VALUES fragments that callers pass on to the Build...Query
 * methods, which add the statement keywords, an optional WHERE or ORDER BY and a closing
 * semicolon. One shared instance is handed out by GetInstance; its IsNullString rule is fixed when
 * it is constructed.
 */
#region Namespaces
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Text;
#endregion

namespace Autodesk.Electrical.Database
{
    /// <summary>
    /// Provides methods for building Access Database specified strings.
    /// </summary>
    public class AccessQueryBuilder : IQueryBuilder
    {
        #region Private Members

        /// <summary>
        /// Shared instance, created on the first GetInstance call.
        /// </summary>
        private static AccessQueryBuilder instance;
        /// <summary>
        /// Statement templates for string.Format; each ends in a space, so a WHERE or ORDER BY
        /// fragment, which starts with its own space, can be appended directly.
        /// </summary>
        private readonly string SQL_SELECT_STR = "SELECT {0} FROM {1} ";
        private readonly string SQL_SELECT_TOP_STR = "SELECT TOP {0} {1} FROM {2} ";
        private readonly string SQL_SELECT_COUNT_STR = "SELECT COUNT({0}) FROM {1} ";
        private readonly string SQL_SELECT_INSERT_STR = "SELECT {0} INTO {1} FROM {2} ";
        private readonly string SQL_INSERT_STR = "INSERT INTO {0} ( {1} ) VALUES ( {2} ) ";
        private readonly string SQL_UPDATE_STR = "UPDATE {0} SET {1} ";
        private readonly string SQL_DELETE_STR = "DELETE FROM {0} ";
        private readonly string SQL_DROP_TABLE_STR = "DROP TABLE {0} ";

        private readonly string SQL_WHERE_STR = " WHERE {0}";
        private readonly string SQL_ORDER_BY_STR = " ORDER BY {0}";
        private readonly string SQL_END_STR = "; ";

        #endregion Private Members

        #region Constructors

        /// <summary>
        /// Internal constructor to support singleton pattern.
        /// </summary>
        internal AccessQueryBuilder(bool AllowWhiteSpace = false)
        {
            // With AllowWhiteSpace, only null or empty counts as blank, so GetQuotedValue turns '
            // ' into the quoted literal ' ' instead of NULL; without it any whitespace-only value
            // becomes NULL.
            IsNullString = AllowWhiteSpace ? (Func<string, bool>)string.IsNullOrEmpty : (Func<string, bool>)string.IsNullOrWhiteSpace;
        }

        public virtual string CommandSplitter
        {
            get { return ";"; }
        }
        public virtual string TableNameFromCreateTableRegex
        {
            // Lookbehind and lookahead leave only the text between 'CREATE TABLE [' and a closing
            // bracket, e.g. 'CREATE TABLE [PINLIST] (' yields PINLIST.
            get { return @"(?<=CREATE TABLE \[).+(?=\])"; }
        }

        public virtual string IndexNameRegex
        {
            // Captures the index name between 'CREATE INDEX' plus whitespace and the whitespace
            // before ON, e.g. 'CREATE INDEX IX1 ON [T] (A)' yields IX1.
            get { return @"(?<=CREATE INDEX\s+).+(?=\s+ON\s)"; }
        }
        #endregion

        #region Methods

        internal static AccessQueryBuilder GetInstance()
        {
            // Lazy creation; later calls return the same object, which treats whitespace-only
            // values as blank.
            if (instance == null)
            {
                return CreateNewInstance();
            }
            else
            {
                return instance;
            }
        }

        /// <summary>
        /// Creates a new instance..
        /// </summary>
        private static AccessQueryBuilder CreateNewInstance()
        {
            // Replaces any existing instance; GetInstance only calls it while none exists.
            instance = new AccessQueryBuilder(false);
            return instance;
        }

        /// <summary>
        /// Used for comparing with Null raw strings, defaults build to string.IsNullOrWhiteSpace
        /// This allows a query to be generated for a value = ' '
        /// </summary>
        public Func<string, bool> IsNullString { get; private set; }

        /// <summary>
        /// Gets the database table name in format "[colName]".
        /// </summary>
        /// <param name="name">The column name.</param>
        /// <returns></returns>
        public string GetDbSafeName(string name)
        {
            // Null, empty or whitespace-only names give an empty string rather than '[]'.
            if (string.IsNullOrEmpty(name?.Trim()))
            {
                return string.Empty;
            }

            // Already bracketed names pass through unchanged, so the call can be repeated: 'Part
            // No' becomes '[Part No]' and '[Part No]' stays as it is.
            if (!IsDbSafeName(name))
            {
                return string.Format("[{0}]", name);
            }
            return name;
        }

        /// <summary>
        /// Builds the ON condition for BuildJoinQuery. Each expression is a format string whose {0}
        /// receives the already qualified column, e.g. leftExpression 'UCASE({0})' with '[A].[ID]'
        /// and no right expression gives 'UCASE([A].[ID])=[B].[ID]'.
        /// </summary>
        private string GetDbSafeVariableCondition(string leftName, string rightName, string leftExpression, string rightExpression)
        {
            var safeLeftName = leftName;
            var safeRightName = rightName;
            if (!string.IsNullOrWhiteSpace(leftExpression))
            {
                safeLeftName = string.Format(leftExpression, leftName);
            }
            if (!string.IsNullOrWhiteSpace(rightExpression))
            {
                safeRightName = string.Format(rightExpression, rightName);
            }
            return string.Format("{0}={1}", safeLeftName, safeRightName);
        }

        private bool IsDbSafeName(string dbName)
        {
            // Only the leading bracket is checked, after trimming; a name with just a closing
            // bracket still counts as unbracketed.
            return dbName.Trim().StartsWith("[", StringComparison.Ordinal);
        }

        private string GetDbSafeTableColumnName(string tableName, string colName)
        {
            // Without a table the column is bracketed alone; otherwise ('Cat', 'MFG') gives
            // '[Cat].[MFG]'.
            if (string.IsNullOrWhiteSpace(tableName))
            {
                return GetDbSafeName(colName);
            }
            return string.Format("{0}.{1}", GetDbSafeName(tableName), GetDbSafeName(colName));
        }

        public string GetDbSafeColumnList(string columnNameList)
        {
            var dbSafeColumnNameList = string.Empty;
            // columnNameList must not be null. Entries are split on commas and trimmed, e.g. 'A,
            // [B], *' becomes '[A], [B], *'.
            var columnArray = columnNameList.Split(
                new[] { "," },
                StringSplitOptions.RemoveEmptyEntries).Select(s => s.Trim()).ToArray();

            var i = 0;
            foreach (var c in columnArray)
            {
                // The '*' wildcard is kept bare, since '[*]' would name a column instead of
                // selecting all of them.
                if ((c != "*") && (!IsDbSafeName(c)))
                {
                    dbSafeColumnNameList = dbSafeColumnNameList + GetDbSafeName(c);
                }
                else
                {
                    dbSafeColumnNameList = dbSafeColumnNameList + c;
                }

                // A separator follows every entry except the last.
                if (i != (columnArray.Count() - 1))
                {
                    dbSafeColumnNameList += ", "; // insert column separators
                }

                ++i;
            }

            return dbSafeColumnNameList;
        }

        public string GetDbSafeAssignment(string colName, string colValue)
        {
            // Used for SET clauses; a blank value becomes NULL, e.g. ('DESC', '') gives
            // '[DESC]=NULL' and ('DESC', 'it's') gives "[DESC]='it''s'".
            return string.Format("{0}={1}", GetDbSafeName(colName), GetQuotedValue(colValue)); // Column Name assigned with value
        }

        public string GetDbSafeColumnsAssignment(string leftColName, string rightColName)
        {
            // Both sides are bracketed names, so the right side is read as a column, not quoted as
            // text.
            return GetDbSafeName(leftColName) + "=" + GetDbSafeName(rightColName);  // setting left column's values based on rightColumn.
        }

        private string GetDbSafeValueCondition(string tableName, string colName, string colValue, CompareOperator comparator)
        {
            var cond = GetDbSafeTableColumnName(tableName, colName) ;
            if (string.IsNullOrEmpty(colValue?.Trim()))  // if colvalue is null or empty, we want to return colName is Null as condition
            {
                return string.Format("{0} IS NULL", cond);
            }

            // Equal quotes a single value. In and NotIn take colValue as a ready list, e.g.
            // "'A','B'", and only add parentheses, so the caller must quote its items. A blank
            // value has already returned IS NULL, whatever the comparator.
            string compOp = "";
            switch (comparator)
            {
                case CompareOperator.Equal:
                    compOp = "=";
                    colValue = GetQuotedValue(colValue);
                    break;
                case CompareOperator.In:
                    compOp = " IN ";
                    colValue = string.Format("({0})", colValue);
                    break;
                case CompareOperator.NotIn:
                    compOp = " NOT IN ";
                    colValue = string.Format("({0})", colValue);
                    break;
            }
            // e.g. ('Cat', 'MFG', 'AB', Equal) gives "[Cat].[MFG]='AB'"; a comparator not listed
            // above leaves compOp empty and joins the column and raw value directly.
            return string.Format("{0}{1}{2}", cond, compOp, colValue);

        }

        /// <summary>
        /// Both columns are qualified by the same table, e.g. ('T', 'A', 'B', NotEqualColumn) gives
        /// '[T].[A]&lt;&gt;[T].[B]'.
        /// </summary>
        private string GetDbSafeColumnsCondition(string tableName, string leftColName, string rightColName, CompareOperator comparator)
        {
            var leftColumn = GetDbSafeTableColumnName(tableName, leftColName);
            var rightColumn = GetDbSafeTableColumnName(tableName, rightColName);
            string compOp = string.Empty;
            switch (comparator)
            {
                case CompareOperator.EqualColumn:
                    compOp = "="; // = operator
                    break;
                case CompareOperator.NotEqualColumn:
                    compOp = "<>";  // <> operator
                    break;
            }
            return leftColumn + compOp + rightColumn;
        }

        /// <summary>
        /// Returns a comma-separated list of assignments for an UPDATE's SET clause, in the
        /// dictionary's insertion order, or null when the dictionary is null, empty or has no
        /// usable key.
        /// </summary>
        public string BuildQuerySetExpression(OrderedDictionary setValues)
        {
            if ((setValues != null) && (setValues.Count > 0))
            {
                Collection<string> setSubStrings = new Collection<string>();
                var colsValuesEnumerator = setValues.GetEnumerator();
                while (colsValuesEnumerator.MoveNext())
                {
                    // Non-string keys become null and are skipped; non-string values become null
                    // and are written as NULL.
                    var colName = colsValuesEnumerator.Key as string;
                    var colValue = colsValuesEnumerator.Value as string;

                    if (!string.IsNullOrWhiteSpace(colName))
                    {
                        setSubStrings.Add(GetDbSafeAssignment(colName, colValue));
                    }
                }
                if (setSubStrings.Count > 0)
                {
                    return string.Join(",", setSubStrings.ToArray());
                }
            }
            return null;
        }

        /// <summary>
        /// Each tuple is (column, value, comparator); for EqualColumn and NotEqualColumn the second
        /// item is another column name instead of a value. Tuples with a blank column or an
        /// unhandled comparator are dropped, and the rest are joined with AND or OR, e.g. ('MFG',
        /// 'AB', Equal) and ('CAT', '', Equal) on table T give "[T].[MFG]='AB' AND [T].[CAT] IS
        /// NULL". Returns null when nothing remains.
        /// </summary>
        public string BuildQueryWhereExpression(string tableName, Collection<Tuple<string, string, CompareOperator>> whereValues, WhereUnionOp whereUnion = WhereUnionOp.And)
        {
            if ((whereValues != null) && (whereValues.Count > 0))
            {
                Collection<string> whereSubStrings = new Collection<string>();
                foreach (var condition in whereValues)
                {
                    string leftColName = condition.Item1;
                    string rightColValue = condition.Item2;
                    CompareOperator comparator = condition.Item3;

                    if (!string.IsNullOrWhiteSpace(leftColName))
                    {
                        switch (comparator)
                        {
                            case CompareOperator.Equal:
                            case CompareOperator.In:
                            case CompareOperator.NotIn:
                                whereSubStrings.Add(GetDbSafeValueCondition(tableName, leftColName, rightColValue, comparator));
                                break;
                            case CompareOperator.EqualColumn:
                            case CompareOperator.NotEqualColumn:
                                whereSubStrings.Add(GetDbSafeColumnsCondition(tableName, leftColName, rightColValue, comparator));
                                break;
                        }
                    }
                }
                if (whereSubStrings.Count > 0)
                {
                    string op = string.Empty;
                    switch (whereUnion)
                    {
                        case WhereUnionOp.And:
                            op = " AND ";
                            break;
                        case WhereUnionOp.Or:
                            op = " OR ";
                            break;
                    }
                    return string.Join(op, whereSubStrings.ToArray());
                }
            }
            return null;
        }

        /// <summary>
        /// Produces matching column and value lists for an INSERT, in dictionary order, e.g. {CAT:
        /// 'X', DESC: ''} gives '[CAT],[DESC]' and "'X',NULL". Returns true whenever the dictionary
        /// has entries, even if every key was blank and both outputs stay null, and false only for
        /// a null or empty dictionary.
        /// </summary>
        public bool BuildQueryValuesExpression(OrderedDictionary values, out string colNamesSubString, out string valuesSubString)
        {
            // initialize output values
            colNamesSubString = null;
            valuesSubString = null;
            if ((values != null) && (values.Count > 0))
            {
                Collection<string> colNames = new Collection<string>();
                Collection<string> colValues = new Collection<string>();
                var colsValuesEnumerator = values.GetEnumerator();
                while (colsValuesEnumerator.MoveNext())
                {
                    var colName = colsValuesEnumerator.Key as string;
                    var colValue = colsValuesEnumerator.Value as string;
                    if (!string.IsNullOrWhiteSpace(colName))
                    {
                        colNames.Add(GetDbSafeName(colName));
                        colValues.Add(GetQuotedValue(colValue));
                    }
                }
                if (colNames.Count > 0)
                {
                    colNamesSubString = string.Join(",", colNames.ToArray());
                }
                if (colValues.Count > 0)
                {
                    valuesSubString = string.Join(",", colValues.ToArray());
                }

                return true;
            }
            return false;
        }

        /// <summary>
        /// Like BuildQueryValuesExpression, but an empty or null value becomes a placeholder from
        /// CreateParameter instead of NULL, so the caller can bind it; other values are quoted
        /// inline. Since every placeholder here is the same '?', bound values can only be matched
        /// by position, following the dictionary's enumeration order.
        /// </summary>
        public bool BuildParametrizedQueryValuesExpression(System.Collections.Generic.IDictionary<string, string> values, out string colNamesSubString, out string valuesSubString)
        {
            // initialize output values
            colNamesSubString = null;
            valuesSubString = null;
            if (values == null || values.Count <= 0)
            {
                return false;
            }
            StringBuilder outColumns = new StringBuilder();
            StringBuilder outValues = new StringBuilder();
            foreach (var pair in values)
            {
                if (string.IsNullOrWhiteSpace(pair.Key))
                {
                    continue;
                }

                outColumns.Append(GetDbSafeName(pair.Key));
                outColumns.Append(',');
                if (string.IsNullOrEmpty(pair.Value))
                {
                    outValues.Append(CreateParameter(pair.Key));
                }
                else
                {
                    outValues.Append(GetQuotedValue(pair.Value));
                }
                outValues.Append(',');
            }
            // Drop the trailing comma left after the last entry of each list.
            outColumns.Remove(outColumns.Length - 1, 1);
            outValues.Remove(outValues.Length - 1, 1);

            colNamesSubString = outColumns.ToString();
            valuesSubString = outValues.ToString();
            return true;
        }
        #endregion Methods

        #region Queries

        /// <summary>
        /// Returns null unless both table names, at least one non-empty column collection and both
        /// join columns are given. The result has the form 'SELECT [A].[x],[B].[y] FROM [A] INNER
        /// JOIN [B] ON [A].[id]=[B].[id] WHERE ...;', with table names taken unbracketed.
        /// </summary>
        public string BuildJoinQuery(string t1, string t2,
            Collection<string> t1_cols, Collection<string> t2_cols,
            string t1_join_col, string t2_join_col,
            string t1_join_col_expression, string t2_join_col_expression,
            Collection<Tuple<string, string, CompareOperator>> t1_where_vals,
            Collection<Tuple<string, string, CompareOperator>> t2_where_vals)
        {

            if (!string.IsNullOrWhiteSpace(t1) && !string.IsNullOrWhiteSpace(t2))
            {
                if ((t1_cols != null && t1_cols.Count > 0) || (t2_cols != null && t2_cols.Count > 0))
                {
                    if (!string.IsNullOrWhiteSpace(t1_join_col) && !string.IsNullOrWhiteSpace(t2_join_col))
                    {
                        var colsList = new Collection<string>();
                        if (t1_cols != null)
                        {
                            foreach (var col in t1_cols)
                            {
                                if (!string.IsNullOrWhiteSpace(col))
                                {
                                    colsList.Add(GetDbSafeTableColumnName(t1, col));
                                }
                            }
                        }
                        if (t2_cols != null)
                        {
                            foreach (var col in t2_cols)
                            {
                                if (!string.IsNullOrWhiteSpace(col))
                                {
                                    colsList.Add(GetDbSafeTableColumnName(t2, col));
                                }
                            }
                        }

                        string colsStr = null;
                        // If every listed column was blank, all columns are selected.
                        if (colsList.Count > 0)
                        {
                            colsStr = string.Join(",", colsList.ToArray());
                        }
                        else
                        {
                            colsStr = "*";
                        }

                        // The join columns are qualified with their tables before the optional
                        // expressions wrap them.
                        var joinStr = GetDbSafeVariableCondition(GetDbSafeTableColumnName(t1, t1_join_col), GetDbSafeTableColumnName(t2, t2_join_col), t1_join_col_expression, t2_join_col_expression);

                        // Each table's conditions are joined with AND inside
                        // BuildQueryWhereExpression, and the two groups are joined with AND again,
                        // so every condition must hold.
                        var whereList = new Collection<string>();
                        if ((t1_where_vals != null) && (t1_where_vals.Count > 0))
                        {
                            var w1Str = this.BuildQueryWhereExpression(t1, t1_where_vals);
                            if (!string.IsNullOrWhiteSpace(w1Str))
                            {
                                whereList.Add(w1Str);
                            }
                        }
                        if ((t2_where_vals != null) && (t2_where_vals.Count > 0))
                        {
                            var w2Str = this.BuildQueryWhereExpression(t2, t2_where_vals);
                            if (!string.IsNullOrWhiteSpace(w2Str))
                            {
                                whereList.Add(w2Str);
                            }
                        }
                        string whereStr = null;
                        if (whereList.Count > 0)
                        {
                            whereStr = string.Join(" AND ", whereList.ToArray());
                        }

                        // build sql statement
                        var sqlStr = string.Format("SELECT {0} FROM [{1}] INNER JOIN [{2}] ON {3}", colsStr, t1, t2, joinStr);
                        if (!string.IsNullOrWhiteSpace(whereStr))
                        {
                            sqlStr += (string.Format(" WHERE {0}", whereStr));
                        }
                        sqlStr += (";");
                        return sqlStr;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Single-table counterpart of BuildJoinQuery: columns are qualified by the table, blank or
        /// missing columns give '*', and the result is null only for a blank table name. e.g. ('T',
        /// ['A'], null, 'A') gives 'SELECT [T].[A] FROM [T] ORDER BY [T].[A];'.
        /// </summary>
        public string BuildBasicSelectQuery(string table, Collection<string> columnsToReturn, Collection<Tuple<string, string, CompareOperator>> where_vals, string order_col)
        {
            if (!string.IsNullOrWhiteSpace(table))
            {
                var columns = new Collection<string>();
                if (columnsToReturn != null)
                {
                    foreach (var col in columnsToReturn)
                    {
                        if (!string.IsNullOrWhiteSpace(col))
                        {
                            columns.Add(GetDbSafeTableColumnName(table, col));
                        }
                    }
                }
                string colsStr = null;
                if (columns.Count > 0)
                {
                    colsStr = string.Join(",", columns.ToArray());
                }
                else
                {
                    colsStr = "*";
                }

                string whereStr = null;
                if ((where_vals != null) && (where_vals.Count > 0))
                {
                    whereStr = this.BuildQueryWhereExpression(table, where_vals);
                }

                // build sql statement
                var sqlStr = string.Format("SELECT {0} FROM [{1}]", colsStr, table);
                if (!string.IsNullOrWhiteSpace(whereStr))
                {
                    sqlStr += (string.Format(" WHERE {0}", whereStr));
                }
                if (!string.IsNullOrWhiteSpace(order_col))
                {
                    sqlStr += (string.Format(" ORDER BY {0}", GetDbSafeTableColumnName(table, order_col)));
                }
                sqlStr += (";");
                return sqlStr;
            }
            return null;
        }

        /// <summary>
        /// Gets the quoted value.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="treatBlankAsBlank">given a blank value, return NULL(false) or an empty string(true)</param>
        public virtual string GetQuotedValue(string value, bool treatBlankAsBlank = false)
        {
            // Doubling single quotes keeps the value inside one Access string literal, e.g. it's
            // becomes 'it''s'. The blank test runs afterwards, using the rule chosen in the
            // constructor.
            var output = value?.Replace("'", "''");
            if (IsNullString(output))
            {
                // NULL is returned unquoted, so it is read as a null, not as text.
                return treatBlankAsBlank ? string.Empty : "NULL";
            }

            return string.Format("'{0}'", output);
        }
        /// <summary>
        /// Gets the quoted value cor use in filterExpressions
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="treatBlankAsBlank">given a blank value, return NULL(false) or an empty string(true)</param>
        public virtual string GetQuotedValueForFilterExpression(string value, bool treatBlankAsBlank = false)
        {
            // Same quoting as GetQuotedValue here; the method is virtual, so a derived builder can
            // quote filter expressions differently.
            return GetQuotedValue(value, treatBlankAsBlank);
        }

        public virtual string GetUpperCase(string colName)
        {
            if (!string.IsNullOrEmpty(colName))
            {
                // UCASE is Access's upper-case function. The name is wrapped as given, so callers
                // pass an already bracketed name; empty input returns null.
                return string.Format("UCASE({0})", colName);
            }

            return null;
        }

        /// <summary>
        /// Wrapping order is bracket, UCASE, then trim, e.g. ('Cat', 'AB', true, true) gives
        /// "RTRIM(LTRIM(UCASE([Cat]))) = 'AB'". The value is only quoted, not upper-cased or
        /// trimmed, so callers must supply it in the matching form. Returns null for an empty
        /// column name.
        /// </summary>
        public string GetConditionString(string colName, string colValue, bool bUpperCase, bool bTrim)
        {
            string colCond = null;
            if (!string.IsNullOrEmpty(colName))
            {
                colCond = this.GetDbSafeName(colName);
                if (bUpperCase)
                {
                    colCond = this.GetUpperCase(colCond);
                }
                if (bTrim)
                {
                    colCond = string.Format("RTRIM(LTRIM({0}))", colCond);
                }
                if (string.IsNullOrEmpty(colValue))
                {
                    // An empty value matches both NULL and the empty string, so either kind of
                    // blank field qualifies.
                    colCond = string.Format("(({0} IS NULL) OR ({0} = ''))", colCond);
                }
                else
                {
                    colCond = string.Format("{0} = {1}", colCond, GetQuotedValue(colValue));
                }
            }
            return colCond;
        }
        /// <summary>
        /// Construct a SQL statement to retrieve all the data from the cached catalog table
        /// </summary>
        /// <param name="cachedCatName">Cached Catalog Name</param>
        /// <returns>SQL string</returns>
        public string BuildCacheQuery(string cachedCatName)
        {
            // No column list or filter: every row and column of the named table.
            string sqlStr = string.Format("SELECT * FROM {0};", GetDbSafeName(cachedCatName));

            return sqlStr;
        }

        /// <summary>
        /// Constructs a SQL statement to UPDATE data
        /// </summary>
        public string BuildUpdateQuery(string tableName, string setClause, string whereClause)
        {
            // check values
            if (string.IsNullOrEmpty(tableName))
                throw (new ArgumentNullException("tableName"));

            if (string.IsNullOrEmpty(setClause))
                throw (new ArgumentNullException("setClause"));

            // building query string
            StringBuilder sqlString = new StringBuilder();
            // setClause and whereClause are inserted as given, so they must already be bracketed
            // and quoted, as BuildQuerySetExpression and BuildQueryWhereExpression produce them.
            sqlString.AppendFormat(SQL_UPDATE_STR, GetDbSafeName(tableName), setClause);

            if (!string.IsNullOrEmpty(whereClause))
                sqlString.AppendFormat(SQL_WHERE_STR, whereClause);

            if (!sqlString.ToString().Trim().EndsWith(SQL_END_STR, StringComparison.Ordinal))
                sqlString.Append(SQL_END_STR);

            return sqlString.ToString();
        }

        /// <summary>
        /// Constructs a SQL statement to DELETE data
        /// Note: if where clause is empty or null, it will delete all the rows in the table.
        /// </summary>
        public string BuildDeleteQuery(string tableName, string whereClause)
        {
            // check values
            if (string.IsNullOrEmpty(tableName))
                throw (new ArgumentNullException("tableName"));

            // building query string
            StringBuilder sqlString = new StringBuilder();
            // e.g. ('T', "[T].[ID]='5'") gives "DELETE FROM [T]  WHERE [T].[ID]='5'; ".
            sqlString.AppendFormat(SQL_DELETE_STR, GetDbSafeName(tableName));
            if (!string.IsNullOrEmpty(whereClause))
                sqlString.AppendFormat(SQL_WHERE_STR, whereClause);

            if (!sqlString.ToString().EndsWith(SQL_END_STR, StringComparison.Ordinal))
                sqlString.Append(SQL_END_STR);

            return sqlString.ToString();
        }

        /// <summary>
        /// Constructs a SQL statement to INSERT new data
        /// </summary>
        public string BuildInsertQuery(string tableName, string columnClause, string valueClause)
        {
            // check values
            if (string.IsNullOrEmpty(tableName))
                throw (new ArgumentNullException("tableName"));

            if (string.IsNullOrEmpty(columnClause))
                throw (new ArgumentNullException("columnClause"));

            if (string.IsNullOrEmpty(valueClause))
                throw (new ArgumentNullException("valueClause"));

            // building query string
            StringBuilder sqlString = new StringBuilder();
            // Columns are bracketed here, but valueClause is used as given, so its values must
            // already be quoted, as BuildQueryValuesExpression does; both lists must have the same
            // count and order.
            sqlString.AppendFormat(SQL_INSERT_STR,
                                    GetDbSafeName(tableName),
                                    GetDbSafeColumnList(columnClause),
                                    valueClause);

            if (!sqlString.ToString().Trim().EndsWith(SQL_END_STR, StringComparison.Ordinal))
                sqlString.Append(SQL_END_STR);

            return sqlString.ToString();
        }

        /// <summary>
        /// Constructs a SQL statement to SELECT data
        /// </summary>
        public string BuildSelectQuery(string tableName, string columnClause, string whereClause)
        {
            // check values
            if (string.IsNullOrEmpty(tableName))
                throw (new ArgumentNullException("tableName"));

            // An empty column list selects everything; '*' passes through GetDbSafeColumnList
            // unbracketed.
            if (string.IsNullOrEmpty(columnClause))
                columnClause = "*";

            // building query string
            StringBuilder sqlString = new StringBuilder();
            // e.g. ('T', 'A, B', null) gives 'SELECT [A], [B] FROM [T] ; '.
            sqlString.AppendFormat(SQL_SELECT_STR, GetDbSafeColumnList(columnClause), GetDbSafeName(tableName));
            if (!string.IsNullOrEmpty(whereClause))
                sqlString.AppendFormat(SQL_WHERE_STR, whereClause);

            if (!sqlString.ToString().Trim().EndsWith(";", StringComparison.Ordinal))
                sqlString.Append(SQL_END_STR);

            return sqlString.ToString();
        }

        public string BuildSelectTopNQuery(string tableName, int topn, string columnClause, string whereClause, string sortByClause)
        {
            // check values
            if (string.IsNullOrEmpty(tableName))
                throw (new ArgumentNullException("tableName"));

            if (string.IsNullOrEmpty(columnClause))
                columnClause = "*";

            // building query string
            StringBuilder sqlString = new StringBuilder();
            // e.g. ('T', 5, 'A', null, '[A]') gives 'SELECT TOP 5 [A] FROM [T]  ORDER BY [A]; '.
            // sortByClause, like whereClause, is inserted unchanged.
            sqlString.AppendFormat(SQL_SELECT_TOP_STR, topn.ToString(), GetDbSafeColumnList(columnClause), GetDbSafeName(tableName));
            if (!string.IsNullOrEmpty(whereClause))
                sqlString.AppendFormat(SQL_WHERE_STR, whereClause);
            if (!string.IsNullOrEmpty(sortByClause))
                sqlString.AppendFormat(SQL_ORDER_BY_STR, sortByClause);

            if (!sqlString.ToString().Trim().EndsWith(SQL_END_STR, StringComparison.Ordinal))
                sqlString.Append(SQL_END_STR);

            return sqlString.ToString();
        }

        /// <summary>
        /// SELECT ... INTO copies the chosen columns of sourceTableName into targetTableName, which
        /// Access creates as a new table; the column list comes first in the argument order.
        /// </summary>
        public string BuildSelectInsertQuery(string columnClause, string targetTableName, string sourceTableName, string whereClause)
        {
            // check values
            if (string.IsNullOrEmpty(targetTableName))
                throw (new ArgumentNullException("targetTableName"));
            if (string.IsNullOrEmpty(sourceTableName))
                throw (new ArgumentNullException("sourceTableName"));

            if (string.IsNullOrEmpty(columnClause))
                columnClause = "*";

            // building query string
            StringBuilder sqlString = new StringBuilder();
            sqlString.AppendFormat(SQL_SELECT_INSERT_STR,
                                    GetDbSafeColumnList(columnClause),
                                    GetDbSafeName(targetTableName),
                                    GetDbSafeName(sourceTableName));

            if (!string.IsNullOrEmpty(whereClause))
                sqlString.AppendFormat(SQL_WHERE_STR, whereClause);

            if (!sqlString.ToString().Trim().EndsWith(SQL_END_STR, StringComparison.Ordinal))
                sqlString.Append(SQL_END_STR);

            return sqlString.ToString();
        }

        public string BuildSelectCountQuery(string tableName, string columnClause, string whereClause)
        {
            // check values
            if (string.IsNullOrEmpty(tableName))
                throw (new ArgumentNullException("tableName"));

            // GetDbSafeColumnList trims ' * ' to '*', so the default gives COUNT(*).
            if (string.IsNullOrEmpty(columnClause))
                columnClause = " * ";

            // building query string
            StringBuilder sqlString = new StringBuilder();
            sqlString.AppendFormat(SQL_SELECT_COUNT_STR, GetDbSafeColumnList(columnClause), GetDbSafeName(tableName));

            if (!string.IsNullOrEmpty(whereClause))
                sqlString.AppendFormat(SQL_WHERE_STR, whereClause);

            if (!sqlString.ToString().Trim().EndsWith(SQL_END_STR, StringComparison.Ordinal))
                sqlString.Append(SQL_END_STR);

            return sqlString.ToString();
        }

        public string BuildDropTableQuery(string tableName)
        {
            // check values
            if (string.IsNullOrEmpty(tableName))
                throw (new ArgumentNullException("tableName"));

            // building query string
            StringBuilder sqlString = new StringBuilder();
            sqlString.AppendFormat(SQL_DROP_TABLE_STR, GetDbSafeName(tableName));  // DROP TABLE [TableName];

            if (!sqlString.ToString().Trim().EndsWith(SQL_END_STR, StringComparison.Ordinal))
                sqlString.Append(SQL_END_STR);

            return sqlString.ToString();
        }
        /// <summary>
        /// colValue must not be null. A value containing a space is wrapped in double quotes so it
        /// is handled as one search term, e.g. red lamp becomes "red lamp"; other values are
        /// returned unchanged.
        /// </summary>
        public string FormatSearchStringCriteria(string colValue)
        {
            if (colValue.Contains(" "))
            {
                colValue = "\"" + colValue + "\"";
            }
            return colValue;

        }
        #endregion Queries

        public virtual char[] TableNameUnsupportedCharacters
        {
            // A new array is returned on each read, so a caller changing it cannot affect later
            // checks.
            get { return new[] { ']', '.', '[', '!', '`' }; }
        }

        public virtual bool hasTableNameUnsupportedCharacter(string name)
        {
            // name must not be null. A leading space or any listed character rejects the name,
            // e.g. 'Cat.1' and ' Cat' both give true.
            if (name.StartsWith(" ", StringComparison.Ordinal))
                return true;
            return name.IndexOfAny(TableNameUnsupportedCharacters) >= 0;
        }

        public virtual string CreateParameter(string parameterKey)
        {
            // The key is ignored here; every placeholder is a positional '?'.
            return "?";
        }
    }
}

/*
 * Contract for building SQL text specific to a database: safe names, quoted values, conditions,
 * and whole SELECT, INSERT, UPDATE, DELETE and DROP statements. Where filters are passed as a
 * collection of tuples, each holding two strings and a CompareOperator. Smaller builders return
 * clause strings, and the statement builders take these as arguments; for example,
 * BuildUpdateQuery takes a set clause and a where clause.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;

namespace Autodesk.Electrical.Database
{
    public interface IQueryBuilder
    {
        /// <summary>
        /// A string predicate exposed as a Func property rather than as a method.
        /// </summary>
        Func<string, bool> IsNullString { get; }

        string GetDbSafeName(string name);

        string GetDbSafeColumnList(string columnNameList);

        string GetDbSafeAssignment(string colName, string colValue);

        string GetDbSafeColumnsAssignment(string leftColName, string rightColName);

        // Query support
        string BuildQuerySetExpression(OrderedDictionary setValues);

        /// <summary>
        /// Takes the table name together with the where tuples. whereUnion sets whether the
        /// conditions join with And or Or, and defaults to And.
        /// </summary>
        string BuildQueryWhereExpression(
                                    string tableName,
                                    Collection<Tuple<string, string, CompareOperator>> whereValues,
                                    WhereUnionOp whereUnion = WhereUnionOp.And);

        // the values to be "where indexed", 
        // where quotes were added around each value.
        bool BuildQueryValuesExpression(
                OrderedDictionary values,
                out string colNamesSubString,
                out string valuesSubString);


        /// <summary>
        /// Has the same out-parameter shape as BuildQueryValuesExpression but takes an
        /// IDictionary&lt;string, string&gt; instead of an OrderedDictionary.
        /// </summary>
        bool BuildParametrizedQueryValuesExpression(
            IDictionary<string, string> values,
            out string colNamesSubString,
            out string valuesSubString);

        /// <summary>
        /// Joins t1 and t2 on one column each. It takes a column list, a join expression and an
        /// optional collection of where tuples for each table.
        /// </summary>
        string BuildJoinQuery(
                                string t1, string t2,
                                Collection<string> t1_cols,
                                Collection<string> t2_cols,
                                string t1_join_col,
                                string t2_join_col,
                                string t1_join_col_expression,
                                string t2_join_col_expression,
                                Collection<Tuple<string, string, CompareOperator>> t1_where_vals = null,
                                Collection<Tuple<string, string, CompareOperator>> t2_where_vals = null);

        /// <summary>
        /// Takes one table, the columns to return, optional where tuples and an optional order
        /// column.
        /// </summary>
        string BuildBasicSelectQuery(string table,
                                    Collection<string> columnsToReturn,
                                    Collection<Tuple<string, string, CompareOperator>> where_vals = null,
                                    string order_col = null);

        // Return value in quotes, double single-quotes if there are single quotes in the value
        string GetQuotedValue(string value, bool treatBlankAsBlank = false);

        /// <summary>
        /// Same parameters as GetQuotedValue, and treatBlankAsBlank again defaults to false.
        /// </summary>
        string GetQuotedValueForFilterExpression(string value, bool treatBlankAsBlank = false);

        // Returns the DB specific "to upper case" function or expression
        string GetUpperCase(string colName);

        // Builds the condition used in queries. Returns (Uppercase(colName)) <cmp> (Uppercase("part"))
        string GetConditionString(string colName, string colValue, bool bUpperCase, bool bTrim);
        string BuildCacheQuery(string cachedCatName);

        string BuildUpdateQuery(string tableName, string setClause, string whereClause);

        string BuildDeleteQuery(string tableName, string whereClause);

        string BuildInsertQuery(string tableName, string columnClause, string valueClause);

        string BuildSelectQuery(string tableName, string columnClause, string whereClause);

        /// <summary>
        /// Like BuildSelectQuery, but adds a row limit topn and a sort clause.
        /// </summary>
        string BuildSelectTopNQuery(
            string tableName,
            int topn,
            string columnClause,
            string whereClause,
            string sortByClause);

        // Build the query that inserts a select query.
        string BuildSelectInsertQuery(string columnClause, string targetTableName, string sourceTableName, string whereClause
        );

        /// <summary>
        /// Takes the same three strings as BuildSelectQuery.
        /// </summary>
        string BuildSelectCountQuery(string tableName, string columnClause, string whereClause
        );

        string BuildDropTableQuery(string tableName);

        // Transform a string into a like operator argument 
        string FormatSearchStringCriteria(string colValue);

        /// <summary>
        /// The characters a table name must not contain; hasTableNameUnsupportedCharacter tests a
        /// name against them.
        /// </summary>
        char[] TableNameUnsupportedCharacters { get; }
        bool hasTableNameUnsupportedCharacter(string name);

        /// <summary>
        /// Regex patterns and a command splitter, each returned as a plain string.
        /// </summary>
        string TableNameFromCreateTableRegex { get; }
        string IndexNameRegex { get; }
        string CommandSplitter { get; }

        /// <summary>
        /// Turns a parameter key into the parameter text for this implementation.
        /// </summary>
        string CreateParameter(string parameterKey);
    }
}

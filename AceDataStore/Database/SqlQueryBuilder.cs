using System;

namespace Autodesk.Electrical.Database
{
    /// <summary>
    /// Sql query builder
    /// </summary>
    public class SqlQueryBuilder : AccessQueryBuilder
    {
        /// <summary>
        /// Sql Query Builder instance
        /// </summary>
        private static SqlQueryBuilder instance;

        /// <summary>
        /// Internal constructor to initialize the object.
        /// </summary>
        /// <param name="AllowWhiteSpace"></param>
        internal SqlQueryBuilder(bool AllowWhiteSpace = false)
            : base(AllowWhiteSpace)
        {
            //Dont remove it, As this is internal constructor
        }

        /// <summary>
        /// Initialize Sql query builder instance
        /// </summary>
        /// <returns>returns query builder instance.</returns>
        internal static SqlQueryBuilder GetInstance()
        {
            // Created lazily on first request and shared by all later callers.
            if (instance == null)
            {
                return CreateNewInstance();
            }

            return instance;
        }

        /// <summary>
        /// Creates a new instance
        /// </summary>
        /// <returns></returns>
        private static SqlQueryBuilder CreateNewInstance()
        {
            instance = new SqlQueryBuilder();
            return instance;
        }

        /// <summary>
        /// Gets the Unsupported character for table name
        /// </summary>
        /// <returns></returns>
        public override char[] TableNameUnsupportedCharacters
        {
            // Square brackets delimit identifiers in SQL Server, so a name containing either is
            // refused.
            get { return new char[] { ']', '[' }; }
        }

        /// <summary>
        /// Gets the quoted value for string representation of a given value
        /// </summary>
        /// <param name="value">The value which needs to be quoted</param>
        /// <param name="treatBlankAsBlank">Format in case value is null or empty</param>
        /// <returns>The quoted string</returns>
        public override string GetQuotedValue(string value, bool treatBlankAsBlank = false)
        {
            // Adds the N prefix for a Unicode literal, e.g. 'abc' becomes N'abc'. An empty result
            // and the NULL keyword are left bare, since N cannot prefix them.
            string strVal = base.GetQuotedValue(value, treatBlankAsBlank);
            if (!string.Empty.Equals(strVal) && !"NULL".Equals(strVal))
                return string.Format("N{0}", strVal);
            return strVal;
        }

        /// <summary>
        /// Gets the quoted value for the filter expression to be run
        /// </summary>
        /// <param name="value">The value which needs to be quoted</param>
        /// <param name="treatBlankAsBlank">Equate star[*] to Blank </param>
        /// <returns>The quoted string</returns>
        public override string GetQuotedValueForFilterExpression(string value, bool treatBlankAsBlank = false)
        {
            // Calls the base directly, so filter expressions never get the N prefix.
            return base.GetQuotedValue(value, treatBlankAsBlank);
        }

        /// <summary>
        /// Gets UpperCase string for filter expression
        /// </summary>
        /// <param name="colName">name of the column which needs to be converted to uppercase</param>
        /// <returns>Upper case query string</returns>
        public override string GetUpperCase(string colName)
        {
            // A null or empty name returns null rather than "UPPER()".
            if (string.IsNullOrEmpty(colName))
                return null;

            return string.Format("UPPER({0})", colName);
        }

        /// <summary>
        /// Checks if given name of table has supported character or not.
        /// </summary>
        /// <param name="name">Table Name</param>
        /// <returns></returns>
        public override bool hasTableNameUnsupportedCharacter(string name)
        {
            // A leading space is refused; trailing spaces are not checked. name must not be null.
            if (name.StartsWith(" ", StringComparison.Ordinal))
            {
                return true;
            }

            return name.IndexOfAny(TableNameUnsupportedCharacters) >= 0;

        }

        /// <summary>
        /// Gets the Parameter string to be used in filter expression
        /// </summary>
        /// <param name="parameterKey">Name of the parameter column in filter expression</param>
        /// <returns>parameter string for filter expression</returns>
        public override string CreateParameter(string parameterKey)
        {
            // SQL Server named parameter form, e.g. "CATALOG" becomes "@CATALOG".
            return "@" + parameterKey;
        }

    }
}

/*
 * Defines a hierarchy of exceptions that wrap database failures, so callers can catch them by
 * category instead of by provider type. AceDataAccessException is the root. AceDbSqlException adds
 * an ErrorCode for SQL Server failures and has five subclasses: authentication, timeout,
 * connection, inaccessible database and permission denied. AceDbValidationException branches off
 * the root for schema mismatches. Each class keeps its own private fixed message; the constructor
 * that takes only an inner exception uses it, and in the five subclasses and the validation type
 * the parameterless constructor does too. Catching AceDataAccessException catches every type here,
 * while catching AceDbSqlException misses the validation type.
 */
using Microsoft.Data.SqlClient;

namespace Autodesk.Electrical.AceDataStore.Common
{
    /// <summary>
    /// AceDataAccessException is the base type for all the exception to wrap the underlying database exceptions.
    /// Typically used for connection, authentication, permission issues
    /// </summary>
    public class AceDataAccessException : Exception
    {
        /// <summary>
        /// Only the inner-exception-only constructor uses this message; the parameterless
        /// constructor leaves the base Exception default message.
        /// </summary>
        private const string msg = "Database Access Error.";
        public AceDataAccessException()
        {
        }
        public AceDataAccessException(string message) : base(message)
        {
        }
        /// <summary>
        /// Wraps any exception under the fixed generic message, and the original stays reachable
        /// through InnerException.
        /// </summary>
        public AceDataAccessException(Exception inner) : base(msg, inner)
        {
        }
        public AceDataAccessException(string message, Exception inner) : base(message, inner)
        {
        }
    }
    /// <summary>
    /// Base Exception type to wrap the sql exceptions
    /// </summary>
    public class AceDbSqlException : AceDataAccessException
    {
        /// <summary>
        /// Hides the base constant and applies only to this class's SqlException-only constructor;
        /// the parameterless constructor again uses the Exception default.
        /// </summary>
        private const string msg = "Sql Server Access Error.";
        public AceDbSqlException()
        {
        }
        public AceDbSqlException(string message) : base(message)
        {
        }
        public AceDbSqlException(SqlException inner) : base(msg, inner)
        {
        }
        /// <summary>
        /// The only constructor that sets ErrorCode; every other constructor leaves it at 0, so a
        /// value of 0 can also mean that no code was passed in.
        /// </summary>
        public AceDbSqlException(int error, string message, SqlException inner) : base(message, inner)
        {
            ErrorCode = error;
        }
        public AceDbSqlException(string message, SqlException inner) : base(message, inner)
        {
        }
        /// <summary>
        /// Sql Server error code from SqlException
        /// </summary>
        public int ErrorCode
        {
            // Settable after construction, so the code can be filled in on an instance built with
            // a constructor that skips it.
            get;
            set;
        }
    }
    /// <summary>
    /// Exception types for specific sql exceptions
    /// Authentication
    /// Timeout
    /// Connection
    /// DbInaccesible
    /// PermissionDenined
    /// </summary>
    public class AceDbSqlAuthenticationException : AceDbSqlException
    {
        private const string msg = "Authentication not valid";
        /// <summary>
        /// Unlike in the two base classes, the parameterless constructor here supplies the class's
        /// fixed message.
        /// </summary>
        public AceDbSqlAuthenticationException() : base(msg)
        {
        }
        public AceDbSqlAuthenticationException(SqlException inner) : base(msg, inner)
        {
        }
        /// <summary>
        /// Forwards the code and the custom message to AceDbSqlException, so ErrorCode is populated
        /// and the fixed message is not used.
        /// </summary>
        public AceDbSqlAuthenticationException(int error, string message, SqlException inner) : base(error, message, inner)
        {
        }
    }
    /// <summary>
    /// Same three constructor shapes as the authentication type, differing only in the fixed
    /// message; catch this type to handle expired timeouts on their own.
    /// </summary>
    public class AceDbSqlTimeoutException : AceDbSqlException
    {
        private const string msg = "Database connection timeout expired.";
        public AceDbSqlTimeoutException() : base(msg)
        {
        }
        public AceDbSqlTimeoutException(SqlException inner) : base(msg, inner)
        {
        }
        public AceDbSqlTimeoutException(int error, string message, SqlException inner) : base(error, message, inner)
        {
        }
    }
    /// <summary>
    /// Same constructor pattern; this type separates unreachable server and network failures from
    /// the other SQL categories.
    /// </summary>
    public class AceDbSqlConnectionException : AceDbSqlException
    {
        private const string msg = "Server not reachable or network connection error.";
        public AceDbSqlConnectionException() : base(msg)
        {
        }
        public AceDbSqlConnectionException(SqlException inner) : base(msg, inner)
        {
        }
        public AceDbSqlConnectionException(int error, string message, SqlException inner) : base(error, message, inner)
        {
        }
    }
    public class AceDbSqlDbInaccessibleException : AceDbSqlException
    {
        private const string msg = "Database inaccessible.";
        public AceDbSqlDbInaccessibleException() : base(msg)
        {
        }
        public AceDbSqlDbInaccessibleException(SqlException inner) : base(msg, inner)
        {
        }
        public AceDbSqlDbInaccessibleException(int error, string message, SqlException inner) : base(error, message, inner)
        {
        }
    }
    /// <summary>
    /// Same constructor pattern, for permission failures.
    /// </summary>
    public class AceDbSqlPermissionDeniedException : AceDbSqlException
    {
        private const string msg = "Database Permission Denied.";
        public AceDbSqlPermissionDeniedException() : base(msg)
        {
        }
        public AceDbSqlPermissionDeniedException(SqlException inner) : base(msg, inner)
        {
        }
        public AceDbSqlPermissionDeniedException(int error, string message, SqlException inner) : base(error, message, inner)
        {
        }
    }
    /// <summary>
    /// Validate Database Exception is raised when an incompatible database schema/version is found
    /// </summary>
    public class AceDbValidationException : AceDataAccessException
    {
        /// <summary>
        /// Derives from AceDataAccessException directly, not from AceDbSqlException, so
        /// SQL-specific catch blocks pass it by, and it carries no ErrorCode.
        /// </summary>
        private const string msg = "Database found has incompatible schema.";
        public AceDbValidationException() : base(msg)
        {
        }
        /// <summary>
        /// Accepts any exception as the cause, not only a SqlException.
        /// </summary>
        public AceDbValidationException(Exception inner) : base(msg, inner)
        {
        }
    }
}

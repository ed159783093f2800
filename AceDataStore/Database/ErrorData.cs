using System;
using System.Data.OleDb;
namespace Autodesk.Electrical.Database
{
    /// <summary>
    /// This class defines the error and warning message.
    /// </summary> 
    public class ErrorData
    {
        /// <summary>
        /// Stores the Error Type
        /// </summary>
        public enum Type
        {
            /// <summary>
            /// DEFAULT marks an OleDb error carrying a SQLState; UNKNOWN covers every other
            /// exception.
            /// </summary>
            DEFAULT, DBCONCURRENCY, UNKNOWN
        }

        #region Properties
        public Type ErrorType { get; set; }
        public string Message { get; set; }
        public string SQLState { get; set; }

        #endregion
    }
}

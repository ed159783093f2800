using System.Collections.Specialized;
using System.Data;
using System.Data.OleDb;
using System;

namespace Autodesk.Electrical.Database
{
    /// <summary>
    /// This class logs error and warning messages.
    /// </summary>
    public class ErrorLog
    {
        #region Constructor

        public ErrorLog()
        {
           RowErrors = new OrderedDictionary() ;
           RowWarnings = new OrderedDictionary(); 
        }
        #endregion
        #region public methods

        /// <summary>
        /// This function clears all of the error items and warning items in the pocket
        /// </summary>
        public void Reset()
        {
            RowErrors.Clear();
            RowWarnings.Clear();
        }

        /// <summary>
        /// This function logs the error message or warning message.
        /// </summary>
        /// <param name="row">The data row that has an error or warning message caught</param>
        /// <param name="errData">The error data</param>  
        /// <param name="isWarning">Indicates if the message is a warning. default is false</param>
        public void LogError(DataRow row, ErrorData errData, bool isWarning = false)
        {
            // A null row is ignored because the key is built from the row's columns.
            if (row == null)
                return;

            OrderedDictionary errorList = isWarning ? RowWarnings : RowErrors;
            if(errorList == null)
                return;

            // Reading the Current version of a deleted row throws, so deleted rows are keyed from
            // their Original values.
            DataRowVersion version = (row.RowState == DataRowState.Deleted) ? DataRowVersion.Original : DataRowVersion.Current;
            CatalogItemID itemID = new CatalogItemID();
            // Columns are read by position: 0, 1 and 7 must hold catalog number, manufacturer and
            // assembly code in that order.
            itemID.CatalogNumber = row[0, version].ToString();
            itemID.Manufacturer = row[1, version].ToString();
            itemID.AssemblyCode = row[7, version].ToString();
            // OrderedDictionary.Add throws if an equal key is already present, so logging the same
            // item twice in one list fails unless Reset is called first.
            errorList.Add(itemID, errData);

        }

        /// <summary>
        /// This function logs the error message or warning message.
        /// </summary>
        /// <param name="row">The data row that has an error or warning message caught</param>
        /// <param name="ex">The exception object</param>  
        /// <param name="isWarning">Indicates if the message is a warning. default is false</param>
        public void LogError(DataRow row, Exception ex, bool isWarning = false)
        {

            LogError(row, GetErrorData(ex), isWarning);
        }

        /// <summary>
        /// This function converts the Exception Object to error data
        /// </summary>
        /// <param name="ex">The exception object</param>
        /// <returns>The error data</returns>
        public static ErrorData GetErrorData(Exception ex)
        {
            // Starts as UNKNOWN with a null message for a null exception; only a recognised
            // exception type upgrades the type.
            ErrorData errData = new ErrorData();
            errData.ErrorType = ErrorData.Type.UNKNOWN;
            errData.Message = ex == null ? null : ex.Message;

            OleDbException oleEx = ex as OleDbException;
            DBConcurrencyException dbConEx = ex as DBConcurrencyException;
            // Only the first OleDb error's SQLState is kept; an OleDbException with no errors
            // stays UNKNOWN.
            if (oleEx != null && oleEx.Errors != null && oleEx.Errors.Count > 0)
            {
                errData.ErrorType = ErrorData.Type.DEFAULT;
                errData.SQLState = oleEx.Errors[0].SQLState;
            }
            else if (dbConEx != null)
            {
                errData.ErrorType = ErrorData.Type.DBCONCURRENCY;
            }

            return errData;
        }

        #endregion
        #region Properties

        /// <summary>
        /// The ordered dictionary that includes all of the records that has errors and the corresponding error types respectively.
        /// </summary>
        public OrderedDictionary RowErrors { get; set; }

        /// <summary>
        /// The ordered dictionary that includes all of the records that has warnings and the corresponding error types respectively.
        /// </summary>
        public OrderedDictionary RowWarnings { get; set; }

        #endregion
    }


}

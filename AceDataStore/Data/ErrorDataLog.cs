/*
 * Collects storage errors on a stack and hands them back newest first. Add turns either an
 * exception or a plain message into an ErrorData. GetLastError removes and returns the top entry,
 * so each error can be read only once, and HasErrors turns false after the last one is taken.
 */
using System.Collections;
using System.Data.OleDb;

namespace Autodesk.Electrical.Data
{
    public sealed class ErrorDataLog
    {
        //////////////////////////////////////////////////////////////////////
        // Constructors
        public ErrorDataLog() {}

        //////////////////////////////////////////////////////////////////////
        // Methods
        private Stack<ErrorData> lastErrors = new Stack<ErrorData>();

        public bool HasErrors
        {
            get { return (lastErrors.Count > 0); }
        }

        /// <summary>
        /// The command is appended to the message only when the exception has a message and the
        /// command is not empty.
        /// </summary>
        internal void Add(Exception exception, ErrorType type, string command = null)
        {
            ErrorData error = GetErrorData(exception, type, command);
            lastErrors.Push(error);
        }

        internal void Add(string message, ErrorType type)
        {
            var error = new ErrorData { Message = message,
                                        Type = type};
            lastErrors.Push(error);
        }

        public ErrorData GetLastError()
        {
            if (!HasErrors)
            {
                // Returns null instead of throwing when the stack is empty.
                return null;
            }    
            return lastErrors.Pop();
        }

        public void Clear()
        {
            lastErrors.Clear();
        }

        //////////////////////////////////////////////////////////////////////
        // Helpers
        private static ErrorData GetErrorData(Exception? ex, ErrorType type, string? command=null)
        {
            var result = new ErrorData();

            result.Type = type;
            result.Message = ex == null ? null : ex.Message;
            result.Command = command;
            if (result.Message != null &&
                !string.IsNullOrEmpty(result.Command))
            {
                // Example: the message Timeout with the command SELECT 1 becomes Timeout, a
                // newline, then SELECT 1.
                result.Message += $"\n{result.Command}";
            }

            var oleEx = ex as OleDbException;
            var concurrencyEx = ex as System.Data.DBConcurrencyException;

            // For OLE DB errors, the first provider error's message replaces the exception
            // message, with the command appended again. The result is then prefixed with its
            // SQLState, source and native error code, and the SQLState is also kept as
            // StorageErrorCode. If that first message is empty, the message built above goes
            // inside the prefix instead.
            if ((oleEx != null) && (oleEx.Errors != null) && (oleEx.Errors.Count > 0))
            {
                if (!string.IsNullOrEmpty(oleEx.Errors[0].Message))
                {
                    result.Message = oleEx.Errors[0].Message;
                    if (!string.IsNullOrEmpty(result.Command))
                    {
                        result.Message += $"\n{result.Command}";
                    }
                }

                result.Type = type;
                result.StorageErrorCode = oleEx.Errors[0].SQLState;
                result.Message = $"SQLState: {oleEx.Errors[0].SQLState}, Source: {oleEx.Source}, NativeError: {oleEx.Errors[0].NativeError}, Message: {result.Message}\n";
            }
            else if (concurrencyEx != null)
            {
                // Concurrency failures override whatever error type the caller passed in.
                result.Type = ErrorType.StorageConcurrency;
            }

            return result;
        }
    }
}

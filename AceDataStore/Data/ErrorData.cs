/*
 * Carries one recorded storage error: its category, its text, a storage error code and the command
 * involved; the setters are internal, so only this assembly fills them.
 */
using System.Data.OleDb;

namespace Autodesk.Electrical.Data
{
    public sealed class ErrorData
    {
        // Constructors
        public ErrorData() {}

        public ErrorType Type { get; internal set; }
        public string Message { get; internal set; }
        public string StorageErrorCode { get; internal set; }
        public string Command { get; internal set; }
    }
}

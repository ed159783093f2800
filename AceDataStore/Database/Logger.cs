/*
 * Appends timestamped lines to a log file in the temp folder. The file is created on first
 * successful use and named from the current Unix time in seconds. Each write opens, appends to and
 * closes the file, and I/O failures inside the try blocks are swallowed so that a failed write
 * does not reach the caller.
 */
using System;
using System.Runtime.CompilerServices;


namespace Autodesk.Electrical.Database
{
    internal class DataStoreLogger
    {

        private static string mLogFilePath = string.Empty;

        private static string GetLogFilePath()
        {
            if (string.IsNullOrEmpty(mLogFilePath))
            {
                string fileName = "AceDataStore_" + DateTimeOffset.UtcNow.ToUnixTimeSeconds().ToString();
                fileName = System.IO.Path.ChangeExtension(fileName, "log");
                fileName = System.IO.Path.Combine(System.IO.Path.GetTempPath(), fileName);
                try
                {
                    // FileMode.CreateNew fails if the name already exists. In that case the path
                    // stays empty, the current write is skipped, and the next call retries with a
                    // fresh timestamp.
                    using (var fs = new System.IO.FileStream(fileName, System.IO.FileMode.CreateNew))
                    {
                    }
                    mLogFilePath = fileName;
                }
                catch (Exception)
                {                    
                }
            }

            return mLogFilePath;
        }

        public static void WriteToLogFile(string msg)
        {
            try
            {
                string FilePath = GetLogFilePath();
                if (!string.IsNullOrEmpty(FilePath))
                {
                    using (System.IO.StreamWriter writer = new System.IO.StreamWriter(FilePath, true, System.Text.Encoding.UTF8))
                    {
                        string logEntry = string.Format("[{0}] {1}", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss:ffff"), msg);
                        writer.WriteLine(logEntry);
                    }
                }
            }
            catch (Exception)
            {
               
            }
        }

        public static void WriteToLogFile(string className, Exception ex, [CallerLineNumber] int lineNumber = 0)
        {
            // CallerLineNumber supplies the line of the calling statement when the argument is
            // omitted, and the exception's message becomes the logged text.
            WriteToLogFile(string.Format("Unexpected Exception caught in {0:X} (check line {1:X}) with message: {2:X}", className, lineNumber.ToString(), ex.Message));
        }
    }
}

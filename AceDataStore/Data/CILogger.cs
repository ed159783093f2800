/*
 * Appends one line per call to a fixed log file, stamped with local time via DateTime.Now, after
 * making sure its folder exists; each call opens, appends to and closes the file, so writes are
 * not batched.
 */
namespace Autodesk.Electrical.Data
{
    internal class CILogger
    {
        private static string LogFolderName = @"U:\Schematics\tmp\logs_and_results";
        private static string LogFileName = LogFolderName + @"\acedatastore.log";
        public static void Log(string message)
        {
            Directory.CreateDirectory(LogFolderName);
            if (Directory.Exists(LogFolderName))
            {
                List<string> lines = new List<string>();
                lines.Add($"{DateTime.Now} {message}");
                File.AppendAllLines(LogFileName, lines);                
            }
        }
    }
}

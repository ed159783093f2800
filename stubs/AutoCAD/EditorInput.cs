// Stand-in for the AutoCAD host API (Autodesk.AutoCAD.EditorInput): the command line of a document.
// Only the members the plug-ins call.
namespace Autodesk.AutoCAD.EditorInput
{
    public class Editor
    {
        /// <summary>
        /// Writes to the host's command line (the console).
        /// </summary>
        public void WriteMessage(string message)
        {
            Console.Write(message);
        }

        /// <summary>
        /// Hands the drawing to the user while a modal window waits; disposing the result ends it.
        /// The console host shows no windows, so there is nothing to hide or restore.
        /// </summary>
        public IDisposable StartUserInteraction(object modalWindow)
        {
            return new UserInteraction();
        }

        private sealed class UserInteraction : IDisposable
        {
            public void Dispose()
            {
            }
        }
    }
}

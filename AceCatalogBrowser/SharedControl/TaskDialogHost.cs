using System;
using Autodesk.Electrical.SharedControl.Resources;

namespace Autodesk.Electrical.SharedControl
{
    /// <summary>
    /// Shows the task dialogs of the catalog grid through the registered host.
    /// </summary>
    public abstract class TaskDialogHost
    {
        /// <summary>
        /// The dialogs: the buttons each offers and its built-in text.
        /// </summary>
        public enum TaskDialogType
        {
            /// <summary>OK and Cancel.</summary>
            OK_CANCEL,
            /// <summary>One button: a command is active.</summary>
            OneBtnNote1,
            /// <summary>One button: the symbol insertion command is not supported.</summary>
            Error915,
            /// <summary>Associate the symbol with the catalog item (1001), insert without (1002), or cancel (2).</summary>
            AssociateSymbol
        }

        /// <summary>The character that parts the header from the content of a message.</summary>
        public const char HeaderSeparator = 'അ';

        /// <summary>
        /// The newest host's constructor sets this and ReleaseInstance clears it. After a release,
        /// Popup returns 0.
        /// </summary>
        private static TaskDialogHost s_instance;

        protected TaskDialogHost()
        {
            s_instance = this;
        }

        public static void ReleaseInstance()
        {
            s_instance = null;
        }

        /// <summary>
        /// Shows a dialog.
        /// </summary>
        /// <param name="owner">owner window handle</param>
        /// <param name="message">"header" + HeaderSeparator + "content"; null for the built-in text of the type</param>
        /// <param name="dialogType">the dialog</param>
        /// <returns>the id of the button chosen; 0 when no host is registered</returns>
        public static int Popup(IntPtr owner, string message, TaskDialogType dialogType)
        {
            // 0 is not among the ids listed for AssociateSymbol (1001, 1002, 2).
            if (s_instance == null)
                return 0;
            if (message == null)
            {
                switch (dialogType)
                {
                    case TaskDialogType.OneBtnNote1:
                        message = SharedStringResource.taskDlgCommandActive;
                        break;
                    case TaskDialogType.Error915:
                        message = SharedStringResource.taskDlgSymbolCommandNotSupported;
                        break;
                    default:
                        // OK_CANCEL and AssociateSymbol have no built-in text, so a null message
                        // gives an empty header and empty content.
                        message = string.Empty;
                        break;
                }
            }
            // Only the first separator splits the text: "HഅCഅX" gives header "H" and content
            // "CഅX". With no separator the whole message becomes the header and the content is
            // empty.
            int separator = message.IndexOf(HeaderSeparator);
            string header = separator < 0 ? message : message.Substring(0, separator);
            string content = separator < 0 ? string.Empty : message.Substring(separator + 1);
            return s_instance.Show(owner, dialogType, header, content);
        }

        /// <summary>
        /// Shows the dialog in the host's way.
        /// </summary>
        /// <returns>the id of the button chosen</returns>
        protected abstract int Show(IntPtr owner, TaskDialogType dialogType, string header, string content);
    }
}

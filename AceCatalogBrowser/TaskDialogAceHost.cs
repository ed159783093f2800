/*
 * Renders each dialog from a task dialog definition file. The definition is chosen by the dialog
 * type's name, and its HEADER and CONTENT variables are filled with the split message.
 */
using System;
using System.Collections.Generic;
using Autodesk.Electrical.SharedControl;

namespace Autodesk.Electrical.AceCatalogBrowser
{
    /// <summary>
    /// Shows the catalog grid's task dialogs as AutoCAD task dialogs.
    /// </summary>
    class TaskDialogAceHost : TaskDialogHost
    {
        protected override int Show(IntPtr owner, TaskDialogType dialogType, string header, string content)
        {
            Dictionary<string, string> varMap = new Dictionary<string, string>();
            varMap["HEADER"] = header;
            varMap["CONTENT"] = content;
            // For example, Error915 loads the definition "AceCatalogBrowser.Error915", so each
            // TaskDialogType name needs a definition of that name.
            Autodesk.Windows.TaskDialog taskDialog = Autodesk.Windows.TaskDialog.CreateFromFile(
                Autodesk.ACE.AceTaskDialogsRef.Source(), "AceCatalogBrowser." + dialogType, varMap);
            return taskDialog.Show(owner);
        }
    }
}

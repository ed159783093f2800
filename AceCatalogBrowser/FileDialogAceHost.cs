using System;
using System.Linq;
using System.Windows;
using Autodesk.AutoCAD.Geometry;
using Autodesk.Electrical.SharedControl;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.Electrical.AceCatalogBrowser;
using Microsoft.Win32;
using Autodesk.AutoCAD.Runtime;
using Application = Autodesk.AutoCAD.ApplicationServices.Application;

namespace Autodesk.Electrical.AceCatalogBrowser
{
    /// <summary>
    /// Browses for file names inside AutoCAD Electrical, either through a lisp dialog or by handing
    /// off to the symbol icon menu command.
    /// </summary>
    class FileDialogAceHost : FileDialogHost
    {
        /// <summary>
        /// Handles browsing for a file name from A-E/AutoCAD
        /// there is no intrinsic support for this in A-E so we cant use the 
        /// base class implementation in SharedControl
        /// </summary>
        /// <param name="title"></param>
        /// <param name="filter"></param>
        /// <param name="isLookupMode">caller needs xhild window manipulation functions</param>
        /// <param name="win">calling window</param>
        /// <returns></returns>
        protected override string BrowseFileInternal(string title, string filter, bool isLookupMode, Window win)
        {
            string output = string.Empty;
            if (isLookupMode)
            {
                //To make this function work with lisp based utilities we need to pass a brwose lisp snippet made
                //of an assembly of arguments to "do_use_dlg" 
                ResultBuffer rb = new ResultBuffer();
                rb.Add(new TypedValue((int)LispDataType.Text, "do_use_dlg"));//function we are calling
                if (!string.IsNullOrEmpty(title))
                {
                    rb.Add(new TypedValue((int)LispDataType.Text, title));//title
                }
                else
                {
                    rb.Add(new TypedValue((int)LispDataType.Nil));//not title passed
                }
                // Invoke calls the lisp function named by the first element. A null result leaves
                // the output empty.
                ResultBuffer returnedResult = Application.Invoke(rb);
                if (returnedResult == null)
                    return output;
                string lispval = returnedResult.ToString();
                // The returned text is cut down to one field here. A reply with no comma, or a
                // second field shorter than two characters, throws.
                lispval = ParseLispString(lispval);
                //escape backslash
                lispval = lispval.Replace("\\", "\\\\");
                output = lispval;
            }
            else
            {
                // The catalog window is closed here, so the caller gets the IconMenuCall marker
                // instead of a path. The chosen symbol arrives later, through the queued command.
                output = launchIconMenu(win);
            }
            return output;
        }
        /// <summary>
        /// launches icon menu from the CATALOG BROWSER
        /// </summary>
        /// <returns></returns>
        private string launchIconMenu(Window win)
        {
            Editor ed = Application.DocumentManager.MdiActiveDocument.Editor;
            Autodesk.AutoCAD.DatabaseServices.Database db = Application.DocumentManager.MdiActiveDocument.Database;

            // The queued command runs only after this call and the current command finish. The
            // window is already closed by then.
            using (ed.StartUserInteraction(win))
            {
                win.Close(); //close the catalog browser
                Document doc = Application.DocumentManager.MdiActiveDocument;
                doc.SendStringToExecute("_.AECATALOGBROWSEICONMENU\n", true, false, false);
            }
            //because command chosen from context menu
            return FileDialogHost.IconMenuCall;
        }
        /// <summary>
        /// given a lisp string returned by lisp function call for icon-file
        /// extracts the path and returns
        /// eg:128cat_ff_16x16.ico",ctx_catlkup_iconfile$,exit,"
        /// </summary>
        /// <param name="lispStr"></param>
        /// <returns></returns>
        private string ParseLispString(string lispStr)
        {
            String output = "";
            // Takes the second comma-separated field and drops its last two characters. Callers
            // must supply at least two fields.
            output = lispStr.Split(',')[1];//avoid ",(nil"
            output = output.Substring(0, output.Length - 2);//avoid last """
            return output;
        }
    }
}

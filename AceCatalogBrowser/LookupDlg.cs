/*
 * Exposes catalog lookups to AutoLISP as functions that return ResultBuffers, where a null return
 * reaches Lisp as nil. AEValidateDB checks the catalog database through a WindowedHost and reports
 * "1" or nil. AECatLkup reconnects the shared catalog store and shows the lookup dialog, returning
 * the chosen row. AECatLkupFindItem reads one part straight from the database with a separate
 * store and no dialog. Both lookups parse their arguments into CatLkupData with
 * LispUtil.processCatLookupInput and build their results with LispUtil.createLookupReturnBuf.
 */
using System;
using System.Collections.Generic;
using System.Windows;

using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Interop;
using acadApp = Autodesk.AutoCAD.ApplicationServices.Application;

using Autodesk.Electrical.Database;
using Autodesk.Electrical.SharedControl.Resources;
using Autodesk.Electrical.SharedControl;

namespace Autodesk.Electrical.AceCatalogBrowser
{
	/// <summary>
	/// Lisp API command class
	/// </summary>
	class LookupDlg
	{
		[LispFunction("AEValidateDB")]
		public static ResultBuffer LispValidateDB(ResultBuffer args)
		{
			// Called with no arguments, the function returns nil without validating anything.
			if (args == null)
				return null;

			ResultBuffer resbuffer = new ResultBuffer();
			WindowedHost windowHost = new WindowedHost();
			// Success yields the text "1" rather than T. Failure shows an OK/Cancel task dialog
			// and then yields nil.
			if (windowHost.ValidateDatabase())
				resbuffer.Add(new TypedValue((int)LispDataType.Text, "1"));
			else
			{
				// The message joins header and body with the host's header separator, then adds a
				// blank line before the help text.
				string message = SharedStringResource.taskDlgInvalidCatDbHeader + TaskDialogHost.HeaderSeparator +
					 SharedStringResource.taskDlgInvalidCatDbMessage +"\n\n" +
					 SharedStringResource.taskDlgACEHelpMessage;
				// The dialog's answer is not used, and nil is returned either way.
				TaskDialogHost.Popup(IntPtr.Zero, message, TaskDialogHost.TaskDialogType.OK_CANCEL);
				resbuffer.Add(new TypedValue((int)LispDataType.Nil));
			}
			// an invalid database connection must not remain open
			if (windowHost.GetCatalogControl() != null)
				windowHost.GetCatalogControl().OnClosing();
			return resbuffer;
		}

		/// <summary>
		/// lookup dialog api.
		/// </summary>
		/// <param name="args"></param>
		/// <returns></returns>
		[LispFunction("AECatLkup")]
		public static ResultBuffer CatLkup(ResultBuffer args)
		{
            // The palette is closed, and the shared store is disconnected and reconnected, so the
            // modal dialog starts from a fresh connection.
            PaletteHost.CloseCatalogBrowserPalette();
            CatalogGridViewModel.GetInstance(true).CatalogStore.disconnect();
            CatalogGridViewModel.GetInstance(true).CatalogStore.connect();
            ResultBuffer returnBuffer = null;

			CatLkupData data = new CatLkupData();
			LispUtil.processCatLookupInput(args, data);

			WindowedHost windowHost = new WindowedHost(Mode.CATALOG_LOOKUP, data);
			// ShowDialog returns a nullable bool. Null or false leaves returnBuffer null, so Lisp
			// receives nil.
			Boolean? dialogResult = windowHost.ShowDialog();

			if (dialogResult != null && (bool)dialogResult)
			{
				RowInfo rowInfo = windowHost.GetSelectedCatalogItem();
				// The file name is read from the shared store after the dialog has closed and is
				// stored in data so it goes into the returned buffer.
				string dbPath = CatalogGridViewModel.GetInstance(true).CatalogStore.FileName;
				data.DBFileName = dbPath;
				returnBuffer = LispUtil.createLookupReturnBuf(data, rowInfo);
			}

            return returnBuffer;
        }

        /// <summary>
        /// This api will return part from the given catalog table by input part mfg, catalog number and assembly code.
        /// </summary>
        /// <param name="args">List of Input key values</param>
        /// <returns>List of Column values for a corresponding part</returns>
        [LispFunction("AECatLkupFindItem")]
        public static ResultBuffer CatLkupFindItem(ResultBuffer args)
        {
            ResultBuffer returnBuffer = null;
            CatLkupData data = new CatLkupData();
            LispUtil.processCatLookupInput(args, data);
            // The path comes from GetDatabasePath called with the negation of SearchSecDb. A null
            // or empty path returns nil.
            string dbPath = CatalogGridViewModel.GetInstance(true).GetDatabasePath(!CatalogGridViewModel.GetInstance(true).SearchSecDb);
            if (!string.IsNullOrEmpty(dbPath))
            {
                // A new store is opened for this call only, leaving the shared
                // CatalogGridViewModel store untouched.
                AccessDbCatalogStore catalogStore = new AccessDbCatalogStore(dbPath);
                if (catalogStore.connect())
                {
                    CatalogItemID id = new CatalogItemID(data.Mfg, data.CatalogNum, data.AssemblyCode);
                    System.Data.DataTable table = catalogStore.getCatalogEntry(data.TableName, id);
                    // If several rows match, only the first is returned, and no match gives nil.
                    if (table != null && table.Rows.Count > 0)
                    {
                        System.Data.DataRow row = table.Rows[0];
                        RowInfo rowInfo = CatalogGrid.GetRowInfo(data.TableName, row);
                        returnBuffer = LispUtil.createLookupReturnBuf(data, rowInfo);
                    }
                    // Disconnect runs only when connect succeeded. A failed connect returns nil.
                    catalogStore.disconnect();
                }
            }

            return returnBuffer;
        }
    }
}

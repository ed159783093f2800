/*
 * Provides UI helpers for the link dialogs hosted inside AutoCAD. UIUtils owns modal WPF windows
 * to the AutoCAD main window, runs the file browser that picks and validates a link file, and
 * reads the AELOCATIONVIEW system variable. TaskDialogUtils turns a TaskDialogType into a named
 * task dialog definition, loads it with optional text variables, and shows it over a parent
 * window. When there is no usable parent, the AutoCAD main window is used instead. The browse
 * helper reports a rejected file through TaskDialogUtils, so the two classes are used together by
 * callers such as the project setup dialog.
 */
using System;
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.Windows;
using System.Windows;
using System.Windows.Interop;
using AceCommonWrapper;
using Autodesk.Electrical.Mechatronics.Resources;
using System.IO;
using System.Collections.Generic;

using Autodesk.ACE;

namespace Autodesk.Electrical.Mechatronics
{
    /// <summary>
    /// Holds stateless helpers; the only data kept here is the system variable name.
    /// </summary>
    static class UIUtils
    {
        /// <summary>
        /// The name of the system variable that IsAeLocationViewEnabled reads.
        /// </summary>
        const string AELOCATIONVIEW_SYSVAR = "AELOCATIONVIEW";
       
        /// <summary>
        /// Shows a WPF window modally with its Win32 owner set to the AutoCAD main window, and
        /// returns ShowDialog's true, false or null unchanged.
        /// </summary>
        public static bool? ShowModalDialog(Window wnd)
        {
            Autodesk.AutoCAD.Windows.Window acadMainWnd = Autodesk.AutoCAD.ApplicationServices.Core.Application.MainWindow;

            // In .Net Core Headerless UI approach, we don't have OS
            // support for automatic setting Modal Dialog parent info
            // through "Visual.Parent" property.So explicitly setting
            // owner info for found Modal Dialogs.
            var helper = new WindowInteropHelper(wnd);
            // Setting the owner before ShowDialog keeps the dialog above the main window and makes
            // it modal to that window.
            helper.Owner = acadMainWnd.Handle;
            return wnd.ShowDialog();
        }
       


        /// <summary>
        /// Returns true only when the user confirms a file whose name and folder are non-empty and
        /// whose extension matches the expected one, ignoring case. In every other case mtLinkFile
        /// stays null.
        /// </summary>
        public static bool BrowseMtLinkFile(Window parentWnd, 
                                            out string mtLinkFile)
        {
            mtLinkFile = null;

            // The extension is fetched in two forms: the false form is given to the browser, and
            // the true form is compared with Path.GetExtension, which includes the leading dot.
            OpenFileDialog openFileDlg = new OpenFileDialog(
                StringResource.SelectMtFileCaption,
                null, ClientApp.GetMtProjectFileExtension(false),
                null, 
                OpenFileDialog.OpenFileDialogFlags.DefaultIsFolder);

            // Display OpenFileDialog by calling ShowDialog method 
            System.Windows.Forms.DialogResult result = openFileDlg.ShowDialog();

            // Cancelling, or confirming with an empty file name, returns false without showing any
            // message.
            if (System.Windows.Forms.DialogResult.OK == result && !string.IsNullOrEmpty(openFileDlg.Filename))
            {
                string mtProjectName = Path.GetFileNameWithoutExtension(openFileDlg.Filename);
                string mtProjectFolder = Path.GetDirectoryName(openFileDlg.Filename);
                string mtProjectExtension = Path.GetExtension(openFileDlg.Filename);
                // For example, "D:\work\Line1.ABC" passes when the expected extension is ".abc",
                // because the comparison ignores case.
                if (!string.IsNullOrEmpty(mtProjectName) && 
                    !string.IsNullOrEmpty(mtProjectFolder) && 
                    string.Compare(mtProjectExtension, ClientApp.GetMtProjectFileExtension(true), true) == 0)
                {
                    mtLinkFile = openFileDlg.Filename;
                    return true;
                }
                else if (parentWnd != null)
                {
                    // show invalid linked file error
                    TaskDialogUtils.ShowTaskDialog(parentWnd, TaskDialogUtils.TaskDialogType.MechatronicsInvalidLinkFile);
                }
            }

            return false;
        }
       
        /// <summary>
        /// A missing system variable, where TryGetSystemVariable returns null, counts as disabled.
        /// Otherwise the value's text is parsed as an integer and only 1 counts as enabled, so 0 or
        /// 2 return false. Text that is not an integer makes Convert.ToInt32 throw.
        /// </summary>
        public static bool IsAeLocationViewEnabled()
        {
            object result = AutoCAD.ApplicationServices.Core.Application.TryGetSystemVariable(AELOCATIONVIEW_SYSVAR);
            if (result == null)
            {
                return false;
            }

            int sysvarValue = Convert.ToInt32(result.ToString());
            return sysvarValue == 1;
        }
    }

    /// <summary>
    /// Maps each TaskDialogType to the name of a task dialog definition and shows that dialog.
    /// </summary>
    class TaskDialogUtils
    {
        /// <summary>
        /// Every member has a case in ShowTaskDialog's switch, and that switch maps by member, not
        /// by number. A new member needs its own case there.
        /// </summary>
        public enum TaskDialogType
        {
            MechatronicsLinkFileNotCreated = 0,
            MechatronicsLinkFileCreateSucceed,
            MechatronicsInvalidLinkFile,
            MechatronicsLinkFailed,
            MechatronicsLinkFailed_FileAlreadyLinked,
            MechatronicsUnlinkFailed,
            MechatronicsUnlinkWarning,
            MechatronicsUnlinkSucceed,
            InvalidFileName,
            InvalidFolderName,            
            MechatronicsRelinkFailed,
            MechatronicsComponentAlreadyLinked,
            MechatronicsComponentCategoryMismatch,
            MtSaveBeforeLinkingComp,
            MtCompInvalidToLink,
            MtCompLinkInvalidSelection,
            MechatronicsSyncFailed,
            MechatronicsLocalRefreshFailed,
            MechatronicsFileOpenFailWarning,
            MechatronicsAcceptFailWarning,
            MechatronicsDataUpdateFail,
            MechatronicsSyncInProgress,
            MechatronicsRefreshInProgress,
            MechatronicsAcceptMultiBomWarning,
            MechatronicsVaultSyncBeforeCheckin,
            MechatronicsVaultSyncFailedDueToCheckout,
            MechatronicsVaultSyncErrorUnknown,
            MechatronicsCopyorMoveProjectWarning,
            MechatronicsVaultWdpWriteAccessDenied,
            MechatronicsSynFailedDueToVersionMismatch,
        }

        /// <summary>
        /// Resolves a parent handle, loads the named definition with varMap as its variables, and
        /// returns Show's integer result unchanged.
        /// </summary>
        public static int ShowTaskDialog(Window parentWindow, TaskDialogType type, Dictionary<string, string> varMap = null)
        {
            IntPtr hwndParent = IntPtr.Zero;
            if (parentWindow != null)
            {
                WindowInteropHelper helper = new WindowInteropHelper(parentWindow);
                hwndParent = helper.Handle;
            }
            // A handle of zero means either no parent was given or the window has no Win32 handle
            // yet, for example before it is shown. In both cases the AutoCAD main window becomes
            // the owner.
            if (IntPtr.Zero == hwndParent)
            {
                hwndParent = Autodesk.AutoCAD.ApplicationServices.Core.Application.MainWindow.Handle;
            }

            string taskDialogName = string.Empty;
            // Several names cannot be derived from the member names. For example,
            // MechatronicsInvalidLinkFile maps to "AceMt.InvalidLinkFile",
            // MechatronicsAcceptFailWarning to "AceMt.MechatronicsAcceptFail", and the two
            // invalid-name types map to "Standard." names.
            switch (type)
            {
                case TaskDialogType.MechatronicsLinkFileNotCreated:
                    taskDialogName = "AceMt.MechatronicsLinkFileNotCreated";
                    break;
                case TaskDialogType.MechatronicsLinkFileCreateSucceed:
                    taskDialogName = "AceMt.MechatronicsLinkFileCreateSucceed";
                    break;
                case TaskDialogType.MechatronicsInvalidLinkFile:
                    taskDialogName = "AceMt.InvalidLinkFile";
                    break;
                case TaskDialogType.MechatronicsLinkFailed:
                    taskDialogName = "AceMt.MechatronicsLinkFailed";
                    break;
                case TaskDialogType.MechatronicsLinkFailed_FileAlreadyLinked:
                    taskDialogName = "AceMt.MechatronicsLinkFailed_FileAlreadyLinked";
                    break;
                case TaskDialogType.MechatronicsUnlinkFailed:
                    taskDialogName = "AceMt.MechatronicsUnlinkFailed";
                    break;
                case TaskDialogType.MechatronicsUnlinkWarning:
                    taskDialogName = "AceMt.MechatronicsUnlinkWarning";
                    break;
                case TaskDialogType.MechatronicsUnlinkSucceed:
                    taskDialogName = "AceMt.MechatronicsUnlinkSucceed";
                    break;
                case TaskDialogType.InvalidFileName:
                    taskDialogName = "Standard.InvalidFileName";
                    break;
                case TaskDialogType.InvalidFolderName:
                    taskDialogName = "Standard.InvalidFolderName";
                    break;
                case TaskDialogType.MechatronicsRelinkFailed:
                    taskDialogName = "AceMt.MechatronicsRelinkFailed";
                    break;
                case TaskDialogType.MechatronicsComponentAlreadyLinked:
                    taskDialogName = "AceMt.MechatronicsComponentAlreadyLinked";
                    break;
                case TaskDialogType.MechatronicsComponentCategoryMismatch:
                    taskDialogName = "AceMt.MechatronicsComponentCategoryMismatch";
                    break;
                case TaskDialogType.MtCompInvalidToLink:
                    taskDialogName = "AceMt.MechatronicsComponentInvalidToLink";
                    break;                
                case TaskDialogType.MtCompLinkInvalidSelection:
                    taskDialogName = "AceMt.MechatronicsComponentLinkInvalidSelection";
                    break;
                case TaskDialogType.MechatronicsSyncFailed:
                    taskDialogName = "AceMt.MechatronicsSyncFailed";
                    break;
                case TaskDialogType.MechatronicsLocalRefreshFailed:
                    taskDialogName = "AceMt.MechatronicsLocalRefreshFailed";
                    break;
                case TaskDialogType.MechatronicsFileOpenFailWarning:
                    taskDialogName = "AceMt.MechatronicsFileOpenFailWarning";
                    break;
                case TaskDialogType.MechatronicsAcceptFailWarning:
                    taskDialogName = "AceMt.MechatronicsAcceptFail";
                    break;
                case TaskDialogType.MechatronicsDataUpdateFail:
                    taskDialogName = "AceMt.MechatronicsDataUpdateFail";
                    break;
                case TaskDialogType.MechatronicsAcceptMultiBomWarning:
                    taskDialogName = "AceMt.MechatronicsAcceptMultiBomWarning";
                    break;
                case TaskDialogType.MechatronicsSyncInProgress:
                    taskDialogName = "AceMt.MechatronicsSyncInProgress";
                    break;
                case TaskDialogType.MechatronicsRefreshInProgress:
                    taskDialogName = "AceMt.MechatronicsRefreshInProgress";
                    break;
                case TaskDialogType.MtSaveBeforeLinkingComp:
                    taskDialogName = "AceMt.SaveBeforeLinkingComp";
                    break;
                case TaskDialogType.MechatronicsVaultSyncBeforeCheckin:
                    taskDialogName = "AceMt.MechatronicsVaultSyncBeforeCheckin";
                    break;
                case TaskDialogType.MechatronicsVaultSyncFailedDueToCheckout:
                    taskDialogName = "AceMt.MechatronicsVaultSyncFailedDueToCheckout";
                    break;
                case TaskDialogType.MechatronicsVaultSyncErrorUnknown:
                    taskDialogName = "AceMt.MechatronicsVaultSyncErrorUnknown";
                    break;
                case TaskDialogType.MechatronicsCopyorMoveProjectWarning:
                    taskDialogName = "AceMt.MechatronicsCopyorMoveProjectWarning";
                    break;
                case TaskDialogType.MechatronicsVaultWdpWriteAccessDenied:
                    taskDialogName = "AceMt.MechatronicsWdpWriteAccessDenied";
                    break; 
                case TaskDialogType.MechatronicsSynFailedDueToVersionMismatch:
                    taskDialogName = "AceMt.MechatronicsSynFailedDueToVersionMismatch";
                    break;
            }

            // The definition is looked up by name in the source given by
            // AceTaskDialogsRef.Source(), and varMap, which may be null, supplies the variable
            // values.
            var taskDialog =
                Autodesk.Windows.TaskDialog.CreateFromFile(AceTaskDialogsRef.Source(),
                taskDialogName,
                varMap);

            return taskDialog.Show(hwndParent);
        }
    }
}

/*
 * Registers AutoCAD commands that link the electrical project to a mechatronics project and that
 * start refresh or sync updates. AEINVLINKSETUP forwards its name through a native call and gives
 * ClientApp a chance to veto. It then locks the project files and runs either a first-time setup
 * dialog or a relinking dialog, depending on whether the active project already stores link data,
 * and unlocks at the end. When either path succeeds it enters the project environment with a
 * SHARESYNC update. The other commands each queue one update through EMXDataCmdManager or resume
 * an insert through ClientApp.
 */
using System;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Internal;
using System.Runtime.InteropServices;
using Autodesk.Electrical.Database;
using System.Collections.ObjectModel;

namespace Autodesk.Electrical.Mechatronics
{
    public class Commands
    {
        #region Native Dll Calling
        /// <summary>
        /// Native export from AceUtils.dll, called with a Unicode string and the cdecl convention;
        /// the command below ignores its bool result.
        /// </summary>
        [DllImport("AceUtils.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
	    static extern bool sendCommandCIP(string args);
        #endregion
        #region AutoCAD commands
        /// <summary>
        /// Inventor Link Setup command
        /// </summary>
        [CommandMethod("AceMechatronicsCommands", "AEINVLINKSETUP", "AEINVLINKSETUP", CommandFlags.Transparent)]
        public void InventorLinkSetup()
        {
            //send a global command for update
            sendCommandCIP("AEINVLINKSETUP");

            bool cancel=false;
            // OnBackgroundVetoCheck may set cancel to true by reference; when it does, the command
            // returns before any project files are locked.
            ClientApp.OnBackgroundVetoCheck(ref cancel);
            if (cancel)
                return;

            var projMgr = ClientGlobalData.GetInstance().ClientProjectMgr;
            if (null != projMgr)
            {
                //get the current project
                var prj = projMgr.GetActiveProject();
                if (null != prj)
                {
                    //lock
                    Collection<string> lockedFiles = new Collection<string>();
                    // LockProjectFiles fills lockedFiles by reference, and the same collection is
                    // handed to UnlockProjectFiles at the end, so what was locked here is what
                    // gets released.
                    ClientApp.LockProjectFiles(ref lockedFiles);

                    //enter the setup process
                    string mtPrjPath = String.Empty;
                    string mtPrjKey = String.Empty;
                    // A failed read or an empty stored path means the project has no link yet and
                    // goes to first-time setup; otherwise the stored path and key are used for
                    // relinking.
                    if (!prj.GetProjectData(ref mtPrjPath, ref mtPrjKey, false) || String.IsNullOrEmpty(mtPrjPath))
                    {
                        var result = UIUtils.ShowModalDialog(new ProjectSetupWindow() { ACEProject = prj });

                        // ShowModalDialog returns a nullable bool, so only an explicit true
                        // continues; false or null skips the rest of setup.
                        if (result.HasValue && result.Value)
                        {
                            // The values are cleared and read again so that link data stored by
                            // the setup dialog is picked up.
                            mtPrjPath = String.Empty;
                            mtPrjKey = String.Empty;

                            if (prj.GetProjectData(ref mtPrjPath, ref mtPrjKey, false) && !String.IsNullOrEmpty(mtPrjPath))
                            {
                                // The mechatronics project is disposed when this using block ends,
                                // after the modal properties dialog has closed.
                                using (var mtPrj = ClientApp.GetMtProject(mtPrjPath))
                                {
                                    UIUtils.ShowModalDialog(new ProjectPropertiesWindow() { ACEProject = prj, MtApp = mtPrj });
                                }
                            }

                            ClientApp.EnterAceProjectEnvironment(EMXDataUpdateCommandType.SHARESYNC);
                        }                      
                    }
                    else
                    {
                        //pop the window for setup
                        var relinkingWnd = new ProjectPropertiesWindow();
                        relinkingWnd.ACEProject = prj;

                        //check whether mt project is there 
                        using (var mtPrj = ClientApp.GetMtProject(mtPrjPath))
                        {
                            // Only a project that matches the stored key while the client is
                            // online gets its details updated and is handed to the dialog;
                            // otherwise the dialog is prefilled with split paths for relinking.
                            if (ClientApp.IsMatchingMtApp(mtPrj, mtPrjKey) && !ClientApp.IsOffline())
                            {
                                ClientApp.UpdateMtProjectDetails(mtPrj, prj);

                                //get the sync status
                                int activeVal = -1;
                                int mechVal = -1;
                                if (null != Autodesk.Mechatronics.Core.ApplicationMgr.Instance.ActiveApplication)
                                    activeVal = Autodesk.Mechatronics.Core.ApplicationMgr.Instance.ActiveApplication.GetSyncSetting();
                                mechVal = mtPrj.GetSyncSetting();

                                // Both values start at -1, and activeVal stays -1 when there is no
                                // active application, which disables the check. Example: active 1
                                // and project 0 marks the dialog out of sync, while active -1
                                // never does.
                                if (activeVal != -1 && mechVal != activeVal)
                                    relinkingWnd.IsSyncSettingInSync = false;

                                relinkingWnd.MtApp = mtPrj;
                            }
                            else
                            {
                                // The stored mechatronics path is split into folder and file name
                                // for the dialog's separate fields.
                                relinkingWnd.MtProjectPath = System.IO.Path.GetDirectoryName(mtPrjPath);
                                relinkingWnd.MtProjectName = System.IO.Path.GetFileName(mtPrjPath);

                                //ace section
                                string aceId=prj.GetProjectID();
                                // The project ID is split as a file path; an empty ID leaves the
                                // electrical fields unset.
                                if (!String.IsNullOrEmpty(aceId))
                                {
                                    relinkingWnd.AceProjectPath = System.IO.Path.GetDirectoryName(aceId);
                                    relinkingWnd.AceProjectName = System.IO.Path.GetFileName(aceId);
                                }
                            }
                        }

                        UIUtils.ShowModalDialog(relinkingWnd);

                        // Entering the environment depends on the window's IsSucceedRelink flag,
                        // not on the dialog's return value.
                        if (relinkingWnd.IsSucceedRelink)
                            ClientApp.EnterAceProjectEnvironment(EMXDataUpdateCommandType.SHARESYNC);
                    }

                    //unlock
                    ClientApp.UnlockProjectFiles(lockedFiles);
                }
            }
        }

        /// <summary>
        /// Reload the mechanical project for addin
        /// </summary>
        [CommandMethod("AceMechatronicsCommands", "AEMTRELOAD", "AEMTRELOAD", CommandFlags.NoHistory | CommandFlags.Transparent)]
        public void ReloadMT()
        {
            // Queues a local refresh instead of a shared sync, with the running mode taken from
            // settings and no status argument.
            EMXDataCmdManager.SendCommandToExecute(EMXDataUpdateCommandType.LOCALREFRESH, EMXCommandRunningMode.BySetting, null, true);
        }

        /// <summary>
        /// Sync the mechanical project for addin
        /// </summary>
        [CommandMethod("AceMechatronicsCommands", "AEMTSYNC", "AEMTSYNC", CommandFlags.NoHistory | CommandFlags.Transparent)]
        public void SyncMT()
        {
            // BySetting leaves the running mode to the stored setting, unlike AEMTSYNCFG below,
            // which forces synchronous running.
            EMXDataCmdManager.SendCommandToExecute(EMXDataUpdateCommandType.SHARESYNC, EMXCommandRunningMode.BySetting, null, true);
        }

        /// <summary>
        /// Sync the mechanical project for addin, forcing synchronous running.
        /// </summary>
        [CommandMethod("AceMechatronicsCommands", "AEMTSYNCFG", "AEMTSYNCFG", CommandFlags.NoHistory | CommandFlags.Transparent)]
        public void SyncMTFG()
        {
            // Only this command passes ClientApp.SyncStatusForAddin as the third argument; the
            // others pass null.
            EMXDataCmdManager.SendCommandToExecute(EMXDataUpdateCommandType.SHARESYNC, EMXCommandRunningMode.ForceSynchronous, ClientApp.SyncStatusForAddin, true);
        }
        [CommandMethod("AceMechatronicsCommands", "AEMTCONTINUECBINSERT", "AEMTCONTINUECBINSERT", CommandFlags.NoHistory | CommandFlags.Transparent)]
        public void ContinueCBInsert()
        {
            // Transparent lets the command run while another command is active, and NoHistory
            // keeps it out of the repeat-last-command history.
            ClientApp.ContinueInsertFromCB();
        }
        
        #endregion
    }
}

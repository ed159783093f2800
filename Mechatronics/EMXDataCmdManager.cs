/*
 * Queues and runs data-update commands (a local refresh or a shared sync), and supplies helpers
 * that prepare temporary files and a LISP script for a console run of the host application.
 * Callers enter through the static SendCommandToExecute, which builds a command with CreateCommand
 * and hands it to the singleton's queue. The queue keeps the running command at index 0 and at
 * most one pending command behind it. ExecuteCommandQueue drains that queue, flushing the project
 * database before each command and running it in either background or foreground mode.
 * CancelBackgroundWork aborts the running command and swaps in a fresh singleton, and the old loop
 * then stops through its isAborted flag.
 */
using System;
using System.IO;
using System.Text;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Runtime.InteropServices;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.Electrical.Commands;
using Autodesk.Electrical.Attributes;
using Autodesk.Mechatronics;
using Autodesk.Mechatronics.Core;

namespace Autodesk.Electrical.Mechatronics
{
    public class EMXDataCmdManager
    {
        /// <summary>
        /// System variable read by IsAsyc and ShowConsoleWindow. A value of 0 or 2 means background
        /// updates, and 2 also asks for the console window to be shown.
        /// </summary>
        private const string ADMT_ASYNC_SYSVAR = "AEEMXDATAUPDATEMODE";
        /// <summary>
        /// Signature of the callback that CreateCommand attaches to a command when one is supplied;
        /// it receives the command's return status.
        /// </summary>
        public delegate void CommandEndCallback(EMXCommandReturnStatus status);
        /// <summary>
        /// Set only by CancelBackgroundWork, on the instance that is about to be replaced. The
        /// ExecuteCommandQueue loop still running on that instance checks it after its await and in
        /// its cancellation handlers, so it stops instead of moving on.
        /// </summary>
        private bool isAborted = false;

        #region Singleton pattern

        /// <summary>
        /// Created eagerly and replaced by ResetInstance after a cancel. A reference kept from an
        /// earlier GetInstance call may therefore point at a retired manager that has its own
        /// queue.
        /// </summary>
        private static EMXDataCmdManager m_Instance = new EMXDataCmdManager();

        // Insures that only one instance of EMXDataCmdManager can be created
        // call EMXDataCmdManager.GetInstance() to avoid constructor and an object reference
        public static EMXDataCmdManager GetInstance()
        {
            if (m_Instance == null)
            {
                m_Instance = new EMXDataCmdManager();
            }
            return m_Instance;
        }

        #endregion

        #region Constructors

        //privatizes the constructors
        private EMXDataCmdManager() { }

        #endregion

        #region Members
        /// <summary>
        /// cmdMode defaults to following the system setting, endCallback is attached to the new
        /// command, and cancelPrevious decides whether the running command is told to cancel when
        /// the new one is queued behind it.
        /// </summary>
        public static void SendCommandToExecute(EMXDataUpdateCommandType cmdType, EMXCommandRunningMode cmdMode = EMXCommandRunningMode.BySetting, EMXDataCmdManager.CommandEndCallback endCallback = null, bool cancelPrevious = true)
        {
            EMXDataCmdManager manager = EMXDataCmdManager.GetInstance();
            // A running background command is cancelled outright only when the caller forces
            // synchronous mode or the system variable turns background updates off. Otherwise the
            // new command is queued and may cancel it through cancelPrevious.
            if (manager.IsBackgroundInProgress())
            {
                if (cmdMode == EMXCommandRunningMode.ForceSynchronous || !EMXDataCmdManager.IsAsyc())
                {
                    EMXDataCmdManager.CancelBackgroundWork();
                }
            }
            // GetInstance is called again instead of reusing manager because CancelBackgroundWork
            // replaces the singleton. After a cancel, the command lands on the fresh instance's
            // empty queue and starts at once.
            EMXDataCmdManager.GetInstance().SendCommandToExecute(EMXDataCmdManager.CreateCommand(cmdType,cmdMode,endCallback), cancelPrevious);
        }

        ///Use the manager to run the command ---
        private void SendCommandToExecute(EMXDataUpdateCommand cmd, bool cancelPrevious = true)
        {
            // CreateCommand returns null for command types it does not handle, so such requests
            // are ignored here.
            if (cmd == null)
            {
                return;
            }
            // Drops every pending command after index 0, so a newer request replaces an older one
            // that never started, while the running command is kept. For example, [A, B] becomes
            // [A] and then [A, C].
            for (int i = CommandQueue.Count - 1 ; i >= 1; i-- )
            {
                CommandQueue.RemoveAt(i);
            }
            CommandQueue.Add(cmd);

            // A count of 2 means index 0 is still being run by ExecuteCommandQueue, which moves on
            // to the new command once the current one is removed. Cancelling the current one only
            // shortens that wait.
            if (CommandQueue.Count == 2)
            {
                if (cancelPrevious)
                {
                    EMXDataUpdateCommand cmdPrevious = CommandQueue[0];
                    if (cmdPrevious == null)
                    {
                        return;
                    }
                    cmdPrevious.CancelCmd();
                }
            }
            else if (CommandQueue.Count == 1)
            {
                // A count of 1 means the queue was empty, so no loop is running and one must be
                // started. Because ExecuteCommandQueue is async void, this call returns at its
                // first await and the caller does not wait for completion.
                this.ExecuteCommandQueue();
            }
        }

        /// <summary>
        /// The pending command is dropped, and the running one is removed, flagged through
        /// isAborted, cancelled, ended and disposed before the singleton is replaced. Since the
        /// command is already out of the queue, the finally block in the old loop skips it rather
        /// than ending or disposing it again.
        /// </summary>
        private static void CancelBackgroundWork()
        {
            EMXDataCmdManager manager = EMXDataCmdManager.GetInstance();
            if (manager.CommandQueue.Count == 2)
            {
                manager.CommandQueue.RemoveAt(1);

            }
            if (manager.CommandQueue.Count == 1)
            {
                EMXDataUpdateCommand cmdPrevious = manager.CommandQueue[0];
                if (cmdPrevious == null)
                {
                    return;
                }
                manager.CommandQueue.RemoveAt(0);

                manager.isAborted = true;
                cmdPrevious.CancelCmd();
                cmdPrevious.EndCmd();
                cmdPrevious.Dispose();
            }
            
            // Also reached when the queue was already empty, so later callers get a new manager
            // whose isAborted is false.
            EMXDataCmdManager.ResetInstance();
        }

        /// <summary>
        /// True when any queued command is both in background mode and still in progress;
        /// foreground commands never count.
        /// </summary>
        private bool IsBackgroundInProgress()
        {
            foreach (EMXDataUpdateCommand cmd in CommandQueue)
            {
                if (cmd != null && cmd.IsAsyncMode && cmd.IsInProgress)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// cmdIndex is never advanced. Each pass handles CommandQueue[0], and the finally block
        /// removes that command so the next one moves to index 0. Every continue still passes
        /// through finally.
        /// </summary>
        private async void ExecuteCommandQueue()
        {
            for (int cmdIndex = 0; cmdIndex < CommandQueue.Count; )
            {
                EMXDataUpdateCommand cmd = CommandQueue[cmdIndex];
                try
                {
                    if (cmd == null || cmd.CanExecute() == false)
                    {
                        continue;
                    }
                    // below line is for comparison log
                    using (PerfDebugMessager perfFlushDb = new PerfDebugMessager(PerfMessageType.EMXPDBFlushPerf))
                    {
                        ClientApp.FlushProjectDb(true);
                    }
                    if (cmd.IsAsyncMode)
                    {
                        using (PerfDebugMessager perfCopyFile = new PerfDebugMessager(PerfMessageType.EMXAppCopyToPerf))
                        {
                            // A false from BeginAsyncMode skips the command, and the finally block
                            // still removes and disposes it.
                            if (!cmd.BeginAsyncMode())
                            {
                                continue;
                            }
                        }
                        // Captured before the await so the active project can be compared once the
                        // background work finishes.
                        var initProject = ClientGlobalData.GetInstance().GetClientActiveProject();
                        using ( PerfDebugMessager perfBackground = new PerfDebugMessager(PerfMessageType.EMXBackgroundPerf))
                        {
                            await cmd.ExecuteAsyncMode();
                        }
                        // During the await, this instance may have been retired by
                        // CancelBackgroundWork, which already removed and disposed cmd. Breaking
                        // leaves the old queue alone.
                        if (isAborted)
                        {
                            break;
                        }
                        // A command that is no longer in progress, or that failed, is not brought
                        // back to the foreground.
                        if ((cmd != null && cmd.IsInProgress == false)
                            || (cmd != null && cmd.IsFailed))
                        {
                            continue;
                        }
                        // A newer command waiting at index 1, or a command that can no longer run,
                        // makes this result obsolete. EndAsyncMode is skipped and the loop moves
                        // on, although a share sync still copies its background data into the
                        // foreground first.
                        if (cmd != null && (CommandQueue.Count > 1 || !cmd.CanExecute()))
                        {
                            if (cmd.CommandType == EMXDataUpdateCommandType.SHARESYNC)
                            {
                                cmd.TransferBackgroundData2Foreground();
                            }
                            continue;
                        }
                        // The result is applied only if the same project is still active and an
                        // active application exists. For example, a refresh started on project A
                        // is dropped when project B is active after the await.
                        Project.Project finalprj = ClientGlobalData.GetInstance().GetClientActiveProject();
                        //Verify/re-build views when:
                        //User switch the project
                        if (finalprj==null || initProject == null 
                            || finalprj.GetProjectID() != initProject.GetProjectID()
                            || ApplicationMgr.Instance == null||ApplicationMgr.Instance.ActiveApplication ==null)
                        {
                            continue;
                        }
                       
                         using (PerfDebugMessager perfLoading = new PerfDebugMessager(PerfMessageType.EMXUILoadingPerf))
                        {
                            // Reached only after the abort, failure, newer-command and project
                            // checks have all passed.
                            cmd.EndAsyncMode();
                        }
                    }
                    else
                    {
                        // Foreground mode has no newer-command or project checks; the command runs
                        // to completion before the loop continues.
                        cmd.BeginSyncMode();
                        using (PerfDebugMessager perfDebugTimer = new PerfDebugMessager(PerfMessageType.EMXForegroundPerf))
                        {
                            cmd.ExecuteSyncMode();
                        }
                       
                    }
                }
                catch (OperationCanceledException)
                {
                    // Cancellation stops the loop only when the whole manager was aborted. A
                    // cancel caused by a newer command falls through to finally, which removes
                    // this command, and the loop goes on with the next one.
                    if (isAborted)
                    {
                        break;
                    }
                }
                catch (AggregateException)
                {
                    // Task failures wrapped in an AggregateException are handled the same way as
                    // cancellation.
                    if (isAborted)
                    {
                        break;
                    }
                }
                catch (ObjectDisposedException)
                {
                    //if cmd is aborted, in last cmd, executed operation without checking cancelationtoken.
                    // Async task should wait all other EndAsyncMode finish then execute next cmd.
                    //[eg. clear attachment]
                    continue;
                }catch(EMXDataCmdManager.AsyncFailException)
                {
                    // The failure dialog is shown, and the loop goes on with the next command.
                    EMXDataCmdManager.ShowBackgroundFailDlg();
                    continue;
                }
                finally
                {
                    // The Contains check skips commands that CancelBackgroundWork already removed
                    // and disposed. EndCmd runs only for the last command in the queue, so a
                    // command replaced by a newer one is disposed without being ended.
                    if (cmd != null && CommandQueue.Count > 0 && CommandQueue.Contains(cmd))
                    {
                        CommandQueue.Remove(cmd);
                        if (CommandQueue.Count == 0)
                        {
                            cmd.EndCmd();
                        }
                        cmd.Dispose();
                    }
                }
            }
        }

        /// <summary>
        /// Carries no message or data; only its type matters to the catch in ExecuteCommandQueue.
        /// </summary>
        public class AsyncFailException : Exception
        {
            public AsyncFailException() : base() { }
        }

        /// <summary>
        /// Any type other than LOCALREFRESH or SHARESYNC yields null, which the instance
        /// SendCommandToExecute ignores. The callback is set only when one is given.
        /// </summary>
        private static EMXDataUpdateCommand CreateCommand(EMXDataUpdateCommandType cmdType, EMXCommandRunningMode cmdMode = EMXCommandRunningMode.BySetting, CommandEndCallback endCallback = null)
        {
            EMXDataUpdateCommand cmd = null;
            switch (cmdType)
            {
                case EMXDataUpdateCommandType.LOCALREFRESH:
                    cmd = new RefreshUpdateCommand(cmdMode);
                    break;
                case EMXDataUpdateCommandType.SHARESYNC:
                    cmd = new SyncUpdateCommand(cmdMode);
                    break;
                default:
                    return null;
            }
            if (cmd != null && endCallback != null)
            {
                cmd.CommandEndCallback = endCallback;
            }
            return cmd;
        }
        
        /// <summary>
        /// While background work runs, a foreground edit makes a clone of the running command,
        /// marks the clone as veto-checking and queues it.
        /// </summary>
        public void ForegroundAppModified()
        {
            if (IsBackgroundInProgress() == false || CommandQueue.Count <= 0)
            {
                return;
            }
            EMXDataUpdateCommand cmd = CommandQueue[0];
            if (cmd == null)
            {
                return;
            }
            EMXDataUpdateCommand newCmd = cmd.Clone();
            newCmd.IsCheckVeto = true;
            // The running command is cancelled only if it was not itself such a clone. A second
            // edit during a veto-checking run therefore just replaces the pending clone.
            this.SendCommandToExecute(newCmd, !cmd.IsCheckVeto);
            return;
        }

        private static void ShowBackgroundFailDlg()
        {
            TaskDialogUtils.ShowTaskDialog(null, TaskDialogUtils.TaskDialogType.MechatronicsDataUpdateFail);
        }

        /// <summary>
        /// Looks only at the first in-progress command. If it checks veto, the user sees a refresh
        /// or sync dialog: Yes aborts the background work and returns false, and any other answer
        /// leaves it running and returns true. A command that does not check veto is aborted
        /// without asking. With nothing in progress, or on any exception, the result is false.
        /// </summary>
        public static bool CheckBackgroundVeto()
        {
            bool cancel = false;
            try
            { 
            EMXDataCmdManager manager = EMXDataCmdManager.GetInstance();
            bool isAbort = false;
            foreach (EMXDataUpdateCommand cmd in manager.CommandQueue)
            {
                if (cmd != null && cmd.IsInProgress )
                {
                    if (cmd.IsCheckVeto)
                    {
                        TaskDialogUtils.TaskDialogType type2Show = TaskDialogUtils.TaskDialogType.MechatronicsSyncInProgress;
                        if (cmd.CommandType == EMXDataUpdateCommandType.LOCALREFRESH)
                        {
                            type2Show = TaskDialogUtils.TaskDialogType.MechatronicsRefreshInProgress;
                        }
                        int result = TaskDialogUtils.ShowTaskDialog(null, type2Show);
                        cancel = (result != (int)System.Windows.Forms.DialogResult.Yes);
                        isAbort = !cancel;
                    }
                    else
                    {
                        isAbort = true;
                    }
                    break;
                }
                }
            if (isAbort)
            {
                CancelBackgroundWork();
            }
            }
            catch (Exception )
            {
                cancel = false;
            }
            return cancel;
        }

        /// <summary>
        /// Cache for GetAcCoreConsolePath. It is set only on success, so while it is empty each
        /// call searches again.
        /// </summary>
        private static string ACCORECONSOLEPATH = string.Empty;

        /// <summary>
        /// Get "accoreconsole.exe" full path
        /// </summary>
        public static string GetAcCoreConsolePath()
        {
            if (!string.IsNullOrEmpty(ACCORECONSOLEPATH))
            {
                return ACCORECONSOLEPATH;
            }

            try
            {
                string acadRootPath = string.Empty;


                Microsoft.Win32.RegistryKey hkml = Microsoft.Win32.Registry.LocalMachine;
                // The running host's product root key is opened; ACADLocation is tried first and
                // Location is the fallback value.
                Microsoft.Win32.RegistryKey acad = hkml.OpenSubKey(HostApplicationServices.Current.MachineRegistryProductRootKey);
                object objValue = acad.GetValue("ACADLocation");
                if (objValue == null)
                {
                    objValue = acad.GetValue("Location");
                }
                if (acad != null)
                {
                    acad.Close();
                }

                if (objValue != null)
                {
                    acadRootPath = objValue.ToString();
                    if (!string.IsNullOrEmpty(acadRootPath) && !acadRootPath.EndsWith("\\"))
                    {
                        acadRootPath += "\\";
                    }
                }

                if (string.IsNullOrEmpty(acadRootPath))
                {
                    // When the registry gives no folder, the directory of acad.exe found by the
                    // host's file search is used.
                    acadRootPath = Path.GetDirectoryName(HostApplicationServices.Current.FindFile("acad.exe", null, FindFileHint.Default));
                }

                if (string.IsNullOrEmpty(acadRootPath))
                {
                    return string.Empty;
                }

                ACCORECONSOLEPATH = Path.Combine(acadRootPath, @"accoreconsole.exe");
            }
            catch (System.Exception)
            {
                // Any failure, including a missing registry key, yields an empty string and caches
                // nothing.
                return string.Empty;
            }

            return ACCORECONSOLEPATH;
        }

        /// <summary>
        /// Clean the temporary files
        /// </summary>
        public static void CleanTempFiles(string m_tempDbPath, string m_tempPrjPath, string m_tempScriptPath)
        {
            // DeleteIfExists swallows errors, so a file that cannot be deleted is left behind
            // silently and the remaining files are still tried.
            DeleteIfExists(m_tempDbPath);

            DeleteIfExists(m_tempScriptPath);

            DeleteIfExists(m_tempPrjPath);
        }

        /// <summary>
        /// Get the unicode style string
        /// </summary>
        public static string GetUnicodePointString(string originalStr)
        {
            if (string.IsNullOrEmpty(originalStr))
            {
                return string.Empty;
            }

            try
            {
                // UTF-8 uses one byte for each ASCII character and more for any other, so equal
                // lengths mean the string is plain ASCII and is returned unchanged.
                byte[] originalStrBytes = Encoding.UTF8.GetBytes(originalStr);
                if (originalStrBytes.Length == originalStr.Length)
                {
                    return originalStr;
                }
            }
            catch
            {
                return originalStr;
            }

            //For some characters, we need to cast it as uncode chars for accoreconsole.
            StringBuilder resultString = new StringBuilder();
            try
            {
                foreach (char c in originalStr.ToCharArray())
                {
                    if (c > 127) // doesn't do the conversion when meet the ASCII
                    {
                        // Each UTF-16 unit above 127 becomes \U+ followed by four uppercase hex
                        // digits; for example, é (233) becomes \U+00E9. A character outside the
                        // basic plane is written as its two surrogate units.
                        resultString.Append(string.Format(@"\U+{0:X4}", Convert.ToInt32(c)));
                    }
                    else
                    {
                        resultString.Append(c);
                    }
                }
            }
            catch
            {
                return originalStr;
            }

            if (string.IsNullOrEmpty(resultString.ToString()))
            {
                return originalStr;
            }
            return resultString.ToString();
        }

        /// <summary>
        /// Copy the file to temporary folder
        /// </summary>
        public static string CopyFileToTempFolder(string fileFullPath)
        {
            if (string.IsNullOrEmpty(fileFullPath))
            {
                return string.Empty;
            }

            string tempFullPath = string.Empty;
            try
            {
                // The copy keeps the source extension under a random name in the user temp folder
                // and overwrites any file already there. Any error returns an empty string.
                tempFullPath = GetTempFileName(Path.GetExtension(fileFullPath));

                File.Copy(fileFullPath, tempFullPath, true);
            }
            catch
            {
                return string.Empty;
            }

            return tempFullPath;
        }
        
        /// <summary>
        /// Works like CopyFileToTempFolder, but first tries the active project's
        /// CopyWDPWithAbsoluteFilePath. A plain file copy is made only when no project is active or
        /// that call returns false, and a missing source returns an empty string before anything is
        /// copied.
        /// </summary>
        public static string CopyACEProjectFile(string fileFullPath)
        {
            if (string.IsNullOrEmpty(fileFullPath) || !File.Exists(fileFullPath))
            {
                return string.Empty;
            }

            string tempFullPath = string.Empty;
            try
            {
                tempFullPath = GetTempFileName(Path.GetExtension(fileFullPath));
                Project.Project project = ClientGlobalData.GetInstance().GetClientActiveProject();
                if (project != null && project.CopyWDPWithAbsoluteFilePath(tempFullPath))
                {
                    return tempFullPath;
                }
                File.Copy(fileFullPath, tempFullPath, true);
            }
            catch
            {
                return string.Empty;
            }

            return tempFullPath;
        }

        /// <summary>
        /// Returns true when the file is absent or was deleted, and false only when the check or
        /// delete throws. A null or empty path makes File.Exists return false, so the result is
        /// true.
        /// </summary>
        internal static bool DeleteIfExists(string filePath)
        {
            try
            {
                if (File.Exists(filePath))
                {
                    File.Delete(filePath);
                }
            }
            catch
            {
                return false;
            }
            return true;
        }

        internal static string GetTempFileName(string strExtension)
        {
            // Path.ChangeExtension accepts the extension with or without a leading dot.
            string strFileName = Path.GetRandomFileName();
            string tempFileName = Path.ChangeExtension(strFileName, strExtension);

            string strRet = Path.Combine(Path.GetTempPath(), tempFileName);

            // If a file with the random name exists and cannot be deleted, a new GUID joined to
            // strExtension with a dot is used instead, without a second check.
            bool retDel = DeleteIfExists(strRet);
            if (!retDel)
            {
                strRet = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString() + "." + strExtension);
            }

            return strRet;
        }

        // filesCrxLisp should be added in order.
        private static StringCollection _filesCrxLisp = new StringCollection();

        /// <summary>
        /// Build Script File Content for converter2
        /// </summary>
        internal static string BuildScriptContent(string acadPath, string dbFilePath, string PrjFilePath)
        {
            // Filled on the first call and reused afterwards; being static, every later call sees
            // the same six entries in the same order.
            if (_filesCrxLisp.Count < 1)
            {
                _filesCrxLisp.Add("AcePmDefun.crx");
                _filesCrxLisp.Add("WD_Utils.crx");
                _filesCrxLisp.Add("wd_mdb.crx");
                _filesCrxLisp.Add("acade_demandload.fas");
                _filesCrxLisp.Add("acade_demandload2.fas");
                _filesCrxLisp.Add("acade_demandload3.fas");
            }

            StringBuilder resultScript = new StringBuilder(string.Empty);
            foreach (string file in _filesCrxLisp)
            {
                string path = Path.Combine(acadPath, "Acade", file);
                // The path is placed inside an AutoLISP string literal, where a backslash starts
                // an escape, so each \ is doubled.
                string filePath = path.Replace(@"\", @"\\");
                string script = string.Empty;

                // .crx files load through arxload and .fas files through load; any other name adds
                // no line.
                if (file.EndsWith("crx"))
                {
                    script = "(arxload \"" + filePath + "\")";
                }
                else if (file.EndsWith("fas"))
                {
                    script = "(load \"" + filePath + "\")";
                }
                if (!string.IsNullOrEmpty(script))
                {
                    resultScript.AppendLine(script);
                }
            }

            // These defun forms come after the loads, so in the console session they take the
            // place of any same-named functions from the loaded files. ACE_GETACTIVEPROJECT
            // returns PrjFilePath, and wd_pds_get_project_db returns dbFilePath whatever name it
            // is given.
            resultScript.AppendLine("(defun ACE_GETACTIVEPROJECT ()");
            {
                string projectNameScript = "(setq testFRT_projectName \"" + PrjFilePath.Replace(@"\", @"\\") + "\")";
                resultScript.AppendLine(projectNameScript);
                resultScript.AppendLine("testFRT_projectName");
                resultScript.AppendLine(")");
                resultScript.AppendLine("(defun wd_pds_get_project_db (prjname)");
                {
                    string dbNameScript = "(setq testFRT_dbName \"" + dbFilePath.Replace(@"\", @"\\") + "\")";
                    resultScript.AppendLine(dbNameScript);
                    resultScript.AppendLine("testFRT_dbName");
                    resultScript.AppendLine(")");
                    // GBL_wd_prj is set from the redefined project function, then the verify
                    // routine runs, the cache is cleared, and _QUIT ends the console session.
                    resultScript.AppendLine("(setq GBL_wd_prj (ACE_GETACTIVEPROJECT))");

                    resultScript.AppendLine("(wd_mdb2_WFRM2ALL_verify)");

                    resultScript.AppendLine("(WD_CLEAR_CACHE)");

                    resultScript.AppendLine("_QUIT");

                    return resultScript.ToString();
                }
            }
        }

        /// <summary>
        /// Create the script file and return the file path
        /// </summary>
        internal static string CreateScriptFile(string sContent)
        {
            string filePath = string.Empty;

            try
            {
                filePath = GetTempFileName("scr");

                // Encoding.UTF8 makes StreamWriter write a byte order mark before the content.
                TextWriter w = new StreamWriter(filePath, false, Encoding.UTF8);
                w.Write(sContent);
                w.Flush();
                w.Close();
            }
            catch (System.Exception)
            {
            }

            // Errors are swallowed, so the returned path may name a file that was never written,
            // or be empty if no name was made.
            return filePath;
        }

        public static bool IsAsyc()
        {
            // An unset variable or a non-integer value counts as foreground. 0 and 2 mean
            // background, and any other number, such as 1, means foreground.
            object retValue = Autodesk.AutoCAD.ApplicationServices.Core.Application.TryGetSystemVariable(ADMT_ASYNC_SYSVAR);
            if (retValue == null)
            {
                return false;
            }

            int intValue = 0;
            bool retParse = Int32.TryParse(retValue.ToString(), out intValue);
            return retParse && (intValue == 0 || intValue == 2);
        }

        public static bool ShowConsoleWindow()
        {
            object retValue = Autodesk.AutoCAD.ApplicationServices.Core.Application.TryGetSystemVariable(ADMT_ASYNC_SYSVAR);
            if (retValue == null)
            {
                return false;
            }

            int intValue = 0;
            bool retParse = Int32.TryParse(retValue.ToString(), out intValue);
            // Only 2 shows the console, so 0 is background without a console window and 2 is
            // background with one.
            return retParse && intValue == 2;
        }

        public static bool IsPerfLogOutput()
        {
            object retValue = Autodesk.AutoCAD.ApplicationServices.Core.Application.TryGetSystemVariable("QAFLAGS");
            if (retValue == null)
            {
                return false;
            }

            int intValue = 0;
            bool retParse = Int32.TryParse(retValue.ToString(), out intValue);
            // Logging is on only when QAFLAGS is exactly 256. A value combining 256 with other
            // bits, such as 257, leaves it off.
            return retParse && intValue == 256;
        }

        private enum CommandStatus
        {
            Active = 0,
            Queued,
            Overflow,
        }

        /// <summary>
        /// After SendCommandToExecute it holds at most two entries: the command being run at index
        /// 0 and one pending command at index 1.
        /// </summary>
        private Collection<EMXDataUpdateCommand> CommandQueue =
            new Collection<EMXDataUpdateCommand>();

        /// <summary>
        /// Only the singleton reference changes. The old instance keeps its queue and flag, and its
        /// loop, if still awaiting, sees isAborted when it resumes.
        /// </summary>
        private static void ResetInstance()
        {
            m_Instance = new EMXDataCmdManager();
        }

        #endregion
    }
}

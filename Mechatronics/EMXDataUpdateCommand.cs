/*
 * Runs a project data update either in the current session or in the background, and reports how
 * it ended. In the background path, the project database and ACE project file are copied to temp
 * files, and an external console program runs a generated script against those copies. The result
 * is then mapped into a separate application context, which later takes the place of the
 * foreground buffer. Refresh and sync subclasses supply that mapping and their own end-of-command
 * handling. The file also holds a stopwatch that prints elapsed time, two tooltip path converters
 * and a disposable wrapper for a project store connection.
 */
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.Mechatronics.Core;
using System;
using System.IO;
using System.Threading.Tasks;
using System.Threading;
using System.Diagnostics;
using Autodesk.AutoCAD.DatabaseServices;
using System.Windows.Forms;
using Autodesk.AutoCAD.Runtime;
using AceMgdUtils;
using Autodesk.ACE.LispUtil;
using Autodesk.Electrical.Project;
using Autodesk.AutoCAD.EditorInput;

namespace Autodesk.Electrical.Mechatronics
{
    /// <summary>
    /// Fields set in a Begin call are read by the matching Execute call, so one of two call
    /// sequences applies. The sync sequence is BeginSyncMode then ExecuteSyncMode. The async
    /// sequence is BeginAsyncMode, then ExecuteAsyncMode, then EndAsyncMode on success. Both
    /// sequences end with EndCmd and Dispose, and CancelCmd may arrive from another thread while
    /// the background task runs.
    /// </summary>
    public class EMXDataUpdateCommand : IDisposable
    {
        /// <summary>
        /// In sync mode this is the active application itself. In async mode it is a separate
        /// ACEApplication that the worker thread fills and that EndAsyncMode later swaps in.
        /// </summary>
        protected Autodesk.Mechatronics.Core.Application m_appContext = null;
        /// <summary>
        /// Snapshot of the foreground application taken in BeginAsyncMode and replayed into
        /// m_appContext on the worker thread.
        /// </summary>
        private ApplicationStream m_appStream = null;
        protected bool m_isAsync = false;
        /// <summary>
        /// Created only in BeginAsyncMode; while it is null, CheckCancel and CancelCmd do nothing.
        /// </summary>
        protected CancellationTokenSource m_cancelTokenSource;
        /// <summary>
        /// Set true when an Execute method starts and cleared only by CancelCmd, so a false value
        /// at EndCmd means the run was cancelled.
        /// </summary>
        protected bool m_isInProgress = false;
        private Task<string> m_backgroundTask = null;
        protected bool m_bFailed = false;
        protected bool m_bNeedVeto = false;
        protected EMXDataCmdManager.CommandEndCallback m_endCmdCallback = null;
        /// <summary>
        /// -1 means no console process is being tracked; otherwise it holds the id of the running
        /// process so CancelCmd can kill it from another thread.
        /// </summary>
        int m_processRunningId = -1;
        /// <summary>
        /// Dispose deletes the three temp files only when all of these paths are non-empty.
        /// </summary>
        string m_tempDbPath = string.Empty;
        string m_tempPrjPath = string.Empty;
        string m_tempScriptPath = string.Empty;

        /// <summary>
        /// Resolves the running mode once. BySetting reads the manager's setting, and any unlisted
        /// mode value falls back to synchronous.
        /// </summary>
        public EMXDataUpdateCommand(EMXCommandRunningMode mode = EMXCommandRunningMode.BySetting)
        {
            switch (mode)
            {
                case EMXCommandRunningMode.ForceAsynchronous:
                    m_isAsync = true;
                    break;
                case EMXCommandRunningMode.ForceSynchronous:
                    m_isAsync = false;
                    break;
                case EMXCommandRunningMode.BySetting:
                    m_isAsync = EMXDataCmdManager.IsAsyc();
                    break;
                default:
                    m_isAsync = false;
                    break;
            }
        }

        public bool IsAsyncMode
        {
            get { return m_isAsync; }
            // Dispose and CheckCancel read this flag when they run, so changing it after
            // BeginAsyncMode changes which cleanup and cancel checks take place.
            set {m_isAsync = value;} 
        }

        /// <summary>
        /// Cleans up data created during the async update command.
        /// Must be called at end of command, regardless of whether or not the command was cancelled during execution - otherwise temp artifacts will be left around.
        /// </summary>
        public void Dispose()
        {
            // in case of cancellation of the async run, we want to delete the 
            //  existing temp files since they can be rather large.
            if (m_isAsync && !String.IsNullOrEmpty(m_tempDbPath) && !String.IsNullOrEmpty(m_tempPrjPath) && !String.IsNullOrEmpty(m_tempScriptPath))
            {
                EMXDataCmdManager.CleanTempFiles(m_tempDbPath, m_tempPrjPath, m_tempScriptPath);
            }

            if (m_isAsync)
            {
                // Puts back the foreground buffer status that BeginAsyncMode changed and removes
                // its design-loaded handler; removing with a new delegate works because delegates
                // compare equal by target and method.
                GetActiveApplication().SetBufferStatus(ApplicationBufferStatus.AdMtNotUse);
                GetActiveApplication().OnDesignLoaded -= new EventHandler<EventArgs>(EMXDataUpdateCommand_OnDesignLoaded);
            }

            Cursor.Current = Cursors.Default;
        }

        public bool IsInProgress
        {
            get { return m_isInProgress; }
        }

        public bool IsFailed
        {
            get { return m_bFailed;}
        }

        public void BeginSyncMode()
        {
            // Sync mode works directly on the active application, so no copy, stream or token
            // source is made.
            m_appContext = GetActiveApplication();
            Cursor.Current = Cursors.WaitCursor;
        }

        public bool BeginAsyncMode()
        {
            string projName = string.Empty, projPath = string.Empty;
            GetActiveApplication().GetProjectName(ref projName);
            GetActiveApplication().GetProjectPath(ref projPath);
            // Returns false before any state is changed when the foreground has no project name or
            // path.
            if (string.IsNullOrEmpty(projPath) || string.IsNullOrEmpty(projName))
                return false;
           
            // The background context gets the foreground's local store, local project GUID and
            // activation mode, so it opens the same project independently.
            m_appContext = new ACEApplication();
            m_appContext.SetLocalStorePath(ClientApp.getMtLocalStorePath());
            m_appContext.SetProjectLocalGUID(ClientApp.GetAceLocalProjectGuid().ToString());
            m_appContext.SetProjectActivateMode(GetActiveApplication().GetProjectMode());
            if (!m_appContext.OpenProject(projName, projPath))
                return false;
            // The snapshot is taken here on the calling thread, and RunBackgroundWork replays it
            // later on the worker thread.
            m_appStream = GetActiveApplication().CopyToStream();
            m_cancelTokenSource = new CancellationTokenSource();

            // Marks which buffer is foreground and which is background for the length of the run;
            // Dispose resets the foreground to not-in-use.
            GetActiveApplication().SetBufferStatus(ApplicationBufferStatus.AdMtForeground);
            m_appContext.SetBufferStatus(ApplicationBufferStatus.AdMtBackground);


            // Changes to the foreground design during the background run are reported to the
            // manager through this handler.
            GetActiveApplication().OnDesignLoaded += new EventHandler<EventArgs>(EMXDataUpdateCommand_OnDesignLoaded);
         
            // Success of the whole Begin step rests on the project-file copy, because
            // ExecuteAsyncMode cannot build its script without m_tempPrjPath.
            return HandleZeroDocSupport();
        }
        void EMXDataUpdateCommand_OnDesignLoaded(object sender, EventArgs e)
        {
            EMXDataCmdManager.GetInstance().ForegroundAppModified();
        }

        /// <summary>
        /// Called when an asynchronous update command has successfully been executed and the workset is ready to be switched to the main application buffer from the scratch buffer.
        /// 
        /// Cannot be called when in synchronous mode.
        /// 
        /// Precondition: 
        ///     1.) Command has been already been executed successfully in asynchronous mode;
        /// </summary>
        public virtual void EndAsyncMode()
        {
            Cursor.Current = Cursors.WaitCursor;
            // Hands the background context, now filled with updated data, to the application
            // manager as the buffer application.
            ClientGlobalData.GetInstance().MtApplicationMgr.SwitchBufferApplication(m_appContext);
            Cursor.Current = Cursors.Default;
        }

        public virtual bool CanExecute()
        {
            return ClientApp.IsShownLocationPalette();
        }

        /// <summary>
        /// Acts only on an async run that is in progress, and returns true when it cancelled one.
        /// The token is cancelled before the process is killed, so the worker's CheckCancel after
        /// WaitForExit throws instead of reporting the kill's exit code as a failure.
        /// </summary>
        public virtual bool CancelCmd()
        {
            using (new PerfDebugMessager(PerfMessageType.EMXBackgroundCancelPerf))
            {
                if (m_isAsync && m_cancelTokenSource != null && m_isInProgress)
                {
                    // Unhooked first so foreground changes no longer reach the manager once
                    // cancelling starts.
                    GetActiveApplication().OnDesignLoaded -= new EventHandler<EventArgs>(EMXDataUpdateCommand_OnDesignLoaded);
                    m_cancelTokenSource.Cancel();
                    try
                    {
                        // Killing the console process lets the worker's WaitForExit return.
                        KillAcCoreConsoleProcess();
                        if ( null != m_backgroundTask)
                        {
                            // The token passed here is already cancelled, so Wait raises
                            // OperationCanceledException instead of blocking on the task; every
                            // exception type below is caught and dropped.
                            m_backgroundTask.Wait(m_cancelTokenSource.Token);
                        }
                      
                    }
                    catch (OperationCanceledException)
                    {
                        //Suppress!
                    }
                    catch (AggregateException)
                    {
                        //Suppress!
                    }
                    catch (ObjectDisposedException)
                    {
                        //Suppress!
                    }
                    catch (Exception)
                    {
                        //Suppress!
                    }

                    // Cleared so that EndCmd and SendCommandEnd report Cancel.
                    m_isInProgress = false;

                    return true;
                }
                else
                {
                    return false;
                }
            }
        }
        public virtual void EndCmd()
        {
        }


        /// <summary>
        /// Turns a cancel request into an OperationCanceledException. The worker calls it between
        /// steps, and the mapper and application context call it through their events; thrown on
        /// the worker thread, it surfaces at the await in ExecuteAsyncMode.
        /// </summary>
        public void CheckCancel()
        {
            if (m_isAsync && m_cancelTokenSource != null)
            {
                var token = m_cancelTokenSource.Token;
                if (token.IsCancellationRequested)
                {
                    m_cancelTokenSource.Token.ThrowIfCancellationRequested();
                }
            }
        }

        /// <summary>
        /// Hook for subclasses: it receives the live project database path in sync mode, or the
        /// temp copy on the worker thread in async mode.
        /// </summary>
        protected virtual void OnUpdate(string dbPath)
        {
        }

        public string ExecuteSyncMode()
        {
            m_isInProgress = true;
            var resultSet = new ResultBuffer();
            // The first value of the result buffer names the LISP function that Application.Invoke
            // calls.
            resultSet.Add(new TypedValue(5005, "wd_mdb2_WFRM2ALL_verify"));

            Autodesk.AutoCAD.ApplicationServices.Core.Application.Invoke(resultSet);
            Project.Project currentProj = ClientGlobalData.GetInstance().GetClientActiveProject();
            // With no active project, the result is empty and OnUpdate is skipped, but
            // m_isInProgress stays true.
            if (null == currentProj)
                return string.Empty;

            // Called on the caller's thread, so a subclass OnUpdate runs before the database path
            // is returned.
            OnUpdate(currentProj.GetDbFullPath()); 

            return currentProj.GetDbFullPath();
        }

        /// <summary>
        /// Performs the steps required:
        ///  If no drawings are open:
        ///    1.) Backs up the existing mechanical project file, so that the accore program can modify it in advance without affecting the ACE client
        ///    2.) Renames the existing mechanical project file in the ACE client
        ///    3.) Creates an empty mechanical project file for the ACE client to open 
        ///    
        ///  Returns true if these two steps are completed, or if we are in the middle of a drawing.
        ///  
        ///  NOTE: If we are trying to re-run a command that never finished/had an error, the last backup project will be kept to prevent us from
        ///  overwriting the backup with a project that is not valid.
        /// </summary>
        /// <returns>Returns true if the steps are completed or no work is necessary, returns false if the file were not correctly copied.</returns>
        private bool HandleZeroDocSupport()
        {
            //Calls Core API to perform all the necessary steps
            Project.Project prj = ClientGlobalData.GetInstance().GetClientActiveProject();
            // With no active project, BeginAsyncMode fails.
            if (null == prj)
                return false;
            string projID = prj.GetProjectID();
            // Copy keyed by project id; an empty return means the copy failed.
            m_tempPrjPath = EMXDataCmdManager.CopyACEProjectFile(projID);
            return !String.IsNullOrEmpty(m_tempPrjPath);
        }

        /// <summary>
        /// Returns the temp database path on success, or an empty string on any setup failure.
        /// Cancellation and AsyncFailException raised on the worker reach the caller through the
        /// await.
        /// </summary>
        public async Task<string> ExecuteAsyncMode()
        {
            m_isInProgress = true;
            Project.Project currentProj = ClientGlobalData.GetInstance().GetClientActiveProject();
            if (null == currentProj)
                return string.Empty;

            var applicationPath = EMXDataCmdManager.GetAcCoreConsolePath();
            if (!File.Exists(applicationPath)) // no accore.exe
                return string.Empty;

            string origDbPath = currentProj.GetDbFullPath();
            bool bShowConsoleWindow = EMXDataCmdManager.ShowConsoleWindow();

            // The database copy, the script text that points at the console's folder and both temp
            // copies, and the script file are made in that order; a failure shows up as an empty
            // string.
            m_tempDbPath = EMXDataCmdManager.CopyFileToTempFolder(origDbPath);
            string scriptContent = EMXDataCmdManager.BuildScriptContent(Path.GetDirectoryName(applicationPath), m_tempDbPath, m_tempPrjPath);
            m_tempScriptPath = EMXDataCmdManager.CreateScriptFile(scriptContent);

            // Any empty result stops the run before a background task is started.
            if (String.IsNullOrEmpty(m_tempDbPath) || String.IsNullOrEmpty(m_tempPrjPath) ||
                String.IsNullOrEmpty(scriptContent) ||
                String.IsNullOrEmpty(m_tempScriptPath))
            {
                return string.Empty;
            }

            // The UI language is read on the calling thread and passed in, so the worker does not
            // read it itself.
            var taskLocale = AceMgdUtils.General.GetCurrentLanguage();

            // If the token is cancelled before the task starts, Task.Run never runs the delegate
            // and the await throws OperationCanceledException.
            m_backgroundTask = Task.Run(() => RunBackgroundWork(applicationPath, bShowConsoleWindow, taskLocale), m_cancelTokenSource.Token);
            return await m_backgroundTask;
        }

        private string RunBackgroundWork(string applicationPath, bool bShowConsoleWindow, string language)
        {
            // Restores the foreground snapshot into the background context first; without the
            // snapshot or a good restore the run ends with an empty result.
            if (m_appStream == null || !m_appContext.CopyFromStream(m_appStream))
            {
                return string.Empty;
            }

            if (String.IsNullOrEmpty(language))
            {
                language = "en-US";
            }

            // For script path S and language fr-FR the arguments read /s "S" /l fr-FR /product
            // "ACADE".
            var arguments = string.Format("/s \"{0}\" /l {1} /product \"ACADE\"", m_tempScriptPath, language);

            Process p = new Process();
            p.StartInfo.FileName = applicationPath;
            p.StartInfo.Arguments = arguments;
            // UseShellExecute must be false for CreateNoWindow to take effect.
            p.StartInfo.UseShellExecute = false;
            if (bShowConsoleWindow)
            {
                p.StartInfo.CreateNoWindow = false;
            }
            else
            {
                p.StartInfo.CreateNoWindow = true;
            }

            // Checked before Start so that an already cancelled run never launches the console.
            CheckCancel();
            p.Start();
            // Published so that CancelCmd, on another thread, can find and kill the process.
            m_processRunningId = p.Id;

            p.WaitForExit();
            // After a kill by CancelCmd, this throws the cancel before the exit code is looked at.
            CheckCancel();

            if (p.ExitCode != 0)
            {
                // Clears the stored id if the process has exited, then the run is reported as
                // failed by exception.
                CheckProcessStatus();
                throw new EMXDataCmdManager.AsyncFailException();
            }

            m_processRunningId = -1;
            // Maps the temp database on the worker thread, then checks once more so a cancel
            // during mapping does not return a result.
            OnUpdate(m_tempDbPath);
            CheckCancel();
            return m_tempDbPath;
        }

        /// <summary>
        /// GetProcessById throws when no process has that id, and the catch treats that as already
        /// gone by resetting the id.
        /// </summary>
        private void KillAcCoreConsoleProcess()
        {
            try
            {
                if (m_processRunningId > 0)
                {
                    Process pr = Process.GetProcessById(m_processRunningId);
                    if (pr != null)
                    {
                        pr.Kill();
                        m_processRunningId = -1;
                    }
                }
            }
            //This method will throw an exception when attempting to get the process for an id not running, ignore it.
            catch (Exception)
            {
                m_processRunningId = -1;
            }
        }

        /// <summary>
        /// Resets the stored id when the process has exited or can no longer be found, and leaves
        /// it unchanged while it still runs.
        /// </summary>
        private void CheckProcessStatus()
        {
            try
            {
                if (m_processRunningId > 0)
                {
                    Process pr = Process.GetProcessById(m_processRunningId);
                    if (pr == null || pr.HasExited)
                    {
                        m_processRunningId = -1;
                    }
                }
            }
            //This method will throw an exception when attempting to get the process for an id not running, ignore it.
            catch (Exception)
            {
                m_processRunningId = -1;
            }

        }

        /// <summary>
        /// In Zero_Doc support, since we pass a copied Acad project to Accore to update, we should update corresponding information such as "lastSynchronizedTime" to original Acad project when we begin with the foreground document.
        /// </summary>
        public void TransferBackgroundData2Foreground()
        {
            // Applies only to an async run whose background context has a design.
            if (!m_isAsync || m_appContext == null || m_appContext.CurrentDesign == null)
            {
                return;
            }

            var foregroundApp = GetActiveApplication();
            // Skipped when the foreground has no design or is the background context itself, for
            // example after the buffers have been switched.
            if (null == foregroundApp || null == foregroundApp.CurrentDesign || foregroundApp == m_appContext)
            { 
                return ; 
            }

            // Copies the background design's last synchronized time into the foreground design's
            // temporary native value.
            foregroundApp.CurrentDesign.SetTempNativeLastSynchronizedTime(m_appContext.CurrentDesign.GetLastSynchronizedTime());
        }

        /// <summary>
        /// In-progress runs report Fail or Successful according to m_bFailed; runs cleared by
        /// CancelCmd report Cancel. Nothing is sent when no callback was set.
        /// </summary>
        protected void SendCommandEnd()
        {
            if (null != m_endCmdCallback)
            {
                if (m_isInProgress == true)
                {
                    m_endCmdCallback((m_bFailed ? EMXCommandReturnStatus.Fail : EMXCommandReturnStatus.Successful));
                }
                else  
                {    
                    m_endCmdCallback(EMXCommandReturnStatus.Cancel);
                }
            }
        }

        public EMXDataCmdManager.CommandEndCallback CommandEndCallback
        {
            set
            {
                // Null is ignored, so once a callback is set it cannot be cleared through this
                // setter.
                if (null != value)
                {
                    m_endCmdCallback = value;
                }
            }
        }

        protected Autodesk.Mechatronics.Core.Application GetActiveApplication()
        {
            return ClientGlobalData.GetInstance().MtApplicationMgr.ActiveApplication;
        }

        /// <summary>
        /// Returns a fresh command of the same type in BySetting mode; no state of this instance is
        /// carried over.
        /// </summary>
        public virtual EMXDataUpdateCommand Clone()
        {
            return new EMXDataUpdateCommand(EMXCommandRunningMode.BySetting);
        }

        public virtual bool IsCheckVeto
        {
            get { return m_bNeedVeto; }
            set { m_bNeedVeto = value; }
        }

        public virtual EMXDataUpdateCommandType CommandType
        {
            get { return EMXDataUpdateCommandType.LOCALREFRESH; }
        }
    }

    /// <summary>
    /// Maps a project database into the application context's documents, and ends the refresh UI
    /// when the command finishes.
    /// </summary>
    public class RefreshUpdateCommand : EMXDataUpdateCommand
    {
        public RefreshUpdateCommand(EMXCommandRunningMode mode = EMXCommandRunningMode.BySetting)
            : base(mode)
        { 
        }

        public override EMXDataUpdateCommand Clone()
        {
            return new RefreshUpdateCommand(EMXCommandRunningMode.BySetting);
        }

        /// <summary>
        /// The refresh UI is always ended, but the timestamp is stamped only when the run was not
        /// cancelled.
        /// </summary>
        public override void EndCmd()
        {
            ClientApp.EndRefreshUI();
            if (m_isInProgress)
            {
                ClientApp.SetRefreshTimestamp();
            }
        }

        protected override void OnUpdate(string dbPath)
        {
            Project.Project p = ClientGlobalData.GetInstance().GetClientActiveProject();
            // Does nothing without a path, a context or an active project.
            if (string.IsNullOrEmpty(dbPath) || null == m_appContext || null == p)
            {
                return;
            }
            DsToMtCoreDataMapper dataMapper = new DsToMtCoreDataMapper(dbPath);
            dataMapper.CatalogDbPath = LispUtil.getCatalogFile();
            dataMapper.AltCatalogDbPath = ProjectUtil.GetAltCatalogFile();
            if (m_isAsync)
            {
                // In async mode the mapper raises this event while it works, and the handler
                // throws to abort the mapping when cancel was requested.
                dataMapper.OnCheckCancel += new EventHandler<EventArgs>(dataMapper_OnCheckCancel);
            }
            dataMapper.UpdateMtDataStore();
            CheckCancel();// this check is necessary. We don't want to update documents if the task has been canceled after that last check inside UpdateMtDataStore()
            // Pushes the mapped drawing and connection sets, with the project's file ids, into
            // m_appContext; in async mode that is the background context.
            m_appContext.UpdateDocuments(dataMapper.DrawingDataSet, dataMapper.ConnectionDataSet, p.GetFileIds());
        }

        void dataMapper_OnCheckCancel(object sender, EventArgs e)
        {
            CheckCancel();
        }
    }

    /// <summary>
    /// Adds a snapshot sync after the refresh mapping, and reports success, failure or cancel
    /// through the callback and the sync UI.
    /// </summary>
    public class SyncUpdateCommand : RefreshUpdateCommand
    {
        public SyncUpdateCommand(EMXCommandRunningMode mode = EMXCommandRunningMode.BySetting)
            : base(mode)
        { 
        }

        public override EMXDataUpdateCommand Clone()
        {
            return new SyncUpdateCommand(EMXCommandRunningMode.BySetting);
        }

        public override bool CanExecute()
        {
            
            // The command is refused when offline, when the location palette is not shown, or when
            // the link file is not valid.
            if  (ClientApp.IsOffline() ||
                !base.CanExecute() ||
                !ClientApp.IsValidLinkFile())
            {
                //disable "Show in Mechanical project"
                NavManager navMgr = ClientGlobalData.GetInstance().ClientNavMgr;
                // In ACE local mode, or without a navigation manager, the command is refused
                // without changing the location view.
                if (null == navMgr || GetActiveApplication().IsACELocalMode())
                    return false;
                navMgr.SetLocationViewStatus(NavManager.LocationViewStatus.LocationExpanding);

                return false;
            }

            return true;
        }

        /// <summary>
        /// Runs the refresh mapping, then the snapshot sync; m_bFailed is true for any error code
        /// other than OK.
        /// </summary>
        protected override void OnUpdate(string dbPath)
        {
            if (string.IsNullOrEmpty(dbPath) || null == m_appContext)
            {
                return;
            }
            base.OnUpdate(dbPath);
            if (m_isAsync)
            {
                // Hooked after mapping and before syncSnapshot, so a cancel during the snapshot
                // throws through CheckCancel; EndCmd unhooks it.
                m_appContext.OnBufferAppCancelCheck += new EventHandler<EventArgs>(m_appContext_OnBufferAppCancelCheck);
            }
            m_bFailed = AdMtErrorCodeMgd.ACE_EMS_OK != m_appContext.syncSnapshot();
        }

        private void ShowVersionMismatchSyncFailureMessage()
        {
            // A message is shown only when the context reports a mismatched version; it shows this
            // build's version string and the other one.
            EMXVersionMgd v = m_appContext.getMismatchedVersion();
            if (null != v)
            {
                MDBAccessWrap accessProvider = new MDBAccessWrap();
                String emxVersionStr = (new EMXVersionMgd()).getCurrentVersionStr();
                String otherVersionStr = v.getCurrentVersionStr();
                accessProvider.showEMXVersionError("mt_our_version_details", emxVersionStr, "mt_their_version_details", otherVersionStr);
            }
        }

        /// <summary>
        /// Steps run in this order: unhook the cancel handler, show the failure UI, notify the
        /// callback, then end the sync UI with the same Successful, Fail or Cancel status.
        /// </summary>
        public override void EndCmd()
        {
            if (m_isAsync && null != m_appContext)
            {
                m_appContext.OnBufferAppCancelCheck -= new EventHandler<EventArgs>(m_appContext_OnBufferAppCancelCheck);
            }
            if (m_bFailed)
            {
                // when failed to sync, enable "Show in Mechanical project" button
                NavManager navMgr = ClientGlobalData.GetInstance().ClientNavMgr;
                if (null != navMgr)
                    navMgr.SetLocationViewStatus(NavManager.LocationViewStatus.LocationExpanding);
               
                ShowVersionMismatchSyncFailureMessage();
            }
            SendCommandEnd();
            ClientApp.EndSyncUI(m_isInProgress ? (m_bFailed ? EMXCommandReturnStatus.Fail : EMXCommandReturnStatus.Successful) : EMXCommandReturnStatus.Cancel);
        }

        public override bool IsCheckVeto
        {
            // Always true; the inherited setter still stores m_bNeedVeto, but this getter ignores
            // it.
            get {return true;}
        }

        public override EMXDataUpdateCommandType CommandType
        {
            get { return EMXDataUpdateCommandType.SHARESYNC; }
        }

        void m_appContext_OnBufferAppCancelCheck(object sender, EventArgs e)
        {
            CheckCancel();
        }

    }

    /// <summary>
    /// A Class for measuring time, prints out time to the AutoCAD console in the Dispose() method, and stops the timer from further measurement.
    /// </summary>
    public class PerfDebugMessager : IDisposable
    {
        /// <summary>
        /// Null when perf logging is off, which makes Dispose print nothing.
        /// </summary>
        private Stopwatch _stopWatch;
        private PerfMessageType _messageType;

        /// <summary>
        /// Timing starts only when the manager enables perf log output.
        /// </summary>
        public PerfDebugMessager(PerfMessageType messageType)
        {
            if (!EMXDataCmdManager.IsPerfLogOutput())
            {
                _stopWatch = null;
                return;
            }

            if (_stopWatch == null)
            {
                _stopWatch = new Stopwatch();
            }
            _messageType = messageType;
            _stopWatch.Start();
        }

        /// <summary>
        /// Prints the elapsed time once and then drops the stopwatch, so a second Dispose does
        /// nothing. For example, 1 minute 5.2 seconds prints as 01(m)05(s)200(ms), and 3.045
        /// seconds as 03(s)045(ms).
        /// </summary>
        public void Dispose()
        {
            if (_stopWatch == null)
            { 
                return;
            }
            _stopWatch.Stop();
            var ts = _stopWatch.Elapsed;
            string result = string.Empty;
            if (ts.Hours > 0)
            {
                result = string.Format("{0:00}(h){1:00}(m){2:00}(s){3:000}(ms)", ts.Hours, ts.Minutes, ts.Seconds, ts.Milliseconds);
            }
            else if (ts.Minutes > 0)
            {
                result = string.Format("{0:00}(m){1:00}(s){2:000}(ms)", ts.Minutes, ts.Seconds, ts.Milliseconds);
            }
            else
            {
                result = string.Format("{0:00}(s){1:000}(ms)", ts.Seconds, ts.Milliseconds);
            }

            // Output is written to the active document's editor; with no document open, the time
            // is measured but not shown.
            if (null != Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument)
            {
                Editor ed = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Editor;
                if (null != ed)
                {
                    ed.WriteMessage("\n" + _messageType.ToString() + ": " + result + "\n");
                }
            }

            _stopWatch = null;
        }

    }

    /// <summary>
    /// Binding converter that joins a folder value and a file name value into one tooltip path.
    /// </summary>
    class FullPathTooltipConverter : System.Windows.Data.IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Returns UnsetValue unless there are exactly two values and neither is unset.
            if (values.Length == 2 && 
                !ReferenceEquals(values[0], System.Windows.DependencyProperty.UnsetValue) &&
                !ReferenceEquals(values[1], System.Windows.DependencyProperty.UnsetValue))
            {
                string path = values[0] as string;
                string basename = values[1] as string;
                if (path == null)
                    path = string.Empty;
                if (basename == null)
                    basename = string.Empty;

                // Null inputs become empty strings. Path.Combine joins "dir" and "a.dwg" as
                // dir\a.dwg, returns the second part alone when it is rooted, and gives an empty
                // result for two empty parts, which becomes null here.
                string fullname = Path.Combine(path, basename);
                if (String.IsNullOrWhiteSpace(fullname))
                {
                    return null;
                }
                return fullname;
            }
            return System.Windows.DependencyProperty.UnsetValue;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException("Cannot convert back in FullPathTooltipConverter");
        }
    }
    /// <summary>
    /// Same join rules as FullPathTooltipConverter, with the mechanical project file extension
    /// added to a non-blank result.
    /// </summary>
    class MtFullPathTooltipConverter : System.Windows.Data.IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (values.Length == 2 &&
                !ReferenceEquals(values[0], System.Windows.DependencyProperty.UnsetValue) &&
                !ReferenceEquals(values[1], System.Windows.DependencyProperty.UnsetValue))
            {
                string path = values[0] as string;
                string basename = values[1] as string;
                if (path == null)
                    path = string.Empty;
                if (basename == null)
                    basename = string.Empty;

                string fullname = Path.Combine(path, basename);
                if (String.IsNullOrWhiteSpace(fullname))
                {
                    return null;
                }
                fullname = fullname + ClientApp.GetMtProjectFileExtension(true);
                return fullname;
            }
            return System.Windows.DependencyProperty.UnsetValue;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException("Cannot convert back in MtFullPathTooltipConverter");
        }
    }
    /// <summary>
    /// Connects to a project store with its category evaluator set up, and disconnects it on
    /// Dispose.
    /// </summary>
    class ProjectStoreHelper : IDisposable
    {
        Electrical.Database.ProjectStore _projStore;

        /// <summary>
        /// When connect fails, _projStore stays null, so callers must check ProjectStore for null
        /// before using it.
        /// </summary>
        private ProjectStoreHelper(string dbPath, string catalogPath, string altCatalogPath)
        {
            var store = new Electrical.Database.ProjectStore(dbPath);
            store.initCategoryEvaluator(catalogPath, altCatalogPath);
            if (store.connect())
                _projStore = store;
        }
        public static ProjectStoreHelper CreateInstance(string dbPath, string catalogPath, string altCatalogPath)
        {
            // Returns null for an empty database path, without trying to connect.
            if (string.IsNullOrEmpty(dbPath))
                return null;
            return new ProjectStoreHelper(dbPath, catalogPath, altCatalogPath);
        }
        public Electrical.Database.ProjectStore ProjectStore { get { return _projStore; } }
        public void Dispose()
        {
            // Disconnects once; the field is then cleared, so a second Dispose does nothing.
            if (null != _projStore)
            {
                _projStore.disconnect();
                _projStore = null;
            }
        }
    }
}

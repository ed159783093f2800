using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Autodesk.Mechatronics.Core;

namespace Autodesk.Electrical.Mechatronics
{
    /// <summary>
    /// The mechatronics client of ACE: joins the active ACE project to the mechatronics project it is linked to
    /// (the link file) and runs the EMX data update commands in that environment.
    /// </summary>
    public static class ClientApp
    {
        /// <summary>
        /// Success is an alias with the same value as Succeed, so the two compare equal.
        /// </summary>
        public enum ErrorCode
        {
            Succeed,
            Success = Succeed,
            InvalidFileName,
            InvalidFolderName,
            FailToCreateMechatronicsProjectLink,
            FailToLinkMechatronicsProject,
            FailToLinkMechatronicsProject_FileAlreadyLinked,
            FailToUnlinkMechatronicsProject,
            FailToRelinkMechatronicsProject
        }

        /// <summary>
        /// The files taken by LockProjectFiles in this process. Contains is case-sensitive, so
        /// paths that differ only in case are separate entries.
        /// </summary>
        private static Collection<string> _lockedFiles = new Collection<string>();

        #region Environment

        /// <summary>
        /// Asks whether a running background refresh/sync may be aborted; true = the caller stops.
        /// </summary>
        public static void OnBackgroundVetoCheck(ref bool cancel)
        {
            cancel = EMXDataCmdManager.CheckBackgroundVeto();
        }

        /// <summary>
        /// Enters the environment of the active project: the active mechatronics application opens the linked
        /// mechatronics project and shares it (else it works on the project's own, local data), then the given
        /// data update runs.
        /// </summary>
        public static void EnterAceProjectEnvironment(EMXDataUpdateCommandType cmdType)
        {
            Project.Project prj = ClientGlobalData.GetInstance().GetClientActiveProject();
            Application app = ApplicationMgr.Instance.ActiveApplication;
            if (null == prj || null == app)
                return;

            // The store path and GUID are set before OpenProject. The open then uses the stored
            // link or, when unlinked, null name and folder.
            app.SetLocalStorePath(getMtLocalStorePath());
            app.SetProjectLocalGUID(GetAceLocalProjectGuid().ToString());
            string mtPrjPath = string.Empty, mtPrjKey = string.Empty;
            // The stored path has no extension, so GetFileName yields the bare name that
            // OpenProject expects.
            bool linked = prj.GetProjectData(ref mtPrjPath, ref mtPrjKey, false);
            app.SetProjectActivateMode(linked ? ProjectActivateMode.Shared : ProjectActivateMode.AceLocal);
            app.OpenProject(linked ? Path.GetFileName(mtPrjPath) : null, linked ? Path.GetDirectoryName(mtPrjPath) : null);

            EMXDataCmdManager.SendCommandToExecute(cmdType);
        }

        /// <summary>
        /// Leaves the linked environment (after an unlink): a new, unlinked application becomes the active one.
        /// </summary>
        public static void ExitMtEnvironment()
        {
            ApplicationMgr.Instance.SwitchBufferApplication(new ACEApplication());
        }

        /// <summary>
        /// The project database is written directly in this host; ACE keeps no cached changes to flush.
        /// </summary>
        public static void FlushProjectDb(bool bForce)
        {
        }

        /// <summary>
        /// The local mechatronics store of the active project: its project folder.
        /// </summary>
        public static string getMtLocalStorePath()
        {
            Project.Project prj = ClientGlobalData.GetInstance().GetClientActiveProject();
            // The project ID is the path of the project file, so this is that file's folder. It is
            // empty when no project is active.
            return null == prj ? string.Empty : Path.GetDirectoryName(prj.GetProjectID());
        }

        /// <summary>
        /// A GUID that stays the same for the active project file.
        /// </summary>
        public static Guid GetAceLocalProjectGuid()
        {
            Project.Project prj = ClientGlobalData.GetInstance().GetClientActiveProject();
            if (null == prj)
                return Guid.Empty;
            // MD5 gives exactly the 16 bytes a Guid needs. Upper-casing first makes paths that
            // differ only in case map to the same GUID.
            return new Guid(MD5.HashData(Encoding.UTF8.GetBytes(prj.GetProjectID().ToUpperInvariant())));
        }

        /// <summary>
        /// The data update commands run only while the location view (sysvar AELOCATIONVIEW) is shown.
        /// </summary>
        public static bool IsShownLocationPalette()
        {
            return UIUtils.IsAeLocationViewEnabled();
        }

        public static void EndRefreshUI()
        {
            WriteMessage("Mechatronics data refresh ended.");
        }

        public static void SetRefreshTimestamp()
        {
            WriteMessage("Mechatronics data refreshed at " + DateTime.Now + ".");
        }

        /// <summary>
        /// Ends a synchronization; that of a linked project adds its result to the project's synchronization log
        /// (&lt;ApplicationData&gt;/Autodesk/&lt;mechatronics project name&gt;.log, which the project properties open).
        /// </summary>
        public static void EndSyncUI(EMXCommandReturnStatus status)
        {
            WriteMessage("Mechatronics data synchronization ended.");
            string linkFile = GetActiveLinkFile();
            // Only a linked project writes to the log.
            if (string.IsNullOrEmpty(linkFile))
                return;
            string logFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Autodesk");
            Directory.CreateDirectory(logFolder);
            // The log is named after the link file. Example: a link file Line1 with the
            // mechatronics extension logs to <ApplicationData>\Autodesk\Line1.log.
            File.AppendAllText(Path.Combine(logFolder, Path.GetFileNameWithoutExtension(linkFile) + ".log"),
                               DateTime.Now + " " + ClientGlobalData.GetInstance().GetClientActiveProject().GetProjectID() + ": " + status + Environment.NewLine);
        }

        public static void SyncStatusForAddin(EMXCommandReturnStatus status)
        {
            WriteMessage("AEMTSYNCFG: " + status);
        }

        /// <summary>
        /// Continues a component insertion started from the component browser. Nothing in this plug-in starts
        /// one, so there is nothing pending to continue.
        /// </summary>
        public static void ContinueInsertFromCB()
        {
        }

        #endregion

        #region Link file

        /// <summary>
        /// Extension of the mechatronics link file: with the dot, or as the file dialog takes it.
        /// </summary>
        public static string GetMtProjectFileExtension(bool withDot)
        {
            // TrimStart removes every leading dot.
            return withDot ? Application.ProjectFileExtension : Application.ProjectFileExtension.TrimStart('.');
        }

        /// <summary>
        /// Opens the mechatronics project "folder\name" (without extension); null if it cannot be opened.
        /// </summary>
        public static ACEApplication GetMtProject(string dirAndName)
        {
            // dirAndName carries no extension; the extension is appended for the existence check.
            if (string.IsNullOrEmpty(dirAndName) || !File.Exists(dirAndName + GetMtProjectFileExtension(true)))
                return null;
            ACEApplication app = new ACEApplication();
            app.SetProjectLocalGUID(GetAceLocalProjectGuid().ToString());
            if (app.OpenProject(Path.GetFileName(dirAndName), Path.GetDirectoryName(dirAndName)))
                return app;
            // When the open fails the application is disposed here, so callers own only the
            // instances that are returned.
            app.Dispose();
            return null;
        }

        /// <summary>
        /// The link file belongs to this project: it names the ACE project that the key (stored with the link) names.
        /// </summary>
        public static bool IsMatchingMtApp(ACEApplication mtApp, string key)
        {
            string aceProject = null;
            // A null application or an unreadable logical name gives false. The key is compared
            // ignoring case.
            return null != mtApp && mtApp.GetLogicalProjectName(ref aceProject) &&
                   string.Equals(aceProject, key, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// The folder of the active project's link file cannot be reached.
        /// </summary>
        public static bool IsOffline()
        {
            string linkFile = GetActiveLinkFile();
            // An unlinked project is never offline. A missing link file in a folder that exists is
            // not offline either.
            return !string.IsNullOrEmpty(linkFile) && !Directory.Exists(Path.GetDirectoryName(linkFile));
        }

        /// <summary>
        /// The active project is linked and its link file is there.
        /// </summary>
        public static bool IsValidLinkFile()
        {
            string linkFile = GetActiveLinkFile();
            return !string.IsNullOrEmpty(linkFile) && File.Exists(linkFile);
        }

        /// <summary>
        /// Writes the ACE project's details (its project file) into the link, and the key into the project.
        /// </summary>
        public static void UpdateMtProjectDetails(ACEApplication mtApp, Project.Project prj)
        {
            string name = null, path = null;
            // Nothing is written unless the link's name and path can both be read.
            if (null == mtApp || null == prj || !mtApp.GetProjectName(ref name) || !mtApp.GetProjectPath(ref path))
                return;
            // The link is saved first, then the project stores the folder+name without extension,
            // plus the project ID as its key.
            mtApp.SetLogicalProjectName(prj.GetProjectID());
            mtApp.SaveProject();
            prj.SetProjectData(Path.Combine(path, name), prj.GetProjectID());
        }

        public static ErrorCode CreateMtProject(string name, string folder, Project.Project prj)
        {
            if (string.IsNullOrEmpty(name) || name.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
                return ErrorCode.InvalidFileName;
            if (string.IsNullOrEmpty(folder) || folder.IndexOfAny(Path.GetInvalidPathChars()) >= 0 || !Directory.Exists(folder))
                return ErrorCode.InvalidFolderName;
            // An existing link file is never overwritten.
            if (null == prj || File.Exists(Path.Combine(folder, name) + GetMtProjectFileExtension(true)))
                return ErrorCode.FailToCreateMechatronicsProjectLink;

            using (ACEApplication mtApp = new ACEApplication())
            {
                // a link file that is not there is not opened, but saving creates it
                mtApp.SetProjectLocalGUID(GetAceLocalProjectGuid().ToString());
                mtApp.OpenProject(name, folder);
                UpdateMtProjectDetails(mtApp, prj);
            }
            // OpenProject's result is ignored, so success is judged by whether saving created the
            // file.
            return File.Exists(Path.Combine(folder, name) + GetMtProjectFileExtension(true)) ? ErrorCode.Succeed : ErrorCode.FailToCreateMechatronicsProjectLink;
        }

        public static ErrorCode LinkMtProject(string name, string folder, Project.Project prj)
        {
            using (ACEApplication mtApp = GetMtProject(Path.Combine(folder, name)))
            {
                if (null == mtApp || null == prj)
                    return ErrorCode.FailToLinkMechatronicsProject;
                // the other side of the link file is already another ACE project
                string otherProject = null;
                // Only blocks when the other project file still exists, has this project's
                // extension and is a different path (case-insensitive). A link whose project file
                // is gone can therefore be taken over.
                if (mtApp.GetPhysicalProjectName(ref otherProject) && File.Exists(otherProject) &&
                    string.Equals(Path.GetExtension(otherProject), Path.GetExtension(prj.GetProjectID()), StringComparison.OrdinalIgnoreCase) &&
                    !string.Equals(otherProject, prj.GetProjectID(), StringComparison.OrdinalIgnoreCase))
                    return ErrorCode.FailToLinkMechatronicsProject_FileAlreadyLinked;
                UpdateMtProjectDetails(mtApp, prj);
            }
            return ErrorCode.Succeed;
        }

        public static ErrorCode UnlinkMtProject(string mtName, string mtFolder, Project.Project prj)
        {
            // The project side is cleared first. If that fails, the link file is left untouched.
            if (null == prj || !prj.SetProjectData(null, null))
                return ErrorCode.FailToUnlinkMechatronicsProject;
            using (ACEApplication mtApp = GetMtProject(Path.Combine(mtFolder, mtName)))
            {
                // A missing link file still counts as success, since the project no longer refers
                // to it.
                if (null != mtApp)
                {
                    mtApp.SetLogicalProjectName(string.Empty);
                    mtApp.SaveProject();
                }
            }
            return ErrorCode.Succeed;
        }

        public static ErrorCode RelinkMtProject(string linkFile, Project.Project prj)
        {
            // The link file path includes the extension. Example: "D:\mt\Line1.ext" becomes
            // "D:\mt\Line1".
            string dirAndName = Path.Combine(Path.GetDirectoryName(linkFile), Path.GetFileNameWithoutExtension(linkFile));
            using (ACEApplication mtApp = GetMtProject(dirAndName))
            {
                if (null == mtApp || null == prj)
                    return ErrorCode.FailToRelinkMechatronicsProject;
                UpdateMtProjectDetails(mtApp, prj);
            }
            return ErrorCode.Succeed;
        }

        #endregion

        #region Project files

        /// <summary>
        /// Takes the active project file and its link file for the link setup (those that can be written).
        /// </summary>
        public static void LockProjectFiles(ref Collection<string> lockedFiles)
        {
            Project.Project prj = ClientGlobalData.GetInstance().GetClientActiveProject();
            if (null == prj)
                return;
            foreach (string file in new[] { prj.GetProjectID(), GetActiveLinkFile() })
            {
                // Only existing, writable files not already taken are added, and they go into both
                // the shared list and the caller's list.
                if (!string.IsNullOrEmpty(file) && File.Exists(file) && !_lockedFiles.Contains(file) &&
                    (File.GetAttributes(file) & FileAttributes.ReadOnly) == 0)
                {
                    _lockedFiles.Add(file);
                    lockedFiles.Add(file);
                }
            }
        }

        public static void UnlockProjectFiles(Collection<string> lockedFiles)
        {
            // Only the caller's own files are released; files taken by other callers stay in the
            // list.
            foreach (string file in lockedFiles)
                _lockedFiles.Remove(file);
        }

        /// <summary>
        /// The link setup may change the active project only while its project file is taken; the user is told when it is not.
        /// </summary>
        public static bool EnsureFilesLockedBeforeLinkSetup()
        {
            Project.Project prj = ClientGlobalData.GetInstance().GetClientActiveProject();
            bool locked = null != prj && _lockedFiles.Contains(prj.GetProjectID());
            // With no active project this returns false without showing a dialog.
            if (null != prj && !locked)
                TaskDialogUtils.ShowTaskDialog(null, TaskDialogUtils.TaskDialogType.MechatronicsVaultWdpWriteAccessDenied);
            return locked;
        }

        #endregion

        private static string GetActiveLinkFile()
        {
            Project.Project prj = ClientGlobalData.GetInstance().GetClientActiveProject();
            string mtPrjPath = string.Empty, mtPrjKey = string.Empty;
            if (null == prj || !prj.GetProjectData(ref mtPrjPath, ref mtPrjKey, false))
                return string.Empty;
            // Empty when no project is active or the project is not linked.
            return mtPrjPath + GetMtProjectFileExtension(true);
        }

        private static void WriteMessage(string message)
        {
            var doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            // With no active document the message is dropped.
            if (null != doc && null != doc.Editor)
                doc.Editor.WriteMessage("\n" + message + "\n");
        }
    }
}

/*
 * Registers the mechatronics application with the manager if none is active yet, enters the active
 * project's environment at load, and repeats that check on each document lock-mode change.
 * _enteredProject holds the project id last entered, so EnterActiveProject runs the local refresh
 * only when the active project differs from it. Terminate unhooks the handler that Initialize
 * hooks.
 */
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.Runtime;
using Autodesk.Mechatronics.Core;

namespace Autodesk.Electrical.Mechatronics
{
    /// <summary>
    /// Start of the mechatronics plug-in: creates the mechatronics application and enters the
    /// environment of the active project, again whenever a command starts on another active project.
    /// </summary>
    public class ClientExtApp : IExtensionApplication
    {
        /// <summary>
        /// Project file path last entered, or null when none has been entered.
        /// </summary>
        private string _enteredProject;

        public void Initialize()
        {
            ApplicationMgr mgr = ClientGlobalData.GetInstance().MtApplicationMgr;
            if (null == mgr.ActiveApplication)
                mgr.SwitchBufferApplication(new ACEApplication());
            EnterActiveProject();
            Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.DocumentLockModeChanged += OnDocumentLockModeChanged;
        }

        public void Terminate()
        {
            Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.DocumentLockModeChanged -= OnDocumentLockModeChanged;
        }

        private void OnDocumentLockModeChanged(object sender, DocumentLockModeChangedEventArgs e)
        {
            EnterActiveProject();
        }

        private void EnterActiveProject()
        {
            Project.Project prj = ClientGlobalData.GetInstance().GetClientActiveProject();
            string projectId = null == prj ? null : prj.GetProjectID();
            // With no active project at load, both ids are null, so nothing is entered until a
            // project becomes active.
            if (projectId == _enteredProject)
                return;
            _enteredProject = projectId;
            ClientApp.EnterAceProjectEnvironment(EMXDataUpdateCommandType.LOCALREFRESH);
        }
    }
}

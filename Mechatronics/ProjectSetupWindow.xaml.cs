/*
 * Runs a dialog that links the project passed in through ACEProject to a link file, either by
 * creating one in a child dialog or by picking an existing one. Both command handlers first
 * require ClientApp.EnsureFilesLockedBeforeLinkSetup to pass, and both do nothing until ACEProject
 * has been set, so the caller must assign it before showing the window. A successful link closes
 * this window with DialogResult true. The two known link failures show a task dialog and leave the
 * window open.
 */
using System.Collections.Generic;
using System.Windows;
using System.IO;

using Autodesk.Electrical.Project;
using AceCommonWrapper;

namespace Autodesk.Electrical.Mechatronics
{
    public partial class ProjectSetupWindow : Window
    {
        /// <summary>
        /// Written only through the write-only ACEProject property; while it is null both link
        /// handlers return without doing anything.
        /// </summary>
        Project.Project _aceProject;

        // Constructor
        public ProjectSetupWindow()
        {
            InitializeComponent();
        }

        public Project.Project ACEProject { set { _aceProject = value; } }

        /// <summary>
        /// Shows ProjectCreateWindow as an owned modal child. This window closes with true only
        /// when the child returns true, so cancelling the child leaves this window open.
        /// </summary>
        private void CreateMtProjectLink(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            // When the lock check fails, nothing further runs here and the window stays open.
            if (!ClientApp.EnsureFilesLockedBeforeLinkSetup())
                return;

            if (_aceProject != null)
            {
                ProjectCreateWindow projectCreateWindow = new ProjectCreateWindow();
                projectCreateWindow.ACEProject = _aceProject;
                projectCreateWindow.Owner = this;

                bool? res = projectCreateWindow.ShowDialog();
                // ShowDialog returns bool?; both null and false count as not confirmed.
                if(res.HasValue && res.Value == true)
                {
                    this.DialogResult = true;
                    this.Close();
                }
            }
        }


        /// <summary>
        /// Browses for an existing link file, splits its path, asks ClientApp.LinkMtProject to link
        /// it to the held project, and acts on the returned error code.
        /// </summary>
        private void LinkToMtProject(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            if (!ClientApp.EnsureFilesLockedBeforeLinkSetup())
                return;

            if (_aceProject != null)
            {
                string fileName = string.Empty;
                // BrowseMtLinkFile has already checked the extension and reported an invalid file
                // itself; it returns false when the user cancels or the file is rejected.
                if (UIUtils.BrowseMtLinkFile(this, out fileName))
                {
                    if (!string.IsNullOrEmpty(fileName))
                    {
                        // For example, "D:\work\Line1.abc" gives project name "Line1", folder
                        // "D:\work" and link file name "Line1.abc".
                        string mtProjectName = Path.GetFileNameWithoutExtension(fileName);
                        string mtProjectFolder = Path.GetDirectoryName(fileName);
                        string mtLinkFileName = Path.GetFileName(fileName);
                        string mtProjectExtension = Path.GetExtension(fileName);
                        if (!string.IsNullOrEmpty(mtProjectName) &&
                            !string.IsNullOrEmpty(mtProjectFolder))
                        {
                            ClientApp.ErrorCode errCode = ClientApp.LinkMtProject(mtProjectName, mtProjectFolder, _aceProject);

                            if (errCode == ClientApp.ErrorCode.Success)
                            {
                                // The dialog is closed first, and only then is the project
                                // environment entered with a SHARESYNC data update.
                                this.DialogResult = true;
                                this.Close();

                                ClientApp.EnterAceProjectEnvironment(EMXDataUpdateCommandType.SHARESYNC);
                            }
                            else if (errCode == ClientApp.ErrorCode.FailToLinkMechatronicsProject)
                            {
                                // Only the file-name part of the project ID is shown in the
                                // message; an empty ID leaves the name empty.
                                string aceProjFile = _aceProject.GetProjectID();
                                string aceProjName = string.Empty;
                                if (!string.IsNullOrEmpty(aceProjFile))
                                {
                                    aceProjName = Path.GetFileName(aceProjFile);
                                }

                                // These keys are the variables passed to the task dialog
                                // definition through its variable map.
                                Dictionary<string, string> varDict = new Dictionary<string, string>();
                                varDict.Add("mt_link_aceproject", aceProjName);
                                varDict.Add("mt_link_mtproject", mtLinkFileName);

                                TaskDialogUtils.ShowTaskDialog(this, TaskDialogUtils.TaskDialogType.MechatronicsLinkFailed, varDict);
                            }
                            else if (errCode == ClientApp.ErrorCode.FailToLinkMechatronicsProject_FileAlreadyLinked)
                            {
                                Dictionary<string, string> varDict = new Dictionary<string, string>();
                                varDict.Add("mt_linked_filename", mtLinkFileName);

                                TaskDialogUtils.ShowTaskDialog(this, TaskDialogUtils.TaskDialogType.MechatronicsLinkFailed_FileAlreadyLinked, varDict);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Opens the help topic for this dialog from the shared help file.
        /// </summary>
        private void HelpExecuted(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            Autodesk.AutoCAD.ApplicationServices.Application.InvokeHelp(Common.ACE_HELPFILENAME, "CreateLinkMechatronicsLinkDialog");
        }
    }
}

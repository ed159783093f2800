/*
 * Lets the user create a Mechatronics link file for the host electrical project the caller
 * supplies. Setting ACEProject fills a bound view model with that project's name and folder, and
 * the user edits the link file's name and folder there. The Create command does nothing until a
 * non-null project has been set. It normalises the folder, asks ClientApp to create the project
 * and turns the returned error code into a task dialog; only success sets DialogResult and closes.
 * Browse fills the folder, Help opens a help topic, and the Loaded handler strips the minimise and
 * maximise buttons.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Shapes;
using Autodesk.AutoCAD.ApplicationServices;
using System.Runtime.InteropServices;
using Autodesk.AutoCAD.Runtime;
using AceCommonWrapper;
using PANE = Autodesk.AutoCAD.Windows.PaletteSet;
using POINT = Autodesk.AutoCAD.Geometry.Point3d;
using VECTOR = Autodesk.AutoCAD.Geometry.Vector3d;
using MATRIX = Autodesk.AutoCAD.Geometry.Matrix3d;

namespace Autodesk.Electrical.Mechatronics
{
    /// <summary>
    /// ProjectCreateWindow.xaml 的交互逻辑
    /// </summary>
    public partial class ProjectCreateWindow : Window
    {
        /// <summary>
        /// Win32 window-style functions, used by the Loaded handler to change the title-bar buttons
        /// once the native window exists.
        /// </summary>
        [DllImport("user32.dll")]
        private static extern int SetWindowLong(IntPtr hwnd, int index, int value);
        [DllImport("user32.dll")]
        private static extern int GetWindowLong(IntPtr hwnd, int index);
        /// <summary>
        /// GWL_STYLE selects the window style word, and the two WS_ flags are the standard Win32
        /// maximise and minimise box bits that are cleared from it.
        /// </summary>
        private const int GWL_STYLE = -16;
        private const uint WS_MAXIMIZEBOX = 0x00010000;
        private const uint WS_MINIMIZEBOX = 0x00020000;

        /// <summary>
        /// The single view model bound to the dialog; the public properties read and write it
        /// directly rather than keeping their own copies.
        /// </summary>
        private ProjectCreateWindowViewModel _data;
        /// <summary>
        /// Host project passed to ClientApp on Create; it stays null until the ACEProject setter
        /// receives one.
        /// </summary>
        private Autodesk.Electrical.Project.Project _aceProject = null;

        /// <summary>
        /// Cache shared by all instances and filled on first use by GetInvalidFileNameChars.
        /// </summary>
        private static string _invalid_filename_chars = null;

        public ProjectCreateWindow()
        {
            InitializeComponent();

            this._data = new ProjectCreateWindowViewModel();
            // Binds the named root element to the view model, so the XAML fields edit the same
            // object that the public properties expose.
            this._createMtLinkWindow.DataContext = this._data;

            // The style change waits for Loaded because the native window handle is not yet
            // available during construction.
            this.Loaded += new RoutedEventHandler(ProjectCreateWindow_Loaded);
        }

        #region Public Interface

        // 设置ACE项目
        public Autodesk.Electrical.Project.Project ACEProject
        {
            // Write-only; setting null keeps whatever project name and folder the view model
            // already shows.
            set
            {
                SetACEProject(value);
            }
        }

        // 获取/设置Link文件名
        public string MtProjectName
        {
            get
            {
                return _data.MtProjectName;
            }
            set
            {
                _data.MtProjectName = value;
            }
        }

        // 获取/设置Link文件的路径
        public string MtProjectPath
        {
            get
            {
                return _data.MtProjectPath;
            }
            set
            {
                _data.MtProjectPath = value;
            }
        }

        #endregion

        #region Executed handler of Commands

        // [Create]按钮的响应函数
        private void CreateMtProjectLinkFile(object sender, ExecutedRoutedEventArgs e)
        {
            // Without a host project nothing is created and the dialog stays open.
            if (null != _aceProject)
            {
                // Ensure client application files are locked
                if (!ClientApp.EnsureFilesLockedBeforeLinkSetup())
                {
                    // If locking fails, the dialog stays open with the user's input intact.
                    return;
                }

                // Create the Mechatronics project and save as the Mechatronics project link file.
                string mtProjectPath = _data.MtProjectPath;
                // Forward slashes become backslashes before the path reaches AdjustPath and
                // ClientApp, e.g. "D:/Links" becomes "D:\Links".
                mtProjectPath = mtProjectPath.Replace('/', '\\');
                mtProjectPath = this.AdjustPath(mtProjectPath);
                ClientApp.ErrorCode errorCode = ClientApp.CreateMtProject(_data.MtProjectName, mtProjectPath, _aceProject);
                switch (errorCode)
                {
                    case ClientApp.ErrorCode.Succeed:
                        {
                            Dictionary<string, string> replaceStrings = new Dictionary<string, string>();
                            // Rebuilds the link file's full path for the success message from the
                            // adjusted folder, the name and the extension ClientApp reports, e.g.
                            // "D:\Links" and "Line1" give "D:\Links\Line1" plus that extension.
                            string mtLinkFilePath = System.IO.Path.Combine(mtProjectPath, _data.MtProjectName) + ClientApp.GetMtProjectFileExtension(true);
                            replaceStrings.Add("mt_linkfilepath", mtLinkFilePath);
                            TaskDialogUtils.ShowTaskDialog(this, TaskDialogUtils.TaskDialogType.MechatronicsLinkFileCreateSucceed, replaceStrings);
                            // Only this branch ends the dialog; every other code leaves it open so
                            // the user can correct the name or folder and try again.
                            this.DialogResult = true;
                            this.Close();
                            break;
                        }
                    case ClientApp.ErrorCode.InvalidFileName:
                        {
                            Dictionary<string, string> replaceStrings = new Dictionary<string, string>();
                            // The message lists the characters a file name may not contain, taken
                            // from the cached printable subset.
                            replaceStrings.Add("mt_invalid_filename_characters", GetInvalidFileNameChars());
                            TaskDialogUtils.ShowTaskDialog(this, TaskDialogUtils.TaskDialogType.InvalidFileName, replaceStrings);
                            break;
                        }
                    case ClientApp.ErrorCode.InvalidFolderName:
                        TaskDialogUtils.ShowTaskDialog(this, TaskDialogUtils.TaskDialogType.InvalidFolderName);
                        break;
                    case ClientApp.ErrorCode.FailToCreateMechatronicsProjectLink:
                        TaskDialogUtils.ShowTaskDialog(this, TaskDialogUtils.TaskDialogType.MechatronicsLinkFileNotCreated);
                        break;
                    // Any other error code is ignored without a message, and the dialog stays
                    // open.
                    default:
                        break;
                }
            }
        }

        // [Browse...]按钮的响应函数
        private void BrowseSharedFolder(object sender, ExecutedRoutedEventArgs e)
        {
            // A null path is treated as empty so Replace has a string to work on, and slashes are
            // normalised so the browser can start in the current folder.
            string mtProjectPath = MtProjectPath ?? string.Empty;
            mtProjectPath = mtProjectPath.Replace('/', '\\');

            System.Windows.Forms.FolderBrowserDialog browseFolder = new System.Windows.Forms.FolderBrowserDialog();
            browseFolder.Description = Autodesk.Electrical.Mechatronics.Resources.StringResource.PromptFolderSelect;
            browseFolder.ShowNewFolderButton = true;
            browseFolder.SelectedPath = mtProjectPath;

            // Only OK updates the view model; cancelling leaves the previous folder in place.
            System.Windows.Forms.DialogResult dialogResult = browseFolder.ShowDialog();
            if (System.Windows.Forms.DialogResult.OK == dialogResult)
            {
                _data.MtProjectPath = browseFolder.SelectedPath;
            }
        }

        // Handle "Help" Command
        private void HelpExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            Autodesk.AutoCAD.ApplicationServices.Application.InvokeHelp(Common.ACE_HELPFILENAME, "CreateMechatronicsLinkDialog");
        }

        #endregion

        #region Window Event Handlers

        // 去掉最大化最小化按钮
        private void ProjectCreateWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // Clears both button bits in the current style and writes it back, so every other
            // style bit is preserved.
            IntPtr hwnd = new WindowInteropHelper(this).Handle;
            uint windowStyle = (uint)GetWindowLong(hwnd, GWL_STYLE);
            windowStyle &= ~WS_MAXIMIZEBOX;
            windowStyle &= ~WS_MINIMIZEBOX;
            SetWindowLong(hwnd, GWL_STYLE, (int)windowStyle);
        }

        #endregion

        #region Private Helpers

        // 设置ACE项目
        private void SetACEProject(Autodesk.Electrical.Project.Project aceProject)
        {
            // The reference is kept even when null, which disables Create; only a non-null project
            // refreshes the displayed name and folder.
            _aceProject = aceProject;
            if (null != _aceProject)
            {
                // The project ID is treated as a full file path and split into a name and a
                // folder.
                this.SetProjectFullPath(_aceProject.GetProjectID());
            }
        }

        // 更新ACE项目信息
        private void SetProjectFullPath(string projectFullPath)
        {
            // For example "D:\Work\Demo" gives ProjectName "Demo" and ProjectPath "D:\Work"; a
            // null or empty ID clears both.
            if (!string.IsNullOrEmpty(projectFullPath))
            {
                _data.ProjectName = System.IO.Path.GetFileName(projectFullPath);
                _data.ProjectPath = System.IO.Path.GetDirectoryName(projectFullPath);
            }
            else
            {
                _data.ProjectName = string.Empty;
                _data.ProjectPath = string.Empty;
            }
        }

        //If Volume Separator Character is the only invalid character in the path, concatenate with Path.DirectorySeparatorChar to get a valid path.
        //E.g. "c:" + "\\"
        private string AdjustPath(string origPath)
        {
            if (!string.IsNullOrEmpty(origPath))
            {
                // Counts the volume separators, so that only a path with exactly one, at its very
                // end, is treated as a bare drive.
                int volumeSeparatorCharCount = origPath.Count(x => x == System.IO.Path.VolumeSeparatorChar);

                if (1 == volumeSeparatorCharCount)
                {
                    // Trace: "C:" has one separator at the end, and its prefix "C" is non-empty
                    // with no invalid path characters, so "C:\" is returned. "C:\Data" does not
                    // end in the separator and is returned unchanged. ":" leaves an empty prefix
                    // and is also returned as is.
                    if (origPath.Last() == System.IO.Path.VolumeSeparatorChar)
                    {
                        string pathNoSeparator = origPath.Substring(0, origPath.Length - 1);
                        
                        if (!string.IsNullOrEmpty(pathNoSeparator) &&
                            (pathNoSeparator.IndexOfAny(System.IO.Path.GetInvalidPathChars()) < 0))
                        {
                            return string.Concat(origPath, System.IO.Path.DirectorySeparatorChar);
                        }
                    }
                }

                // Paths with zero or several separators, or with a separator that is not at the
                // end, are returned untouched for ClientApp to judge.
                return origPath;
            }
            else
            {
                // Null and empty input are returned unchanged.
                return origPath;
            }
        }

        // Get invalid characters in a filename
        private static string GetInvalidFileNameChars()
        {
            // The fill check uses IsNullOrEmpty, so if the filtered set were ever empty it would
            // be recomputed on each call.
            if (string.IsNullOrEmpty(_invalid_filename_chars))
            {
                // Initialize the invalid characters in a filename string that
                // does not contain control characters
                char[] invalidFilenameChars = System.IO.Path.GetInvalidFileNameChars();
                _invalid_filename_chars = new string(invalidFilenameChars.Where<char>(c => !char.IsControl(c)).ToArray());
            }

            return _invalid_filename_chars;
        }
        #endregion
    }

    /// <summary>
    /// Holds the bound dialog state: the host project's name and folder for display, and the link
    /// file name and folder that the user edits.
    /// </summary>
    internal class ProjectCreateWindowViewModel : BindableBase
    {
        /// <summary>
        /// All four fields start empty rather than null, so bound text and the Replace calls start
        /// with a string.
        /// </summary>
        private string _projectName = string.Empty;
        private string _projectPath = string.Empty;

        public string ProjectName
        {
            get { return _projectName; }
            // Each setter passes its own property name as a string to SetProperty; keep that
            // string in step with the property name when renaming.
            set { SetProperty(ref _projectName, value, "ProjectName"); }
        }

        public string ProjectPath
        {
            get { return _projectPath; }
            set { SetProperty(ref _projectPath, value, "ProjectPath"); }
        }

        private string _mtProjectName = string.Empty;
        private string _mtProjectPath = string.Empty;

        public string MtProjectName
        {
            get { return _mtProjectName; }
            set { SetProperty(ref _mtProjectName, value, "MtProjectName"); }
        }

        public string MtProjectPath
        {
            get { return _mtProjectPath; }
            set { SetProperty(ref _mtProjectPath, value, "MtProjectPath"); }
        }
    }
}

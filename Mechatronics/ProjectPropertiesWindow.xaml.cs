/*
 * Shows and edits the link between a host electrical project and an existing Mechatronics project.
 * The caller pushes values in through write-only properties: the opened Mechatronics application
 * via MtApp, which fills the bound view model, and the host project that Unlink and Relink use.
 * Unlink asks for confirmation, removes the link through ClientApp and closes the dialog. Relink
 * lets the user pick another link file, reads the project into the view model and keeps the dialog
 * open, recording success in IsSucceedRelink. Every close reopens the Mechatronics project by
 * folder and name, saves a changed sync setting and reloads the active application's project.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Navigation;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.Runtime;
using Autodesk.Mechatronics.Core;
using Autodesk.Mechatronics.Core.Commands;


using System.Runtime.InteropServices;
using AceCommonWrapper;
using System.Collections.ObjectModel;

namespace Autodesk.Electrical.Mechatronics
{
    /// <summary>
    /// ProjectPropertiesWindow.xaml 的交互逻辑
    /// </summary>
    public partial class ProjectPropertiesWindow : Window
    {
        /// <summary>
        /// Win32 style functions, used on Loaded to remove the title-bar buttons.
        /// </summary>
        [DllImport("user32.dll")]
        private static extern int SetWindowLong(IntPtr hwnd, int index, int value);
        [DllImport("user32.dll")]
        private static extern int GetWindowLong(IntPtr hwnd, int index);
        private const int GWL_STYLE = -16;
        private const uint WS_MAXIMIZEBOX = 0x00010000;
        private const uint WS_MINIMIZEBOX = 0x00020000;
        /// <summary>
        /// The Win32 code for the Yes button, compared with the result of the unlink warning.
        /// </summary>
        private const int IDYES = 6;

        /// <summary>
        /// Bound view model; every public property writes into it, so the dialog shows whatever the
        /// caller or the Relink command set last.
        /// </summary>
        private ProjectPropertiesWindowViewModel _data;
        /// <summary>
        /// Host project that Unlink and Relink hand to ClientApp; while it is null, both commands
        /// do nothing after the lock check.
        /// </summary>
        private Autodesk.Electrical.Project.Project _aceProject = null;

        #region Constructor and Destructor
        // 窗口初始化
        public ProjectPropertiesWindow()
        {
            InitializeComponent();

            this._data = new ProjectPropertiesWindowViewModel();
            this._viewMtLinkWindow.DataContext = this._data;

            this.Loaded += new RoutedEventHandler(ProjectPropertiesWindow_Loaded);
        }

        #endregion

        #region Public Interfaces

        // MtApp对象
        public Autodesk.Mechatronics.Core.ACEApplication MtApp
        {
            // Reads every field from the given application, or clears them all and marks the link
            // file inaccessible when given null.
            set
            {
                _data.SetData(value);
            }
        }

        // Mechatronics工程是否被重新链接一次
        // 一次会话中，窗口关闭时，Dialog.DialogResult会被设为false,
        // 那么ProjectManager.OnShowProjectProperties()将会执行UI清理List manager清空。
        // 因此，为了避免这一现象，此属性将会标记是否Mechatronics工程是否发生了Relink操作，
        // 如果有过Relink操作，那么ProjectManager.OnShowProjectProperties()将不会执行UI清理操作。
        public bool IsSucceedRelink
        {
            get
            {
                return _data.IsSucceedRelink;
            }
            set
            {
                _data.IsSucceedRelink = value;
            }
        }

        // ACE工程名
        public string AceProjectName
        {
            set
            {
                _data.AceProjectName = value;
            }
        }

        // ACE工程路径
        public string AceProjectPath
        {
            set
            {
                _data.AceProjectPath = value;
            }
        }

        // Mechatronics工程名
        public string MtProjectName
        {
            set
            {
                _data.MtProjectName = value;
            }
        }

        // Mechatronics工程路径
        public string MtProjectPath
        {
            set
            {
                _data.MtProjectPath = value;
            }
        }

        // Ace工程对象，用于对Ace工程解除链接设定
        public Autodesk.Electrical.Project.Project ACEProject
        {
            // Only stored here; it is first used when a command runs.
            set
            {
                _aceProject = value;
            }
        }

        /// <summary>
        /// The sync setting shown in the dialog; OnClosing compares it with the stored value and
        /// saves it if it changed.
        /// </summary>
        public int SyncSetting
        {
            set
            {
                this._data.SyncSetting = value;
            }
        }

        public bool IsSyncSettingInSync
        {
            set
            {
                _data.IsSyncSettingInSync = value;
            }
        }

        #endregion

        #region Executed handler of Commands

        // 解除Mechatronics工程的链接
        private void UnlinkProject(object sender, ExecutedRoutedEventArgs e)
        {
            // Ensure client application files are locked
            if (!ClientApp.EnsureFilesLockedBeforeLinkSetup())
            {
                // The lock check comes before any other test, so it runs even when no project is
                // set.
                return;
            }
            
            // The host project and all four names and paths must be present and non-empty;
            // otherwise the command does nothing and shows no message.
            if ((null != _aceProject) &&
                !string.IsNullOrEmpty(_data.AceProjectName) && !string.IsNullOrEmpty(_data.AceProjectPath) &&
                !string.IsNullOrEmpty(_data.MtProjectName) && !string.IsNullOrEmpty(_data.MtProjectPath))
            {
                // The warning names the link file with its extension, e.g. MtProjectName "Line1"
                // plus the extension ClientApp reports.
                string unlinked_file_name = _data.MtProjectName + ClientApp.GetMtProjectFileExtension(true);
                Dictionary<string, string> replaceStrings = new Dictionary<string, string>();
                replaceStrings.Add("mt_unlink_aceproject", _data.AceProjectName);
                replaceStrings.Add("mt_unlink_mtproject", unlinked_file_name);

                // Show task dialog message
                var userSelection = TaskDialogUtils.ShowTaskDialog(this, TaskDialogUtils.TaskDialogType.MechatronicsUnlinkWarning, replaceStrings);
                // Any other button leaves the link untouched and the dialog open.
                if (IDYES == userSelection)
                {
                    // Unlink the ACE project from the Mechatronics project. 
                    ClientApp.ErrorCode errorCode = ClientApp.UnlinkMtProject(_data.MtProjectName, _data.MtProjectPath, _aceProject);
                    switch (errorCode)
                    {
                        case ClientApp.ErrorCode.Succeed:
                            {
                                // Leaves the Mechatronics environment before reporting success and
                                // closing. The environment refresh after Close still runs, because
                                // Close does not leave this method.
                                ClientApp.ExitMtEnvironment();
                                replaceStrings = new Dictionary<string, string>();
                                replaceStrings.Add("mt_unlinked_file", unlinked_file_name);
                                TaskDialogUtils.ShowTaskDialog(this, TaskDialogUtils.TaskDialogType.MechatronicsUnlinkSucceed, replaceStrings);
                                this.DialogResult = true;
                                this.Close();

                                // Reset Ace_Link_Stamp
                                ClientApp.EnterAceProjectEnvironment(EMXDataUpdateCommandType.LOCALREFRESH);
                                break;
                            }

                        case ClientApp.ErrorCode.FailToUnlinkMechatronicsProject:
                            // Reuses the warning's replacement strings, so the failure message can
                            // name the same host project and link file.
                            TaskDialogUtils.ShowTaskDialog(this, TaskDialogUtils.TaskDialogType.MechatronicsUnlinkFailed, replaceStrings);
                            break;

                        // Other codes are ignored, and the dialog stays open.
                        default:
                            break;
                    }
                }
            }
        }

        // Relink相关ACE工程和MT工程
        private void RelinkProject(object sender, ExecutedRoutedEventArgs e)
        {
            // Ensure client application files are locked
            if (!ClientApp.EnsureFilesLockedBeforeLinkSetup())
            {
                return;
            }

            // Without a host project, nothing is browsed or changed.
            if (null != _aceProject)
            {
                string mechatronicsProjectPath = string.Empty;

                // ファイルブラウズを起動する
                if (UIUtils.BrowseMtLinkFile(this, out mechatronicsProjectPath))
                {
                    // ファイルが指定された場合、処理を継続する
                    // もし、ユーザがファイルブラウズの初期ディレクトリを修正したり、
                    // ファイルブラウズのキャンセルをクリックした場合、mechatronicsProjectPath変数は空となる。
                    if (!string.IsNullOrEmpty(mechatronicsProjectPath))
                    {
                        // Link the project to the specified ACE project file
                        ClientApp.ErrorCode errorCode = ClientApp.RelinkMtProject(mechatronicsProjectPath, _aceProject);
                        switch (errorCode)
                        {
                            case ClientApp.ErrorCode.Succeed:
                                {
                                    // The chosen file is split into its name without extension and
                                    // its folder, e.g. "D:\Links\Line1.ext" gives "Line1" and
                                    // "D:\Links". GetMtProject then receives "D:\Links\Line1", the
                                    // same folder-plus-name form that OnClosing uses.
                                    string linkedFileName = Path.GetFileNameWithoutExtension(mechatronicsProjectPath);
                                    string linkedFileDirectory = Path.GetDirectoryName(mechatronicsProjectPath);

                                    // Open Mechatronics Application and new MTApp is then stored in MTApps
                                    using (ACEApplication mechatronicsApp = ClientApp.GetMtProject(Path.Combine(linkedFileDirectory, linkedFileName)))
                                    {
                                        // If the project cannot be opened, the dialog's fields and
                                        // IsSucceedRelink stay as they were.
                                        if (mechatronicsApp != null)
                                        {
                                            // Runs SetData, which reads the names, paths,
                                            // assemblies and sync setting into the view model
                                            // before the using block disposes the application.
                                            this.MtApp = mechatronicsApp;

                                            if (ApplicationMgr.Instance.ActiveApplication != null)
                                            {
                                                // Opens the relinked project in the active
                                                // application when there is one; with none, only the
                                                // dialog is refreshed.
                                                ApplicationMgr.Instance.ActiveApplication.OpenProject(linkedFileName, linkedFileDirectory);
                                            }

                                            // 设置信息已更新到ProjectPropertiesWindow中
                                            this.IsSucceedRelink = true;
                                        }
                                    }

                                    // Reset Ace_Link_Stamp
                                    ClientApp.EnterAceProjectEnvironment(EMXDataUpdateCommandType.SHARESYNC);
                                    // Runs whenever relinking succeeded, even if the project could
                                    // not be opened above; unlike Unlink, the dialog is not
                                    // closed.
                                    break;
                                }

                            case ClientApp.ErrorCode.FailToRelinkMechatronicsProject:
                                // On failure the dialog stays open with its previous data.
                                TaskDialogUtils.ShowTaskDialog(this, TaskDialogUtils.TaskDialogType.MechatronicsRelinkFailed);
                                break;

                            default:
                                break;
                        }
                    } 
                }
            }
        }

        // Handle "Help" Command
        private void HelpExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            // Picks the help topic by whether SetData last received an application, so an
            // inaccessible link file gets its own page.
            string key = _data.IsLinkFileAccessible ? "MechatronicsLinkSetupDialog" : "MechatronicsLinkSetupDialog_InaccessibleLinkFile";
            Autodesk.AutoCAD.ApplicationServices.Application.InvokeHelp(Common.ACE_HELPFILENAME, key);
        }

        #endregion

        #region Window Event Handlers

        // 去掉最大化最小化按钮
        private void ProjectPropertiesWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // Clears only the two button bits and writes the rest of the style back unchanged.
            IntPtr hwnd = new WindowInteropHelper(this).Handle;
            uint windowStyle = (uint)GetWindowLong(hwnd, GWL_STYLE);
            windowStyle &= ~WS_MAXIMIZEBOX;
            windowStyle &= ~WS_MINIMIZEBOX;
            SetWindowLong(hwnd, GWL_STYLE, (int)windowStyle);
        }

        private void SyncLog_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            // The log is looked up as "<MtProjectName>.log" in a fixed subfolder of the roaming
            // application-data folder; for "Line1" that is "…\Line1.log".
            string logFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Autodesk");
            string logFile = Path.Combine(logFolder, _data.MtProjectName + ".log");
            if (File.Exists(logFile))
            {
                // UseShellExecute lets the shell open the log with whatever program is associated
                // with that file type.
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(logFile) { UseShellExecute = true });
            }
            else
            {
                MessageBox.Show("<Placeholder for log file message> \nLog file does not exist.");
            }
        }

        // 窗口关闭时，判断是否需要刷新
        private void OnClosing(object sender, CancelEventArgs e)
        {
            // Runs on every close, including after Unlink or Relink, and reopens the project from
            // the view model's current folder and name.
            using (ACEApplication mtApp = ClientApp.GetMtProject(Path.Combine(_data.MtProjectPath, _data.MtProjectName)))
            {
                if (null != mtApp)
                {
                    // Saves only when the dialog's sync setting differs from the stored one, so an
                    // unchanged setting causes no write.
                    if (this._data.SyncSetting != mtApp.GetSyncSetting())
                    {
                        mtApp.SetSyncSetting(this._data.SyncSetting);
                        mtApp.SaveProject();
                    }

                    // The reload happens whenever the project could be opened, even if nothing was
                    // saved; if it could not be opened, neither the save nor the reload happens.
                    if (null != ApplicationMgr.Instance.ActiveApplication)
                    {
                        ApplicationMgr.Instance.ActiveApplication.ReloadProject();
                    }
                }
            }
        }
        #endregion
    }

    #region Window Data Class

    // 主窗口数据
    internal class ProjectPropertiesWindowViewModel : BindableBase
    {
        #region Setters and Getters

        /// <summary>
        /// Fills every bound field from mtApp; the accessibility flag it sets is what HelpExecuted
        /// uses to pick a topic.
        /// </summary>
        public void SetData(Autodesk.Mechatronics.Core.ACEApplication mtApp)
        {
            if (null != mtApp)
            {
                this.IsLinkFileAccessible = true;

                string mtProjectName = null;
                string mtProjectPath = null;
                string aceProjectName = null;
                string aceProjectPath = null;

                // Each field is replaced only when its getter succeeds and returns a non-empty
                // value, so a failed read keeps the earlier value rather than blanking it.
                if (mtApp.GetProjectName(ref mtProjectName) && !string.IsNullOrEmpty(mtProjectName))
                {
                    this.MtProjectName = mtProjectName;
                }

                if (mtApp.GetProjectPath(ref mtProjectPath) && !string.IsNullOrEmpty(mtProjectPath))
                {
                    this.MtProjectPath = mtProjectPath;
                }

                // The logical project name is a full path, split into name and folder. Both parts
                // must be non-empty, so "Demo" with no folder leaves AceProjectName and
                // AceProjectPath unchanged.
                if (mtApp.GetLogicalProjectName(ref aceProjectName) && !string.IsNullOrEmpty(aceProjectName))
                {
                    string name = Path.GetFileName(aceProjectName);
                    string path = Path.GetDirectoryName(aceProjectName);

                    if (!string.IsNullOrEmpty(name) && !string.IsNullOrEmpty(path))
                    {
                        this.AceProjectName = name;
                        this.AceProjectPath = path;
                    }
                }

                string inv_name, inv_path;
                string physProjectName = null;

                // The physical project path is split the same way into InvProjectName and
                // InvProjectPath, under the same rule that both parts must be non-empty.
                if (mtApp.GetPhysicalProjectName(ref physProjectName) && !string.IsNullOrEmpty(physProjectName))
                {
                    inv_name = Path.GetFileName(physProjectName);
                    inv_path = Path.GetDirectoryName(physProjectName);

                    if (!string.IsNullOrEmpty(inv_name) && !string.IsNullOrEmpty(inv_path))
                    {
                        this.InvProjectName = inv_name;
                        this.InvProjectPath = inv_path;
                    }
                }
                // The list is cleared in place rather than replaced, so anything bound to this
                // collection sees the new items; if GetAllAssemblies fails, the list stays empty.
                InvAssemblies.Clear();
                List<string> assemblies = new List<string>();

                if (mtApp.GetAllAssemblies(assemblies))
                {
                    string assemblyPath, assemblyName;
                    foreach (string assemblyFullPath in assemblies)
                    {
                        // Empty entries are skipped; e.g. "D:\Cad\Base.ext" becomes an entry with
                        // FileName "Base.ext" and FilePath "D:\Cad".
                        if (!string.IsNullOrEmpty(assemblyFullPath))
                        {
                            assemblyName = Path.GetFileName(assemblyFullPath);
                            assemblyPath = Path.GetDirectoryName(assemblyFullPath);

                            this.InvAssemblies.Add(new InvAssemblyInfo(assemblyName, assemblyPath));
                        }
                    }
                }

                // Set Sync Setting;
                this.SyncSetting = mtApp.GetSyncSetting();
            }
            else
            {
                // A null application resets the names, paths and assembly list and sets the sync
                // setting to 0, while IsSucceedRelink and IsSyncSettingInSync keep their values.
                this.IsLinkFileAccessible = false;
                MtProjectName = string.Empty;
                MtProjectPath = string.Empty;
                AceProjectName = string.Empty;
                AceProjectPath = string.Empty;
                InvProjectName = string.Empty;
                InvProjectPath = string.Empty;
                SyncSetting = 0;
                InvAssemblies.Clear();
            }
        }
        #endregion

        #region Properties

        /// <summary>
        /// False until SetData runs.
        /// </summary>
        private bool _bIsLinkFileAccessible;

        // 描述Mechatronics工程文件是否可正常访问
        public bool IsLinkFileAccessible
        {
            get { return _bIsLinkFileAccessible; }
            set { SetProperty(ref _bIsLinkFileAccessible, value, "IsLinkFileAccessible"); }
        }

        private bool _bIsSucceedRelink = false;

        // Mechatronics工程是否被重新链接一次
        // 一次会话中，窗口关闭时，Dialog.DialogResult会被设为false,
        // 那么ProjectManager.OnShowProjectProperties()将会执行UI清理List manager清空。
        // 因此，为了避免这一现象，此属性将会标记是否Mechatronics工程是否发生了Relink操作，
        // 如果有过Relink操作，那么ProjectManager.OnShowProjectProperties()将不会执行UI清理操作。
        public bool IsSucceedRelink
        {
            get { return _bIsSucceedRelink; }
            set { SetProperty(ref _bIsSucceedRelink, value, "IsSucceedRelink"); }
        }

        /// <summary>
        /// Name and folder of the link file; OnClosing combines them to reopen the project, and
        /// SyncLog_RequestNavigate uses the name for the log file.
        /// </summary>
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

        private string _ace_projectName = string.Empty;
        private string _ace_projectPath = string.Empty;

        public string AceProjectName
        {
            get { return _ace_projectName; }
            set { SetProperty(ref _ace_projectName, value, "AceProjectName"); }
        }

        public string AceProjectPath
        {
            get { return _ace_projectPath; }
            set { SetProperty(ref _ace_projectPath, value, "AceProjectPath"); }
        }

        private string _inv_projectName = string.Empty;
        private string _inv_projectPath = string.Empty;

        public string InvProjectName
        {
            get { return _inv_projectName; }
            set { SetProperty(ref _inv_projectName, value, "InvProjectName"); }
        }

        public string InvProjectPath
        {
            get { return _inv_projectPath; }
            set { SetProperty(ref _inv_projectPath, value, "InvProjectPath"); }
        }

        /// <summary>
        /// Created once with the object; SetData clears and refills it rather than assigning a new
        /// collection.
        /// </summary>
        private ObservableCollection<InvAssemblyInfo> _inv_assemblies = new ObservableCollection<InvAssemblyInfo>();

        public ObservableCollection<InvAssemblyInfo> InvAssemblies
        {
            get { return _inv_assemblies; }
            set { SetProperty(ref _inv_assemblies, value, "InvAssemblies"); }
        }

        /// <summary>
        /// The sync setting value read from the Mechatronics project, or 0 after a reset.
        /// </summary>
        private int _mtSync_Setting = 0;

        public int SyncSetting
        {
            get { return _mtSync_Setting; }
            set { SetProperty(ref _mtSync_Setting, value, "SyncSetting"); }
        }

        private bool _bIsSyncSettingInSync = true; // Default is "true"

        public bool IsSyncSettingInSync
        {
            get { return _bIsSyncSettingInSync; }
            set { SetProperty(ref _bIsSyncSettingInSync, value, "IsSyncSettingInSync"); }
        }

        #endregion
    }

    // 数据类型：Assembly Data
    internal class InvAssemblyInfo : BindableBase
    {
        #region Constructor and Destructor

        /// <summary>
        /// Assigns the fields directly, so construction raises no change notification; later edits
        /// go through the setters.
        /// </summary>
        public InvAssemblyInfo(string name, string path)
        {
            _filename = name;
            _filepath = path;
        }

        #endregion

        #region Properties

        private string _filename;

        public string FileName
        {
            get { return _filename; }
            set { SetProperty(ref _filename, value, "FileName"); }
        }

        private string _filepath;

        public string FilePath
        {
            get { return _filepath; }
            set { SetProperty(ref _filepath, value, "FilePath"); }
        }

        #endregion
    }
    #endregion
}

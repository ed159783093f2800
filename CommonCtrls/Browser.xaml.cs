/*
 * Hosts the component browser control: it creates a BrowserViewModel as its DataContext, answers
 * the routed commands of its tree view and its detail and wire data grids, and turns most of them
 * into public events for the host. Handlers that raise host events set the view model's
 * IsInteractiveCommandRunning around the call, so a second interactive command started meanwhile
 * is ignored. A DispatcherTimer drives automatic sync: its tick calls SyncSnapshot, which sets
 * status SyncingData and raises OnSync, and StopSyncAnimation later resets the status and re-arms
 * the timer. Refresh follows the same pattern through InvokeRefresh and StopRefreshAnimation with
 * a storyboard. The control also keeps column widths as the detail tab opens and closes, saves
 * settings to streams, runs filter and column dialogs, gathers local/peer differences to accept,
 * and exports a grid to CSV or XLS.
 */
namespace Autodesk.Mechatronics.CommonCtrls
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.OleDb;
    using System.Data.SqlClient;
    using System.IO;
    using System.Linq;
    using System.Text;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Data;
    using System.Windows.Documents;
    using System.Windows.Input;
    using System.Windows.Interop;
    using System.Windows.Media;
    using System.Windows.Media.Animation;
    using System.Windows.Threading;
    using System.Collections.ObjectModel;
    using System.Diagnostics;
    using Microsoft.Win32;

    using Autodesk.Mechatronics.Core;
    using Autodesk.Mechatronics.Core.MessageLog;
    using Autodesk.Mechatronics.UI.Windows;
    using Autodesk.Mechatronics.CommonCtrls.Resources;

    /// <summary>
    /// Interaction logic for Browser.xaml
    /// </summary>
    public partial class Browser : UserControl
    {
        #region Private Members

        /// <summary>
        /// Filter window currently open, or null; SetFilters creates a new one each time and
        /// _filterWnd_Closed reads its result, detaches the handler and clears this field.
        /// </summary>
        private FilterSettingWindow _filterWnd;

        /// <summary>
        /// Created by the first StartSyncTimer call that needs to start it, so it stays null until
        /// then; IsSyncTimerRunning and ResetSyncTimer check for null. Every tick goes to
        /// OnTimedEventForSync.
        /// </summary>
        private DispatcherTimer _syncTimer;

        #endregion

        #region Public Events

        /// <summary>
        /// Raised by InsertComp with the local and peer ids of the chosen tree item.
        /// </summary>
        public event EventHandler<ComponentEventArgs> OnInsertComponent;

        /// <summary>
        /// Raised by AssignToExistingComp with the local and peer ids of the chosen tree item.
        /// </summary>
        public event EventHandler<ComponentEventArgs> OnAssignComponent;

        /// <summary>
        /// Raised by UnlinkComp, and only after the active application's UnlinkComponent has
        /// returned true.
        /// </summary>
        public event EventHandler<ComponentEventArgs> OnComponentUnlinked;

        /// <summary>
        /// Raised by CreateConnection with the local and peer ids of the chosen tree item.
        /// </summary>
        public event EventHandler<ComponentEventArgs> OnCreateConnection;

        /// <summary>
        /// Raised when the tree selection changes to a ComponentItem (unless
        /// SuppressCompSelectEvent is set) and when an already selected item is clicked again.
        /// </summary>
        public event EventHandler<ComponentEventArgs> OnComponentSelected;

        /// <summary>
        /// Raised by SurfCompTree and SurfCompGrid; the last SurfEventArgs argument is 2 when a
        /// terminal strip is sent, 0 when a tag is sent and 4 when a wire number is sent.
        /// </summary>
        public event EventHandler<SurfEventArgs> OnSurfComponent;

        /// <summary>
        /// Raised by FixupDetailTabWidth with the wanted width change in device pixels; the handler
        /// reports back through Ignored or WidthChanged, and the column widths are adjusted from
        /// that answer.
        /// </summary>
        public event EventHandler<BrowserWidthChangingEventArgs> OnBrowserWidthChanging;

        /// <summary>
        /// Raised by InvokeRefresh after IsRefreshing is set and the refresh storyboard has begun;
        /// both stay in that state until StopRefreshAnimation runs.
        /// </summary>
        public event EventHandler<EventArgs> OnLocalRefresh;

        /// <summary>
        /// Raised by SyncSnapshot from a Background-priority dispatcher callback, after
        /// CurrentStatus has been set to SyncingData.
        /// </summary>
        public event EventHandler<EventArgs> OnSync;

        /// <summary>
        /// Raised by the help button handler InvokeHelp with empty arguments.
        /// </summary>
        public event EventHandler<EventArgs> OnHelp;

        /// <summary>
        /// Raised by the public InvokeSyncHelp with empty arguments.
        /// </summary>
        public event EventHandler<EventArgs> OnSyncHelp;

        /// <summary>
        /// With no handler attached the command checks treat the canvas as available, while
        /// OnTimedEventForSync treats it as unavailable and re-arms the timer instead of syncing.
        /// </summary>
        public event Func<bool> OnCheckCanvasAvailable;

        /// <summary>
        /// Gates the refresh and sync commands and InvokeRefresh; with no handler attached both are
        /// allowed.
        /// </summary>
        public event Func<bool> OnCheckCanvasAvailableForRefresh;

        /// <summary>
        /// Asked by the sync timer tick once the canvas is available; a false answer leaves the
        /// timer stopped, since the tick does not restart it on that path.
        /// </summary>
        public event Func<bool> OnCheckCanBeginSync;

        /// <summary>
        /// Carries a dictionary keyed by local/peer id pair whose values are OR-combined
        /// CompPropToExchange flags, or null when no selected cell qualifies.
        /// </summary>
        public event EventHandler<DiffElementsEventArgs<CompPropToExchange>> OnAcceptCompDiffs;

        /// <summary>
        /// Carries a dictionary keyed by local/peer id pair whose values are OR-combined
        /// WirePropToExchange flags, or null when no selected cell qualifies.
        /// </summary>
        public event EventHandler<DiffElementsEventArgs<WirePropToExchange>> OnAcceptWireDiffs;

        /// <summary>
        /// For an installation group the args hold its name and an empty location; for a location
        /// group they hold the parent installation name (null if the parent is not an
        /// InstallationGroup) and the location name.
        /// </summary>
        public event EventHandler<InstallationLocationEventArgs> OnCreateConnectionOnInstLct;

        /// <summary>
        /// Raised by SetElectricalProperties with the local and peer ids of the chosen tree item.
        /// </summary>
        public event EventHandler<ComponentEventArgs> OnSetElectricalProperties;

        #endregion

        #region Private Helpers

        /// <summary>
        /// Sizes the tree and detail grid columns to match detail tab visibility. With isInit (from
        /// Browser_Loaded) it only applies the saved widths and stops. Otherwise it also computes
        /// how far the whole browser should grow or shrink, converts that to device pixels, raises
        /// OnBrowserWidthChanging, and then corrects the tree column from what the handler reports
        /// it applied.
        /// </summary>
        private void FixupDetailTabWidth(bool isInit = false)
        {
            // get the viewmodel
            BrowserViewModel viewModel = this.DataContext as BrowserViewModel;
            if (viewModel == null)
            {
                return;
            }

            // Visibility changes that arrive before the control is loaded are ignored; only the
            // init call from Browser_Loaded may run early.
            if (this.IsLoaded == false && isInit == false)
            {
                // Component Browser is not activated
                return;
            }

            // Adjust the browser width
            if (viewModel.BrowserSettings.CrossProjectSettings.IsDetailTabVisible)
            {
                if (isInit)
                {
                    // At load time the tree column takes the saved OriginalColWidth as a fixed
                    // pixel width.
                    _treeGridCol.Width = new GridLength(viewModel.BrowserSettings.CrossProjectSettings.OriginalColWidth);
                }
                else
                {
                    // Pinning the tree column at its current pixel width while the detail column
                    // becomes star-sized makes any extra width the host adds go to the detail
                    // column.
                    _treeGridCol.Width = new GridLength(_treeGridCol.ActualWidth);
                    _detailGridCol.Width = new GridLength(1, GridUnitType.Star);
                }
            }
            else
            {
                // save the browser width so it can be restored when the detail tab becomes visible
                if (!isInit)
                {
                    // The detail column width is stored before the column collapses, so the next
                    // opening can ask the host to grow by the same amount.
                    viewModel.BrowserSettings.CrossProjectSettings.OriginalColWidth = _detailGridCol.ActualWidth;
                }
                // Collapsing the detail column to zero and making the tree column star-sized gives
                // the tree all the space.
                _detailGridCol.Width = new GridLength(0);
                _treeGridCol.Width = new GridLength(1, GridUnitType.Star);
            }
            if (isInit)
            {
                // nothing more to do
                return;
            }
            
            // The requested change is the stored column width plus the splitter width and both
            // horizontal margins; for example a 5-wide splitter with margins 2 and 2 and an
            // OriginalColWidth of 300 gives 309 when opening and -309 when closing.
            double extraWidth = _verSplitter.Width + _verSplitter.Margin.Left + _verSplitter.Margin.Right;
            double widthToChange = viewModel.BrowserSettings.CrossProjectSettings.OriginalColWidth
                                 + extraWidth;
            if (!viewModel.BrowserSettings.CrossProjectSettings.IsDetailTabVisible)
            {
                widthToChange = -widthToChange;
            }

            // Without a host listener there is nobody to resize the outer window, so the column
            // widths already set are left as they are.
            EventHandler<BrowserWidthChangingEventArgs> listenerDelegate = this.OnBrowserWidthChanging;
            if (listenerDelegate == null)
            {
                return;
            }

            // A control that is not connected to a presentation source cannot convert to device
            // pixels, so no event is raised.
            PresentationSource presentationSource = PresentationSource.FromVisual(_verSplitter);
            if (presentationSource == null)
            {
                return;
            }
            CompositionTarget target = presentationSource.CompositionTarget;

            // scale the width changing from device-independent unit to device unit
            Point scalingFactor = target.TransformToDevice.Transform(new Point(widthToChange, 0));
            // Transforming both the point and the origin and subtracting keeps only the scaling;
            // at 144 DPI the factor is 1.5, so 309 units become 463.5 and the cast truncates to
            // 463 pixels.
            Point zero = target.TransformToDevice.Transform(new Point(0, 0));
            BrowserWidthChangingEventArgs e = new BrowserWidthChangingEventArgs((int)(scalingFactor.X - zero.X));

            // send alteration pixel first!
            listenerDelegate(this, e);

            // The handler has run; the rest acts only when the detail tab is being opened.
            if (viewModel.BrowserSettings.CrossProjectSettings.IsDetailTabVisible)
            {
                // When the host ignored the request the browser did not grow, so the tree column
                // gives up OriginalColWidth to make room for the detail column inside the same
                // width.
                if (e.Ignored)
                {
                    _treeGridCol.Width = new GridLength(_treeGridCol.Width.Value - viewModel.BrowserSettings.CrossProjectSettings.OriginalColWidth);
                    return;
                }
                // When the host applied fewer pixels than asked, the applied pixels are converted
                // back to device-independent units, added to the tree column width, and the tree
                // column is set to 0.3 times that sum.
                if (e.WidthToChange > e.WidthChanged)
                {
                    // need to scale back to device-independent unit
                    scalingFactor = target.TransformFromDevice.Transform(new Point(e.WidthChanged, 0));
                    zero = target.TransformFromDevice.Transform(new Point(0, 0));
                    double newWidth = _treeGridCol.Width.Value + (scalingFactor.X - zero.X); // make sure the proportion keeps
                    _treeGridCol.Width = new GridLength(newWidth * 0.3);
                }
            }
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// The view model is created and set as DataContext before InitiailizeSyncSettings runs,
        /// because StartSyncTimer reads its settings from the DataContext and returns early without
        /// them.
        /// </summary>
        public Browser()
        {
            this.InitializeComponent();
            BrowserViewModel viewModel = new BrowserViewModel();
            this.DataContext = viewModel;

            InitiailizeSyncSettings();
        }

        /// <summary>
        /// Start Timer for synchronization with server. The timer should be
        /// called after save or at the specified interval.
        /// </summary>
        public void StartSyncTimer(bool triggeredOnSave=false, double delayInSeconds=0)
        {
            // Without a view model or cross-project settings the timer is neither started nor
            // stopped.
            BrowserViewModel viewModel = this.DataContext as BrowserViewModel;
            if (viewModel == null || viewModel.BrowserSettings.CrossProjectSettings == null)
            {
                return;
            }
            CrossProjectSettings setting = viewModel.BrowserSettings.CrossProjectSettings;

            // A save-triggered call goes on only when sync-on-save is checked, and then always
            // starts the timer even if interval sync is off; any other call starts it only when
            // interval sync is checked and otherwise stops it.
            bool startRequired = true;
            if (triggeredOnSave)
            {
                if (!setting.IsSyncOnSaveChecked)
                {
                    // don't auto-sync if not checked
                    return;
                }
            }
            else
            {
                startRequired = setting.IsSyncAtIntervalsChecked;
            }

            if (startRequired)
            {
                // start the timer
                if (_syncTimer == null)
                {
                    // The Tick handler is attached only here, when the timer is first created, so
                    // later calls reuse one timer with one handler.
                    _syncTimer = new DispatcherTimer();
                    _syncTimer.Tick += new EventHandler(OnTimedEventForSync);
                }
                else
                {
                    // An existing timer is stopped before its interval changes, so the Start below
                    // begins a fresh countdown.
                    StopSyncTimer();
                }

                // A positive delay wins over the configured interval: OnQSave passes 3, giving a
                // 3-second countdown. If neither value is positive the timer keeps the interval it
                // already had.
                if (delayInSeconds > 0d)
                {
                    ResetSyncTimer(0, delayInSeconds);
                }
                else if (setting.SyncTimeIntervalInMinutes > 0d)
                {
                    ResetSyncTimer(setting.SyncTimeIntervalInMinutes);
                }
                _syncTimer.Start();
            }
            else
            {
                // stop the timer if needed
                StopSyncTimer();
            }
        }

        /// <summary>
        /// IsEnabled is true between Start and Stop, so a stopped or never created timer counts as
        /// not running.
        /// </summary>
        private bool IsSyncTimerRunning()
        {
            return (_syncTimer != null && _syncTimer.IsEnabled);
        }

        /// <summary>
        /// Does nothing when the timer has not been created. The three-argument TimeSpan
        /// constructor takes hours, minutes and seconds, and Convert.ToInt32 rounds to the nearest
        /// whole number with halves going to even, so 1.6 minutes becomes 2 minutes and 0.4 minutes
        /// becomes 0.
        /// </summary>
        private void ResetSyncTimer(double intervalInMin, double intervalInSec=0d)
        {
            if (_syncTimer != null)
            {
                _syncTimer.Interval = new TimeSpan(0, // no day
                                                   Convert.ToInt32(intervalInMin), // interval in minutes
                                                   Convert.ToInt32(intervalInSec)); // interval in seconds
            }
        }

        /// <summary>
        /// Does nothing when the timer was never created or is already stopped.
        /// </summary>
        public void StopSyncTimer()
        {
            if (IsSyncTimerRunning())
            {
                _syncTimer.Stop();
            }
        }

        /// <summary>
        /// A quick save schedules a sync 3 seconds later, provided sync-on-save is checked; an
        /// already running countdown is replaced.
        /// </summary>
        public void OnQSave()
        {
            // reset the timer to delay 3 seconds before performing sync
            StartSyncTimer(true, 3d);
        }

        /// <summary>
        /// Writes the cross-project settings every time, and the active project settings only when
        /// a design is loaded. The tree column width is captured first so the stored settings carry
        /// the current layout.
        /// </summary>
        public void Save()
        {
            // get viewModel
            BrowserViewModel viewModel = this.DataContext as BrowserViewModel;
            if (viewModel == null)
            {
                return;
            }

            // Only when the detail tab is open is the tree column width recorded; when it is
            // closed the value stored by FixupDetailTabWidth is kept.
            if (viewModel.BrowserSettings.CrossProjectSettings.IsDetailTabVisible)
            {
                // save the width of outer container before we store the data
                viewModel.BrowserSettings.CrossProjectSettings.OriginalColWidth = _treeGridCol.Width.Value;
            }
            using (Stream stream = StorageManager.Instance.GetCrossProjectStreamForWrite())
            {
                viewModel.BrowserSettings.CrossProjectSettings.SaveTo(stream);
            }

            // Per-project settings go to a stream chosen by the project's GUID, so each project
            // keeps its own filters.
            if (viewModel.BrowserSettings.ActiveProjectSettings != null) // may be empty if no design loaded yet
            {
                string projectGUID = viewModel.BrowserSettings.ActiveProjectSettings.ProjectGUID;
                using (Stream stream = StorageManager.Instance.GetPerProjectStreamForWrite(projectGUID))
                {
                    viewModel.BrowserSettings.ActiveProjectSettings.SaveTo(stream);
                }
            }
        }

        /// <summary>
        /// Save datatable to csv format.
        /// </summary>
        /// <param name="dtDataTable"></param>
        /// <param name="strFilePath"></param>
        public void SaveToCSV(DataTable dtDataTable, string strFilePath)
        {
            // The file is overwritten (append is false) and written as UTF-8. The header row
            // writes each DataColumn through its ToString, comma-separated and without quotes.
            StreamWriter sw = new StreamWriter(strFilePath, false, Encoding.UTF8);
            //headers  
            for (int i = 0; i < dtDataTable.Columns.Count; i++)
            {
                sw.Write(dtDataTable.Columns[i]);
                if (i < dtDataTable.Columns.Count - 1)
                {
                    sw.Write(",");
                }
            }
            sw.Write(sw.NewLine);
            foreach (DataRow dr in dtDataTable.Rows)
            {
                for (int i = 0; i < dtDataTable.Columns.Count; i++)
                {
                    // A DBNull cell produces an empty field between commas; any other value is
                    // quoted with inner quotes doubled, so ab"c is written as "ab""c".
                    if (!Convert.IsDBNull(dr[i]))
                    {
                        string value = dr[i].ToString();
                        if (value.Contains('"'))
                        {
                            value = value.Replace("\"", "\"\"");
                        }
                        sw.Write("\"" + value + "\"");
                    }
                    if (i < dtDataTable.Columns.Count - 1)
                    {
                        sw.Write(",");
                    }
                }
                // Each data row ends with the writer's NewLine, like the header row.
                sw.Write(sw.NewLine);
            }
            // Closing the writer flushes the buffered text to the file.
            sw.Close();
        }

        /// <summary>
        /// Save datatable to xls format
        /// </summary>
        /// <param name="dtDataTable"></param>
        /// <param name="strFilePath"></param>
        public void SaveToXLS(DataTable dtDataTable, string strFilePath)
        {
            // Any existing file at the path is deleted before the provider creates the workbook;
            // an IOException from the delete goes to the caller, which in ExportLocationViewData
            // shows it in a message box.
            try
            {
                if (File.Exists(strFilePath))
                    File.Delete(strFilePath);
            }
            catch (IOException ioe)
            {
                throw ioe;
            }

            // The connection goes through the OLE DB provider named here to a spreadsheet file at
            // strFilePath, with the file format given in Extended Properties.
            OleDbConnectionStringBuilder connectionBuilder = new OleDbConnectionStringBuilder();
            connectionBuilder.Provider = "Microsoft.ACE.OLEDB.12.0";
            connectionBuilder.DataSource = strFilePath;
            connectionBuilder["Extended Properties"] = "Excel 8.0";
            string connectionString = connectionBuilder.ConnectionString;
            // The sheet is named after the DataTable, or Sheet1 when the table has no name; the
            // insert statement uses the same name.
            string sqlCreate = string.Format("Create Table {0} (", string.IsNullOrEmpty(dtDataTable.TableName) ? "Sheet1" : dtDataTable.TableName);
            string columnName = string.Empty;
            // Builds the insert column list with each name in brackets followed by a comma; the
            // last comma is removed below, so columns A and B give [A],[B].
            dtDataTable.Columns.Cast<DataColumn>().ToList().ForEach(x => columnName += "[" + x.ColumnName + "],");
            string valueClause = string.Format("Insert into {0} ({1}) Values (", string.IsNullOrEmpty(dtDataTable.TableName) ? "Sheet1" : dtDataTable.TableName, columnName.Remove(columnName.Length - 1, 1));
            try
            {
                using (OleDbConnection oleDbConnection = new OleDbConnection(connectionString))
                {
                    OleDbCommand oleDbCommand = new OleDbCommand();
                    oleDbConnection.Open();
                    oleDbCommand.Connection = oleDbConnection;
                    // Every column is created as MEMO text, so for columns A and B the statement
                    // becomes Create Table Sheet1 ([A] MEMO,[B] MEMO).
                    for (int i = 0; i < dtDataTable.Columns.Count; i++)
                    {
                        sqlCreate += "[" + dtDataTable.Columns[i] + "] MEMO";
                        if (i < dtDataTable.Columns.Count - 1)
                        {
                            sqlCreate += ",";
                        }
                        if (i == dtDataTable.Columns.Count - 1)
                        {
                            sqlCreate += ")";
                        }
                    }
                    oleDbCommand.CommandText = sqlCreate;
                    oleDbCommand.ExecuteNonQuery();

                    // The command text restarts from the insert prefix for each row, and one ? is
                    // appended per value; OLE DB binds ? placeholders by position, so parameter
                    // order must match column order.
                    oleDbCommand.CommandText = valueClause;

                    foreach (DataRow dtRow in dtDataTable.Rows)
                    {
                        // Parameters are cleared per row so each insert binds only that row's
                        // values.
                        oleDbCommand.Parameters.Clear();
                        for (int i = 0; i < Enumerable.Count(dtRow.ItemArray); i++)
                        {
                            if (!Convert.IsDBNull(dtRow.ItemArray[i]))
                            {
                                // Every value is sent as long text through ToString, and DBNull
                                // becomes an empty string, so the sheet holds no nulls.
                                oleDbCommand.Parameters.Add("@p" + i, OleDbType.LongVarWChar).Value = dtRow.ItemArray[i].ToString();
                            }
                            else
                            {
                                oleDbCommand.Parameters.Add("@p" + i, OleDbType.LongVarWChar).Value = string.Empty;
                            }
                            oleDbCommand.CommandText += "?";
                            if (i < dtDataTable.Columns.Count - 1)
                            {
                                oleDbCommand.CommandText += ",";
                            }
                            if (i == dtDataTable.Columns.Count - 1)
                            {
                                oleDbCommand.CommandText += ")";
                            }
                        }
                        // For two columns the executed text is Insert into Sheet1 ([A],[B]) Values
                        // (?,?).
                        oleDbCommand.ExecuteNonQuery();

                        // Restores the prefix so the next row appends its own placeholders.
                        oleDbCommand.CommandText = valueClause;
                    }
                }
            }
            catch (OleDbException excep)
            {
                // Provider and other errors during the write are shown to the user here and not
                // passed to the caller, so ExportLocationViewData sees the call return normally.
                MessageBox.Show(excep.Message, StringResource.FileCannotCreate, MessageBoxButton.OK, MessageBoxImage.Error);
            }

            catch (Exception exec)
            {
                MessageBox.Show(exec.Message, StringResource.FileCannotCreate, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Closes the detail tab while the browser is deactivated and sets
        /// IsDetailTabVisibilityReset so OnActivating can reopen it; it always returns true.
        /// </summary>
        public bool  OnDeactivating()
        {
            BrowserViewModel viewModel = this.DataContext as BrowserViewModel;
            if (viewModel != null && viewModel.BrowserSettings.CrossProjectSettings.IsDetailTabVisible)
            {
                // reset the visibility of detail tab
                viewModel.BrowserSettings.CrossProjectSettings.IsDetailTabVisible = false;
                viewModel.BrowserSettings.CrossProjectSettings.IsDetailTabVisibilityReset = true;
            }
            return true;
        }

        /// <summary>
        /// Reopens the detail tab only when OnDeactivating closed it, then clears the flag so a tab
        /// the user closed stays closed.
        /// </summary>
        public void OnActivating()
        {
            // to restore the detail tab if reset due to OnDeactivating
            BrowserViewModel viewModel = this.DataContext as BrowserViewModel;
            if (viewModel != null && viewModel.BrowserSettings.CrossProjectSettings.IsDetailTabVisibilityReset)
            {
                viewModel.BrowserSettings.CrossProjectSettings.IsDetailTabVisible = true;
                viewModel.BrowserSettings.CrossProjectSettings.IsDetailTabVisibilityReset = false;
            }
        }

        /// <summary>
        /// Clear the selection of tree view
        /// </summary>
        public void ClearSelection()
        {
            // Passes the request to the view model; with no view model nothing happens.
            BrowserViewModel viewModel = this.DataContext as BrowserViewModel;
            if (viewModel == null)
            {
                return;
            }

            viewModel.ClearSelection();
        }

        /// <summary>
        /// Select the specified item in tree
        /// </summary>
        /// <param name="uId"></param>
        /// <param name="bLocal"></param>
        public void SelectComponentById(UInt64 uId, bool bLocal)
        {
            // Selects a tree item on behalf of the host. If it is already selected, only focus
            // moves. Otherwise the selection is cleared and set again while
            // SuppressCompSelectEvent is on, so the SelectedItemChanged handler does not send
            // OnComponentSelected back to the host that asked for the selection.
            BrowserViewModel viewModel = this.DataContext as BrowserViewModel;
            if (viewModel == null)
            {
                return;
            }

            // The focus call keeps the tree highlighted as an active selection and not an inactive
            // one.
            if (viewModel.IsSelectedById(uId, bLocal))
            {
                // set the focus to tree view to keep left panel highlighted
                _mechatronicsTreeView.Focus();
                return;
            }

            // clear selection
            ClearSelection();


            // Set before SelectById so the selection change it causes is not reported as a user
            // selection.
            viewModel.SuppressCompSelectEvent = true;

            if (viewModel.SelectById(uId, bLocal))
            {
                // set the focus to tree view to keep left panel highlighted
                _mechatronicsTreeView.Focus();
            }

            // To restore event trigger behavior
            this.Dispatcher.BeginInvoke(DispatcherPriority.Background, (Action)delegate
            {
                // Cleared only in a Background-priority callback, which runs after the selection
                // change notifications queued at higher priority.
                viewModel.SuppressCompSelectEvent = false;
            });
        }

        /// <summary>
        /// Last local refresh time string that is displayed in UI
        /// </summary>
        public string LastLocalRefreshTime
        {
            // Write-only; the value is passed to the view model for display, and is dropped when
            // there is no view model.
            set
            {
                BrowserViewModel viewModel = this.DataContext as BrowserViewModel;
                if (viewModel != null)
                {
                    viewModel.LastLocalRefreshTime = value;
                }
            }
        }

        public BrowserStatus CurrentStatus
        {
            // Reports Online when there is no view model.
            get
            {
                BrowserViewModel viewModel = this.DataContext as BrowserViewModel;
                if (viewModel != null)
                {
                    return viewModel.CurrentStatus;
                }
                return BrowserStatus.Online;
            }
            set
            {
                BrowserViewModel viewModel = this.DataContext as BrowserViewModel;
                if (viewModel != null)
                {
                    viewModel.CurrentStatus = value;
                }
                // CanInvokeRefresh and other command checks depend on the status, so the command
                // states are re-queried after every change.
                CommandManager.InvalidateRequerySuggested();
            }
        }

        /// <summary>
        /// Returns false when there is no view model or no cross-project settings.
        /// </summary>
        public bool IsSyncOnSaveChecked()
        {
            bool isSyncOnSaveChecked = false;
            BrowserViewModel viewModel = this.DataContext as BrowserViewModel;
            if (viewModel != null && viewModel.BrowserSettings.CrossProjectSettings != null)
            {
                CrossProjectSettings setting = viewModel.BrowserSettings.CrossProjectSettings;
                isSyncOnSaveChecked = setting.IsSyncOnSaveChecked;
            }
            return isSyncOnSaveChecked;
        }

        #endregion


        #region Event Handlers
        /// <summary>
        /// True only for a CableItem while Util.IsAceRunning is false; a null item gives false,
        /// since is returns false for null. The command checks use it to disable their command for
        /// cable items.
        /// </summary>
        private bool IsInvCableComp(ComponentItem compItem)
        {
            //Check if ACE is running
            if (Util.IsAceRunning) return false;

            return compItem is CableItem ? true : false;
        }

        /// <summary>
        /// Mirrors its answer into CanInsertOrAssignComponent. Enabled only when the canvas is
        /// available and the item has a peer id, and then turned off again for cable items; for
        /// example a peer CableItem with Util.IsAceRunning false is first enabled and then
        /// disabled.
        /// </summary>
        private void CanInsertOrAssignComp(object sender, CanExecuteRoutedEventArgs e)
        {
            BrowserViewModel viewModel = this.DataContext as BrowserViewModel;
            viewModel.CanInsertOrAssignComponent = false;
            e.CanExecute = false;

            if (OnCheckCanvasAvailable != null && !OnCheckCanvasAvailable())
            {
                e.CanExecute = false;
                return;
            }
            ComponentItem compItem = e.Parameter as ComponentItem;

            if ((compItem != null) && (compItem.ElementId.IsPeer))
            {
                viewModel.CanInsertOrAssignComponent = true;
                e.CanExecute = true;
            }

            if (IsInvCableComp(compItem))
            {
                viewModel.CanInsertOrAssignComponent = false;
                e.CanExecute = false;
            }
        }

        /// <summary>
        /// Raises OnInsertComponent only when a listener exists, there is a view model, no other
        /// interactive command is running and the parameter is a ComponentItem; the flag covers the
        /// synchronous handler call.
        /// </summary>
        private void InsertComp(object sender, ExecutedRoutedEventArgs e)
        {
            EventHandler<ComponentEventArgs> listenerDelegate = this.OnInsertComponent;

            if (listenerDelegate != null)
            {
                BrowserViewModel viewModel = this.DataContext as BrowserViewModel;

                if (viewModel == null)
                {
                    return;
                }

                if (viewModel.IsInteractiveCommandRunning)
                {
                    return;
                }

                ComponentItem compItem = e.Parameter as ComponentItem;
                if (compItem == null)
                {
                    return;
                }

                viewModel.IsInteractiveCommandRunning = true;
                ComponentEventArgs args = new ComponentEventArgs(compItem.ElementId.LocalId, compItem.ElementId.PeerId);

                listenerDelegate(this, args);
                viewModel.IsInteractiveCommandRunning = false;
            }
        }

        /// <summary>
        /// Same guards and flag handling as InsertComp, raising OnAssignComponent.
        /// </summary>
        private void AssignToExistingComp(object sender, ExecutedRoutedEventArgs e)
        {
            EventHandler<ComponentEventArgs> listenerDelegate = this.OnAssignComponent;

            if (listenerDelegate != null)
            {
                BrowserViewModel viewModel = this.DataContext as BrowserViewModel;

                if (viewModel == null)
                {
                    return;
                }

                if (viewModel.IsInteractiveCommandRunning)
                {
                    return;
                }

                ComponentItem compItem = e.Parameter as ComponentItem;
                if (compItem == null)
                {
                    return;
                }

                viewModel.IsInteractiveCommandRunning = true;
                ComponentEventArgs args = new ComponentEventArgs(compItem.ElementId.LocalId, compItem.ElementId.PeerId);

                listenerDelegate(this, args);
                viewModel.IsInteractiveCommandRunning = false;
            }
        }

        /// <summary>
        /// Mirrors its answer into IsLinkedComponent. Enabled only for a linked item that is not a
        /// cable item while the canvas is available; CanCreateConnectionOnComp reuses it for
        /// non-cable items.
        /// </summary>
        private void IsLinkedComp(object sender, CanExecuteRoutedEventArgs e)
        {
            BrowserViewModel viewModel = this.DataContext as BrowserViewModel;
            viewModel.IsLinkedComponent = false;
            e.CanExecute = false;

            if (OnCheckCanvasAvailable != null && !OnCheckCanvasAvailable())
            {
                e.CanExecute = false;
                return;
            }

            ComponentItem compItem = e.Parameter as ComponentItem;

            if ((compItem != null) && (compItem.ElementId.IsLinked))
            {
                viewModel.IsLinkedComponent = true;
                e.CanExecute = true;
            }

            if (IsInvCableComp(compItem))
            {
                viewModel.IsLinkedComponent = false;
                e.CanExecute = false;
            }
        }

        /// <summary>
        /// Unlinks through the active application by local id and notifies the host only on
        /// success; with no active application nothing happens.
        /// </summary>
        private void UnlinkComp(object sender, ExecutedRoutedEventArgs e)
        {
            ComponentItem compItem = e.Parameter as ComponentItem;
            if (compItem == null)
            {
                return;
            }
            Autodesk.Mechatronics.Core.Application app = ApplicationMgr.Instance.ActiveApplication;
            if (app != null)
            {
                if (app.UnlinkComponent(compItem.ElementId.LocalId))
                {
                    EventHandler<ComponentEventArgs> listenerDelegate = this.OnComponentUnlinked;
                    if (listenerDelegate != null)
                    {
                        listenerDelegate(this, new ComponentEventArgs(compItem.ElementId.LocalId, compItem.ElementId.PeerId));
                    }
                }
            }
        }

        /// <summary>
        /// A CableItem qualifies only while Util.IsAceRunning is false and its PeerId is not zero;
        /// any other parameter gets IsLinkedComp's answer, which is then copied into
        /// CanCreateConnectionOnComponent.
        /// </summary>
        private void CanCreateConnectionOnComp(object sender, CanExecuteRoutedEventArgs e)
        {
            BrowserViewModel viewModel = this.DataContext as BrowserViewModel;
            viewModel.CanCreateConnectionOnComponent = false;
            e.CanExecute = false;

            // We can create connnection vertex on a Cable item as well.
            // But, we need to restrict it when Inventor project is open.
            CableItem cableItem = e.Parameter as CableItem;
            if (cableItem != null)
            {
                if (Util.IsAceRunning)
                {
                    return;
                }

                if (UIntPtr.Zero != cableItem.ElementId.PeerId)
                {
                    viewModel.CanCreateConnectionOnComponent = true;
                    e.CanExecute = true;
                    return;
                }
            }
            else
            {
                this.IsLinkedComp(sender, e);
                viewModel.CanCreateConnectionOnComponent = e.CanExecute;
            }
        }

        /// <summary>
        /// Enables Surf for local or linked items: a Terminal needs a non-empty TagStrip, any other
        /// component a non-empty Name. The type test is exact, so a subclass of Terminal takes the
        /// Name branch. If opening the component throws, the command stays disabled.
        /// </summary>
        private void IsLocalComp(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = false;
            if (OnCheckCanvasAvailable != null && !OnCheckCanvasAvailable())
            {
                e.CanExecute = false;
                return;
            }

            ComponentItem compItem = e.Parameter as ComponentItem;

            if (compItem == null)
            {
                return;
            }

            if (compItem.ElementId.IsLocal || compItem.ElementId.IsLinked)
            {
                try
                {
                    var temp = new ComponentAccessor<Component>();
                    temp.Open(compItem.ElementId);

                    if (temp.LocalComponent.GetType() == typeof(Terminal))
                    {
                        Terminal theTerm = temp.LocalComponent as Terminal;

                        //We want to disable the Surf option if there is no Tag and no Terminal Strip.
                        if (!String.IsNullOrEmpty(theTerm.TagStrip))
                        {
                            e.CanExecute = true;
                        }
                    }
                    else
                    {
                        //Do not open SURF with blank tag.
                        if (!String.IsNullOrEmpty(temp.LocalComponent.Name))
                        {
                            e.CanExecute = true;
                        }
                    }
                }
                catch (Exception) { }
            }
        }

        /// <summary>
        /// For a ComponentDetail, Surf needs a tag or terminal strip and a row that is not
        /// peer-only; for a WireConnection it needs a wire number. Both checks test the exact
        /// parameter type.
        /// </summary>
        private void IsSurfEnabledOnGrid(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = false;
            if (OnCheckCanvasAvailable != null && !OnCheckCanvasAvailable())
            {
                e.CanExecute = false;
                return;
            }

            if (e.Parameter.GetType() == typeof(ComponentDetail))
            {
                ComponentDetail compDetail = e.Parameter as ComponentDetail;

                //We want to disable the Surf option if there is no Tag and no Terminal Strip.
                if (!String.IsNullOrEmpty(compDetail.Tag.Value.ToString()) || !String.IsNullOrEmpty(compDetail.TerminalStrip.Value as string))
                    if (!compDetail.ElementId.IsPeer)
                        e.CanExecute = true;
            }
            else if (e.Parameter.GetType() == typeof(WireConnection))
            {
                WireConnection compDetail = e.Parameter as WireConnection;

                //We want to disable the Surf option if there is no Wire No.
                if (!String.IsNullOrEmpty(compDetail.WireNo.Value.ToString()))
                    e.CanExecute = true;
            }
        }

        /// <summary>
        /// Builds Surf arguments from the first component detail of the tree item. Terminal and
        /// terminal accessory items send the terminal strip with 2, others send the tag with 0,
        /// both with installation and location. An item with no details raises nothing, but the
        /// running flag is still reset.
        /// </summary>
        private void SurfCompTree(object sender, ExecutedRoutedEventArgs e)
        {
            EventHandler<SurfEventArgs> listenerDelegate = this.OnSurfComponent;

            if (listenerDelegate != null)
            {
                BrowserViewModel viewModel = this.DataContext as BrowserViewModel;

                if (viewModel == null)
                {
                    return;
                }

                if (viewModel.IsInteractiveCommandRunning)
                {
                    return;
                }

                ComponentItem compItem = e.Parameter as ComponentItem;
                if (compItem == null)
                {
                    return;
                }

                viewModel.IsInteractiveCommandRunning = true;

                ObservableCollectionEx<ComponentDetail> details = compItem.GetComponentDetails();

                SurfEventArgs args;
                //Since local components and peers are syncronized we just take the first in the list.
                if (details.Count != 0)
                {
                    if (e.Parameter.GetType() == typeof(TerminalItem) || e.Parameter.GetType() == typeof(TerminalAccessoryItem))
                        args = new SurfEventArgs(details[0].TerminalStrip.Value.ToString(), details[0].Installation.Value.ToString(), details[0].Location.Value.ToString(), 2);
                    else
                        args = new SurfEventArgs(details[0].Tag.Value.ToString(), details[0].Installation.Value.ToString(), details[0].Location.Value.ToString(), 0);
                    listenerDelegate(this, args);
                }
                viewModel.IsInteractiveCommandRunning = false;
            }
        }

        /// <summary>
        /// Grid variant of Surf. A ComponentDetail is opened to learn whether it is a Terminal or
        /// TerminalAccessory, which picks strip with 2 or tag with 0; any other parameter is
        /// treated as a WireConnection and sends its wire number with 4. Exceptions are swallowed
        /// and the finally clears the running flag.
        /// </summary>
        private void SurfCompGrid(object sender, ExecutedRoutedEventArgs e)
        {
            EventHandler<SurfEventArgs> listenerDelegate = this.OnSurfComponent;

            if (listenerDelegate != null)
            {
                BrowserViewModel viewModel = this.DataContext as BrowserViewModel;

                if (viewModel == null)
                {
                    return;
                }
                try
                {
                    viewModel.IsInteractiveCommandRunning = true;
                    SurfEventArgs args;
                    if (e.Parameter.GetType() == typeof(ComponentDetail))
                    {
                        ComponentDetail compDetail = e.Parameter as ComponentDetail;
                        var temp = new ComponentAccessor<Component>();
                        temp.Open(compDetail.ElementId);

                        if (temp.LocalComponent.GetType() == typeof(Terminal) || temp.LocalComponent.GetType() == typeof(TerminalAccessory))
                            args = new SurfEventArgs(compDetail.TerminalStrip.Value.ToString(), compDetail.Installation.Value.ToString(), compDetail.Location.Value.ToString(), 2);
                        else
                            args = new SurfEventArgs(compDetail.Tag.Value.ToString(), compDetail.Installation.Value.ToString(), compDetail.Location.Value.ToString(), 0);
                    }
                    else
                    {
                        WireConnection compDetail = e.Parameter as WireConnection;
                        args = new SurfEventArgs(compDetail.WireNo.Value.ToString(), String.Empty, String.Empty, 4);
                    }

                    listenerDelegate(this, args);
                }
                catch (Exception) { }
                finally
                {
                    viewModel.IsInteractiveCommandRunning = false;
                }
            }
        }

        /// <summary>
        /// Same guards and flag handling as InsertComp, raising OnCreateConnection.
        /// </summary>
        private void CreateConnection(object sender, ExecutedRoutedEventArgs e)
        {
            EventHandler<ComponentEventArgs> listenerDelegate = this.OnCreateConnection;

            if (listenerDelegate != null)
            {
                BrowserViewModel viewModel = this.DataContext as BrowserViewModel;

                if (viewModel == null)
                {
                    return;
                }

                if (viewModel.IsInteractiveCommandRunning)
                {
                    return;
                }

                ComponentItem compItem = e.Parameter as ComponentItem;
                if (compItem == null)
                {
                    return;
                }

                viewModel.IsInteractiveCommandRunning = true;
                ComponentEventArgs args = new ComponentEventArgs(compItem.ElementId.LocalId, compItem.ElementId.PeerId);

                listenerDelegate(this, args);
                viewModel.IsInteractiveCommandRunning = false;
            }

        }

        /// <summary>
        /// Raises OnHelp for the help button when a listener is attached.
        /// </summary>
        private void InvokeHelp(object sender, RoutedEventArgs e)
        {
            EventHandler<EventArgs> listenerDelegate = this.OnHelp;

            if (listenerDelegate != null)
            {
                EventArgs args = new EventArgs();
                listenerDelegate(this, args);
            }
        }

        /// <summary>
        /// Raises OnSyncHelp when a listener is attached; callable from outside the control.
        /// </summary>
        public void InvokeSyncHelp()
        {
            EventHandler<EventArgs> listenerDelegate = this.OnSyncHelp;

            if (listenerDelegate != null)
            {
                EventArgs args = new EventArgs();
                listenerDelegate(this, args);
            }
        }

        /// <summary>
        /// TextSearched records the text actually applied, which InvokeReset and
        /// CheckSearchResultEmpty use to tell whether a filter is active; the root item applies the
        /// filter to the whole tree.
        /// </summary>
        private void InvokeSearch(object sender, RoutedEventArgs e)
        {
            BrowserViewModel viewModel = this.DataContext as BrowserViewModel;

            if (viewModel == null)
            {
                return;
            }

            viewModel.TextSearched = viewModel.SearchText;
            viewModel.RootItem.Search(viewModel.SearchText);

            CheckSearchResultEmpty();
        }

        /// <summary>
        /// Always clears the search box, but re-runs the search with empty text only when a search
        /// had been applied, so resetting an unsearched tree does not filter again.
        /// </summary>
        private void InvokeReset(object sender, RoutedEventArgs e)
        {
            BrowserViewModel viewModel = this.DataContext as BrowserViewModel;

            if (viewModel == null)
            {
                return;
            }

            viewModel.SearchText = String.Empty;
            if (!String.IsNullOrEmpty(viewModel.TextSearched))
            {
                viewModel.TextSearched = String.Empty;
                viewModel.RootItem.Search(viewModel.SearchText);
                CheckSearchResultEmpty();
            }
        }

        /// <summary>
        /// The result is true only when a search is active, the tree has items and the filtered
        /// view shows none; for example 5 children with all hidden gives true, while an empty tree
        /// gives false.
        /// </summary>
        private void CheckSearchResultEmpty()
        {
            BrowserViewModel viewModel = this.DataContext as BrowserViewModel;

            if (viewModel == null)
            {
                return;
            }

            viewModel.IsSearchResultEmpty = !String.IsNullOrEmpty(viewModel.TextSearched) && viewModel.RootItem.Children.Count > 0 && viewModel.RootItem.ChildrenView.Count == 0;
        }

        /// <summary>
        /// A refresh started by the view model goes through the same checks and animation as the
        /// refresh button.
        /// </summary>
        private void viewModel_OnBeginRefresh(object sender, EventArgs e)
        {
            InvokeRefresh(null, null);
        }

        /// <summary>
        /// Ends the refresh animation and clears IsRefreshing when the view model finishes
        /// refreshing.
        /// </summary>
        private void viewModel_OnEndRefresh(object sender, EventArgs e)
        {
            StopRefreshAnimation();
        }

        private void viewModel_OnEndSync(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Stops the timer, then calls SyncSnapshot with a null sender, which also lets it run when
        /// status already shows SyncingData.
        /// </summary>
        private void viewModel_OnBeginSync(object sender, EventArgs e)
        {
            StopSyncTimer();
            SyncSnapshot(null, null);
        }

        /// <summary>
        /// Sync is disabled while a refresh runs or when the host reports the canvas unavailable
        /// for refresh.
        /// </summary>
        private void CanInvokeSync(object sender, CanExecuteRoutedEventArgs e)
        {
            BrowserViewModel viewModel = this.DataContext as BrowserViewModel;

            //check if refresh is in progress
            if (viewModel != null && viewModel.IsRefreshing)
            {
                e.CanExecute = false;
                return;
            }

            if (this.OnCheckCanvasAvailableForRefresh != null && !this.OnCheckCanvasAvailableForRefresh())
            {
                e.CanExecute = false;
                return;
            }

            e.CanExecute = true;
        }

        /// <summary>
        /// Refresh is disabled when the host reports the canvas unavailable or while a sync is
        /// running.
        /// </summary>
        private void CanInvokeRefresh(object sender, CanExecuteRoutedEventArgs e)
        {
            if (this.OnCheckCanvasAvailableForRefresh != null && !this.OnCheckCanvasAvailableForRefresh())
            {
                e.CanExecute = false;
                return;
            }

            // disable refresh when sync is in progress
            BrowserViewModel viewModel = this.DataContext as BrowserViewModel;
            if (viewModel != null && viewModel.CurrentStatus == BrowserStatus.SyncingData)
            {
                e.CanExecute = false;
                return;
            }

            e.CanExecute = true;
        }

        /// <summary>
        /// Does nothing without a listener, when the canvas is unavailable, or while a refresh or
        /// sync is running. IsRefreshing is set before the event, so a second request while the
        /// host works is ignored until StopRefreshAnimation clears it.
        /// </summary>
        private void InvokeRefresh(object sender, RoutedEventArgs e)
        {
            EventHandler<EventArgs> listenerDelegate = this.OnLocalRefresh;

            if (listenerDelegate == null)
            {
                return;
            }

            if (this.OnCheckCanvasAvailableForRefresh != null && !this.OnCheckCanvasAvailableForRefresh())
            {
                return;
            }

            BrowserViewModel viewModel = this.DataContext as BrowserViewModel;
            if (viewModel == null)
            {
                return;
            }

            if (viewModel.IsRefreshing || viewModel.CurrentStatus == BrowserStatus.SyncingData)
            {
                return;
            }

            viewModel.IsRefreshing = true;

            // FindResource throws when the key is missing; the as-cast only guards against a
            // resource of another type.
            Storyboard sb = this.FindResource("AnimateRefreshStoryBoard") as Storyboard;
            if (sb != null)
            {
                sb.Begin();
            }

            EventArgs args = new EventArgs();
            listenerDelegate(this, args);
        }

        /// <summary>
        /// Called from the constructor; with interval sync checked it starts the timer at the
        /// configured interval, otherwise it stops it.
        /// </summary>
        private void InitiailizeSyncSettings()
        {
            // start the timer. Note: timer will deal with activating
            StartSyncTimer();
        }

        /// <summary>
        /// Opens the sync settings dialog below the sync option button. If the dialog's left edge
        /// plus 300 would pass the primary screen width it moves 300 to the left; for example a
        /// button at x 1800 on a 1920-wide screen gives 2100 &gt; 1920, so Left becomes 1500. On OK
        /// the three settings are copied back and the timer restarted.
        /// </summary>
        private void InvokeSyncSettings(object sender, RoutedEventArgs e)
        {
            BrowserViewModel viewModel = this.DataContext as BrowserViewModel;
            if (viewModel == null || viewModel.BrowserSettings.CrossProjectSettings == null)
            {
                return;
            }
            CrossProjectSettings setting = viewModel.BrowserSettings.CrossProjectSettings;

            SyncSettings settings = new SyncSettings(
                                                          setting.IsSyncAtIntervalsChecked,
                                                          setting.SyncTimeIntervalInMinutes,
                                                          setting.IsSyncOnSaveChecked);
            SyncSettingsDlg dlgWindow = new SyncSettingsDlg(this, settings);

            Button syncOptionButton = e.OriginalSource as Button;

            if (syncOptionButton != null)
            {
                Point? pt = Util.PointToDesktop(syncOptionButton, new Point(0.0, syncOptionButton.ActualHeight));

                if (pt.HasValue)
                {
                    dlgWindow.Top = pt.Value.Y;
                    dlgWindow.Left = pt.Value.X;

                    // Get screen width
                    double winWidth = System.Windows.Forms.Screen.PrimaryScreen.Bounds.Width;

                    // window width
                    double minWindowWidth = 300;

                    if ((dlgWindow.Left + minWindowWidth) > winWidth)
                    {
                        dlgWindow.Left = pt.Value.X - minWindowWidth;
                    }
                }
            }

            // Inside an HwndSource the dialog is owned through its window handle; otherwise the
            // nearest parent Window becomes the owner, which keeps the dialog above the window
            // that opened it.
            HwndSource source = (HwndSource)PresentationSource.FromVisual(sender as Visual);

            if (source != null)
            {
                WindowInteropHelper helper = new WindowInteropHelper(dlgWindow);
                helper.Owner = source.Handle;
            }
            else
            {
                Window owner = Util.FindVisualParent<Window>(sender as DependencyObject);

                if (owner != null)
                {
                    dlgWindow.Owner = owner;
                }
            }

            // Cancel or closing the dialog leaves the settings and the timer unchanged.
            Nullable<bool> dlgRet = dlgWindow.ShowDialog();
            if (dlgRet == null || (bool)dlgRet == false)
            {
                return;
            }

            setting.IsSyncAtIntervalsChecked = dlgWindow._settings.IsSyncAtIntervalsChecked;
            setting.SyncTimeIntervalInMinutes = dlgWindow._settings.SyncTimeIntervalInMin;
            setting.IsSyncOnSaveChecked = dlgWindow._settings.IsSyncOnSaveChecked;

            StartSyncTimer();
        }

        /// <summary>
        /// Process Synchronization
        /// </summary>
        private void OnTimedEventForSync(Object sender, System.EventArgs e)
        {
            // The timer is stopped first so one tick starts at most one sync; after the sync
            // StopSyncAnimation restarts it, and when the canvas is unavailable it is restarted
            // right away to try again later.
            StopSyncTimer();
            if (this.OnCheckCanvasAvailable != null && this.OnCheckCanvasAvailable())
            {
                if (this.OnCheckCanBeginSync())
                {
                    this.viewModel_OnBeginSync(null, null);
                }
            }
            else
            {
                // restart timer
                StartSyncTimer();
            }
        }

        /// <summary>
        /// Starts a sync at once through the same path as the timer, without the canvas and
        /// can-begin checks.
        /// </summary>
        public void BeginSyncNow()
        {
            this.viewModel_OnBeginSync(null, null);
        }

        /// <summary>
        /// Returns null without an active project. For the component filter it builds four entries
        /// whose checked state comes from the ComponentStates flags; for example LocalOnly plus
        /// Linked gives true, false, true, false. For locations it adds one entry per stored
        /// location in list order, which _filterWnd_Closed relies on when it writes back by index.
        /// </summary>
        private ObservableCollection<SettingData> PrepareFiltersData(bool isCompSetting)
        {
            BrowserViewModel viewModel = this.DataContext as BrowserViewModel;
            if (viewModel == null || viewModel.BrowserSettings.ActiveProjectSettings == null)
            {
                return null;
            }

            ObservableCollection<SettingData> settings = new ObservableCollectionEx<SettingData>();
            if (isCompSetting)
            {
                CompState state = viewModel.BrowserSettings.ActiveProjectSettings.ComponentStates;

                settings.Add(new CompFilterSettingData(CompState.LocalOnly, (state & CompState.LocalOnly) == CompState.LocalOnly));
                settings.Add(new CompFilterSettingData(CompState.PeerOnly, (state & CompState.PeerOnly) == CompState.PeerOnly));
                settings.Add(new CompFilterSettingData(CompState.Linked, (state & CompState.Linked) == CompState.Linked));
                settings.Add(new CompFilterSettingData(CompState.LinkedModified, (state & CompState.LinkedModified) == CompState.LinkedModified));
            }
            else
            {
                List<PersInstLoc> locations = viewModel.BrowserSettings.ActiveProjectSettings.InstallationLocations;

                if (locations != null)
                {
                    foreach (PersInstLoc location in locations)
                    {
                        if (location.IsChecked)
                        {
                            settings.Add(new InsLocSettingData(location.Installation, location.Location, true));
                        }
                        else
                        {
                            settings.Add(new InsLocSettingData(location.Installation, location.Location, false));
                        }
                    }
                }
            }

            return settings;
        }

        /// <summary>
        /// The component filter button selects the component filter, any other source the location
        /// filter. The window is shown modeless, so the result is handled in _filterWnd_Closed, not
        /// here.
        /// </summary>
        private void SetFilters(object sender, RoutedEventArgs e)
        {
            Button button = e.OriginalSource as Button;
            bool isCompSetting = (button == _compFilterBtn);
            _filterWnd = new FilterSettingWindow(isCompSetting, PrepareFiltersData(isCompSetting));
            _filterWnd.Closed += new EventHandler(_filterWnd_Closed);

            if (button != null)
            {
                Point? pt = Util.PointToDesktop(button, new Point(0.0, button.ActualHeight));
                if (pt.HasValue)
                {
                    _filterWnd.Top = pt.Value.Y;
                    _filterWnd.Left = pt.Value.X;
                }
            }

            HwndSource source = (HwndSource)PresentationSource.FromVisual(sender as Visual);
            if (source != null)
            {
                WindowInteropHelper helper = new WindowInteropHelper(_filterWnd);
                helper.Owner = source.Handle;
            }
            else
            {
                Window owner = Util.FindVisualParent<Window>(sender as DependencyObject);
                if (owner != null)
                {
                    _filterWnd.Owner = owner;
                }
            }

            // Show returns at once; the user can keep working in the browser while the filter
            // window is open.
            _filterWnd.Show();
        }

        private void ExpandAllTreeItems(object sender, RoutedEventArgs e)
        {
            // Expands every tree item recursively.
            ExpandOrCollapseAllInternal(true);
        }

        /// <summary>
        /// Collapses every tree item recursively.
        /// </summary>
        private void CollapseAllTreeItems(object sender, RoutedEventArgs e)
        {
            ExpandOrCollapseAllInternal(false);
        }

        /// <summary>
        /// The dialog edits a deep copy, so cancelling leaves the live settings untouched. On OK
        /// only Visibility is copied back, pairing entries by index, so the copy must keep the same
        /// count and order as the original list.
        /// </summary>
        private void ShowMoreColumns(object sender, ExecutedRoutedEventArgs e, ObservableCollection<DataGridColumnSetting> colsettings)
        {
            if (colsettings == null)
            {
                return;
            }

            ObservableCollection<DataGridColumnSetting> settings = Util.DeepCopy(colsettings) as ObservableCollection<DataGridColumnSetting>;
            if (settings == null)
            {
                return;
            }

            DataGridColumnSettingsDlg dlg = new DataGridColumnSettingsDlg();

            // The command parameter, when it is a visual, sets the dialog position; otherwise the
            // element that raised the command does.
            Visual buttonVisual = e.Parameter as Visual;
            if (buttonVisual == null)
            {
                buttonVisual = e.OriginalSource as Visual;
            }

            if (buttonVisual != null)
            {
                Point? pt = Util.PointToDesktop(buttonVisual, new Point(0.0, 0.0));
                if (pt.HasValue)
                {
                    dlg.Top = pt.Value.Y;
                    dlg.Left = pt.Value.X;
                }
            }

            HwndSource source = (HwndSource)PresentationSource.FromVisual(sender as Visual);
            if (source != null)
            {
                WindowInteropHelper helper = new WindowInteropHelper(dlg);
                helper.Owner = source.Handle;
            }
            else
            {
                Window owner = Util.FindVisualParent<Window>(sender as DependencyObject);
                if (owner != null)
                {
                    dlg.Owner = owner;
                }
            }

            // The dialog binds to the copied list through its own view model.
            dlg.DataContext = new SettingsDlgViewModel(settings);

            Nullable<bool> dlgRet = dlg.ShowDialog();
            if (dlgRet != null && (bool)dlgRet == true)
            {
                for (int i = 0; i < settings.Count; i++)
                {
                    colsettings[i].Visibility = settings[i].Visibility;
                }
            }
        }

        private void ShowMoreDetailColumns(object sender, ExecutedRoutedEventArgs e)
        {
            // Opens the column chooser for the detail grid's column settings.
            BrowserViewModel viewModel = this.DataContext as BrowserViewModel;
            if (viewModel == null)
            {
                return;
            }

            ShowMoreColumns(sender, e, viewModel.BrowserSettings.CrossProjectSettings.DetailColumnSettings);
        }

        private void ShowMoreWireColumns(object sender, ExecutedRoutedEventArgs e)
        {
            // Opens the column chooser for the wire grid's column settings.
            BrowserViewModel viewModel = this.DataContext as BrowserViewModel;
            if (viewModel == null)
            {
                return;
            }

            ShowMoreColumns(sender, e, viewModel.BrowserSettings.CrossProjectSettings.WireColumnSettings);
        }

        private void RestoreDetailColumnsToDefaults(object sender, RoutedEventArgs e)
        {
            // Restores the detail grid's column settings to their defaults.
            BrowserViewModel viewModel = this.DataContext as BrowserViewModel;
            if (viewModel == null)
            {
                return;
            }

            viewModel.BrowserSettings.RestoreDetailColumnsToDefaults();
        }

        private void RestoreWireColumnsToDefaults(object sender, RoutedEventArgs e)
        {
            // Restores the wire grid's column settings to their defaults.
            BrowserViewModel viewModel = this.DataContext as BrowserViewModel;
            if (viewModel == null)
            {
                return;
            }

            viewModel.BrowserSettings.RestoreWireColumnsToDefaults();
        }

        private void ExpandOrCollapseAllInternal(bool isExpanding)
        {
            BrowserViewModel viewModel = this.DataContext as BrowserViewModel;
            if (viewModel == null)
            {
                return;
            }

            // Only top-level children are visited; each one expands or collapses its own subtree.
            foreach (BrowserTreeItemData item in viewModel.RootItem.Children)
            {
                item.ExpandOrCollapseRecursively(isExpanding);
            }
        }

        /// <summary>
        /// Starts a sync. It is skipped while a refresh runs, and a button press (non-null sender)
        /// is also skipped while a sync runs; calls with a null sender from the timer, BeginSyncNow
        /// and StartSyncAnimation go on.
        /// </summary>
        private void SyncSnapshot(object sender, RoutedEventArgs e)
        {
            BrowserViewModel viewModel = this.DataContext as BrowserViewModel;
            if (viewModel == null)
            {
                return;
            }

            if (viewModel.IsRefreshing)
            {
                return;
            }

            // don't run animation and sync again if triggerred by button
            if (sender != null && viewModel.CurrentStatus == BrowserStatus.SyncingData)
            {
                return;
            }

            // stop timer first
            StopSyncTimer();

            // Status is set before the event so the UI shows syncing and CanInvokeRefresh disables
            // refresh during the host's work.
            viewModel.CurrentStatus = BrowserStatus.SyncingData;

            // Raising OnSync at Background priority lets the dispatcher render the status change
            // before the host starts its work.
            this.Dispatcher.BeginInvoke(DispatcherPriority.Background, (Action)delegate
            {
                EventHandler<EventArgs> listenerDelegate = this.OnSync;
                if (listenerDelegate != null)
                {
                    EventArgs args = new EventArgs();
                    listenerDelegate(this, args);
                }
            });
        }


        /// <summary>
        /// Decides whether one grid cell can take the counterpart's data. The item needs a
        /// counterpart and exchangeable differences. A selected row qualifies as a whole; a single
        /// cell needs its column, looked up by display index, to be exchangeable and different. On
        /// success id gets both sides: a local item with LocalId L whose counterpart has PeerId P
        /// yields (L, P).
        /// </summary>
        private bool CanExchangeProp<T>(BrowserViewModel viewModel, DataGridCellInfo cellInfo, ref CompositeElementId id) where T : ComparableObject<T>
        {
            T item = cellInfo.Item as T;
            if (item == null || item.ObjectComparedTo == null || !item.HasDiffPropsToExchange)
            {
                return false;
            }

            // only selected item of comparable object has selected row
            if (!item.IsSelected)
            {
                string colName = viewModel.BrowserSettings.CrossProjectSettings.GetColumnName<T>(cellInfo.Column.DisplayIndex);
                if (!item.CanExchangeProp(colName))
                {
                    return false;
                }

                // check the value
                ComparableObjectPropertyValue value = item.GetPropertyValue(colName);
                if (value == null || !value.IsDifferent)
                {
                    // no difference
                    return false;
                }
            }

            // The id is written back to the caller through ref, with the missing side taken from
            // the compared object.
            id = item.ElementId;
            if (id.IsLocal)
            {
                id.PeerId = item.ObjectComparedTo.ElementId.PeerId;
            }
            else if (id.IsPeer)
            {
                id.LocalId = item.ObjectComparedTo.ElementId.LocalId;
            }
            
            return true;
        }

        /// <summary>
        /// Leaves CanExecute untouched with no view model or no selected cells. Normally any
        /// qualifying cell enables the command. While IsAceRunning it collects distinct ids and
        /// enables only when exactly one is found: cells from one item give one id and enable,
        /// cells from two items give two and disable.
        /// </summary>
        private void CanAcceptPeerData<T>(DataGrid dataGrid, CanExecuteRoutedEventArgs e) where T : ComparableObject<T>
        {
            BrowserViewModel viewModel = this.DataContext as BrowserViewModel;
            if (viewModel == null)
            {
                return;
            }

            if (dataGrid.SelectedCells == null || 0 >= dataGrid.SelectedCells.Count)
            {
                return;
            }

            // go through each cell
            HashSet<CompositeElementId> checkedIds = new HashSet<CompositeElementId>();
            foreach (DataGridCellInfo cellInfo in dataGrid.SelectedCells)
            {
                CompositeElementId id = default(CompositeElementId);
                if (!this.CanExchangeProp<T>(viewModel, cellInfo, ref id))
                {
                    continue;
                }

                if (viewModel.IsAceRunning)
                {
                    // Placeholder and Site component
                    if (!checkedIds.Contains(id))
                    {
                        checkedIds.Add(id);
                    }
                    // Reaching two distinct ids ends the loop, since the command can no longer be
                    // enabled.
                    if (checkedIds.Count >= 2)
                    {
                        e.CanExecute = false;
                        break;
                    }
                }
                else
                {
                    e.CanExecute = true;
                    break;
                }
            }

            // Applied after the loop so a single qualifying id enables the command even though the
            // loop never set CanExecute.
            if (viewModel.IsAceRunning && 1 == checkedIds.Count)
            {
                e.CanExecute = true; // special case
            }
        }

        private void CanAcceptPeerCompDetails(object sender, CanExecuteRoutedEventArgs e)
        {
            // Checks the detail grid for ComponentDetail cells that can accept peer data.
            this.CanAcceptPeerData<ComponentDetail>(_detailDataGrid, e);
        }

        private void AcceptPeerCompDetails(object sender, ExecutedRoutedEventArgs e)
        {
            // The dictionary may be null, meaning no selected cell qualified; the event is raised
            // anyway.
            EventHandler<DiffElementsEventArgs<CompPropToExchange>> listenerDelegate = this.OnAcceptCompDiffs;

            if (listenerDelegate != null)
            {
                DiffElementsEventArgs<CompPropToExchange> args = new DiffElementsEventArgs<CompPropToExchange>();
                args.ElementDiffInfos = GetCompDetailDiffInfos();
                listenerDelegate(this, args);
            }
        }

        /// <summary>
        /// Walks the detail grid's selected cells. A cell of a whole selected row takes every
        /// exchangeable property and marks the item and its counterpart done, so their other cells
        /// are skipped. A single cell takes only its column's flag. Only ids with both local and
        /// peer sides are kept, and flags for the same pair are OR-combined, so two cells of one
        /// item merge into one entry.
        /// </summary>
        private Dictionary<IdPair, CompPropToExchange> GetCompDetailDiffInfos()
        {
            BrowserViewModel viewModel = this.DataContext as BrowserViewModel;
            if (viewModel == null)
            {
                return null;
            }

            System.Collections.Generic.IList<DataGridCellInfo> allSelectedCellInfos = _detailDataGrid.SelectedCells;
            if (allSelectedCellInfos == null && 0 >= allSelectedCellInfos.Count)
            {
                return null;
            }

            Dictionary<IdPair, CompPropToExchange> dicCompDetailDiff = new Dictionary<IdPair, CompPropToExchange>();
            HashSet<ComponentDetail> checkedDetails = new HashSet<ComponentDetail>();

            // go through each cell
            foreach (var cellInfo in allSelectedCellInfos)
            {
                ComponentDetail item = cellInfo.Item as ComponentDetail;
                ComponentDetail peerItem = item.ObjectComparedTo;
                if (checkedDetails.Contains(item) || checkedDetails.Contains(peerItem))
                {
                    continue;
                }

                CompositeElementId id = default(CompositeElementId);
                if (!this.CanExchangeProp<ComponentDetail>(viewModel, cellInfo, ref id))
                {
                    continue;
                }
                
                CompPropToExchange propToExchangeType = CompPropToExchange.None;
                if (item.IsSelected)
                {
                    propToExchangeType = item.GetExchangablePropType(null);
                    checkedDetails.Add(item);
                    checkedDetails.Add(peerItem);
                }
                else
                {
                    string colName = viewModel.BrowserSettings.CrossProjectSettings.GetColumnName<ComponentDetail>(cellInfo.Column.DisplayIndex);
                    propToExchangeType = item.GetExchangablePropType(colName);
                }

                if (id.IsLocal)
                {
                    id.PeerId = item.ObjectComparedTo.ElementId.PeerId;
                }
                else if (id.IsPeer)
                {
                    id.LocalId = item.ObjectComparedTo.ElementId.LocalId;
                }

                if (id.IsLinked)
                {
                    // accumulate diffs for this pair of Id
                    IdPair pair = new IdPair(id.LocalId, id.PeerId);
                    CompPropToExchange currentDiffTypes = CompPropToExchange.None;
                    dicCompDetailDiff.TryGetValue(pair, out currentDiffTypes);
                    // OR-combining merges this cell's flag with those already gathered for the
                    // pair.
                    dicCompDetailDiff[pair] = propToExchangeType | currentDiffTypes;
                }
            }

            // An empty result is reported as null, not as an empty dictionary.
            if (dicCompDetailDiff.Count <= 0)
            {
                return null;
            }
            return dicCompDetailDiff;
        }

        private void CanAcceptPeerWireConnections(object sender, CanExecuteRoutedEventArgs e)
        {
            // Checks the wire grid for WireConnection cells that can accept peer data.
            this.CanAcceptPeerData<WireConnection>(_wireDataGrid, e);
        }

        private void AcceptPeerWireConnections(object sender, ExecutedRoutedEventArgs e)
        {
            // Same as AcceptPeerCompDetails, for the wire grid and WirePropToExchange flags.
            EventHandler<DiffElementsEventArgs<WirePropToExchange>> listenerDelegate = this.OnAcceptWireDiffs;

            if (listenerDelegate != null)
            {
                DiffElementsEventArgs<WirePropToExchange> args = new DiffElementsEventArgs<WirePropToExchange>();
                args.ElementDiffInfos = GetWireDiffInfos();
                listenerDelegate(this, args);
            }
        }

        /// <summary>
        /// Same walk as GetCompDetailDiffInfos over the wire grid: full rows take all exchangeable
        /// properties and mark both wires done, single cells take their column's flag, and flags
        /// are OR-combined per linked id pair.
        /// </summary>
        private Dictionary<IdPair, WirePropToExchange> GetWireDiffInfos()
        {
            BrowserViewModel viewModel = this.DataContext as BrowserViewModel;
            if (viewModel == null)
            {
                return null;
            }

            System.Collections.Generic.IList<DataGridCellInfo> allSelectedCellInfos = _wireDataGrid.SelectedCells;
            if (allSelectedCellInfos == null && 0 >= allSelectedCellInfos.Count)
            {
                return null;
            }

            Dictionary<IdPair, WirePropToExchange> dicWireDiff = new Dictionary<IdPair, WirePropToExchange>();
            HashSet<WireConnection> checkedWires = new HashSet<WireConnection>();

            // go through each cell
            foreach (var cellInfo in allSelectedCellInfos)
            {
                WireConnection item = cellInfo.Item as WireConnection;
                WireConnection peerItem = item.ObjectComparedTo;
                if (checkedWires.Contains(item) || checkedWires.Contains(peerItem))
                {
                    continue;
                }

                CompositeElementId id = default(CompositeElementId);
                if (!this.CanExchangeProp<WireConnection>(viewModel, cellInfo, ref id))
                {
                    continue;
                }
                
                WirePropToExchange propToExchangeType = WirePropToExchange.None;
                if (item.IsSelected)
                {
                    propToExchangeType = item.GetExchangablePropType(null);
                    checkedWires.Add(item);
                    checkedWires.Add(peerItem);
                }
                else
                {
                    string colName = viewModel.BrowserSettings.CrossProjectSettings.GetColumnName<WireConnection>(cellInfo.Column.DisplayIndex);
                    propToExchangeType = item.GetExchangablePropType(colName);
                }

                if (id.IsLocal)
                {
                    id.PeerId = item.ObjectComparedTo.ElementId.PeerId;
                }
                else if (id.IsPeer)
                {
                    id.LocalId = item.ObjectComparedTo.ElementId.LocalId;
                }

                if (id.IsLinked)
                {
                    // accumulate diffs for this pair of Id
                    IdPair pair = new IdPair(id.LocalId, id.PeerId);
                    WirePropToExchange currentDiffTypes = WirePropToExchange.None;
                    dicWireDiff.TryGetValue(pair, out currentDiffTypes);
                    // OR-combining merges this cell's flag with those already gathered for the
                    // pair.
                    dicWireDiff[pair] = propToExchangeType | currentDiffTypes;
                }
            }

            if (dicWireDiff.Count <= 0)
            {
                return null;
            }
            return dicWireDiff;
        }

        /// <summary>
        /// Lets the host start a refresh, with the same checks and animation as the refresh button.
        /// </summary>
        public void StartRefreshAnimation()
        {
            InvokeRefresh(null, null);
        }

        /// <summary>
        /// Lets the host start a sync; the null sender passes SyncSnapshot's check against an
        /// already running sync.
        /// </summary>
        public void StartSyncAnimation()
        {
            SyncSnapshot(null, null);
        }

        /// <summary>
        /// Ends a refresh: stops the storyboard, clears IsRefreshing so the next refresh is
        /// accepted, and re-queries command states so sync and refresh become available again.
        /// </summary>
        public void StopRefreshAnimation()
        {
            BrowserViewModel viewModel = this.DataContext as BrowserViewModel;
            if (viewModel == null)
            {
                return;
            }

            Storyboard sb = this.FindResource("AnimateRefreshStoryBoard") as Storyboard;
            if (sb != null)
            {
                sb.Stop();
            }

            viewModel.IsRefreshing = false;

            CommandManager.InvalidateRequerySuggested();
        }

        public void StopSyncAnimation()
        {
            BrowserViewModel viewModel = this.DataContext as BrowserViewModel;
            if (viewModel == null)
            {
                return;
            }

            // Only SyncingData and LoadingData go back to Online; any other status set by the host
            // is kept.
            if (viewModel.CurrentStatus == BrowserStatus.SyncingData || viewModel.CurrentStatus == BrowserStatus.LoadingData)
            {
                viewModel.CurrentStatus = BrowserStatus.Online;
            }
            CommandManager.InvalidateRequerySuggested();

            // restart timer if all done
            StartSyncTimer();
        }

        /// <summary>
        /// An installation group qualifies when at least one of its locations has children; a
        /// location group qualifies when it has children itself.
        /// </summary>
        private void CanCreateConnectionOnInstLct(object sender, CanExecuteRoutedEventArgs e)
        {
            Boolean canExecute = false;

            InstallationGroup instLct = e.Parameter as InstallationGroup;

            if (instLct != null)
            {
                foreach (BrowserTreeItemData location in instLct.Children)
                {
                    if (location.Children.Count > 0)
                    {
                        canExecute = true;
                        break;
                    }
                }
            }
            else
            {
                LocationGroup location = e.Parameter as LocationGroup;
                if (location != null && location.Children.Count > 0)
                {
                    canExecute = true;
                }
            }

            e.CanExecute = canExecute;
        }

        /// <summary>
        /// Guards like InsertComp; an installation group sends its name with an empty location and
        /// IsInstallationSelected true, a location group sends parent installation and location
        /// with IsInstallationSelected false.
        /// </summary>
        private void CreateConnectionOnInstLct(object sender, ExecutedRoutedEventArgs e)
        {
            EventHandler<InstallationLocationEventArgs> listenerDelegate = this.OnCreateConnectionOnInstLct;

            if (listenerDelegate != null)
            {
                BrowserViewModel viewModel = this.DataContext as BrowserViewModel;

                if (viewModel == null)
                {
                    return;
                }

                if (viewModel.IsInteractiveCommandRunning)
                {
                    return;
                }

                viewModel.IsInteractiveCommandRunning = true;

                InstallationGroup instLct = e.Parameter as InstallationGroup;

                if (instLct != null)
                {
                    InstallationLocationEventArgs args = new InstallationLocationEventArgs(instLct.Name, "");
                    args.IsInstallationSelected = true;

                    listenerDelegate(this, args);
                }
                else
                {
                    LocationGroup location = e.Parameter as LocationGroup;
                    if (location != null)
                    {
                        String instName = null;

                        InstallationGroup locationParent = location.Parent as InstallationGroup;

                        if (locationParent != null)
                        {
                            instName = locationParent.Name;
                        }

                        InstallationLocationEventArgs args = new InstallationLocationEventArgs(instName, location.Name);
                        args.IsInstallationSelected = false;

                        listenerDelegate(this, args);
                    }
                }
                viewModel.IsInteractiveCommandRunning = false;
            }
        }

        /// <summary>
        /// Mirrors its answer into IsInventorComponent. Disabled while Util.IsAceRunning; otherwise
        /// enabled for an item with a non-zero LocalId, then disabled again for cable items.
        /// </summary>
        private void IsInvComp(object sender, CanExecuteRoutedEventArgs e)
        {
            BrowserViewModel viewModel = this.DataContext as BrowserViewModel;
            viewModel.IsInventorComponent = false;
            e.CanExecute = false;

            //Check if ACE is running
            if (Util.IsAceRunning) return;


            ComponentItem compItem = e.Parameter as ComponentItem;

            if ((compItem != null) && (UIntPtr.Zero != compItem.ElementId.LocalId))
            {
                viewModel.IsInventorComponent = true;
                e.CanExecute = true;
            }

            if (IsInvCableComp(compItem))
            {
                viewModel.IsInventorComponent = false;
                e.CanExecute = false;
            }
        }

        /// <summary>
        /// Same guards and flag handling as InsertComp, raising OnSetElectricalProperties.
        /// </summary>
        private void SetElectricalProperties(object sender, ExecutedRoutedEventArgs e)
        {
            EventHandler<ComponentEventArgs> listenerDelegate = this.OnSetElectricalProperties;

            if (listenerDelegate != null)
            {
                BrowserViewModel viewModel = this.DataContext as BrowserViewModel;

                if (viewModel == null)
                {
                    return;
                }

                if (viewModel.IsInteractiveCommandRunning)
                {
                    return;
                }

                ComponentItem compItem = e.Parameter as ComponentItem;
                if (compItem == null)
                {
                    return;
                }

                viewModel.IsInteractiveCommandRunning = true;
                ComponentEventArgs args = new ComponentEventArgs(compItem.ElementId.LocalId, compItem.ElementId.PeerId);

                listenerDelegate(this, args);
                viewModel.IsInteractiveCommandRunning = false;
            }
        }

        /// <summary>
        /// Runs when the filter window closes. Only a committed result with an active project is
        /// applied, and the kind is taken from the first entry's type. Component filters OR the
        /// checked flags starting from Undefined and reload only if the state changed; location
        /// filters are copied back by index and always reload. The handler is then detached and the
        /// field cleared.
        /// </summary>
        private void _filterWnd_Closed(object sender, EventArgs e)
        {
            BrowserViewModel viewModel = this.DataContext as BrowserViewModel;
            // update settings
            if ((_filterWnd.IsCommitted) && (viewModel != null) && (viewModel.BrowserSettings.ActiveProjectSettings != null))
            {
                ObservableCollection<SettingData> settings = _filterWnd.Settings;
                if (settings.Count > 0)
                {
                    bool isCompSetting = settings[0] is CompFilterSettingData;
                    if (isCompSetting)
                    {
                        CompState state = CompState.Undefined;
                        foreach (SettingData s in settings)
                        {
                            CompFilterSettingData compState = s as CompFilterSettingData;
                            if (compState != null)
                            {
                                if (compState.Value)
                                {
                                    state = state | compState.State;
                                }
                            }
                        }

                        if (state != viewModel.BrowserSettings.ActiveProjectSettings.ComponentStates)
                        {
                            viewModel.BrowserSettings.ActiveProjectSettings.ComponentStates = state;

                            // reload design
                            viewModel.LoadDesignData();
                        }
                    }
                    else
                    {
                        bool isInsLocSetting = settings[0] is InsLocSettingData;
                        if (isInsLocSetting)
                        {
                            List<PersInstLoc> locations = viewModel.BrowserSettings.ActiveProjectSettings.InstallationLocations;
                            for (int i = 0; i < settings.Count; ++i)
                            {
                                // Entries pair with stored locations by index, matching the order
                                // PrepareFiltersData produced.
                                locations[i].IsChecked = settings[i].Value;
                            }
                            viewModel.BrowserSettings.ActiveProjectSettings.InstallationLocations = locations;

                            // reload design
                            viewModel.LoadDesignData();
                        }
                    }
                }
            }
            // Removing a newly created delegate works because delegates compare equal when they
            // share target and method.
            _filterWnd.Closed -= new EventHandler(_filterWnd_Closed);
            _filterWnd = null;
        }

        /// <summary>
        /// Passes every tree selection change to the view model, which keeps its shared selection
        /// in step, then reports ComponentItem selections to the host unless SelectComponentById is
        /// setting the selection.
        /// </summary>
        private void _mechatronicsTreeView_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            TreeView treeView = sender as TreeView;
            if (treeView == null)
            {
                return;
            }

            // handle the selectAll and preseve the SharedSelectedList sync up
            BrowserViewModel viewModel = this.DataContext as BrowserViewModel;
            if (viewModel == null)
            {
                return;
            }

            // right-click and left-dbclick will invoke mouse button event,
            // handle the treeview selection and shared selection from here
            BrowserTreeItemData item = treeView.SelectedItem as BrowserTreeItemData;
            viewModel.OnSelectedItemChanged(item);

            // notify subscribers for component selection change
            ComponentItem compItem = treeView.SelectedItem as ComponentItem;
            if (compItem == null)
            {
                return;
            }
            EventHandler<ComponentEventArgs> listenerDelegate = this.OnComponentSelected;
            if (listenerDelegate != null && !viewModel.SuppressCompSelectEvent)
            {
                ComponentEventArgs args = new ComponentEventArgs(compItem.ElementId.LocalId, compItem.ElementId.PeerId);
                listenerDelegate(this, args);
            } 
        }

        private void _verSplitter_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Each change of the splitter's visibility recomputes the column widths and asks the
            // host to resize.
            FixupDetailTabWidth();
        }

        /// <summary>
        /// Binds DisplayIndex and Visibility of each grid column, from index 1 on, two-way to the
        /// settings entry at index minus 1, so column 0 of each grid is left out and reordering or
        /// hiding a column updates the saved settings. It then subscribes to the view model's
        /// refresh and sync events and applies the saved column widths.
        /// </summary>
        private void Browser_Loaded(object sender, RoutedEventArgs e)
        {
            BrowserViewModel viewModel = this.DataContext as BrowserViewModel;
            if (viewModel != null)
            {
                // Configure syncing for data grid displayindex property
                ObservableCollection<DataGridColumnSetting> detailColumnSettings = viewModel.BrowserSettings.CrossProjectSettings.DetailColumnSettings;
                // The settings list must hold at least one entry fewer than the grid has columns,
                // since entry i - 1 is read for column i.
                for (int i = 1; i < _detailDataGrid.Columns.Count; i++)
                {
                    DataGridColumnSetting columnProperty = detailColumnSettings[i - 1];
                    Binding displayIndexBinding = new Binding("DisplayIndex");
                    displayIndexBinding.Source = columnProperty;
                    displayIndexBinding.Mode = BindingMode.TwoWay;
                    BindingOperations.SetBinding(_detailDataGrid.Columns[i], DataGridColumn.DisplayIndexProperty, displayIndexBinding);

                    Binding visibilityBinding = new Binding("Visibility");
                    visibilityBinding.Source = columnProperty;
                    visibilityBinding.Mode = BindingMode.TwoWay;
                    BindingOperations.SetBinding(_detailDataGrid.Columns[i], DataGridColumn.VisibilityProperty, visibilityBinding);
                }

                ObservableCollection<DataGridColumnSetting> wireColumnSettings = viewModel.BrowserSettings.CrossProjectSettings.WireColumnSettings;
                for (int i = 1; i < _wireDataGrid.Columns.Count; i++)
                {
                    DataGridColumnSetting columnProperty = wireColumnSettings[i - 1];
                    Binding displayIndexBinding = new Binding("DisplayIndex");
                    displayIndexBinding.Source = columnProperty;
                    displayIndexBinding.Mode = BindingMode.TwoWay;
                    BindingOperations.SetBinding(_wireDataGrid.Columns[i], DataGridColumn.DisplayIndexProperty, displayIndexBinding);

                    Binding visibilityBinding = new Binding("Visibility");
                    visibilityBinding.Source = columnProperty;
                    visibilityBinding.Mode = BindingMode.TwoWay;
                    BindingOperations.SetBinding(_wireDataGrid.Columns[i], DataGridColumn.VisibilityProperty, visibilityBinding);
                }

                viewModel.OnBeginRefresh += new EventHandler<EventArgs>(viewModel_OnBeginRefresh);
                viewModel.OnEndRefresh += new EventHandler<EventArgs>(viewModel_OnEndRefresh);
                viewModel.OnBeginSync += new EventHandler<EventArgs>(viewModel_OnBeginSync);
                viewModel.OnEndSync += new EventHandler<EventArgs>(viewModel_OnEndSync);
            }

            FixupDetailTabWidth(true);
        }

        private void _detailDataGrid_SelectedCellsChanged(object sender, SelectedCellsChangedEventArgs e)
        {
            // Updates counterpart highlighting for the detail grid.
            this.ProcessAffectedComparableObjects<ComponentDetail>(_detailDataGrid.SelectedCells, e);
        }

        private void _wireDataGrid_SelectedCellsChanged(object sender, SelectedCellsChangedEventArgs e)
        {
            // Updates counterpart highlighting for the wire grid.
            this.ProcessAffectedComparableObjects<WireConnection>(_wireDataGrid.SelectedCells, e);
        }

        /// <summary>
        /// Highlights counterparts of selected comparable rows. Counterparts of items with any
        /// selected cell get ObjectComparedToSelected true; counterparts of items whose cells were
        /// deselected get false only if no other cell of the item is still selected. For example,
        /// deselecting one of two selected cells of item A keeps A's counterpart highlighted.
        /// </summary>
        private void ProcessAffectedComparableObjects<T>(IList<DataGridCellInfo> allSelectedCellInfos,
                                                         SelectedCellsChangedEventArgs e) where T : ComparableObject<T>
        {
            // highlight the compared object
            System.Collections.Generic.HashSet<T> allSelectedDetails = null;

            if (allSelectedCellInfos != null && allSelectedCellInfos.Count > 0)
            {
                allSelectedDetails = new System.Collections.Generic.HashSet<T>();

                foreach (DataGridCellInfo cellInfo in allSelectedCellInfos)
                {
                    T item = cellInfo.Item as T;
                    if (item != null && item.ObjectComparedTo != null)
                    {
                        allSelectedDetails.Add(item);
                    }
                }
            }

            // highlight the removed comparable items that compared with pre-existing items
            System.Collections.Generic.HashSet<T> removedDetails = null;
            if (e.RemovedCells != null && e.RemovedCells.Count > 0)
            {
                removedDetails = new System.Collections.Generic.HashSet<T>();

                foreach (DataGridCellInfo cellInfo in e.RemovedCells)
                {
                    T item = cellInfo.Item as T;
                    if (item != null && item.ObjectComparedTo != null)
                    {
                        // double check if other cell selected is still selected
                        if (allSelectedDetails == null || !allSelectedDetails.Contains(item))
                        {
                            removedDetails.Add(item);
                        }
                    }
                }
            }

            // set the bool flag of comparedTo objects
            if (allSelectedDetails != null && allSelectedDetails.Count > 0)
            {
                foreach (T item in allSelectedDetails)
                {
                    T comparedTo = item.ObjectComparedTo;
                    comparedTo.ObjectComparedToSelected = true;
                }
            }

            if (removedDetails != null && removedDetails.Count > 0)
            {
                foreach (T item in removedDetails)
                {
                    T comparedTo = item.ObjectComparedTo;
                    comparedTo.ObjectComparedToSelected = false;
                }
            }
        }

        private void DataGrid_CopyingRowClipboardContent(object sender, DataGridRowClipboardEventArgs e)
        {
            // Copies rows as Unicode text formatted from the cell values.
            e.FormatClipboardCellValues(DataFormats.UnicodeText);
        }

        /// <summary>
        /// A right click selects the tree item under the pointer as a left click would and marks
        /// the event handled, so the context menu acts on that item.
        /// </summary>
        private void TreeViewItem_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            // make it behave like left mouse button selection
            TreeViewItem item = Util.FindVisualParent<TreeViewItem>(e.OriginalSource as DependencyObject);
            if (item != null)
            {
                item.IsSelected = true;
                e.Handled = true;
            }
        }

        /// <summary>
        /// Handler to set tree selection on mouse event and set tree focus if not set already
        /// </summary>
        private void _mechatronicsTreeView_PreviewMouseLeftRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Events already handled by another handler are ignored.
            if (e.Handled)
            {
                return;
            }

            TreeView treeView = sender as TreeView;
            if (treeView == null)
            {
                return;
            }

            BrowserTreeItemData item = null;
            TreeViewItem treeViewItem = Util.FindVisualParent<TreeViewItem>(e.OriginalSource as DependencyObject);
            // An item is taken only when the click lands on the already selected item and not on
            // its expander toggle; clicking the selected item raises no SelectedItemChanged, so
            // the host is notified here.
            if (treeViewItem != null && treeViewItem.IsSelected
                && Util.FindVisualParent<System.Windows.Controls.Primitives.ToggleButton>(e.OriginalSource as DependencyObject) == null //make sure it's not from Expander button
                && treeView.SelectedItem == treeViewItem.DataContext)
            {
                item = treeViewItem.DataContext as BrowserTreeItemData;
            }

            // The tree gets focus when the click is not on an item or is not a left click; a left
            // click on an item lets the item take focus itself.
            if (!treeView.IsKeyboardFocusWithin)
            {
                // the tree does not have focus yet
                if (treeViewItem == null || e.LeftButton != System.Windows.Input.MouseButtonState.Pressed)
                    treeView.Focus();
            }

            if (item != null)
            {
                ComponentItem compItem = item as ComponentItem;

                // notify subscribers for component selection change
                EventHandler<ComponentEventArgs> listenerDelegate = this.OnComponentSelected;
                if (compItem != null && listenerDelegate != null)
                {
                    ComponentEventArgs args = new ComponentEventArgs(compItem.ElementId.LocalId, compItem.ElementId.PeerId);
                    listenerDelegate(this, args);
                }
            }
        }

        /// <summary>
        /// Exports the grid passed as the command parameter. The table gets a state column and then
        /// every visible column with a header, in DisplayIndex order through the sorted dictionary;
        /// for example Tag at index 2 and Location at index 1 give state, Location, Tag. The chosen
        /// extension picks XLS or CSV without regard to case.
        /// </summary>
        public void ExportLocationViewData(object sender, ExecutedRoutedEventArgs e)
        {
            DataGrid exportGrid = e.Parameter as DataGrid;

            if (exportGrid == null)
            {
                return;
            }

            DataTable dt = new DataTable();

            // The grid name picks the table name, which becomes the default file name and the XLS
            // sheet name.
            if ((String.Compare(exportGrid.Name, "_wireDataGrid", true) == 0))
            {
                dt.TableName = "ConnectionDetails";
            }
            else if ((String.Compare(exportGrid.Name, "_detailDataGrid", true) == 0))
            {
                dt.TableName = "ComponentDetails";
            }
            else
            {
                dt.TableName = "LocationView_Export";
            }
            dt.Columns.Add(StringResource.compStateCol);

            SortedDictionary<int, DataColumn> VisibileColumns = new SortedDictionary<int, DataColumn>();

            for (int i = 0; i < exportGrid.Columns.Count; i++)
            {
                if (exportGrid.Columns[i].Header != null)
                {
                    if ((exportGrid.Columns[i].Visibility == Visibility.Visible) && (exportGrid.Columns[i].DisplayIndex >= 0))
                    {
                        VisibileColumns.Add(exportGrid.Columns[i].DisplayIndex,
                                            new DataColumn(exportGrid.Columns[i].Header.ToString().Trim()));
                    }
                }
            }
            dt.Columns.AddRange(VisibileColumns.Values.ToArray());

            if (exportGrid.Items.Count > 0)
            {
                // The type of the first item picks the typed collection; if ItemsSource is not an
                // ObservableCollection of that type, GetGridRowValues gets null and the file holds
                // only headers.
                if (exportGrid.Items[0] is ComponentDetail)
                {
                    var dataitem = exportGrid.ItemsSource as ObservableCollection<ComponentDetail>;
                    GetGridRowValues<ComponentDetail>(dataitem, ref dt);
                }
                if (exportGrid.Items[0] is WireConnection)
                {
                    var dataitem = exportGrid.ItemsSource as ObservableCollection<WireConnection>;
                    GetGridRowValues<WireConnection>(dataitem, ref dt);
                }
            }

            Microsoft.Win32.SaveFileDialog SaveFileDialog = new Microsoft.Win32.SaveFileDialog();

            SaveFileDialog.Filter = StringResource.XlsCsvFilterString;// Do no localize

            SaveFileDialog.FileName = dt.TableName;

            if ((bool)SaveFileDialog.ShowDialog())
            {
                try
                {
                    String strFileFormat = Path.GetExtension(SaveFileDialog.FileName.ToString());
                    if ((String.Compare(strFileFormat, ".xls", true) == 0))
                    {
                        SaveToXLS(dt, SaveFileDialog.FileName);
                    }
                    else if ((String.Compare(strFileFormat, ".csv", true) == 0))
                    {
                        SaveToCSV(dt, SaveFileDialog.FileName);
                    }
                    else
                    {
                        // Any other extension becomes an IOException so it is reported by the same
                        // message box as file errors.
                        throw new IOException(StringResource.FileFormatNotSupported);
                    }
                }
                catch (IOException ioe)
                {
                    MessageBox.Show(ioe.Message, StringResource.FileCannotCreate, MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }

        /// <summary>
        /// Adds one row per item to the export table: the state, then the value of each column by its name.
        /// </summary>
        private void GetGridRowValues<T>(ObservableCollection<T> items, ref DataTable dt) where T : ComparableObject<T>
        {
            if (items == null)
            {
                return;
            }

            foreach (T item in items)
            {
                DataRow row = dt.NewRow();
                // Column 0 is the state column added first in ExportLocationViewData; a null
                // description becomes DBNull.
                row[0] = (object)item.StateDescription ?? DBNull.Value;
                for (int i = 1; i < dt.Columns.Count; i++)
                {
                    // The column header text is the property lookup key; a missing property or a
                    // null value becomes DBNull, which CSV writes as an empty field and XLS as an
                    // empty string.
                    ComparableObjectPropertyValue value = item.GetPropertyValue(dt.Columns[i].ColumnName);
                    row[i] = (value == null || value.Value == null) ? DBNull.Value : value.Value;
                }
                dt.Rows.Add(row);
            }
        }

        /// <summary>
        /// A grid as the source clears its own cell selection. A tab item picks the grid from the
        /// CommandParameter of its first input binding, matching one of two fixed strings; other
        /// values do nothing.
        /// </summary>
        private void DataGrid_UnselectAllCell(object sender, RoutedEventArgs e)
        {
            if (e.OriginalSource is DataGrid)
            {
                (e.OriginalSource as DataGrid).UnselectAllCells();
            }
            else if (e.OriginalSource is TabItem)
            {
                TabItem tabItemSource = e.OriginalSource as TabItem;
                if (tabItemSource.InputBindings.Count > 0 && tabItemSource.InputBindings[0].CommandParameter.ToString() == @"unselect_wireDataGrid")
                {
                    _wireDataGrid.UnselectAllCells();
                }
                else if (tabItemSource.InputBindings.Count > 0 && tabItemSource.InputBindings[0].CommandParameter.ToString() == @"unselect_detailDataGrid")
                {
                    _detailDataGrid.UnselectAllCells();
                }
            }
        }
        #endregion
    }
}

/*
 * Builds the catalog browser layout in code and connects the user's actions to a CatalogGrid,
 * which holds the rows, and to virtual hooks that a derived host overrides.
 * ApplyActiveProjectSettings asks the host for the project environment, stores it in the shared
 * view model and opens the database. ShowCategories then selects a category, which loads its rows
 * in the background, shows them on the UI thread, and the selected row's symbols follow. The
 * lookup data (m_catalogData) sets the first category, the search text and, in lookup mode, the
 * row to select. OnClosing drops everything, and the control reopens when it becomes visible
 * again.
 */
using System;
using System.Data;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Autodesk.Electrical.SharedControl.Resources;

namespace Autodesk.Electrical.SharedControl
{
    /// <summary>
    /// The catalog grid control: database, category and search on top, the rows in the middle, the symbols of the
    /// selected row with the browse, details, edit and lookup buttons below. Hosts derive from it for their parts.
    /// </summary>
    public class CatalogGridHostControl : UserControl
    {
        /// <summary>
        /// The host window; null with the parameterless constructor, and then CloseHost does
        /// nothing.
        /// </summary>
        private readonly ICatalogControlHost m_parent;
        /// <summary>
        /// The mode fixed at construction; ModeType becomes Edit while the Edit toggle is checked
        /// and returns to this value when it is unchecked.
        /// </summary>
        private readonly Mode m_hostMode;
        /// <summary>
        /// May be null. TableName picks the category, CatalogNum is the first search text, and Mfg
        /// with AssemblyCode picks the row in lookup mode.
        /// </summary>
        private CatLkupData m_catalogData;
        private readonly CatalogGrid m_grid;
        /// <summary>
        /// Set by OnClosing and cleared by ApplyActiveProjectSettings, so the visibility handler
        /// reopens the database only after a close.
        /// </summary>
        private bool m_closed;

        /// <summary>
        /// Item 0 is the primary database and item 1 the secondary one; the combo is shown only
        /// when the environment names a secondary database.
        /// </summary>
        private readonly ComboBox m_databases = new ComboBox();
        private readonly ComboBox m_categories = new ComboBox();
        private readonly TextBox m_searchText = new TextBox { MinWidth = 160 };
        private readonly DataGrid m_dataGrid = new DataGrid { IsReadOnly = true, SelectionMode = DataGridSelectionMode.Single };
        private readonly WrapPanel m_symbols = new WrapPanel();
        private readonly ToggleButton m_edit = new ToggleButton { Content = "Edit" };
        /// <summary>
        /// Shown only while the grid is editing (see ShowRows).
        /// </summary>
        private readonly StackPanel m_editButtons = new StackPanel { Orientation = Orientation.Horizontal, Visibility = Visibility.Collapsed };

        public event Action OnCatalogCtrl_InsertSymbol;
        public event Action OnCatalogCtrl_InsertSymbolComplete;
        public event Action OnCatalogCtrl_BrowseSymbolCancel;

        public CatalogGridHostControl()
            : this(null, Mode.Browse, null)
        {
        }

        public CatalogGridHostControl(ICatalogControlHost parent, Mode modeType, CatLkupData catalogData)
        {
            m_parent = parent;
            m_hostMode = modeType;
            ModeType = modeType;
            m_catalogData = catalogData;
            m_grid = new CatalogGrid();
            Background = IsThemed ? SystemColors.ControlBrush : SystemColors.WindowBrush;
            Content = BuildLayout();
            IsVisibleChanged += delegate
            {
                // A first show does not open anything here; before that, the host must call
                // SetCatalogData or ApplyActiveProjectSettings.
                if (IsVisible && m_closed)
                    ApplyActiveProjectSettings();
            };
        }

        #region Host part

        public virtual bool IsThemed
        {
            get { return false; }
        }

        protected virtual void OnHelp(object sender, EventArgs e)
        {
        }

        protected virtual void OnEditHelp(object sender, EventArgs e)
        {
        }

        protected virtual void OnOptionsHelp(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Fills the environment from the host's active project.
        /// </summary>
        protected virtual void GetCatalogGridEnv(CatalogGridEnv cgEnv)
        {
        }

        /// <summary>A symbol button was pressed.</summary>
        protected virtual void OnInsertSymbol(SymbolData button, RowInfo catalogItemInfo)
        {
        }

        /// <summary>The Browse button was pressed (<paramref name="data"/> null: browse in the host's symbol menu).</summary>
        protected virtual void OnBrowseInsertSymbol(BrowseCmdData data, RowInfo catalogItemInfo)
        {
        }

        /// <summary>The thumbnail of a symbol: a file path or an image source.</summary>
        protected virtual void OnGetDwgIconPath(ref object icoPath, SymbolData symbol)
        {
            // By default the thumbnail is the DWG path found in the libraries, or null when none
            // was found; ShowSymbols loads a string path only if that file exists.
            icoPath = symbol.ImagePath;
        }

        protected virtual void OnAssemblyDetails(string category, RowInfo catalogItemInfo)
        {
        }

        /// <summary>The large preview of a symbol's DWG file.</summary>
        protected virtual void OnGeneratePreviewImage(ref object imageSource, string imageFile)
        {
        }

        #endregion

        protected Mode ModeType { get; private set; }

        protected bool GetInitializationStatus()
        {
            return m_grid != null;
        }

        protected CatalogGrid GetCatalogGridCtrl()
        {
            return m_grid;
        }

        protected CatLkupData GetCatalogData()
        {
            return m_catalogData;
        }

        /// <summary>
        /// Sets the lookup or prefill data (before the host window is shown).
        /// </summary>
        public void SetCatalogData(CatLkupData catalogData)
        {
            m_catalogData = catalogData;
            ApplyActiveProjectSettings();
        }

        /// <summary>
        /// The row the user selected, or null.
        /// </summary>
        public RowInfo SelectedRowInfo
        {
            // Builds a new RowInfo on each read, with the category as FamilyName; columns the
            // table lacks give empty strings.
            get { return m_grid.CurrentRow == null ? null : CatalogGrid.GetRowInfo(m_grid.Category, m_grid.CurrentRow.Row); }
        }

        /// <summary>
        /// Takes the host's environment of the active project and (re)opens its catalog database.
        /// </summary>
        protected void ApplyActiveProjectSettings()
        {
            // A new environment on each call; the host's override fills it, and the view model
            // shares it with CatalogGrid.
            CatalogGridEnv env = new CatalogGridEnv();
            GetCatalogGridEnv(env);
            CatalogGridViewModel.GetInstance(true).CatalogEnvironment = env;
            m_closed = false;
            bool secondary = !string.IsNullOrEmpty(env.SecondaryDbFullPath);
            m_databases.Visibility = secondary ? Visibility.Visible : Visibility.Collapsed;
            // Setting the index raises SelectionChanged, but that handler acts only on keyboard
            // focus or an open drop-down, so this does not switch databases.
            m_databases.SelectedIndex = secondary && CatalogGridViewModel.GetInstance(true).SearchSecDb ? 1 : 0;
            // The result is ignored: if the file is missing, Categories is empty and
            // ShowCategories selects nothing.
            m_grid.OpenDatabase();
            ShowCategories();
        }

        protected void RaiseInsertEvent()
        {
            if (OnCatalogCtrl_InsertSymbol != null)
                OnCatalogCtrl_InsertSymbol();
        }

        protected void RaiseInsertionCompleteEvent()
        {
            if (OnCatalogCtrl_InsertSymbolComplete != null)
                OnCatalogCtrl_InsertSymbolComplete();
        }

        protected void RaiseBrowseSymbolCancelEvent()
        {
            if (OnCatalogCtrl_BrowseSymbolCancel != null)
                OnCatalogCtrl_BrowseSymbolCancel();
        }

        /// <summary>
        /// Releases the rows and closes the catalog connection.
        /// </summary>
        public void OnClosing()
        {
            // The grid clears its own state and the view model's current view before the store
            // disconnects.
            m_grid.Close();
            CatalogGridViewModel.GetInstance(true).CatalogStore.disconnect();
            m_dataGrid.ItemsSource = null;
            m_categories.ItemsSource = null;
            m_symbols.Children.Clear();
            m_closed = true;
        }

        #region Layout and handlers

        private UIElement BuildLayout()
        {
            m_databases.Items.Add("Primary database");
            m_databases.Items.Add("Secondary database");
            m_databases.Visibility = Visibility.Collapsed;
            m_databases.SelectionChanged += delegate
            {
                // Only a change the user makes switches the database; changes made in code are
                // ignored.
                if (m_databases.IsKeyboardFocusWithin || m_databases.IsDropDownOpen)
                {
                    m_grid.SwitchDatabase(m_databases.SelectedIndex == 0);
                    ShowCategories();
                }
            };
            // Resetting ItemsSource can leave SelectedItem null, and SelectCategory then only
            // clears the grid and symbols.
            m_categories.SelectionChanged += delegate { SelectCategory(m_categories.SelectedItem as string); };
            m_searchText.KeyDown += (s, e) => { if (e.Key == System.Windows.Input.Key.Enter) ShowRows(m_grid.Search(m_searchText.Text)); };
            m_dataGrid.SelectionChanged += delegate
            {
                // Null when nothing is selected, which makes SelectedRowInfo null and disables
                // Browse, Details and OK.
                m_grid.CurrentRow = m_dataGrid.SelectedItem as DataRowView;
                ShowSymbols();
            };
            m_dataGrid.MouseDoubleClick += delegate { if (m_hostMode == Mode.CATALOG_LOOKUP && SelectedRowInfo != null) CloseHost(false); };

            StackPanel top = Row(m_databases, m_categories, m_searchText, Button("Search", delegate { ShowRows(m_grid.Search(m_searchText.Text)); }));
            if (m_hostMode == Mode.Browse || m_hostMode == Mode.CATALOG_LOOKUP)
                top.Children.Add(m_edit);
            top.Children.Add(Button("Help", (s, e) => { if (ModeType == Mode.Edit) OnEditHelp(s, e); else OnHelp(s, e); }));
            // Edit(true, false) builds the edit rows from the rows shown; if the store returns no
            // view, IsEditing stays false and ShowRows keeps the grid read-only.
            m_edit.Checked += delegate { ModeType = Mode.Edit; ShowRows(m_grid.Edit(true, false)); };
            // Ending here discards the changes (save is false), and Search(null) shows every row
            // of the category.
            m_edit.Unchecked += delegate { ModeType = m_hostMode; ShowRows(m_grid.Edit(false, false)); };
            m_editButtons.Children.Add(Button("2D symbol...", delegate { Browse2DSymbol(); }));
            // Edit(false, true) writes the changes, and its Search(null) clears IsEditing. The
            // Unchecked handler then calls Edit(false, false), which rejects nothing and only
            // searches again.
            m_editButtons.Children.Add(Button("Save", delegate { m_grid.Edit(false, true); m_edit.IsChecked = false; }));

            StackPanel bottom = Row(m_symbols,
                Button("Browse...", delegate { if (SelectedRowInfo != null) OnBrowseInsertSymbol(null, SelectedRowInfo); }),
                Button("Details", delegate { if (SelectedRowInfo != null) OnAssemblyDetails(m_grid.Category, SelectedRowInfo); }),
                m_editButtons);
            if (m_hostMode == Mode.CATALOG_LOOKUP)
            {
                bottom.Children.Add(Button("OK", delegate { if (SelectedRowInfo != null) CloseHost(false); }));
                bottom.Children.Add(Button("Cancel", delegate { CloseHost(true); }));
            }

            // The DockPanel fills its remaining space with the last child it gets, so the data
            // grid is added after the top and bottom rows.
            DockPanel panel = new DockPanel();
            DockPanel.SetDock(top, Dock.Top);
            DockPanel.SetDock(bottom, Dock.Bottom);
            panel.Children.Add(top);
            panel.Children.Add(bottom);
            panel.Children.Add(m_dataGrid);
            return panel;
        }

        private static StackPanel Row(params UIElement[] children)
        {
            StackPanel row = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(4) };
            foreach (UIElement child in children)
                row.Children.Add(child);
            return row;
        }

        private static Button Button(string text, RoutedEventHandler click)
        {
            Button button = new Button { Content = text, Margin = new Thickness(2, 0, 2, 0), Padding = new Thickness(6, 2, 6, 2) };
            button.Click += click;
            return button;
        }

        private void ShowCategories()
        {
            m_categories.ItemsSource = m_grid.Categories;
            string table = m_catalogData == null ? null : m_catalogData.TableName;
            // The lookup table is matched without case; with no lookup data or no match, the index
            // is -1.
            int index = string.IsNullOrEmpty(table) ? -1 : Array.FindIndex(m_grid.Categories, c => c.Equals(table, StringComparison.OrdinalIgnoreCase));
            // Falls back to the first category, or to none when the database has no categories;
            // setting the index raises SelectionChanged, which calls SelectCategory.
            m_categories.SelectedIndex = index >= 0 ? index : (m_grid.Categories.Length > 0 ? 0 : -1);
        }

        private void SelectCategory(string category)
        {
            m_dataGrid.ItemsSource = null;
            m_symbols.Children.Clear();
            if (string.IsNullOrEmpty(category))
                return;
            // Unchecking runs the Unchecked handler, which ends editing of the old category before
            // the grid switches to the new one.
            m_edit.IsChecked = false;
            string search = m_catalogData == null ? null : m_catalogData.CatalogNum;
            m_searchText.Text = search ?? string.Empty;
            // The loaded callback runs on a worker thread, so BeginInvoke moves the search and the
            // DataGrid update onto the UI thread. It searches the captured lookup number, not what
            // the text box holds by then.
            m_grid.SelectCategory(category, () => Dispatcher.BeginInvoke(new Action(() => ShowRows(m_grid.Search(search)))));
        }

        private void ShowRows(DataView view)
        {
            m_dataGrid.IsReadOnly = !m_grid.IsEditing;
            m_editButtons.Visibility = m_grid.IsEditing ? Visibility.Visible : Visibility.Collapsed;
            m_dataGrid.ItemsSource = view;
            // A row is preselected only in lookup mode and only when rows were found.
            if (view != null && view.Count > 0 && m_hostMode == Mode.CATALOG_LOOKUP)
            {
                // the item the lookup was given (manufacturer and assembly code), else the first row
                RowInfo[] rows = view.Cast<DataRowView>().Select(r => CatalogGrid.GetRowInfo(m_grid.Category, r.Row)).ToArray();
                // A miss gives -1, which Math.Max turns into the first row. With rows (A, X) and
                // (B, Y) and lookup data "b", "y", index 1 is selected. A null Mfg matches only
                // rows with an empty manufacturer.
                m_dataGrid.SelectedIndex = m_catalogData == null ? 0 : Math.Max(0, Array.FindIndex(rows, r =>
                    r.Mfg.Equals(m_catalogData.Mfg ?? string.Empty, StringComparison.OrdinalIgnoreCase) &&
                    r.AssemblyCode.Equals(m_catalogData.AssemblyCode ?? string.Empty, StringComparison.OrdinalIgnoreCase)));
            }
        }

        private void ShowSymbols()
        {
            m_symbols.Children.Clear();
            RowInfo row = SelectedRowInfo;
            CatalogGridEnv env = CatalogGridViewModel.GetInstance(true).CatalogEnvironment;
            // No symbols are shown while editing or when the environment turns 2D symbols off.
            if (row == null || m_grid.IsEditing || env == null || !env.IsDisplay2DSymbols)
                return;
            foreach (SymbolData symbol in m_grid.GetSymbols(row))
            {
                object icon = null;
                OnGetDwgIconPath(ref icon, symbol);
                ImageSource source = icon as ImageSource;
                // The host may answer with an ImageSource or with a file path; a path is loaded
                // only when the file exists.
                if (source == null && !string.IsNullOrEmpty(icon as string) && File.Exists((string)icon))
                    source = new BitmapImage(new Uri((string)icon));
                object preview = null;
                // A large preview is asked for only when a DWG file was found.
                if (!string.IsNullOrEmpty(symbol.ImagePath))
                    OnGeneratePreviewImage(ref preview, symbol.ImagePath);
                // Each button's handler keeps its own symbol and the row that was selected when
                // the buttons were built.
                Button button = Button(symbol.BlockName, delegate { OnInsertSymbol(symbol, row); });
                button.Content = new StackPanel { Children = { new Image { Source = source, Width = 44, Height = 44 }, new TextBlock { Text = symbol.BlockName } } };
                button.ToolTip = preview is ImageSource ? new Image { Source = (ImageSource)preview } : (object)symbol.BlockName;
                m_symbols.Children.Add(button);
            }
        }

        /// <summary>
        /// Picks a 2D symbol for the row being edited; the host may answer later (Update2DSymRowData).
        /// </summary>
        private void Browse2DSymbol()
        {
            // the palette has no WPF window of its own: the host gets a hidden one it may close
            string file = FileDialogHost.BrowseFile("2D symbol", "Drawing (*.dwg)|*.dwg", m_hostMode == Mode.CATALOG_LOOKUP,
                                                    Window.GetWindow(this) ?? new Window());
            // An empty result means no file was picked. IconMenuCall means the host answers later
            // through Update2DSymRowData.
            if (!string.IsNullOrEmpty(file) && file != FileDialogHost.IconMenuCall)
                m_grid.Update2DSymRowData(file);
        }

        private void CloseHost(bool cancelled)
        {
            if (m_parent != null)
                m_parent.CloseWindow(cancelled);
        }

        #endregion
    }
}

using System.Collections.ObjectModel;
using System.Windows;

namespace Autodesk.Mechatronics.CommonCtrls
{
    /// <summary>
    /// The component filter (link states) or the installation/location filter of the tree.
    /// Modeless: the Browser reads the settings back when it closes.
    /// </summary>
    internal partial class FilterSettingWindow : Window
    {
        private readonly ObservableCollection<SettingData> _settings;

        /// <param name="isCompSetting">true for the component filter</param>
        /// <param name="settings">the filter entries; null when no project is loaded</param>
        public FilterSettingWindow(bool isCompSetting, ObservableCollection<SettingData> settings)
        {
            InitializeComponent();
            Title = isCompSetting ? "Component Filter" : "Installation/Location Filter";
            // A missing project gives an empty list, so Settings is never null and the window
            // shows no entries.
            _settings = settings ?? new ObservableCollection<SettingData>();
            DataContext = this;
        }

        /// <summary>
        /// True if the window was closed with OK.
        /// </summary>
        public bool IsCommitted { get; private set; }

        /// <summary>
        /// The entries in the order and number they were given.
        /// </summary>
        public ObservableCollection<SettingData> Settings
        {
            get { return _settings; }
        }

        private void OnOK(object sender, RoutedEventArgs e)
        {
            // Set before Close so that code handling the close already reads true; closing the
            // window any other way leaves it false.
            IsCommitted = true;
            Close();
        }
    }
}

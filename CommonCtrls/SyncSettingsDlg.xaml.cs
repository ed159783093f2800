using System.Windows;

namespace Autodesk.Mechatronics.CommonCtrls
{
    /// <summary>
    /// When the Browser synchronizes: after save, at intervals (whole minutes).
    /// </summary>
    internal partial class SyncSettingsDlg : Window
    {
        private readonly Browser _owner;

        // the settings as edited; read by the Browser when the dialog returns true
        internal SyncSettings _settings;

        public SyncSettingsDlg(Browser owner, SyncSettings settings)
        {
            InitializeComponent();
            _owner = owner;
            _settings = settings;
            // Bindings edit the passed SyncSettings object itself. The Browser reads _settings
            // after a true result.
            DataContext = _settings;
        }

        private void OnOK(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes the dialog. This is valid only when it was opened with
            // ShowDialog.
            DialogResult = true;
        }

        private void OnHelp(object sender, RoutedEventArgs e)
        {
            _owner.InvokeSyncHelp();
        }
    }

    /// <summary>
    /// The values the synchronization settings dialog edits.
    /// </summary>
    internal class SyncSettings
    {
        public SyncSettings(bool isSyncAtIntervalsChecked, double syncTimeIntervalInMin, bool isSyncOnSaveChecked)
        {
            IsSyncAtIntervalsChecked = isSyncAtIntervalsChecked;
            SyncTimeIntervalInMin = syncTimeIntervalInMin;
            IsSyncOnSaveChecked = isSyncOnSaveChecked;
        }

        public bool IsSyncAtIntervalsChecked { get; set; }

        public double SyncTimeIntervalInMin { get; set; }

        public bool IsSyncOnSaveChecked { get; set; }
    }
}

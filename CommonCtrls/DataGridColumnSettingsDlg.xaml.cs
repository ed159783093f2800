using System.Collections.ObjectModel;
using System.Windows;

namespace Autodesk.Mechatronics.CommonCtrls
{
    /// <summary>
    /// Chooses the visible columns of a grid; its DataContext is a SettingsDlgViewModel over a copy of the settings.
    /// </summary>
    internal partial class DataGridColumnSettingsDlg : Window
    {
        public DataGridColumnSettingsDlg()
        {
            InitializeComponent();
        }

        private void OnOK(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes the dialog and makes ShowDialog return true, so the
            // caller can tell OK apart from any other way of closing.
            DialogResult = true;
        }
    }

    /// <summary>
    /// The column settings the column chooser edits.
    /// </summary>
    internal class SettingsDlgViewModel
    {
        public SettingsDlgViewModel(ObservableCollection<DataGridColumnSetting> columnSettings)
        {
            ColumnSettings = columnSettings;
        }

        public ObservableCollection<DataGridColumnSetting> ColumnSettings { get; private set; }
    }
}

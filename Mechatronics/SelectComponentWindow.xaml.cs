/*
 * Shows a list of strings as radio choices and reports which one the user confirmed. The window
 * binds to itself through DataContext, wraps each string in a RadioDataClass, and pre-checks the
 * first choice. OK stores the index of the first checked entry in Selection. Selection stays -1 if
 * the list is empty, nothing is checked, or the window closes without OK.
 */
using System.Collections.ObjectModel;
using System.Windows;

using AceCommonWrapper;

namespace Autodesk.Electrical.Mechatronics
{
    /// <summary>
    /// Holds one radio choice: its label and whether it is checked; OnOK reads CheckedProperty to
    /// find the answer.
    /// </summary>
    public class RadioDataClass 
    {
        public string Header { get; set; }
        public bool CheckedProperty { get; set; }
    }

    /// <summary>
    /// Interaction logic for SelectComponentWindow.xaml
    /// </summary>
    public partial class SelectComponentWindow : Window
    {
        public Collection<RadioDataClass> RadioSelections { get; set; }
        public int Selection { get; private set; }

        public SelectComponentWindow(Collection<string> selections)
        {
            RadioSelections = new Collection<RadioDataClass>();
            // Here -1 means no choice, which remains the result unless OnOK finds a checked entry.
            Selection = -1;

            InitializeComponent();
           
            this.DataContext = this;

            foreach (string item in selections)
            {
                RadioSelections.Add(new RadioDataClass() { Header = item, CheckedProperty = false });
            }

            // Select index 0 by default when dialog opens.
            if (RadioSelections.Count > 0)
            {
                RadioSelections[0].CheckedProperty = true;
            }
        }

        private void OnOK(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            // The first checked entry wins; if entries 0 and 2 were both checked, Selection would
            // be 0.
            for (int i = 0; i < RadioSelections.Count; i++)
            {
                if (RadioSelections[i].CheckedProperty == true)
                {
                    Selection = i;
                    break;
                }
            }
            // DialogResult is true even when no entry was checked, so callers must also test
            // Selection for -1.
            this.DialogResult = true;
            this.Close();
        }

        /// <summary>
        /// Opens the help topic for this dialog from the shared help file.
        /// </summary>
        private void HelpExecuted(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            Autodesk.AutoCAD.ApplicationServices.Application.InvokeHelp(Common.ACE_HELPFILENAME, "SelectConnectorTypeDialog");
        }
    }
}

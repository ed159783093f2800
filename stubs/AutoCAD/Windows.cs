// Stand-in for the AutoCAD host API (Autodesk.AutoCAD.Windows, Autodesk.Windows.TaskDialog): the main window, the
// host's file dialog, palette sets and task dialogs. The console host shows no windows: a dialog asks its question on
// the console and reads the answer from the input. Only the members the plug-ins call.
using System.Globalization;

namespace Autodesk.AutoCAD.Windows
{
    /// <summary>
    /// A host window; the console host has none, so the handle is zero.
    /// </summary>
    public class Window
    {
        public IntPtr Handle
        {
            get { return IntPtr.Zero; }
        }
    }

    /// <summary>
    /// The host's file dialog: asks for a file name on the console; an empty answer cancels.
    /// </summary>
    public class OpenFileDialog
    {
        public enum OpenFileDialogFlags
        {
            DefaultIsFolder = 1
        }

        private readonly string _title;

        public OpenFileDialog(string title, string defaultName, string extension, string dialogName, OpenFileDialogFlags flags)
        {
            _title = title;
        }

        public string Filename { get; private set; }

        public System.Windows.Forms.DialogResult ShowDialog()
        {
            Console.Write(_title + ": ");
            string answer = Console.ReadLine();
            if (string.IsNullOrWhiteSpace(answer))
                return System.Windows.Forms.DialogResult.Cancel;
            Filename = answer.Trim();
            return System.Windows.Forms.DialogResult.OK;
        }
    }

    /// <summary>
    /// A dockable host palette holding the plug-in's visuals (WPF elements); the console host does not draw it.
    /// </summary>
    public class PaletteSet
    {
        public PaletteSet(string name)
        {
        }

        public bool Visible { get; set; }

        public void AddVisual(string name, object visual)
        {
        }
    }
}

namespace Autodesk.Windows
{
    /// <summary>
    /// A task dialog from a definition file, shown by its name with its variables; the user answers with the id of a
    /// button (e.g. 6 = Yes, 7 = No, 2 = Cancel; a dialog closed without an answer gives 2).
    /// </summary>
    public class TaskDialog
    {
        private const int IDCANCEL = 2;

        private readonly string _name;
        private readonly Dictionary<string, string> _variables;

        private TaskDialog(string name, Dictionary<string, string> variables)
        {
            _name = name;
            _variables = variables ?? new Dictionary<string, string>();
        }

        public static TaskDialog CreateFromFile(string definitionFile, string name, Dictionary<string, string> variables)
        {
            return new TaskDialog(name, variables);
        }

        public int Show(IntPtr owner)
        {
            Console.WriteLine("[" + _name + "]");
            foreach (KeyValuePair<string, string> variable in _variables)
                Console.WriteLine("  " + variable.Key + " = " + variable.Value);
            Console.Write("Button id: ");
            int button;
            return int.TryParse(Console.ReadLine(), NumberStyles.Integer, CultureInfo.InvariantCulture, out button) ? button : IDCANCEL;
        }
    }
}

// Stand-in for the AutoCAD host API (Autodesk.AutoCAD.ApplicationServices): the application with its system variables,
// LISP function calls and documents; a document with its LISP globals, command events and input queue.
// Only the members the plug-ins (and the console host in stubs/AcadHost) call.
using System.Reflection;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Runtime;

namespace Autodesk.AutoCAD.ApplicationServices.Core
{
    /// <summary>
    /// The host application: system variables, LISP function calls, documents.
    /// </summary>
    public static class Application
    {
        private static readonly Dictionary<string, object> _systemVariables = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase)
        {
            { "TILEMODE", (short)1 },
            { "CMDNAMES", "" },
        };

        private static readonly DocumentCollection _documents = new DocumentCollection();

        private static readonly Windows.Window _mainWindow = new Windows.Window();

        public static event SystemVariableChangedEventHandler SystemVariableChanged;

        public static DocumentCollection DocumentManager
        {
            get { return _documents; }
        }

        /// <summary>
        /// The console host has no main window: its handle is zero.
        /// </summary>
        public static Windows.Window MainWindow
        {
            get { return _mainWindow; }
        }

        public static object GetSystemVariable(string name)
        {
            object value = TryGetSystemVariable(name);
            if (value == null)
                throw new Runtime.Exception(ErrorStatus.InvalidInput);
            return value;
        }

        public static object TryGetSystemVariable(string name)
        {
            object value;
            return _systemVariables.TryGetValue(name, out value) ? value : null;
        }

        public static void SetSystemVariable(string name, object value)
        {
            _systemVariables[name] = value;
            SystemVariableChanged?.Invoke(null, new SystemVariableChangedEventArgs(name.ToUpperInvariant(), true));
        }

        /// <summary>
        /// Sets a read-only system variable that the host itself keeps (e.g. CMDNAMES); no change event.
        /// </summary>
        internal static void SetHostVariable(string name, object value)
        {
            _systemVariables[name] = value;
        }

        /// <summary>
        /// Calls a LISP function: the first value names it, the rest are its arguments (null when there are none).
        /// Runs the [LispFunction] of that name in the loaded plug-ins; the host's own LISP layer is not here, so any
        /// other name answers nil.
        /// </summary>
        public static ResultBuffer Invoke(ResultBuffer args)
        {
            TypedValue[] values = args.AsArray();
            string name = values.Length > 0 ? values[0].Value as string : null;
            MethodInfo function = name == null ? null : FindLispFunction(name);
            if (function == null)
            {
                Console.Error.WriteLine("; no function definition: " + name);
                return new ResultBuffer(new TypedValue((int)LispDataType.Nil));
            }
            ResultBuffer functionArgs = values.Length > 1 ? new ResultBuffer(values.Skip(1).ToArray()) : null;
            return (ResultBuffer)function.Invoke(null, BindingFlags.DoNotWrapExceptions, null, new object[] { functionArgs }, null);
        }

        private static MethodInfo FindLispFunction(string name)
        {
            string host = typeof(Application).Assembly.GetName().Name;
            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (!assembly.GetReferencedAssemblies().Any(a => a.Name == host))
                    continue;
                foreach (Type type in LoadableTypes(assembly))
                {
                    foreach (MethodInfo method in type.GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.DeclaredOnly))
                    {
                        LispFunctionAttribute attribute = method.GetCustomAttribute<LispFunctionAttribute>();
                        if (attribute != null && string.Equals(attribute.GlobalName, name, StringComparison.OrdinalIgnoreCase))
                            return method;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// The types of a plug-in that load here (types built on WPF do not load on plain .NET).
        /// </summary>
        internal static IEnumerable<Type> LoadableTypes(Assembly assembly)
        {
            try
            {
                return assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                return e.Types.Where(t => t != null);
            }
        }
    }
}

namespace Autodesk.AutoCAD.ApplicationServices
{
    /// <summary>
    /// The host application, with its user interface part (help).
    /// </summary>
    public static class Application
    {
        public static DocumentCollection DocumentManager
        {
            get { return Core.Application.DocumentManager; }
        }

        public static ResultBuffer Invoke(ResultBuffer args)
        {
            return Core.Application.Invoke(args);
        }

        /// <summary>
        /// The console host has no help viewer: it names the file and topic.
        /// </summary>
        public static void InvokeHelp(string helpFile, string topic)
        {
            Console.WriteLine("Help: " + helpFile + " " + topic);
        }
    }

    /// <summary>
    /// The open documents; the console host has one.
    /// </summary>
    public class DocumentCollection
    {
        private readonly Document _active = new Document();

        public event DocumentLockModeChangedEventHandler DocumentLockModeChanged;

        public Document MdiActiveDocument
        {
            get { return _active; }
        }

        /// <summary>
        /// Runs a command in the active document: locks it (lock event with the command's name), shows the name in
        /// CMDNAMES while it runs, then raises CommandEnded and unlocks it (lock event with '#' before the name).
        /// </summary>
        internal void RunCommand(string globalName, Action command)
        {
            DocumentLockModeChanged?.Invoke(this, new DocumentLockModeChangedEventArgs(globalName));
            Core.Application.SetHostVariable("CMDNAMES", globalName);
            try
            {
                command();
            }
            finally
            {
                Core.Application.SetHostVariable("CMDNAMES", "");
                _active.OnCommandEnded(globalName);
                DocumentLockModeChanged?.Invoke(this, new DocumentLockModeChangedEventArgs("#" + globalName));
            }
        }
    }

    /// <summary>
    /// A drawing: its database, editor and LISP globals, and the input queued for it.
    /// </summary>
    public class Document
    {
        private readonly Dictionary<string, object> _lispSymbols = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Input sent with SendStringToExecute; the host runs it after the current command.
        /// </summary>
        internal readonly Queue<string> PendingInput = new Queue<string>();

        public event CommandEventHandler CommandEnded;

        public Database Database { get; } = new Database();

        public Editor Editor { get; } = new Editor();

        /// <summary>
        /// The value of a LISP global (string, number, <c>true</c> for T, a ResultBuffer for a list), null when unset.
        /// </summary>
        public object GetLispSymbol(string name)
        {
            object value;
            return _lispSymbols.TryGetValue(name, out value) ? value : null;
        }

        /// <summary>
        /// Sets a LISP global; null (nil) unsets it.
        /// </summary>
        public void SetLispSymbol(string name, object value)
        {
            if (value == null)
                _lispSymbols.Remove(name);
            else
                _lispSymbols[name] = value;
        }

        public void SendStringToExecute(string command, bool activate, bool wrapUpInactiveDoc, bool echoCommand)
        {
            PendingInput.Enqueue(command);
        }

        internal void OnCommandEnded(string globalName)
        {
            CommandEnded?.Invoke(this, new CommandEventArgs(globalName));
        }
    }

    public delegate void SystemVariableChangedEventHandler(object sender, SystemVariableChangedEventArgs e);

    public class SystemVariableChangedEventArgs : EventArgs
    {
        public SystemVariableChangedEventArgs(string name, bool changed)
        {
            Name = name;
            Changed = changed;
        }

        public string Name { get; }

        public bool Changed { get; }
    }

    public delegate void DocumentLockModeChangedEventHandler(object sender, DocumentLockModeChangedEventArgs e);

    public class DocumentLockModeChangedEventArgs : EventArgs
    {
        public DocumentLockModeChangedEventArgs(string globalCommandName)
        {
            GlobalCommandName = globalCommandName;
        }

        public string GlobalCommandName { get; }
    }

    public delegate void CommandEventHandler(object sender, CommandEventArgs e);

    public class CommandEventArgs : EventArgs
    {
        public CommandEventArgs(string globalCommandName)
        {
            GlobalCommandName = globalCommandName;
        }

        public string GlobalCommandName { get; }
    }
}

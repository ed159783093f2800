// Stand-in for the AutoCAD host program. `AcadHost <plugin.dll>...` loads the plug-ins, calls each
// IExtensionApplication.Initialize (Terminate on exit), then reads lines from the input:
//   NAME                   runs the [CommandMethod] of that global name
//   (NAME args...)         runs the [LispFunction] and prints its result in LISP form
//   (setq NAME value)      sets a LISP global of the active document
//   SETVAR NAME value      sets a system variable
//   QUIT (or end of input) exits
// Input a command sends with SendStringToExecute runs after it. LISP arguments: "text", integers, reals, nil, T and
// lists in parentheses (taken as data).
using System.Globalization;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Runtime.Loader;
using System.Text;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Runtime;
using AcadApp = Autodesk.AutoCAD.ApplicationServices.Core.Application;

namespace AcadHost
{
    /// <summary>
    /// Finds plug-in commands by reflection, then drives them line by line from the console. Main
    /// collects each [CommandMethod] by its global name, and the plug-ins' IExtensionApplication
    /// types, before any Initialize runs. Execute then sends a line to the LISP reader, to SETVAR
    /// or to a command; a command's declaring type is instantiated on first use and that instance
    /// is kept for later commands. Initialize, every input line and Terminate each go through Run,
    /// which prints an exception as a "; error:" line so the loop carries on.
    /// </summary>
    internal static class Program
    {
        private static readonly Dictionary<string, MethodInfo> _commands = new Dictionary<string, MethodInfo>(StringComparer.OrdinalIgnoreCase);
        private static readonly Dictionary<Type, object> _commandObjects = new Dictionary<Type, object>();

        private static int Main(string[] args)
        {
            List<IExtensionApplication> apps = new List<IExtensionApplication>();
            foreach (string path in args)
            {
                foreach (Type type in AcadApp.LoadableTypes(Load(path)))
                {
                    if (typeof(IExtensionApplication).IsAssignableFrom(type) && !type.IsAbstract)
                        apps.Add((IExtensionApplication)Activator.CreateInstance(type));
                    // Only public instance methods are registered, so a static [CommandMethod],
                    // which AutoCAD also runs, is never found here.
                    foreach (MethodInfo method in type.GetMethods(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly))
                    {
                        CommandMethodAttribute command = method.GetCustomAttribute<CommandMethodAttribute>();
                        if (command != null)
                            _commands[command.GlobalName] = method;
                    }
                }
            }
            foreach (IExtensionApplication app in apps)
                Run(app.Initialize);

            Document document = AcadApp.DocumentManager.MdiActiveDocument;
            while (true)
            {
                Console.Write("Command: ");
                string line = Console.ReadLine();
                if (line == null || line.Trim().Equals("QUIT", StringComparison.OrdinalIgnoreCase))
                    break;
                Run(() => Execute(line));
                while (document.PendingInput.Count > 0)
                {
                    string input = document.PendingInput.Dequeue();
                    Run(() => Execute(input));
                }
            }

            foreach (IExtensionApplication app in apps)
                Run(app.Terminate);
            return 0;
        }

        /// <summary>
        /// Loads a plug-in; what it depends on comes from its own folder (its .deps.json).
        /// </summary>
        private static Assembly Load(string path)
        {
            string fullPath = Path.GetFullPath(path);
            AssemblyDependencyResolver resolver = new AssemblyDependencyResolver(fullPath);
            AssemblyLoadContext.Default.Resolving += (context, name) =>
                resolver.ResolveAssemblyToPath(name) is string file ? context.LoadFromAssemblyPath(file) : null;
            AssemblyLoadContext.Default.ResolvingUnmanagedDll += (assembly, name) =>
                resolver.ResolveUnmanagedDllToPath(name) is string file ? NativeLibrary.Load(file) : IntPtr.Zero;
            return AssemblyLoadContext.Default.LoadFromAssemblyPath(fullPath);
        }

        private static void Run(Action action)
        {
            try
            {
                action();
            }
            catch (System.Exception e)
            {
                Console.WriteLine("; error: " + e.GetType().Name + ": " + e.Message);
            }
        }

        private static void Execute(string line)
        {
            string input = line.Trim();
            if (input.Length == 0)
                return;
            if (input.StartsWith('('))
            {
                List<string> tokens = Tokenize(input);
                List<TypedValue> values = new List<TypedValue>();
                int i = 2;
                if (tokens[1].Equals("setq", StringComparison.OrdinalIgnoreCase))
                {
                    i = 3;
                    // Only the first symbol and value are read, and the value is not evaluated,
                    // unlike AutoLISP's setq, which takes several pairs and evaluates each value.
                    ReadDatum(tokens, ref i, values);
                    AcadApp.DocumentManager.MdiActiveDocument.SetLispSymbol(tokens[2], ToLispObject(values));
                    Console.WriteLine(ToLisp(values.ToArray()));
                    return;
                }
                values.Add(new TypedValue((int)LispDataType.Text, tokens[1]));
                while (tokens[i] != ")")
                    ReadDatum(tokens, ref i, values);
                ResultBuffer result = AcadApp.Invoke(new ResultBuffer(values.ToArray()));
                Console.WriteLine(ToLisp(result?.AsArray()));
                return;
            }
            string[] words = input.Split((char[])null, 3, StringSplitOptions.RemoveEmptyEntries);
            if (words[0].Equals("SETVAR", StringComparison.OrdinalIgnoreCase))
            {
                string text = words.Length > 2 ? words[2].Trim('"') : "";
                int number;
                object value = int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out number)
                    ? (number >= short.MinValue && number <= short.MaxValue ? (short)number : (object)number) : text;
                AcadApp.SetSystemVariable(words[1], value);
                return;
            }
            string name = words[0].TrimStart('_', '.').ToUpperInvariant();
            MethodInfo method;
            if (!_commands.TryGetValue(name, out method))
            {
                Console.WriteLine("Unknown command \"" + name + "\".");
                return;
            }
            object target;
            if (!_commandObjects.TryGetValue(method.DeclaringType, out target))
                _commandObjects[method.DeclaringType] = target = Activator.CreateInstance(method.DeclaringType);
            AcadApp.DocumentManager.RunCommand(name, () => method.Invoke(target, BindingFlags.DoNotWrapExceptions, null, null, null));
        }

        #region LISP text

        private static List<string> Tokenize(string text)
        {
            List<string> tokens = new List<string>();
            for (int i = 0; i < text.Length;)
            {
                char c = text[i];
                if (char.IsWhiteSpace(c))
                {
                    i++;
                }
                else if (c == '(' || c == ')' || c == '\'')
                {
                    tokens.Add(c.ToString());
                    i++;
                }
                else if (c == '"')
                {
                    // a string keeps its opening quote as its mark; \n, \t, \\ and \" are escapes
                    StringBuilder token = new StringBuilder("\"");
                    for (i++; i < text.Length && text[i] != '"'; i++)
                    {
                        if (text[i] == '\\' && i + 1 < text.Length)
                        {
                            char escaped = text[++i];
                            token.Append(escaped == 'n' ? '\n' : escaped == 't' ? '\t' : escaped);
                        }
                        else
                        {
                            token.Append(text[i]);
                        }
                    }
                    tokens.Add(token.ToString());
                    i++;
                }
                else
                {
                    int start = i;
                    while (i < text.Length && !char.IsWhiteSpace(text[i]) && "()'\"".IndexOf(text[i]) < 0)
                        i++;
                    tokens.Add(text.Substring(start, i - start));
                }
            }
            return tokens;
        }

        private static void ReadDatum(List<string> tokens, ref int i, List<TypedValue> values)
        {
            string token = tokens[i++];
            if (token == "'")
            {
                ReadDatum(tokens, ref i, values);
            }
            else if (token == "(")
            {
                // A nested list is kept as data, unlike AutoLISP, which evaluates it as a function
                // call unless it is quoted; the quote mark itself is just skipped above.
                values.Add(new TypedValue((int)LispDataType.ListBegin));
                while (tokens[i] != ")")
                    ReadDatum(tokens, ref i, values);
                i++;
                values.Add(new TypedValue((int)LispDataType.ListEnd));
            }
            else if (token.StartsWith('"'))
            {
                values.Add(new TypedValue((int)LispDataType.Text, token.Substring(1)));
            }
            else if (token.Equals("nil", StringComparison.OrdinalIgnoreCase))
            {
                values.Add(new TypedValue((int)LispDataType.Nil));
            }
            else if (token.Equals("T", StringComparison.OrdinalIgnoreCase))
            {
                values.Add(new TypedValue((int)LispDataType.T_atom));
            }
            else if (int.TryParse(token, NumberStyles.Integer, CultureInfo.InvariantCulture, out int number))
            {
                values.Add(number >= short.MinValue && number <= short.MaxValue
                    ? new TypedValue((int)LispDataType.Int16, (short)number) : new TypedValue((int)LispDataType.Int32, number));
            }
            else if (double.TryParse(token, NumberStyles.Float, CultureInfo.InvariantCulture, out double real))
            {
                values.Add(new TypedValue((int)LispDataType.Double, real));
            }
            else
            {
                // A bare symbol ends up here, unlike AutoLISP, which would read it as the value of
                // that symbol.
                throw new ArgumentException("bad argument: " + token);
            }
        }

        /// <summary>
        /// A LISP value as the document keeps it: an atom as its .NET value (T as true, nil as null), a list as a ResultBuffer.
        /// </summary>
        private static object ToLispObject(List<TypedValue> values)
        {
            if (values.Count > 1)
                return new ResultBuffer(values.ToArray());
            return values[0].TypeCode == (int)LispDataType.T_atom ? true : values[0].Value;
        }

        private static string ToLisp(TypedValue[] values)
        {
            if (values == null || values.Length == 0)
                return "nil";
            StringBuilder text = new StringBuilder();
            int depth = 0, topLevel = 0;
            foreach (TypedValue value in values)
            {
                if (value.TypeCode == (int)LispDataType.ListEnd)
                {
                    text.Append(')');
                    depth--;
                    continue;
                }
                if (text.Length > 0 && text[text.Length - 1] != '(')
                    text.Append(' ');
                if (depth == 0)
                    topLevel++;
                switch ((LispDataType)value.TypeCode)
                {
                    case LispDataType.ListBegin:
                        text.Append('(');
                        depth++;
                        break;
                    case LispDataType.Text:
                        text.Append('"').Append(Convert.ToString(value.Value).Replace("\\", "\\\\").Replace("\"", "\\\"")).Append('"');
                        break;
                    case LispDataType.Nil:
                        text.Append("nil");
                        break;
                    case LispDataType.T_atom:
                        text.Append('T');
                        break;
                    default:
                        text.Append(Convert.ToString(value.Value, CultureInfo.InvariantCulture));
                        break;
                }
            }
            return topLevel > 1 ? "(" + text + ")" : text.ToString();
        }

        #endregion
    }
}

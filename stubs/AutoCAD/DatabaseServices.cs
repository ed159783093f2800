// Stand-in for the AutoCAD host API (Autodesk.AutoCAD.DatabaseServices): LISP values (TypedValue, ResultBuffer), the
// host's file search, and the drawing database events. Only the members the plug-ins call.
using System.Globalization;
using System.Runtime.InteropServices;
using System.Text;
using Autodesk.AutoCAD.Runtime;

namespace Autodesk.AutoCAD.DatabaseServices
{
    /// <summary>
    /// One value with its type code (a LISP value: 5005 text, 5016 list begin, ...).
    /// </summary>
    public struct TypedValue
    {
        public TypedValue(int typeCode)
            : this(typeCode, null)
        {
        }

        public TypedValue(int typeCode, object value)
        {
            TypeCode = (short)typeCode;
            Value = value;
        }

        public short TypeCode { get; }

        public object Value { get; }

        public override string ToString()
        {
            return "(" + TypeCode + "," + Convert.ToString(Value, CultureInfo.InvariantCulture) + ")";
        }
    }

    /// <summary>
    /// A list of typed values, as LISP functions take and return them.
    /// </summary>
    public class ResultBuffer : DisposableWrapper
    {
        private readonly List<TypedValue> _values = new List<TypedValue>();

        public ResultBuffer(params TypedValue[] values)
        {
            _values.AddRange(values);
        }

        /// <summary>
        /// The buffer an <see cref="DisposableWrapper.UnmanagedObject"/> pointer refers to.
        /// </summary>
        public static ResultBuffer Create(IntPtr unmanagedPointer, bool autoDelete)
        {
            return (ResultBuffer)GCHandle.FromIntPtr(unmanagedPointer).Target;
        }

        public void Add(TypedValue value)
        {
            _values.Add(value);
        }

        public TypedValue[] AsArray()
        {
            return _values.ToArray();
        }

        public ResultBufferEnumerator GetEnumerator()
        {
            return new ResultBufferEnumerator(_values);
        }

        /// <summary>
        /// <c>((code,value)(code,value)...)</c>
        /// </summary>
        public override string ToString()
        {
            StringBuilder text = new StringBuilder("(");
            foreach (TypedValue value in _values)
                text.Append(value.ToString());
            return text.Append(')').ToString();
        }
    }

    public class ResultBufferEnumerator
    {
        private readonly List<TypedValue> _values;
        private int _index = -1;

        internal ResultBufferEnumerator(List<TypedValue> values)
        {
            _values = values;
        }

        public TypedValue Current
        {
            get { return _values[_index]; }
        }

        public bool MoveNext()
        {
            return ++_index < _values.Count;
        }
    }

    public enum FindFileHint
    {
        Default = 0
    }

    /// <summary>
    /// The host's services: product registry key and file search.
    /// </summary>
    public class HostApplicationServices
    {
        private static readonly HostApplicationServices _current = new HostApplicationServices();

        public static HostApplicationServices Current
        {
            get { return _current; }
        }

        /// <summary>
        /// The host's product key under HKEY_LOCAL_MACHINE, ending in ":&lt;language id&gt;".
        /// </summary>
        public string MachineRegistryProductRootKey
        {
            get { return @"Software\Autodesk\AcadHost\R1.0:409"; }
        }

        /// <summary>
        /// Finds a file: a rooted path as it is, else in the current folder, the support folders (system variable
        /// ACADPREFIX, ';'-separated) and the host's own folder. Throws when it is nowhere.
        /// </summary>
        public string FindFile(string fileName, Database database, FindFileHint hint)
        {
            if (Path.IsPathRooted(fileName))
            {
                if (File.Exists(fileName))
                    return fileName;
                throw new Runtime.Exception(ErrorStatus.FileNotFound);
            }
            string support = Convert.ToString(ApplicationServices.Core.Application.TryGetSystemVariable("ACADPREFIX"), CultureInfo.InvariantCulture) ?? "";
            List<string> folders = new List<string> { Directory.GetCurrentDirectory() };
            folders.AddRange(support.Split(';', StringSplitOptions.RemoveEmptyEntries));
            folders.Add(AppContext.BaseDirectory);
            foreach (string folder in folders)
            {
                string path = Path.Combine(folder, fileName);
                if (File.Exists(path))
                    return Path.GetFullPath(path);
            }
            throw new Runtime.Exception(ErrorStatus.FileNotFound);
        }
    }

    /// <summary>
    /// A drawing database. The stand-in edits no drawings, so its object events are never raised.
    /// </summary>
    public class Database
    {
        public event ObjectEventHandler ObjectAppended;
        public event ObjectEventHandler ObjectModified;
        public event ObjectErasedEventHandler ObjectErased;
    }

    public class DBObject
    {
        public ObjectId Id
        {
            get { return new ObjectId(this); }
        }
    }

    /// <summary>
    /// Refers to a database object; the default value is the null id.
    /// </summary>
    public struct ObjectId
    {
        private readonly DBObject _object;

        internal ObjectId(DBObject dbObject)
        {
            _object = dbObject;
        }

        public bool IsValid
        {
            get { return _object != null; }
        }

        public bool IsErased
        {
            get { return false; }
        }
    }

    public delegate void ObjectEventHandler(object sender, ObjectEventArgs e);

    public delegate void ObjectErasedEventHandler(object sender, ObjectErasedEventArgs e);

    public class ObjectEventArgs : EventArgs
    {
        public DBObject DBObject { get; }
    }

    public class ObjectErasedEventArgs : EventArgs
    {
        public DBObject DBObject { get; }
    }
}

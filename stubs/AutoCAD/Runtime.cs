// Stand-in for the AutoCAD host API (Autodesk.AutoCAD.Runtime): extension application, command and LISP function
// attributes, LISP data codes, the host's exception. Only the members the plug-ins call.
namespace Autodesk.AutoCAD.Runtime
{
    /// <summary>
    /// A plug-in's start and end; the host calls Initialize after loading the assembly and Terminate on exit.
    /// </summary>
    public interface IExtensionApplication
    {
        void Initialize();
        void Terminate();
    }

    [Flags]
    public enum CommandFlags
    {
        Transparent = 1,
        NoHistory = 2
    }

    /// <summary>
    /// Marks a method as a host command; the host runs it when its global name is typed.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class CommandMethodAttribute : Attribute
    {
        public CommandMethodAttribute(string groupName, string globalName, string localizedNameId, CommandFlags flags)
        {
            GlobalName = globalName;
        }

        public string GlobalName { get; }
    }

    /// <summary>
    /// Marks a static method <c>ResultBuffer F(ResultBuffer)</c> as a LISP function of the host.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class LispFunctionAttribute : Attribute
    {
        public LispFunctionAttribute(string globalName)
        {
            GlobalName = globalName;
        }

        public string GlobalName { get; }
    }

    /// <summary>
    /// LISP result codes (the RT* values of the host's LISP interface).
    /// </summary>
    public enum LispDataType
    {
        Double = 5001,
        Int16 = 5003,
        Text = 5005,
        Int32 = 5010,
        ListBegin = 5016,
        ListEnd = 5017,
        Nil = 5019,
        T_atom = 5021
    }

    public enum ErrorStatus
    {
        InvalidInput,
        FileNotFound
    }

    /// <summary>
    /// An error reported by the host.
    /// </summary>
    public class Exception : System.Exception
    {
        public Exception(ErrorStatus errorStatus)
            : base(errorStatus.ToString())
        {
            ErrorStatus = errorStatus;
        }

        public ErrorStatus ErrorStatus { get; }
    }

    /// <summary>
    /// A managed object that the host's native side refers to by <see cref="UnmanagedObject"/>.
    /// Here that pointer is a handle of the managed object itself.
    /// </summary>
    public abstract class DisposableWrapper : IDisposable
    {
        private System.Runtime.InteropServices.GCHandle _handle;

        public IntPtr UnmanagedObject
        {
            get
            {
                if (!_handle.IsAllocated)
                    _handle = System.Runtime.InteropServices.GCHandle.Alloc(this);
                return System.Runtime.InteropServices.GCHandle.ToIntPtr(_handle);
            }
        }

        public void Dispose()
        {
            if (_handle.IsAllocated)
                _handle.Free();
            GC.SuppressFinalize(this);
        }
    }
}

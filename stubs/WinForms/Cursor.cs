// Stand-in for the Windows Forms cursor (System.Windows.Forms.Cursor, Cursors) on machines without
// Windows Forms: the plug-ins are compiled against the real assembly and, in the console host and tests,
// find this one at run time. Only the members the data update commands run: the current cursor.
namespace System.Windows.Forms
{
    public sealed class Cursor
    {
        internal Cursor() { }

        /// <summary>
        /// The cursor shown while the host is busy or idle.
        /// </summary>
        public static Cursor Current { get; set; }
    }

    public static class Cursors
    {
        public static Cursor Default { get; } = new Cursor();

        public static Cursor WaitCursor { get; } = new Cursor();
    }
}

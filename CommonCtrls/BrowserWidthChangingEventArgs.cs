using System;
using System.ComponentModel;

namespace Autodesk.Mechatronics.CommonCtrls
{
    /// <summary>
    /// This class is the arguments of FlowDiagramWidthChanging event.
    /// </summary>
    public class BrowserWidthChangingEventArgs : EventArgs
    {
        /// <summary>
        /// The width flow diagram want to change to.
        /// </summary>
        private int _widthToChange;

        /// <summary>
        /// The width element table finally changed.
        /// </summary>
        private int _widthChanged;

        /// <summary>
        /// Is the event ignored?
        /// </summary>
        private bool _ignored;

        /// <summary>
        /// constructor.
        /// </summary>
        /// <param name="widthToChange">The width flow diagram want to change to</param>
        public BrowserWidthChangingEventArgs(int widthToChange)
        {
            // Only the requested width is fixed here. Handlers answer through WidthChanged and
            // Ignored, so both start at their defaults of 0 and false.
            _widthToChange = widthToChange;
        }

        /// <summary>
        /// The width flow diagram want to change to.
        /// </summary>
        public int WidthToChange
        {
            get { return _widthToChange; }
        }

        /// <summary>
        /// The width data grid view finally changed.
        /// </summary>
        public int WidthChanged
        {
            get { return _widthChanged; }
            // This stays 0 unless a handler sets it, so a 0 read back may mean no handler ran.
            set { _widthChanged = value; }
        }

        /// <summary>
        /// Is the event ignored?
        /// </summary>
        [DefaultValue(false)]
        public bool Ignored
        {
            get { return _ignored; }
            // The DefaultValue attribute only describes the default. The false value comes from
            // the field's initial state.
            set { _ignored = value; }
        }
    }
}

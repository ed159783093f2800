using System;

namespace Autodesk.Mechatronics.CommonCtrls
{
    using _ElementId = System.UIntPtr;

    /// <summary>
    /// A custom event data class for instrumentation component related events.
    /// </summary>
    public class ComponentEventArgs : EventArgs
    {
        /// <summary>
        /// ectual data is stored here.
        /// </summary>
        private IdPair _idPair;

        /// <summary>
        /// The constructor.
        /// </summary>
        /// <param name="localId">Element Id of the instrumentation component selected in the model browser.</param>
        /// <param name="peerId">Element Id of the instrumentation component selected in the impact browser.</param>
        public ComponentEventArgs(_ElementId localId, _ElementId peerId)
        {
            // Both ids are stored in one IdPair and there is no setter, so LocalId and PeerId
            // always come from the same pair and never change after construction.
            _idPair = new IdPair(localId, peerId);
        }

        /// <summary>
        /// Element Id of the instrumentation component selected in the model browser.
        /// </summary>
        public _ElementId LocalId
        {
            get
            {
                return _idPair.LocalId;
            }
        }

        /// <summary>
        /// Element Id of the instrumentation component selected in the impact browser.
        /// </summary>
        public _ElementId PeerId
        {
            get
            {
                return _idPair.PeerId;
            }
        }
    }
}

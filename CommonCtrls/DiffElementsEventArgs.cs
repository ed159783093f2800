using System;
using System.Collections.Generic;

namespace Autodesk.Mechatronics.CommonCtrls
{
    /// <summary>
    /// This class is the event data of ItemTypesChanged event.
    /// </summary>
    public class DiffElementsEventArgs<T> : EventArgs
    {
        /// <summary>
        /// Element diff infos, the keys are element id pairs and the peer id can be 0 if it is unique element, otherwise both local and peer element ids are valid.
        /// </summary>
        public Dictionary<IdPair, T> ElementDiffInfos { get; set; }

        /// <summary>
        /// constructor
        /// </summary>
        public DiffElementsEventArgs()
        {
        }
    }
}

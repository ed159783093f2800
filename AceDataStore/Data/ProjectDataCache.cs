using System.Collections.Generic;
using System.Collections.Specialized;



namespace Autodesk.Electrical.Data
{
    /// <summary>
    /// container for frequently used project data information 
    /// this is to avoid query for this information every time - Major performance improvment
    /// </summary>
    internal sealed class ProjectDataCache
    {
        public OrderedDictionary DrawingProperties { get; set; } 

        public OrderedDictionary WireType { get; set; }

        internal BiDwgNameIndexDict DrawingNameIndex { get; set; }
        internal CategoryEvaluator CategoryEval { get; set; }

        /// <summary>
        /// Clear drops every cached value by setting it to null, so readers must treat null as not
        /// loaded and query again.
        /// </summary>
        public void Clear()
        {
            DrawingProperties = null;
            WireType = null;
            DrawingNameIndex = null;
            CategoryEval = null;
        }
	}
}

/*
 * Models one connection between two endpoints, each a CompOccConnPt that pairs a component
 * occurrence id with a pin occurrence id; as a DataObject it also carries its own attribute
 * dictionary.
 */
namespace Autodesk.Electrical.Database
{
    /// <summary>
    /// 
    /// </summary>
    public class CompOccConn : DataObject
    {
        /// <summary>
        /// 
        /// </summary>
        /// <param name="connPtStart"></param>
        /// <param name="connPtEnd"></param>
        public CompOccConn(CompOccConnPt connPtStart, CompOccConnPt connPtEnd)
        {
            ConnPtAtStart = connPtStart;
            ConnPtAtEnd = connPtEnd;
            // A connection built here has no cable id until a caller assigns CableOccId.
            CableOccId = null;
        }

        /// <summary>
        /// 
        /// </summary>
        public CompOccConnPt ConnPtAtStart { get; set; }

        /// <summary>
        /// 
        /// </summary>
        public CompOccConnPt ConnPtAtEnd { get; set; }
        
        /// <summary>
        /// 
        /// </summary>
        public OccID CableOccId { get; set; }
    }
}

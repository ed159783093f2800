namespace Autodesk.Electrical.Database
{
    /// <summary>
    /// 
    /// </summary>
    public class CompOccConnPt : DataObject
    {
        /// <summary>
        /// 
        /// </summary>
        /// <param name="compOccId"></param>
        /// <param name="pinOccId"></param>
        public CompOccConnPt(OccID compOccId, OccID pinOccId)
        {
            // Name and Description are not set here and start as null, so callers fill them in
            // after construction.
            CompOccId = compOccId;
            PinOccId = pinOccId;
        }

        /// <summary>
        /// 
        /// </summary>
        public OccID CompOccId { get; set; }

        /// <summary>
        /// 
        /// </summary>
        public OccID PinOccId { get; set; }

        /// <summary>
        /// The pin name
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// The pin description - to support multiple connections with same pin name
        /// </summary>
        public string Description { get; set; }        
    }
}

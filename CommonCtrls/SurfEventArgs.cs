using System;
using System.Windows.Forms;


namespace Autodesk.Mechatronics.CommonCtrls
{
    /// <summary>
    /// A custom event data class for surf related events.
    /// </summary>
    public class SurfEventArgs : EventArgs
    {
        /// <summary>
        /// Tag of the equipment.
        /// </summary>
        public string TagNumber { private set; get; }

        /// <summary>
        /// Installation which the equipment belongs to.
        /// </summary>
        public string Installation { private set; get; }

        /// <summary>
        /// Location which the equipment belongs to.
        /// </summary>
        public string Location { private set; get; }

        /// <summary>
        /// Surf type of the tag.
        /// </summary>
        public int SurfType { private set; get; }

        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="tagNumber">Tag of the equipment.</param>
        /// <param name="installation">Installation which the equipment belongs to.</param>
        /// <param name="location">Location which the equipment belongs to.</param>
        /// <param name="surftype">Surf type of the tag.</param>
        public SurfEventArgs(string tagNumber, string installation, string location, int surftype)
        {
            // The setters are private, so these four values cannot change after construction. The
            // assignment order differs from the parameter order, which has no effect because each
            // setter only stores its value. SurfType is kept as a plain int without a range check.
            Installation = installation;
            Location = location;
            TagNumber = tagNumber;
            SurfType = surftype;
        }
    } // public class SurfEventArgs : EventArgs
} // namespace Autodesk.Mechatronics.CommonCtrls

/*
 * Abstract base for placed objects in a drawing. It combines an OccID, a specific and a generic
 * occurrence type and an optional ComponentTag with two separate attribute dictionaries:
 * Attributes, inherited from DataObject, and DwgAttributes.
 */
using System;
using System.Collections.Specialized;

namespace Autodesk.Electrical.Database
{
    /// <summary>
    /// 
    /// </summary>
    [System.Serializable()]
    public abstract class Occurrence : DataObject
    {
        /// <summary>
        /// 
        /// </summary>
        public Occurrence()
        {
            // A default occurrence has no id and no tag, and both of its types are Unknown.
            ID = null;
            OccurrenceType = OccType.Unknown;
            OccurrenceGenericType = OccGenericType.Unknown;
            Tag = null;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="id"></param>
        /// <param name="type"></param>
        /// <param name="genericType"></param>
        public Occurrence(OccID id, OccType type, OccGenericType genericType)
        {
            ID = id;
            OccurrenceType = type;
            OccurrenceGenericType = genericType;
            // Neither constructor sets a tag; it stays null until a caller assigns one.
            Tag = null;
        }

        /// <summary>
        /// 
        /// </summary>
        public OccID ID { get; set; }

        /// <summary>
        /// 
        /// </summary>
        public OccType OccurrenceType { get; set; }

        /// <summary>
        /// 
        /// </summary>
        public OccGenericType OccurrenceGenericType { get; set; }

        /// <summary>
        /// 
        /// </summary>
        public ComponentTag Tag { get; set; }

        /// <summary>
        /// 
        /// </summary>
        public OrderedDictionary DwgAttributes
        {
            get
            {
                return m_DwgAttributes;
            }
            set
            {
                m_DwgAttributes = value;
            }
        }

        /// <summary>
        /// Created for each instance and separate from the inherited Attributes, so a value stored
        /// in one cannot be read through the other.
        /// </summary>
        private OrderedDictionary m_DwgAttributes = new OrderedDictionary();
    }

}

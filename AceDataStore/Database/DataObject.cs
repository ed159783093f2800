/*
 * Base for the database types here, giving each instance its own object-keyed attribute dictionary
 * that keeps insertion order; derived classes use it to store their properties.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;

namespace Autodesk.Electrical.Database
{
    /// <summary>
    /// 
    /// </summary>
    [System.Serializable()]
    public class DataObject
    {
        /// <summary>
        /// 
        /// </summary>
        public DataObject()
        {
        }

        /// <summary>
        /// 
        /// </summary>
        public OrderedDictionary Attributes
        {
            get
            {
                return m_Attributes;
            }
            set
            {
                m_Attributes = value;
            }
        }
        
        /// <summary>
        /// Created for each instance, so Attributes is not null unless a caller assigns null
        /// through the setter.
        /// </summary>
        private OrderedDictionary m_Attributes = new OrderedDictionary();
    }
}

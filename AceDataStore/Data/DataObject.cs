/*
 * Keeps named attributes in an insertion-ordered dictionary that derived data classes read and
 * write by key. Copying builds a new dictionary with the same keys and value references.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;

namespace Autodesk.Electrical.Data
{
    [Serializable]
    public class DataObject
    {
        /// <summary>
        /// Really just an ordered dictionary to hold
        /// attributes
        /// </summary>
        private OrderedDictionary m_Attributes = new OrderedDictionary();
        public DataObject() : base() { }

        /// <summary>
        /// A null source leaves the new object with its own empty dictionary.
        /// </summary>
        protected DataObject(DataObject other)
        {
            if (other != null)
            {
                m_Attributes = CopyAttributes(other.m_Attributes);
            }
        }

        /// <summary>
        /// Utility routine to copy from one 
        /// </summary>
        protected static OrderedDictionary CopyAttributes(OrderedDictionary attributes)
        {
            // Capacity matches the source; a null source yields an empty dictionary.
            OrderedDictionary attrib = new OrderedDictionary(attributes != null ? attributes.Count : 0);

            if (attributes != null)
            {
                foreach (DictionaryEntry attrPair in attributes)
                {
                    attrib[attrPair.Key] = attrPair.Value;
                }
            }
            return attrib;
        }

        /// <summary>
        /// The setter stores the given dictionary itself, so the caller and this object share it.
        /// </summary>
        public OrderedDictionary Attributes
        {
            get { return m_Attributes; }
            set { m_Attributes = value; }
        }
    }
}

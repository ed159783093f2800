/*
 * Holds string property values keyed by members of an enum type T, and reads per-member metadata
 * from attributes on that enum. The constructor refuses any T without EnumMappingAttribute. The
 * static helpers find the enum member whose name matches the key and read its
 * EnumValueMappingAttribute to give the property's name, data type and size. Enumerating an
 * instance yields only the keys that have been set, in dictionary order.
 */
using System.Collections;

namespace Autodesk.Electrical.Data
{
    public class DataObject<T> : IEnumerable<T> where T : Enum
    {
        private Dictionary<T, string> m_properties = new Dictionary<T, string>();

        public DataObject()
        {
            if (typeof(T).GetCustomAttributes(typeof(EnumMappingAttribute), false).FirstOrDefault() == null)
            {
                throw new DataObjectMissingAttributeException("Enum must have EnumMappingAttribute");
            }
        }

        public string GetPropertyValue(T key)
        {
            // Returns null for a key that was never set, which looks the same as a key set to
            // null; use ContainsProperty to tell them apart.
            return m_properties.GetValueOrDefault(key);
        }

        public bool ContainsProperty(T key)
        {
            return m_properties.ContainsKey(key);
        }

        public void SetPropertyValue(T key, string value)
        {
            // Uses Add, so setting the same key a second time throws ArgumentException instead of
            // overwriting the value.
            m_properties.Add(key, value);
        }

        /// <summary>
        /// Static, so it works without an instance, and it throws the same exception the
        /// constructor would for an unmarked enum.
        /// </summary>
        public static string GetObjectTypeName()
        {
            var att = typeof(T).GetCustomAttributes(typeof(EnumMappingAttribute), false).FirstOrDefault() as EnumMappingAttribute;
            if (att == null)
            {
                throw new DataObjectMissingAttributeException("Enum must have EnumMappingAttribute");
            }
            return att.ObjectTypeName;
        }
        public static string GetPropertyName(T key)
        {
            Type t = typeof(T);
            // Looks up the enum member by its name and takes its first EnumValueMappingAttribute;
            // a key that names no single member, such as a combined flags value, makes First
            // throw, and a member without the attribute makes the [0] index throw.
            EnumValueMappingAttribute att = t.GetMember(key.ToString()).First(m => m.DeclaringType == t).GetCustomAttributes(typeof(EnumValueMappingAttribute), false)[0] as EnumValueMappingAttribute;
            return att.PropertyName;
        }
        public static DataType GetPropertyType(T key)
        {
            Type t = typeof(T);
            EnumValueMappingAttribute att = t.GetMember(key.ToString()).First(m => m.DeclaringType == t).GetCustomAttributes(typeof(EnumValueMappingAttribute), false)[0] as EnumValueMappingAttribute;
            return att.PropertyType;
        }
        public static int GetPropertyTypeSize(T key)
        {
            Type t = typeof(T);
            EnumValueMappingAttribute att = t.GetMember(key.ToString()).First(m => m.DeclaringType == t).GetCustomAttributes(typeof(EnumValueMappingAttribute), false)[0] as EnumValueMappingAttribute;
            // Returns -1 when the attribute was declared without a size.
            return att.PropertyTypeSize;
        }
        public IEnumerator<T> GetEnumerator()
        {
            foreach (var prop in m_properties)
            {
                yield return prop.Key;
            }
        }
        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public class DataObjectMissingAttributeException : Exception
    {
        public DataObjectMissingAttributeException()
        {
        }

        public DataObjectMissingAttributeException(string message)
            : base(message)
        {
        }

        public DataObjectMissingAttributeException(string message, Exception inner)
            : base(message, inner)
        {
        }
    }
}

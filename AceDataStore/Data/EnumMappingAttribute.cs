/*
 * Attributes that tie an enum to a stored object type name, and each enum member to a property
 * name, data type and size; the static helpers of DataObject<T> read them back.
 */
namespace Autodesk.Electrical.Data
{
    public class EnumMappingAttribute : Attribute
    {
        public EnumMappingAttribute(string objectTypeName)
        {
            ObjectTypeName = objectTypeName;
        }

        public string ObjectTypeName { get; }
    }

    public class EnumValueMappingAttribute : Attribute
    {
        /// <summary>
        /// A size of -1 means that no size was given.
        /// </summary>
        public EnumValueMappingAttribute(string propertyName, DataType propertyType, int propertyTypeSize = -1)
        {
            PropertyName = propertyName;
            PropertyType = propertyType;
            PropertyTypeSize = propertyTypeSize;
        }

        public string PropertyName { get; }
        public DataType PropertyType { get; }
        public int PropertyTypeSize { get; }
    }
}

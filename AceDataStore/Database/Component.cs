/*
 * Base catalog component: a serializable, attribute-bearing DataObject that reports itself as not
 * an accessory unless a subclass overrides that.
 */
namespace Autodesk.Electrical.Database
{
    /// <summary>
    /// 
    /// </summary>
    [System.Serializable()]
    public class Component : DataObject
    {
        /// <summary>
        /// 
        /// </summary>
        public virtual bool IsAccessory
        {
            // Terminal overrides this and returns true when its CATEGORY attribute is "3".
            get { return false; }
        }
        /// <summary>
        /// 
        /// </summary>
        public Component()
        {
        }
    }
}

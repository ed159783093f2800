/*
 * Defines Component, a data object that reports itself as not an accessory unless a subclass
 * overrides that. Also defines ComponentOcc, an occurrence that points at one Component and may
 * carry a list of pin occurrences. Copying a ComponentOcc shares the Component but rebuilds the
 * pin list with new pin objects.
 */
using Autodesk.Electrical.Database;
using System.Collections.ObjectModel;

namespace Autodesk.Electrical.Data
{
    #region Component
    [Serializable]
    public class Component : DataObject
    {

        #region Properties
        /// <summary>
        /// Virtual so that accessory subtypes can return true; the base class always answers false.
        /// </summary>
        public virtual bool IsAccessory { get => false; }
        #endregion
    }
    #endregion

    #region ComponentOcc
    [Serializable()]
    public class ComponentOcc : Occurrence
    {
        #region Constructors
        public ComponentOcc()
        {
        }
        /// <summary>
        /// Passes id before type to the base, the reverse of this constructor's parameter order,
        /// and always uses OccGenericType.Unknown.
        /// </summary>
        public ComponentOcc(OccType type, OccID id, Component comp)
            : base(id, type, OccGenericType.Unknown)
        {
            m_Comp = comp;
        }
        /// <summary>
        /// Pins are copied item by item while the Component reference stays shared, so editing the
        /// copy's pins leaves the original untouched; null entries stay null, and a null list stays
        /// null.
        /// </summary>
        public ComponentOcc(ComponentOcc other): base(other)
        {
            if (other != null)
            {
                m_Comp = other.m_Comp;
                if (other.m_Pins != null)
                {
                    m_Pins = new Collection<ComponentPinOcc>();
                    foreach(var item in other.m_Pins)
                    {
                        m_Pins.Add(item != null ? new ComponentPinOcc(item) : null);
                    }
                }
            }
        }

        #endregion

        #region Properties
        public Component Component
        {
            get { return m_Comp; }
            set { m_Comp = value; }
        }

        public Collection<ComponentPinOcc>? Pins
        {
            get { return m_Pins; }
            set { m_Pins = value; }
        }
        #endregion

        #region Member
        private Component m_Comp;
        private Collection<ComponentPinOcc>? m_Pins;
        #endregion
    }
    #endregion
}

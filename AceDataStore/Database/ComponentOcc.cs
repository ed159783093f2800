/*
 * Represents one placement of a component, linking an occurrence id and type to an optional
 * Component and a collection of pin occurrences; the generic type is always set to Unknown by the
 * parameterized constructor.
 */
using System;
using System.Collections.ObjectModel;

namespace Autodesk.Electrical.Database
{
    /// <summary>
    /// 
    /// </summary>
    [System.Serializable()]
    public class ComponentOcc : Occurrence
    {
        /// <summary>
        /// Null when the constructor is called without a component; the Component instance is
        /// stored by reference, so several occurrences can point to the same one.
        /// </summary>
        private Component m_Comp;
        /// <summary>
        /// Neither constructor creates this collection, so Pins is null until a caller assigns one.
        /// </summary>
        private Collection<ComponentPinOcc> m_Pins;

        /// <summary>
        /// 
        /// </summary>
        public ComponentOcc()
        {
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="type"></param>
        /// <param name="id"></param>
        /// <param name="comp"></param>
        public ComponentOcc(OccType type, OccID id, Component comp = null)
            : base(id, type, OccGenericType.Unknown)
        {
            m_Comp = comp;
        }

        /// <summary>
        /// 
        /// </summary>
        public Component Component
        {
            get { return m_Comp; }
            set { m_Comp = value; }
        }

        /// <summary>
        /// 
        /// </summary>
        public Collection<ComponentPinOcc> Pins
        {
            get { return m_Pins; }
            set { m_Pins = value; }
        }
    }
}

/*
 * Holds one side of a row-by-row comparison between two objects of the same concrete type, with
 * cells keyed by display column name. Derived classes fill _propValueDic with one
 * ComparableObjectPropertyValue per column. GetPropertyValue lets callers look up a cell by that
 * name, and ObjectComparedTo links the object to its counterpart.
 */
using System.Collections.Generic;
using Autodesk.Mechatronics.Core;

namespace Autodesk.Mechatronics.CommonCtrls
{
    internal class ComparableObjectPropertyValue
    {
        [System.ComponentModel.DefaultValue((string)null)]
        public object Value { get; set; }

        [System.ComponentModel.DefaultValue(false)]
        public bool IsDifferent { get; set; }
    }

    /// <summary>
    /// The self-referencing constraint makes ObjectComparedTo the same concrete type as the derived
    /// class, so a ComponentDetail is only ever paired with another ComponentDetail.
    /// </summary>
    abstract class ComparableObject<T> : BindableBase where T : ComparableObject<T>
    {

        private bool _objectComparedToSelected;
        private T _objectComparedTo = null;
        private CompositeElementId _elementId;
        private bool _isSelected;

        /// <summary>
        /// Left null here; each derived constructor assigns it, and until then GetPropertyValue
        /// returns null for every column.
        /// </summary>
        protected Dictionary<string, ComparableObjectPropertyValue> _propValueDic;

        public abstract bool HasDiffPropsToExchange { get; }

        public abstract bool CanExchangeProp(string columnName);

        protected ComparableObject(T objectComparedTo)
        {
            _objectComparedTo = objectComparedTo;
        }

        public T ObjectComparedTo
        {
            get { return _objectComparedTo; }
            // Assigned directly, unlike the three flags below, which go through SetProperty.
            set { _objectComparedTo = value; }
        }

        public bool ObjectComparedToSelected
        {
            get { return _objectComparedToSelected; }
            set { SetProperty(ref _objectComparedToSelected, value, "ObjectComparedToSelected"); }
        }

        public CompositeElementId ElementId
        {
            get { return _elementId; }
            set { SetProperty(ref _elementId, value, "ElementId"); }
        }

        public bool IsSelected
        {
            get { return _isSelected; }
            set { SetProperty(ref _isSelected, value, "IsSelected"); }
        }

        public virtual System.Windows.Media.ImageSource StateImage
        {
            get { return null; }
        }

        public virtual string StateDescription
        {
            get { return string.Empty; }
        }

        public ComparableObjectPropertyValue GetPropertyValue(string columnName)
        {
            if (string.IsNullOrEmpty(columnName))
                return null;
            if ( _propValueDic == null )
                return null;
            // TryGetValue leaves prop null for an unknown column, so unknown names, empty names
            // and an unset dictionary all return null rather than throwing.
            ComparableObjectPropertyValue prop;
            _propValueDic.TryGetValue(columnName, out prop);
            return prop;
        }

    }
}

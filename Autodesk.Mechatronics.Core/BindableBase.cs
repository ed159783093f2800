using System.Collections.Generic;
using System.ComponentModel;

namespace Autodesk
{
    /// <summary>
    /// Base class of the view models and bindable items of the mechatronics windows and Browser:
    /// raises PropertyChanged when a property takes a new value.
    /// It sits in the Autodesk namespace so that the files of the Electrical plug-in and of the
    /// Browser control both see the one class.
    /// </summary>
    public abstract class BindableBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Sets the property's storage and raises PropertyChanged if the value changed
        /// </summary>
        /// <returns>true if the value changed, else false</returns>
        protected bool SetProperty<T>(ref T storage, T value, string propertyName)
        {
            if (EqualityComparer<T>.Default.Equals(storage, value))
                return false;

            storage = value;
            OnPropertyChanged(propertyName);
            return true;
        }

        /// <summary>
        /// Raises PropertyChanged for the given property (null or empty: all properties)
        /// </summary>
        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}

/*
 * An ObservableCollection that also carries a HasDifferences flag, which
 * CollectionExToVisibilityConverter reads to show or hide a view.
 */
using System.Collections.ObjectModel;
using Autodesk.Mechatronics.Core;
using Autodesk.Mechatronics.Managed.Serialization;

namespace Autodesk.Mechatronics.CommonCtrls
{
    public class ObservableCollectionEx<T> : ObservableCollection<T>
    {
        public ObservableCollectionEx()
        { }

        private bool _hasDifferences = false;

        public bool HasDifferences
        {
            get { return _hasDifferences; }
            // Plain assignment; setting the flag raises no change notification of its own.
            set { _hasDifferences = value; }
        }
    }
}

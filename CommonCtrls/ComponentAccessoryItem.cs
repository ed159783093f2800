using Autodesk.Mechatronics.Core;

namespace Autodesk.Mechatronics.CommonCtrls
{
    // This class is for handling ordinary accessories.
    // Subclasses of this class must override the following methods if using a custom accessory.
    //   ComponentType ... property
    internal abstract class ComponentAccessoryItem : ComponentItem
    {
        #region Ctors
        protected ComponentAccessoryItem(CompositeElementId elementId)
            : base(elementId)
        {

        }
        #endregion // Ctors

        #region Protected methods
        /// <summary>
        /// Accessories never have child rows. PopulateChildItems treats null as "add nothing".
        /// </summary>
        protected override ObservableCollectionEx<BrowserTreeItemData> GenerateChildItems(Component comp)
        {
            return null;
        }
        #endregion // Protected methods
    }
}

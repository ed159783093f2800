using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.IO;
using Autodesk.Electrical.Database;
using Autodesk.Electrical.SharedControl.Resources;

namespace Autodesk.Electrical.SharedControl
{
    /// <summary>
    /// Associates 2D symbols with catalog items (the SYMBOL2D names of a catalog row): the rule is here,
    /// the storage and the user's answers belong to the registered host.
    /// </summary>
    public abstract class AssociateSymbolHost
    {
        /// <summary>
        /// Building any host registers it and replaces the host registered before, so the last one
        /// built is used.
        /// </summary>
        protected AssociateSymbolHost()
        {
            Instance = this;
        }

        /// <summary>
        /// The registered host.
        /// </summary>
        public static AssociateSymbolHost Instance { get; private set; }

        /// <summary>
        /// After this, Associate returns true without asking anything, and
        /// ApplyActiveProjectSettings does nothing.
        /// </summary>
        public static void ReleaseInstance()
        {
            Instance = null;
        }

        /// <summary>
        /// Lets the registered host apply the active project's settings to the catalog state.
        /// </summary>
        internal static void ApplyActiveProjectSettings()
        {
            // With no host registered, the catalog state is left as it is.
            if (Instance != null)
                Instance.ApplyActiveProjectSettingsInternal();
        }

        /// <summary>
        /// Asks to associate the symbol with the catalog item unless it is associated already, and stores it on Yes.
        /// </summary>
        /// <param name="catalogItemInfo">the catalog item</param>
        /// <param name="symbolInfo">the symbol chosen</param>
        /// <param name="cmdData">the browse request, if any</param>
        /// <param name="oldContext">the rows the grid showed when the browse began (updated too), or null</param>
        /// <param name="associateBothOrientation">also associate the symbol of the other orientation</param>
        /// <returns>false when the user cancelled: the caller stops the insertion</returns>
        public static bool Associate(RowInfo catalogItemInfo, SymbolData symbolInfo, BrowseCmdData cmdData, DataView oldContext, bool associateBothOrientation)
        {
            AssociateSymbolHost host = Instance;
            // Having nothing to associate (no host, no item or no block name) counts as success,
            // so the insertion goes on.
            if (host == null || catalogItemInfo == null || symbolInfo == null || string.IsNullOrEmpty(symbolInfo.BlockName))
                return true;

            // The settings are applied first, so SkipAssociation and the stored names below read
            // the active project's catalog.
            host.ApplyActiveProjectSettingsInternal();
            if (host.SkipAssociation(catalogItemInfo))
                return true;

            // GetSymbolNames must return at least one name. Only the first is checked and shown in
            // the prompt; all of them are stored on Yes.
            IList<string> symbolNames = host.GetSymbolNames(catalogItemInfo, symbolInfo, associateBothOrientation);
            OrderedDictionary associated;
            // A failed read or a missing dictionary counts as not associated, so the user is
            // asked.
            if (host.GetAssociatedSymbolNames(catalogItemInfo, out associated) && associated != null &&
                Contains(associated, symbolNames[0]))
                return true;

            string message = string.Format(SharedStringResource.taskDlgAssociateSymbol, symbolNames[0],
                                           catalogItemInfo.CatalogNum, catalogItemInfo.Mfg);
            // The host maps the answer. Cancel stops the insertion; any answer that is not an
            // explicit Yes goes on without storing.
            int choice = TaskDialogHost.Popup(IntPtr.Zero, message, TaskDialogHost.TaskDialogType.AssociateSymbol);
            if (host.IsCancel(choice))
                return false;
            if (host.IsNo(choice) || !host.IsYes(choice))
                return true;

            // The names are written first, so the dictionary read back below already holds them.
            host.AddSymbolNames(catalogItemInfo, symbolNames);
            CatalogItemID catId = new CatalogItemID(catalogItemInfo.Mfg, catalogItemInfo.CatalogNum, catalogItemInfo.AssemblyCode);
            OrderedDictionary stored = host.GetSymbolsDict(catalogItemInfo.FamilyName, catId);
            // When the store gives nothing back, the cached rows are left unchanged.
            if (stored != null)
            {
                // Without the browse's rows, the view the grid shows now is updated instead.
                DataView view = oldContext ?? CatalogGridViewModel.GetInstance(true).CurCatalogView;
                host.UpdateCachedDataView(catalogItemInfo.FamilyName, catId, CatalogStringBuilder.GenerateSymbolString(stored), view);
            }
            return true;
        }

        private static bool Contains(OrderedDictionary symbolNames, string symbolName)
        {
            foreach (object key in symbolNames.Keys)
            {
                // Keys that are not strings never match. Case is ignored, so "ABC" matches "abc".
                if (string.Equals(key as string, symbolName, StringComparison.OrdinalIgnoreCase))
                    return true;
            }
            return false;
        }

        #region Host part

        /// <summary>
        /// These map a TaskDialogHost choice. A choice that is neither Yes nor Cancel is handled as
        /// No.
        /// </summary>
        protected abstract bool IsCancel(int choice);
        protected abstract bool IsYes(int choice);
        protected abstract bool IsNo(int choice);

        /// <summary>Stores the names with the catalog item.</summary>
        protected abstract void AddSymbolNames(RowInfo catalogItemInfo, IList<string> symbolNames);

        /// <summary>The stored names (block name to comment) of a catalog item.</summary>
        protected abstract OrderedDictionary GetSymbolsDict(string catName, CatalogItemID catId);

        /// <summary>Writes the stored symbol text of a catalog item into the cached rows.</summary>
        protected abstract void UpdateCachedDataView(string catName, CatalogItemID catId, string blockName, DataView viewForUpdate);

        /// <summary>The stored names of a catalog item; true when they could be read.</summary>
        protected abstract bool GetAssociatedSymbolNames(RowInfo catalogItemInfo, out OrderedDictionary symbolNames);

        /// <summary>True when the catalog item must not be asked about now.</summary>
        protected abstract bool SkipAssociation(RowInfo catalogItemInfo);

        /// <summary>
        /// The names to store: the symbol's block name (file name without folder and extension) or its command.
        /// </summary>
        protected virtual IList<string> GetSymbolNames(RowInfo catalogItemInfo, SymbolData symbolInfo, bool associateBothOrientation)
        {
            // For example, "C:\Lib\MOTOR1.dwg" gives "MOTOR1". A command is kept whole,
            // parentheses and flag included.
            string name = symbolInfo.IsCommand ? symbolInfo.BlockName : Path.GetFileNameWithoutExtension(symbolInfo.BlockName);
            return new List<string> { name };
        }

        /// <summary>
        /// Points the catalog state at the active project's catalog.
        /// </summary>
        protected virtual void ApplyActiveProjectSettingsInternal()
        {
        }

        #endregion
    }
}

/*
 * Holds the column layout for the browser's detail and wire grids, plus the active per-project
 * settings. The constructor loads cross-project settings from a storage stream when one is
 * available. It then reconciles the stored detail and wire column lists against two built-in
 * default tables, matching entries by position. A missing list, or one whose length differs from
 * its table, is replaced by a fresh list built from the defaults. A list of the right length keeps
 * its order and visibility, but its names and per-column flags are rewritten. The two restore
 * methods rerun the same reconciliation with a reset that also reapplies the default order and
 * visibility.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows;
using Autodesk.Mechatronics.Connectivity.ApplicationInterface;
using Autodesk.Mechatronics.Core;
using Autodesk.Mechatronics.CoreUtilities;
using Autodesk.Mechatronics.Resources;
using StringResource = Autodesk.Mechatronics.CommonCtrls.Resources.StringResource;

namespace Autodesk.Mechatronics.CommonCtrls
{
    internal class BrowserSettings: BindableBase
    {
        public BrowserSettings() 
        {
            // The read stream may be null. In that case nothing is loaded, and the column
            // initializers below create a new CrossProjectSettings.
            Stream crossProjectStream = StorageManager.Instance.GetCrossProjectStreamForRead();
            try
            {
                if (crossProjectStream != null)
                {
                    _crossProjectSettings = PersistentObject.LoadFrom<CrossProjectSettings>(crossProjectStream);
                }

                // Detail columns are reconciled first. If nothing was loaded, this call creates
                // the CrossProjectSettings object, so InitWireColumnSettings then finds an
                // existing object and checks only its wire list.
                InitDetailColumnSettings();
                InitWireColumnSettings();
            }
            finally
            {
                // Disposal sits in finally so the stream is released even when loading or column
                // reconciliation throws.
                if (crossProjectStream != null)
                {
                    crossProjectStream.Dispose();
                }
            }
        }

        public PerProjectSettings ActiveProjectSettings
        {
            get { return _perProjectSettings; }
            // Goes through BindableBase.SetProperty with the property name, so bindings on
            // ActiveProjectSettings can be told of the change.
            set { SetProperty(ref _perProjectSettings, value, "ActiveProjectSettings"); }
        }

        public CrossProjectSettings CrossProjectSettings
        {
            // Non-null once the constructor has run, because InitDetailColumnSettings creates the
            // object whenever nothing was loaded.
            get { return _crossProjectSettings; }
        }

        /// <summary>
        /// Resets the display order and visibility of every wire column to the defaults. If the
        /// stored list has the wrong length, it is rebuilt instead, which ends in the same state.
        /// </summary>
        public void RestoreWireColumnsToDefaults()
        {
            // Added a bool flag to signal that the method was called from Restore defaults button in Settings dialog.
            InitWireColumnSettings(true);
        }

        /// <summary>
        /// Resets detail columns the same way RestoreWireColumnsToDefaults resets wire columns.
        /// </summary>
        public void RestoreDetailColumnsToDefaults()
        {
            // Refer to comment in method RestoreWireColumnsToDefaults.
            InitDetailColumnSettings(true);
        }

        /// <summary>
        /// Reconciles DetailColumnSettings with _defaultDetailColSettings, whose 15 entries fix
        /// both the column count and the order. With reset false, only names and the per-column
        /// flag are refreshed, so the user's order and visibility survive. With reset true,
        /// DisplayIndex and Visibility are also overwritten.
        /// </summary>
        private void InitDetailColumnSettings(bool reset = false)
        {
            int defaultCount = _defaultDetailColSettings.Count;
            bool createNewSettings = false;
            if (_crossProjectSettings == null)
            {
                _crossProjectSettings = new CrossProjectSettings();
                createNewSettings = true;
            }
            else if (_crossProjectSettings.DetailColumnSettings == null ||
                     defaultCount != _crossProjectSettings.DetailColumnSettings.Count)
            {
                // _crossProjectSettings exists, but the owner clearly didn't update the settings when modifying the number of columns.
                _crossProjectSettings.DetailColumnSettings = null;
                // Example: a stored list of 14 detail entries checked against 15 defaults is
                // dropped here and rebuilt. All user changes to detail columns are lost rather
                // than matched up by name.
                createNewSettings = true;
            }

            // When the stored list is kept, settingsArg is that same collection. Edits in the loop
            // therefore change the stored entries in place, and the collection object itself is
            // not replaced.
            ObservableCollection<DataGridColumnSetting> settingsArg = createNewSettings
                ? new ObservableCollection<DataGridColumnSetting>()
                : _crossProjectSettings.DetailColumnSettings;

            for (int i = 0; i < defaultCount; ++i)
            {
                // Entries are matched to defaults purely by index, so the stored list's order must
                // follow the default table's order.
                DataGridColumnSetting columnSettings = createNewSettings ? new DataGridColumnSetting() : settingsArg[i];
                columnSettings.Name = _defaultDetailColSettings[i].Item1;
                columnSettings.IsInventorSpecific = _defaultDetailColSettings[i].Item3;
                if (createNewSettings || reset)
                {
                    // DisplayIndex starts at 1, so default position i maps to i + 1. For 15
                    // columns the indexes run from 1 to 15.
                    columnSettings.DisplayIndex = i + 1;
                    columnSettings.Visibility = _defaultDetailColSettings[i].Item2;
                    // On a reset of an existing list, the entries are already in the collection,
                    // so only a newly built list needs Add.
                    if (createNewSettings)
                    {
                        settingsArg.Add(columnSettings);
                    }
                }
            }

            if (createNewSettings)
            {
                // The new list is assigned only after the loop has filled it.
                _crossProjectSettings.DetailColumnSettings = settingsArg;
            }
        }

        /// <summary>
        /// Performs the same reconciliation as InitDetailColumnSettings, applied to
        /// WireColumnSettings and the 17-entry _defaultWireColSettings table. The two methods
        /// differ only in the list and table they use.
        /// </summary>
        private void InitWireColumnSettings(bool reset = false)
        {
            int defaultCount = _defaultWireColSettings.Count;
            bool createNewSettings = false;
            if (_crossProjectSettings == null)
            {
                _crossProjectSettings = new CrossProjectSettings();
                createNewSettings = true;
            }
            else if (_crossProjectSettings.WireColumnSettings == null ||
                     defaultCount != _crossProjectSettings.WireColumnSettings.Count)
            {
                // _crossProjectSettings exists, but the owner clearly didn't update the settings when modifying the number of columns.
                _crossProjectSettings.WireColumnSettings = null;
                // Example: if the wire table gains a column, a stored 16-entry list no longer
                // matches the 17 defaults and is rebuilt from them.
                createNewSettings = true;
            }

            ObservableCollection<DataGridColumnSetting> settingsArg = createNewSettings
                ? new ObservableCollection<DataGridColumnSetting>()
                : _crossProjectSettings.WireColumnSettings;

            for (int i = 0; i < defaultCount; ++i)
            {
                DataGridColumnSetting columnSettings = createNewSettings ? new DataGridColumnSetting() : settingsArg[i];
                columnSettings.Name = _defaultWireColSettings[i].Item1;
                columnSettings.IsInventorSpecific = _defaultWireColSettings[i].Item3;
                if (createNewSettings || reset)
                {
                    columnSettings.DisplayIndex = i + 1;
                    columnSettings.Visibility = _defaultWireColSettings[i].Item2;
                    if (createNewSettings)
                    {
                        settingsArg.Add(columnSettings);
                    }
                }
            }

            if (createNewSettings)
            {
                _crossProjectSettings.WireColumnSettings = settingsArg;
            }
        }

        /// <summary>
        /// Either loaded from the cross-project stream or created by the column initializers. Holds
        /// the detail and wire column lists that the two restore methods reset.
        /// </summary>
        private CrossProjectSettings _crossProjectSettings;
        /// <summary>
        /// Set only through ActiveProjectSettings; the constructor leaves it null.
        /// </summary>
        private PerProjectSettings _perProjectSettings;

        // Item1 - Column name
        // Item2 - Column visibility on load
        // Item3 - True if column is specific to Inventor only
        private List<Tuple<string, Visibility, bool>> _defaultDetailColSettings = new List<Tuple<string, Visibility, bool>>
        {
            new Tuple<string, Visibility, bool>(StringResource.TagColumn, Visibility.Visible, false),
            new Tuple<string, Visibility, bool>(StringResource.ManufacturerColumn, Visibility.Visible, false),
            new Tuple<string, Visibility, bool>(StringResource.CatalogNoColumn, Visibility.Visible, false),
            new Tuple<string, Visibility, bool>(StringResource.Description1Column, Visibility.Visible, false),
            new Tuple<string, Visibility, bool>(StringResource.TerminalStripColumn, Visibility.Visible, false),
            new Tuple<string, Visibility, bool>(
                StringResource.ItemNoColumn, Visibility.Visible, false),
            new Tuple<string, Visibility, bool>(
                StringResource.AssemblyCodeColumn, Visibility.Collapsed, false),
            new Tuple<string, Visibility, bool>(
                StringResource.CategoryColumn, Visibility.Collapsed, false),
            new Tuple<string, Visibility, bool>(
                StringResource.Rating1Column, Visibility.Collapsed, false),
            new Tuple<string, Visibility, bool>(
                StringResource.Rating2Column, Visibility.Collapsed, false),
            new Tuple<string, Visibility, bool>(
                StringResource.TerminalNoColumn, Visibility.Collapsed, false),
            new Tuple<string, Visibility, bool>(
                StringResource.Description2Column, Visibility.Collapsed, false),
            new Tuple<string, Visibility, bool>(
                StringResource.Description3Column, Visibility.Collapsed, false),
            new Tuple<string, Visibility, bool>(
                StringResource.InstallationColumn, Visibility.Collapsed, false),
            new Tuple<string, Visibility, bool>(
                StringResource.LocationColumn, Visibility.Collapsed, false),
        };

        // Item1 - Column name
        // Item2 - Column visibility on load
        // Item3 - True if column is specific to Inventor only
        private List<Tuple<string, Visibility, bool>> _defaultWireColSettings = new List<Tuple<string, Visibility, bool>>
        {
            new Tuple<string, Visibility, bool>(StringResource.WireNoColumn, Visibility.Visible, false),
            new Tuple<string, Visibility, bool>(StringResource.WireIdColumn, Visibility.Visible, true),
            new Tuple<string, Visibility, bool>(StringResource.FromInstallationColumn, Visibility.Collapsed, false),
            new Tuple<string, Visibility, bool>(StringResource.FromLocationColumn, Visibility.Visible, false),
            new Tuple<string, Visibility, bool>(StringResource.FromComponentColumn, Visibility.Visible, false),
            new Tuple<string, Visibility, bool>(StringResource.FromPinColumn, Visibility.Visible, false),
            new Tuple<string, Visibility, bool>(StringResource.ToInstallationColumn, Visibility.Collapsed, false),
            new Tuple<string, Visibility, bool>(StringResource.ToLocationColumn, Visibility.Visible, false),
            new Tuple<string, Visibility, bool>(StringResource.ToComponentColumn, Visibility.Visible, false),
            new Tuple<string, Visibility, bool>(StringResource.ToPinColumn, Visibility.Visible, false),
            new Tuple<string, Visibility, bool>(StringResource.CableInstallationColumn, Visibility.Visible, false),
            new Tuple<string, Visibility, bool>(StringResource.CableLocationColumn, Visibility.Visible, false),
            new Tuple<string, Visibility, bool>(StringResource.TypeColumn, Visibility.Collapsed, false),
            new Tuple<string, Visibility, bool>(StringResource.ColorColumn, Visibility.Collapsed, false),
            new Tuple<string, Visibility, bool>(
                StringResource.GaugeColumn, Visibility.Collapsed, false),
            new Tuple<string, Visibility, bool>(StringResource.CableColumn, Visibility.Collapsed, false),
            new Tuple<string, Visibility, bool>(
                StringResource.LengthColumn, Visibility.Collapsed, true),
        };
    }
}

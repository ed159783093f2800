/*
 * Defines the Browser's stored settings and where they live. PersistentObject gives each settings
 * class an XML round trip through XmlSerializer. CrossProjectSettings holds grid column layouts
 * and sync options shared by all projects, and PerProjectSettings holds one project's filters.
 * StorageManager maps each to a file under the user's application data folder. Reading gives null
 * when no file exists, and callers then fall back to defaults.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Windows;
using System.Xml.Serialization;

namespace Autodesk.Mechatronics.CommonCtrls
{
    /// <summary>
    /// Settings stored as XML.
    /// </summary>
    public abstract class PersistentObject : BindableBase
    {
        /// <summary>
        /// Reads settings; null if the stream does not hold them (the defaults are used then).
        /// </summary>
        public static T LoadFrom<T>(Stream stream) where T : PersistentObject
        {
            // XmlSerializer reports malformed or mismatched XML as InvalidOperationException; only
            // that case yields null, and other exceptions, such as I/O errors, propagate.
            try
            {
                return (T)new XmlSerializer(typeof(T)).Deserialize(stream);
            }
            catch (InvalidOperationException)
            {
                return null;
            }
        }

        public void SaveTo(Stream stream)
        {
            // Serializes with the runtime type, so the public read/write properties of the derived
            // class are written as well.
            new XmlSerializer(GetType()).Serialize(stream, this);
        }
    }

    /// <summary>
    /// The Browser's settings for all projects.
    /// </summary>
    public class CrossProjectSettings : PersistentObject
    {
        private bool _isDetailTabVisible;
        private bool _isDetailTabVisibilityReset;
        /// <summary>
        /// These defaults apply when no file is stored or when the XML leaves an element out, since
        /// XmlSerializer sets only the properties it finds.
        /// </summary>
        private bool _isSyncOnSaveChecked = true;
        private bool _isSyncAtIntervalsChecked;
        private double _originalColWidth = 300d;
        private double _syncTimeIntervalInMinutes = 10d;
        /// <summary>
        /// Null until assigned; GetColumnName returns null for a null list.
        /// </summary>
        private ObservableCollection<DataGridColumnSetting> _detailColumnSettings;
        private ObservableCollection<DataGridColumnSetting> _wireColumnSettings;

        public bool IsDetailTabVisible
        {
            get { return _isDetailTabVisible; }
            set { SetProperty(ref _isDetailTabVisible, value, "IsDetailTabVisible"); }
        }

        public bool IsDetailTabVisibilityReset
        {
            get { return _isDetailTabVisibilityReset; }
            set { SetProperty(ref _isDetailTabVisibilityReset, value, "IsDetailTabVisibilityReset"); }
        }

        public bool IsSyncOnSaveChecked
        {
            get { return _isSyncOnSaveChecked; }
            set { SetProperty(ref _isSyncOnSaveChecked, value, "IsSyncOnSaveChecked"); }
        }

        public bool IsSyncAtIntervalsChecked
        {
            get { return _isSyncAtIntervalsChecked; }
            set { SetProperty(ref _isSyncAtIntervalsChecked, value, "IsSyncAtIntervalsChecked"); }
        }

        /// <summary>
        /// Width kept while the detail tab is hidden or the settings are stored.
        /// </summary>
        public double OriginalColWidth
        {
            get { return _originalColWidth; }
            set { SetProperty(ref _originalColWidth, value, "OriginalColWidth"); }
        }

        public double SyncTimeIntervalInMinutes
        {
            get { return _syncTimeIntervalInMinutes; }
            set { SetProperty(ref _syncTimeIntervalInMinutes, value, "SyncTimeIntervalInMinutes"); }
        }

        public ObservableCollection<DataGridColumnSetting> DetailColumnSettings
        {
            get { return _detailColumnSettings; }
            set { SetProperty(ref _detailColumnSettings, value, "DetailColumnSettings"); }
        }

        public ObservableCollection<DataGridColumnSetting> WireColumnSettings
        {
            get { return _wireColumnSettings; }
            set { SetProperty(ref _wireColumnSettings, value, "WireColumnSettings"); }
        }

        /// <summary>
        /// Name of the column shown at the display index, in the grid of T (ComponentDetail or WireConnection).
        /// </summary>
        public string GetColumnName<T>(int displayIndex)
        {
            // Any T other than WireConnection selects the detail columns. The result is the first
            // setting with that display index, or null. For example, display index 2 over Tag(0)
            // and Manufacturer(2) gives Manufacturer.
            ObservableCollection<DataGridColumnSetting> settings =
                typeof(T) == typeof(WireConnection) ? _wireColumnSettings : _detailColumnSettings;
            if (settings != null)
            {
                foreach (DataGridColumnSetting setting in settings)
                {
                    if (setting.DisplayIndex == displayIndex)
                    {
                        return setting.Name;
                    }
                }
            }
            return null;
        }
    }

    /// <summary>
    /// The Browser's filters of one project.
    /// </summary>
    public class PerProjectSettings : PersistentObject
    {
        /// <summary>
        /// BrowserViewModel sets this after loading, so the cached settings can be checked against
        /// the open project.
        /// </summary>
        public string ProjectGUID { get; set; }

        /// <summary>
        /// All four states are shown by default; XmlSerializer writes a combined flags value as the
        /// names separated by spaces.
        /// </summary>
        public CompState ComponentStates { get; set; } = CompState.LocalOnly | CompState.PeerOnly | CompState.Linked | CompState.LinkedModified;

        public List<PersInstLoc> InstallationLocations { get; set; } = new List<PersInstLoc>();
    }

    /// <summary>
    /// Link states of components, as the component filter shows them.
    /// </summary>
    [Flags]
    public enum CompState
    {
        /// <summary>
        /// A component whose id is none of the other kinds; ANDed with any mask it gives zero, so
        /// it never passes the component filter.
        /// </summary>
        Undefined = 0,
        LocalOnly = 1,
        PeerOnly = 2,
        /// <summary>
        /// Each state is its own bit, so a filter mask can combine any of them.
        /// </summary>
        Linked = 4,
        LinkedModified = 8
    }

    /// <summary>
    /// An installation and location of the project, shown (checked) or hidden by the filter.
    /// </summary>
    public class PersInstLoc
    {
        public string Installation { get; set; }

        public string Location { get; set; }

        /// <summary>
        /// New entries are created checked by BrowserViewModel, so a newly found location is shown
        /// until it is hidden.
        /// </summary>
        public bool IsChecked { get; set; }
    }

    /// <summary>
    /// Settings of one column of the detail or wire grid.
    /// </summary>
    public class DataGridColumnSetting : BindableBase
    {
        private string _name;
        private Visibility _visibility;
        private int _displayIndex;
        private bool _isInventorSpecific;

        public string Name
        {
            get { return _name; }
            set { SetProperty(ref _name, value, "Name"); }
        }

        public Visibility Visibility
        {
            get { return _visibility; }
            set { SetProperty(ref _visibility, value, "Visibility"); }
        }

        public int DisplayIndex
        {
            get { return _displayIndex; }
            set { SetProperty(ref _displayIndex, value, "DisplayIndex"); }
        }

        public bool IsInventorSpecific
        {
            get { return _isInventorSpecific; }
            set { SetProperty(ref _isInventorSpecific, value, "IsInventorSpecific"); }
        }
    }

    /// <summary>
    /// Where the settings are stored: files in the user's application data folder.
    /// </summary>
    internal class StorageManager
    {
        /// <summary>
        /// Created by the static initializer; the class holds no state, so the single instance only
        /// routes calls.
        /// </summary>
        private static readonly StorageManager _instance = new StorageManager();

        public static StorageManager Instance
        {
            get { return _instance; }
        }

        /// <returns>null if nothing is stored yet</returns>
        public Stream GetCrossProjectStreamForRead()
        {
            return OpenForRead("CrossProjectSettings.xml");
        }

        public Stream GetCrossProjectStreamForWrite()
        {
            return OpenForWrite("CrossProjectSettings.xml");
        }

        /// <returns>null if nothing is stored yet for the project</returns>
        public Stream GetPerProjectStreamForRead(string projectGuid)
        {
            return OpenForRead(projectGuid + ".xml");
        }

        public Stream GetPerProjectStreamForWrite(string projectGuid)
        {
            return OpenForWrite(projectGuid + ".xml");
        }

        private static string Folder
        {
            get
            {
                // Resolved on each access rather than cached.
                return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                                    "Autodesk", "Mechatronics", "Browser");
            }
        }

        private static Stream OpenForRead(string fileName)
        {
            string path = Path.Combine(Folder, fileName);
            // Existence is checked first so that a missing file gives null instead of an
            // exception; the caller gets the open stream and must dispose of it.
            return File.Exists(path) ? File.OpenRead(path) : null;
        }

        private static Stream OpenForWrite(string fileName)
        {
            // Creates the folder if needed and does nothing when it exists; FileMode.Create
            // truncates an existing file, so the new XML replaces the old instead of overwriting
            // only its start.
            Directory.CreateDirectory(Folder);
            return new FileStream(Path.Combine(Folder, fileName), FileMode.Create, FileAccess.Write);
        }
    }
}

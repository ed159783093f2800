using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Linq;

namespace Autodesk.Mechatronics.Core
{
    /// <summary>
    /// How an application takes part in its project
    /// </summary>
    public enum ProjectActivateMode
    {
        /// <summary>the ACE project works on its own: its design is refreshed, not synchronized</summary>
        AceLocal,
        /// <summary>the project is shared with the peer through the link file and synchronized</summary>
        Shared
    }

    /// <summary>
    /// The role of an application while a background copy updates the design
    /// </summary>
    public enum ApplicationBufferStatus
    {
        AdMtNotUse,
        AdMtForeground,
        AdMtBackground
    }

    /// <summary>
    /// Result of a synchronization
    /// </summary>
    public enum AdMtErrorCodeMgd
    {
        ACE_EMS_OK,
        ACE_EMS_NO_PROJECT,
        ACE_EMS_LOCAL_MODE,
        ACE_EMS_VERSION_MISMATCH,
        ACE_EMS_FILE_ERROR
    }

    /// <summary>
    /// A copy of an application's project data, to hand it to another application
    /// </summary>
    public class ApplicationStream
    {
        internal ApplicationStream(byte[] data)
        {
            Data = data;
        }

        internal byte[] Data { get; private set; }
    }

    /// <summary>
    /// A version of the electromechanical data exchange; () is the version of this code
    /// </summary>
    public class EMXVersionMgd
    {
        private const int CurrentMajor = 1;
        private const int CurrentMinor = 0;

        public EMXVersionMgd()
        {
            Major = CurrentMajor;
            Minor = CurrentMinor;
        }

        /// <summary>
        /// Parses "major.minor"; a missing or unreadable text is the current version
        /// </summary>
        internal EMXVersionMgd(string version)
            : this()
        {
            Version parsed;
            if (System.Version.TryParse(version, out parsed))
            {
                Major = parsed.Major;
                Minor = parsed.Minor;
            }
        }

        internal int Major { get; private set; }

        internal int Minor { get; private set; }

        /// <summary>
        /// Data of another major version cannot be exchanged
        /// </summary>
        internal bool IsCompatible
        {
            get { return Major == CurrentMajor; }
        }

        public string getCurrentVersionStr()
        {
            return Major + "." + Minor;
        }
    }

    /// <summary>
    /// An application taking part in a mechatronics project: it opens the project's link file
    /// (folder\name + ProjectFileExtension), keeps its design (its documents as the local side, what the peer
    /// published as the peer side) and synchronizes with the peer through the link file.
    /// A participant is known in the link file by the GUID given with SetProjectLocalGUID.
    /// </summary>
    public abstract class Application
    {
        /// <summary>
        /// Extension of a mechatronics project (link) file
        /// </summary>
        public const string ProjectFileExtension = ".emx";

        #region Private members

        private string _projectName;
        private string _projectPath;
        private string _localStorePath;
        private string _localGuid = string.Empty;
        private int _syncSetting;
        private ProjectActivateMode _mode = ProjectActivateMode.AceLocal;
        private ApplicationBufferStatus _bufferStatus = ApplicationBufferStatus.AdMtNotUse;
        private EMXVersionMgd _mismatchedVersion;
        private readonly Design _design = new Design();

        #endregion

        #region Events

        /// <summary>
        /// Raised when the design was (re)loaded: project opened or reloaded, documents updated, synchronized
        /// </summary>
        public event EventHandler<EventArgs> OnDesignLoaded;

        /// <summary>
        /// Raised by a background application during its long steps; a handler throws to cancel
        /// </summary>
        public event EventHandler<EventArgs> OnBufferAppCancelCheck;

        private void RaiseDesignLoaded()
        {
            EventHandler<EventArgs> handler = OnDesignLoaded;
            if (handler != null)
                handler(this, EventArgs.Empty);
        }

        private void CheckBufferAppCancel()
        {
            EventHandler<EventArgs> handler = OnBufferAppCancelCheck;
            if (handler != null && _bufferStatus == ApplicationBufferStatus.AdMtBackground)
                handler(this, EventArgs.Empty);
        }

        #endregion

        #region Project

        public Design CurrentDesign
        {
            get { return _design; }
        }

        private string ProjectFile
        {
            get { return Path.Combine(_projectPath ?? string.Empty, _projectName + ProjectFileExtension); }
        }

        private string LocalStoreFile
        {
            get { return string.IsNullOrEmpty(_localStorePath) || string.IsNullOrEmpty(_projectName) ? null : Path.Combine(_localStorePath, _projectName + ".local" + ProjectFileExtension); }
        }

        /// <summary>
        /// Opens the project folder\name + ProjectFileExtension: its settings, the peer side, the links and the local
        /// design (from the local store if it holds one, else as last published). A project that does not exist is not
        /// opened, but the application keeps its name and folder so that SaveProject creates it.
        /// </summary>
        /// <returns>true if the project was opened</returns>
        public bool OpenProject(string name, string path)
        {
            _projectName = name;
            _projectPath = path;
            _mismatchedVersion = null;
            _syncSetting = 0;
            ProjectStorage.ReadProject(ProjectStorage.NewProject(), _localGuid, _design);
            bool opened = false;
            if (!string.IsNullOrEmpty(name) && File.Exists(ProjectFile))
            {
                try
                {
                    XElement root = ProjectStorage.Load(ProjectFile);
                    _syncSetting = (int?)root.Attribute("syncSetting") ?? 0;
                    ProjectStorage.ReadProject(root, _localGuid, _design);
                    string store = LocalStoreFile;
                    if (store != null && File.Exists(store))
                    {
                        XElement local = ProjectStorage.FindSide(ProjectStorage.Load(store), _localGuid);
                        if (local != null)
                            _design.LocalData = ProjectStorage.ReadSide(local);
                    }
                    opened = true;
                }
                catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException || ex is XmlException || ex is FormatException)
                {
                    ProjectStorage.ReadProject(ProjectStorage.NewProject(), _localGuid, _design);
                }
            }
            _design.Rebuild();
            if (opened)
                RaiseDesignLoaded();
            return opened;
        }

        /// <summary>
        /// Opens the project again, e.g. after another application saved its settings
        /// </summary>
        public void ReloadProject()
        {
            if (!string.IsNullOrEmpty(_projectName))
                OpenProject(_projectName, _projectPath);
        }

        /// <summary>
        /// Saves the project settings, the project name of this side and the links into the project file
        /// (creating it), and the local design into the local store
        /// </summary>
        public bool SaveProject()
        {
            if (string.IsNullOrEmpty(_projectName))
                return false;

            try
            {
                XElement root = File.Exists(ProjectFile) ? ProjectStorage.Load(ProjectFile) : ProjectStorage.NewProject();
                root.SetAttributeValue("syncSetting", _syncSetting);
                XElement own = ProjectStorage.FindSide(root, _localGuid);
                if (own == null)
                    root.Add(ProjectStorage.WriteSide(new SideData() { ProjectName = _design.LocalData.ProjectName }, _localGuid));
                else
                    own.SetAttributeValue("project", _design.LocalData.ProjectName);
                MergeLinks(root);
                ProjectStorage.Save(root, ProjectFile);
                return SaveLocalStore();
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException || ex is XmlException)
            {
                return false;
            }
        }

        /// <summary>
        /// Takes the links of the project file, adds the links undone here, and writes them back
        /// </summary>
        private void MergeLinks(XElement root)
        {
            HashSet<(string Local, string Peer)> links = new HashSet<(string Local, string Peer)>();
            HashSet<(string Local, string Peer)> unlinked = new HashSet<(string Local, string Peer)>(_design.Unlinked);
            ProjectStorage.ReadLinks(root, _localGuid, links, unlinked);
            links.ExceptWith(unlinked);
            _design.Links = links;
            _design.Unlinked = unlinked;
            XElement peer = ProjectStorage.FindPeerSide(root, _localGuid);
            ProjectStorage.WriteLinks(root, _localGuid, peer == null ? null : (string)peer.Attribute("guid"), links, unlinked);
        }

        private bool SaveLocalStore()
        {
            string store = LocalStoreFile;
            if (store == null)
                return true;

            try
            {
                XElement root = ProjectStorage.NewProject();
                root.Add(ProjectStorage.WriteSide(_design.LocalData, _localGuid));
                ProjectStorage.Save(root, store);
                return true;
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
            {
                return false;
            }
        }

        public bool GetProjectName(ref string name)
        {
            name = _projectName;
            return !string.IsNullOrEmpty(name);
        }

        public bool GetProjectPath(ref string path)
        {
            path = _projectPath;
            return !string.IsNullOrEmpty(path);
        }

        /// <summary>
        /// The project file of this side (for ACE, the .wdp)
        /// </summary>
        public bool GetLogicalProjectName(ref string name)
        {
            name = _design.LocalData.ProjectName;
            return !string.IsNullOrEmpty(name);
        }

        /// <summary>
        /// Sets the project file of this side; it is written with the next save or synchronization
        /// </summary>
        public void SetLogicalProjectName(string name)
        {
            _design.LocalData.ProjectName = name;
        }

        /// <summary>
        /// The project file of the peer side (for ACE, the mechanical project)
        /// </summary>
        public bool GetPhysicalProjectName(ref string name)
        {
            name = _design.PeerData.ProjectName;
            return !string.IsNullOrEmpty(name);
        }

        /// <summary>
        /// Adds the peer side's documents (for ACE, the assemblies of the mechanical project)
        /// </summary>
        public bool GetAllAssemblies(List<string> assemblies)
        {
            if (assemblies == null || string.IsNullOrEmpty(_projectName))
                return false;

            assemblies.AddRange(_design.PeerData.Documents.Values.Select(d => d.Name));
            return true;
        }

        public int GetSyncSetting()
        {
            return _syncSetting;
        }

        public void SetSyncSetting(int setting)
        {
            _syncSetting = setting;
        }

        /// <summary>
        /// The folder where the application keeps its local design between sessions
        /// </summary>
        public void SetLocalStorePath(string path)
        {
            _localStorePath = path;
        }

        /// <summary>
        /// The GUID that identifies this participant (its side) in the project; set it before OpenProject
        /// </summary>
        public void SetProjectLocalGUID(string guid)
        {
            _localGuid = guid ?? string.Empty;
        }

        public ProjectActivateMode GetProjectMode()
        {
            return _mode;
        }

        public void SetProjectActivateMode(ProjectActivateMode mode)
        {
            _mode = mode;
        }

        public bool IsACELocalMode()
        {
            return _mode == ProjectActivateMode.AceLocal;
        }

        #endregion

        #region Buffer application

        /// <summary>
        /// A copy of the application's design and settings
        /// </summary>
        public ApplicationStream CopyToStream()
        {
            XElement root = ProjectStorage.NewProject();
            root.SetAttributeValue("syncSetting", _syncSetting);
            root.SetAttributeValue("lastSynchronized", _design.LastSynchronizedTime);
            root.Add(ProjectStorage.WriteSide(_design.LocalData, "local"), ProjectStorage.WriteSide(_design.PeerData, "peer"));
            ProjectStorage.WriteLinks(root, "local", "peer", _design.Links, _design.Unlinked);
            return new ApplicationStream(Encoding.UTF8.GetBytes(root.ToString(SaveOptions.DisableFormatting)));
        }

        /// <summary>
        /// Takes the design and settings of another application's copy
        /// </summary>
        /// <returns>false if the stream is null or unreadable</returns>
        public bool CopyFromStream(ApplicationStream stream)
        {
            if (stream == null || stream.Data == null)
                return false;

            try
            {
                XElement root = XElement.Parse(Encoding.UTF8.GetString(stream.Data));
                _syncSetting = (int?)root.Attribute("syncSetting") ?? 0;
                ProjectStorage.ReadProject(root, "local", _design);
            }
            catch (Exception ex) when (ex is XmlException || ex is FormatException)
            {
                return false;
            }
            _design.Rebuild();
            RaiseDesignLoaded();
            return true;
        }

        public void SetBufferStatus(ApplicationBufferStatus status)
        {
            _bufferStatus = status;
        }

        #endregion

        #region Design

        /// <summary>
        /// Turns the documents into the local side of the design: each drawing replaces the document of its index
        /// (named after fileIds, drawing index to file, else after the drawing's NAME); with fileIds, documents of
        /// other indices are removed; the connections (if given) replace the wires. The local store is updated.
        /// </summary>
        public void UpdateDocuments(Collection<DrawingData> drawings, Collection<ConnectionData> connections, IDictionary<int, string> fileIds)
        {
            CheckBufferAppCancel();
            SideData local = _design.LocalData;
            foreach (DrawingData drawing in (drawings ?? new Collection<DrawingData>()).Where(d => d != null))
            {
                object index = drawing.GetAttributeValue(DrawingData.INDEX);
                if (!(index is int))
                    continue;

                Document doc = new Document();
                doc.Index = (int)index;
                if (fileIds == null || !fileIds.TryGetValue(doc.Index, out doc.Name))
                    doc.Name = drawing.GetAttributeValue(DrawingData.NAME) as string ?? doc.Index.ToString();
                doc.Location.InstallationCode = drawing.GetAttributeValue(DrawingData.INSTALLATION) as string;
                doc.Location.LocationCode = drawing.GetAttributeValue(DrawingData.LOCATION) as string;
                if (drawing.Comps != null)
                    doc.Comps = drawing.Comps;
                local.Documents[doc.Index] = doc;
            }
            if (fileIds != null)
            {
                foreach (int index in local.Documents.Keys.Where(i => !fileIds.ContainsKey(i)).ToList())
                    local.Documents.Remove(index);
            }
            if (connections != null)
                local.Connections = connections;

            _design.Rebuild();
            SaveLocalStore();
            RaiseDesignLoaded();
        }

        /// <summary>
        /// Removes the named documents (and their components) from the local side of the design
        /// </summary>
        public void RemoveDocuments(Collection<string> documents)
        {
            if (documents == null)
                return;

            SideData local = _design.LocalData;
            foreach (Document doc in local.Documents.Values.Where(d => documents.Any(n => string.Equals(n, d.Name, StringComparison.OrdinalIgnoreCase))).ToList())
                local.Documents.Remove(doc.Index);

            _design.Rebuild();
            SaveLocalStore();
            RaiseDesignLoaded();
        }

        /// <summary>
        /// Synchronizes with the peer through the project file: publishes the local design as this side,
        /// takes the peer side's design, keeps the links, links the components of the same kind and name that are
        /// not linked yet (except links undone) and records the time
        /// </summary>
        public AdMtErrorCodeMgd syncSnapshot()
        {
            if (string.IsNullOrEmpty(_projectName) || !File.Exists(ProjectFile))
                return AdMtErrorCodeMgd.ACE_EMS_NO_PROJECT;
            if (IsACELocalMode())
                return AdMtErrorCodeMgd.ACE_EMS_LOCAL_MODE;

            CheckBufferAppCancel();
            try
            {
                XElement root = ProjectStorage.Load(ProjectFile);
                XElement peer = ProjectStorage.FindPeerSide(root, _localGuid);
                EMXVersionMgd peerVersion = peer == null ? null : new EMXVersionMgd((string)peer.Attribute("version"));
                if (peerVersion != null && !peerVersion.IsCompatible)
                {
                    _mismatchedVersion = peerVersion;
                    return AdMtErrorCodeMgd.ACE_EMS_VERSION_MISMATCH;
                }
                _mismatchedVersion = null;

                ProjectStorage.ReplaceSide(root, ProjectStorage.WriteSide(_design.LocalData, _localGuid));
                _design.PeerData = peer == null ? new SideData() : ProjectStorage.ReadSide(peer);
                CheckBufferAppCancel();

                MergeLinks(root);
                _design.Rebuild();
                _design.AutoLink();
                _design.LastSynchronizedTime = DateTime.Now;
                root.SetAttributeValue("lastSynchronized", _design.LastSynchronizedTime);
                ProjectStorage.WriteLinks(root, _localGuid, peer == null ? null : (string)peer.Attribute("guid"), _design.Links, _design.Unlinked);
                ProjectStorage.Save(root, ProjectFile);
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException || ex is XmlException || ex is FormatException)
            {
                return AdMtErrorCodeMgd.ACE_EMS_FILE_ERROR;
            }
            RaiseDesignLoaded();
            return AdMtErrorCodeMgd.ACE_EMS_OK;
        }

        /// <summary>
        /// The peer's version when the last synchronization failed on it, else null
        /// </summary>
        public EMXVersionMgd getMismatchedVersion()
        {
            return _mismatchedVersion;
        }

        /// <summary>
        /// Undoes the link of a local component; the components are not linked again by name
        /// </summary>
        /// <returns>true if the component was linked</returns>
        public bool UnlinkComponent(UIntPtr localId)
        {
            return _design.Unlink(localId);
        }

        #endregion
    }

    /// <summary>
    /// The application of AutoCAD Electrical
    /// </summary>
    public class ACEApplication : Application, IDisposable
    {
        /// <summary>
        /// Closes the project
        /// </summary>
        public void Dispose()
        {
            OpenProject(null, null);
        }
    }

    /// <summary>
    /// Holds the active application
    /// </summary>
    public class ApplicationMgr
    {
        private static readonly ApplicationMgr _instance = new ApplicationMgr();
        private volatile Application _activeApplication;

        private ApplicationMgr()
        {
        }

        public static ApplicationMgr Instance
        {
            get { return _instance; }
        }

        public Application ActiveApplication
        {
            get { return _activeApplication; }
        }

        /// <summary>
        /// Makes the given application (e.g. a background copy that finished its update) the active one
        /// </summary>
        public void SwitchBufferApplication(Application application)
        {
            _activeApplication = application;
        }
    }
}

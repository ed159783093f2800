/*
 * Keeps a process-wide registry of project data objects keyed by upper-cased project key or
 * database path, and tracks which one is active. Loading, existence checks and teardown are handed
 * to a manager implementation chosen from DataMode, which also receives ConnectionContext.
 * Changing either setting terminates every registered object through the manager that created it
 * and empties the registry. Create, Initialize and CreateFromMdb first return a registered
 * instance and only ask the implementation when none exists, registering any non-null result. When
 * a project cannot be loaded at activation, its key is kept so that the next read of
 * ActiveProjectData retries the load.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Electrical.Data
{
    public static class ProjectDataManager
    {
        /// <summary>
        /// Registry of live project data. Every key is upper-cased with the invariant culture, so
        /// "Proj1" and "PROJ1" share one entry.
        /// </summary>
        private static readonly Dictionary<string, IProjectDataAPI> _allData = new Dictionary<string, IProjectDataAPI>();
        private static IProjectDataAPI _activeProjectData = null;
        private static DataMode _dataMode = DataMode.Unknown;
        private static string _connectionContext = string.Empty;
        /// <summary>
        /// Null until DataMode is set to a mode that builds an implementation. While it is null,
        /// the factory methods return null and DataExists returns false.
        /// </summary>
        private static IProjectDataManager _currentManagerImpl = null;

        /// <summary>
        /// DataMode starts as Unknown, so this only runs the reset and no implementation is built
        /// yet.
        /// </summary>
        static ProjectDataManager()
        {
            ReinitializeManager();
        }
        #region Public Properties
        public static DataMode DataMode
        {
            get { return _dataMode; }
            set
            {
                // Assigning the current value again does nothing, so the registry survives. Any
                // change discards all registered data and the active project.
                if (_dataMode != value)
                {
                    _dataMode = value;
                    ReinitializeManager();
                }
            }
        }
        public static string ConnectionContext
        {
            get { return _connectionContext; }
            set
            {
                if (_connectionContext != value)
                {
                    _connectionContext = value;
                    ReinitializeManager();
                }
            }
        }
        public static string ActiveProjectKey { get; private set; } = null;
        /// <summary>
        /// Read side of delayed activation. A remembered key with no data means the earlier load
        /// failed, so the getter calls Initialize again; on success this also registers the result.
        /// If the retry still returns null, the next read tries again.
        /// </summary>
        public static IProjectDataAPI ActiveProjectData
        {
            get
            {
                if (IsInitializationDelayed())
                {
                    // initialization on set is delayed, complete it on the next get invocation
                    _activeProjectData = Initialize(ActiveProjectKey);
                }
                return _activeProjectData;
            }
            private set
            {
                _activeProjectData = value;
            }
        }
        public static IReadOnlyDictionary<string, IProjectDataAPI> AllData => _allData;

        public static ErrorDataLog ErrorDataLog => _currentManagerImpl?.ErrorDataLog;
        #endregion
        #region Public Methods

        /// <summary>
        /// Returns the registered instance when the key already has one, so enableCache only takes
        /// effect the first time a key is created.
        /// </summary>
        public static IProjectDataAPI Create(string projectKey, bool enableCache = true)
        {
            IProjectDataAPI data;
            if (_allData.TryGetValue(projectKey.ToUpperInvariant(), out data))
                return data;

            if (_currentManagerImpl == null)
                return null;

            data = _currentManagerImpl.Create(projectKey.ToUpperInvariant(), enableCache);

            if (data == null)
                return null;

            _allData.Add(projectKey.ToUpperInvariant(), data);
            return data;
        }

        public static IProjectDataAPI Initialize(string projectKey)
        {
            IProjectDataAPI data;
            if (_allData.TryGetValue(projectKey.ToUpperInvariant(), out data))
                return data;

            if (_currentManagerImpl == null)
                return null;

            data = _currentManagerImpl.Initialize(projectKey.ToUpperInvariant());

            if (data == null)
                return null;

            _allData.Add(projectKey.ToUpperInvariant(), data);
            return data;
        }

        /// <summary>
        /// Opens a second instance for the active project straight from the implementation without
        /// registering it, so it never replaces the registered one. Release it with RemoveClone,
        /// not Remove.
        /// </summary>
        public static IProjectDataAPI CloneActiveProjectData()
        {
            if (_currentManagerImpl == null)
                return null;

            return _currentManagerImpl.Initialize(ActiveProjectKey);
        }
        /// <summary>
        /// The registry key is the upper-cased path, but the implementation receives the path
        /// exactly as given.
        /// </summary>
        public static IProjectDataAPI CreateFromMdb(string mdbPath)
        {
            IProjectDataAPI data;
            if (_allData.TryGetValue(mdbPath.ToUpperInvariant(), out data))
                return data;

            if (_currentManagerImpl == null)
                return null;

            data = _currentManagerImpl.CreateFromMdb(mdbPath);

            if (data == null)
                return null;

            _allData.Add(mdbPath.ToUpperInvariant(), data);
            return data;
        }

        public static bool DataExists(string projectKey)
        {
            if (_currentManagerImpl == null)
                return false;

            return _currentManagerImpl.DataExists(projectKey.ToUpperInvariant());
        }

        /// <summary>
        /// Returns true when the project became active. When the load fails it returns false, but
        /// the key is still kept as ActiveProjectKey with no data, which the ActiveProjectData
        /// getter treats as a pending retry.
        /// </summary>
        public static bool SetActiveProjectData(string projectKey)
        {
            string key = projectKey.ToUpperInvariant();
            IProjectDataAPI data;
            if (_allData.TryGetValue(key, out data))
            {
                ActiveProjectKey = key;
                ActiveProjectData = data;
            }
            else
            {
                data = Initialize(key);
                if (data == null)
                {
                    DelayInitialization(key);
                    return false;
                }
                else
                {
                    ActiveProjectKey = key;
                    ActiveProjectData = data;
                }
            }

            return true;
        }
        public static bool Remove(string projectKey) 
        {
            IProjectDataAPI data;
            if (_allData.TryGetValue(projectKey.ToUpperInvariant(), out data))
            {
                // Clears the active project first when it is the one being removed, so that
                // ActiveProjectData cannot hand out a terminated object. The object is then
                // terminated and unregistered.
                if (data == ActiveProjectData)
                {
                    ClearActiveProjectData();
                }
                _currentManagerImpl.TerminateAndCleanUp(data);
                _allData.Remove(projectKey.ToUpperInvariant());
                return true; 
            }
            return false;
        }
        public static bool Remove(IProjectDataAPI existingData)
        {
            // The loop returns right after the single Remove, so the key collection is never
            // enumerated again after it changes.
            foreach (string key in _allData.Keys)
            {
                if (_allData[key] == existingData)
                {
                    if (existingData == ActiveProjectData)
                    {
                        ClearActiveProjectData();
                    }
                    _currentManagerImpl.TerminateAndCleanUp(existingData);
                    _allData.Remove(key);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Only for instances from CloneActiveProjectData. A registered instance throws here,
        /// because terminating it would leave a dead object in the registry.
        /// </summary>
        public static void RemoveClone(IProjectDataAPI existingData)
        {
            if (_allData.Values.Contains(existingData))
            {
                throw new InvalidOperationException("Attempting to delete a non-cloned connection as cloned");
            }

            _currentManagerImpl.TerminateAndCleanUp(existingData);
        }

        /// <summary>
        /// With isInitString set, projectKey is ignored and the init string of the active project
        /// is returned, or null when no project is active.
        /// </summary>
        public static string GetDatasource(string projectKey, bool isInitString)
        {
            if (isInitString)
            {
                return ActiveProjectData?.getInitString();
            }

            return _currentManagerImpl?.GetDatasource(projectKey.ToUpperInvariant());
        }

        public static void Shutdown()
        {
            // Iterates over a snapshot so that teardown cannot disturb the enumeration. Each
            // failure is swallowed so that the remaining items are still terminated.
            foreach (IProjectDataAPI item in _allData.Values.ToList())
            {
                try
                {
                    _currentManagerImpl?.TerminateAndCleanUp(item);
                }
                catch (Exception)
                {
                }
            }
            _allData.Clear();
            ActiveProjectKey = null;
            _activeProjectData = null;

            // After shutdown the factory methods return null until DataMode or ConnectionContext
            // is changed to a different value, which rebuilds the implementation.
            _currentManagerImpl = null;
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// Only MSAccess builds a new implementation; the other modes leave the previous one in
        /// place. The old implementation is captured before the switch, so existing data is
        /// terminated by the manager that opened it.
        /// </summary>
        private static void ReinitializeManager()
        {
            var oldManagerImpl = _currentManagerImpl;

            switch (DataMode)
            {
                case DataMode.Unknown:
                    break;
                case DataMode.SqlServer:
                    break;
                case DataMode.MSAccess:
                    _currentManagerImpl = new ProjectDataAccessManager();
                    _currentManagerImpl.ConnectionContext = ConnectionContext;
                    break;
                default:
                    break;
            }

            // clean up the DB connection
            foreach (IProjectDataAPI data in AllData.Values)
            {
                if (oldManagerImpl != null)
                    oldManagerImpl.TerminateAndCleanUp(data);
            }
            // Reset through the property setters rather than DelayInitialization, so no retry is
            // pending after reinitialisation.
            ActiveProjectKey = null;
            ActiveProjectData = null;

            _allData.Clear();
        }
        /// <summary>
        /// Records the key without data, which IsInitializationDelayed then reports as pending.
        /// </summary>
        private static void DelayInitialization(string projectKey) 
        { 
            ActiveProjectKey = projectKey.ToUpperInvariant();
            _activeProjectData = null;
        }
        private static bool IsInitializationDelayed() { return ActiveProjectKey != null && _activeProjectData == null; }
        private static void ClearActiveProjectData() { ActiveProjectKey = null; _activeProjectData = null; }
        #endregion

    }
}

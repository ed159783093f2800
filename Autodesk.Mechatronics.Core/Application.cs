using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Autodesk.Mechatronics.Core
{
    public enum ApplicationBufferStatus { AdMtNotUse, AdMtForeground, AdMtBackground }
    public enum AdMtErrorCodeMgd { ACE_EMS_OK, ACE_EMS_NO_PROJECT, ACE_EMS_LOCAL_MODE, ACE_EMS_VERSION_MISMATCH, ACE_EMS_FILE_ERROR }
    public enum ProjectActivateMode { AceLocal, Shared }

    public class ApplicationStream { }

    public class EMXVersionMgd
    {
        public EMXVersionMgd() { }
        public string getCurrentVersionStr() { throw new NotImplementedException(); }
    }

    public abstract class Application
    {
        public const string ProjectFileExtension = ".emx";
        public event EventHandler<EventArgs> OnDesignLoaded;
        public event EventHandler<EventArgs> OnBufferAppCancelCheck;
        public Design CurrentDesign { get { return null; } }
        public int GetSyncSetting() { throw new NotImplementedException(); }
        public void SetSyncSetting(int setting) { throw new NotImplementedException(); }
        public bool SaveProject() { throw new NotImplementedException(); }
        public void ReloadProject() { throw new NotImplementedException(); }
        public bool OpenProject(string name, string path) { throw new NotImplementedException(); }
        public bool GetProjectName(ref string name) { throw new NotImplementedException(); }
        public bool GetProjectPath(ref string path) { throw new NotImplementedException(); }
        public bool GetLogicalProjectName(ref string name) { throw new NotImplementedException(); }
        public void SetLogicalProjectName(string name) { throw new NotImplementedException(); }
        public bool GetPhysicalProjectName(ref string name) { throw new NotImplementedException(); }
        public bool GetAllAssemblies(List<string> assemblies) { throw new NotImplementedException(); }
        public void SetLocalStorePath(string path) { throw new NotImplementedException(); }
        public void SetProjectLocalGUID(string guid) { throw new NotImplementedException(); }
        public ProjectActivateMode GetProjectMode() { throw new NotImplementedException(); }
        public void SetProjectActivateMode(ProjectActivateMode mode) { throw new NotImplementedException(); }
        public bool IsACELocalMode() { throw new NotImplementedException(); }
        public ApplicationStream CopyToStream() { throw new NotImplementedException(); }
        public bool CopyFromStream(ApplicationStream stream) { throw new NotImplementedException(); }
        public void SetBufferStatus(ApplicationBufferStatus status) { throw new NotImplementedException(); }
        public void UpdateDocuments(Collection<DrawingData> drawings, Collection<ConnectionData> connections, IDictionary<int, string> fileIds) { throw new NotImplementedException(); }
        public void RemoveDocuments(Collection<string> documents) { throw new NotImplementedException(); }
        public AdMtErrorCodeMgd syncSnapshot() { throw new NotImplementedException(); }
        public EMXVersionMgd getMismatchedVersion() { throw new NotImplementedException(); }
        public bool UnlinkComponent(UIntPtr localId) { throw new NotImplementedException(); }
    }

    public class ACEApplication : Application, IDisposable
    {
        public ACEApplication() { }
        public void Dispose() { }
    }

    public class ApplicationMgr
    {
        public static ApplicationMgr Instance { get { throw new NotImplementedException(); } }
        public Application ActiveApplication { get { return null; } }
        public void SwitchBufferApplication(Application application) { throw new NotImplementedException(); }
    }
}

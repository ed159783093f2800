/*
 * Keeps one lazily created shared instance that holds the mechatronics application manager,
 * captured once at construction. The electrical project and navigation managers are fetched anew
 * on every property read. It also offers shortcuts to the active project and to that project's
 * database path.
 */
using System;

namespace Autodesk.Electrical.Mechatronics
{
    public class ClientGlobalData
    {
        private Autodesk.Mechatronics.Core.ApplicationMgr _mtAppMgr;
        private static ClientGlobalData _data;
        private ClientGlobalData()
        {
            _mtAppMgr = Autodesk.Mechatronics.Core.ApplicationMgr.Instance;
        }
        public static ClientGlobalData GetInstance()
        {
            if (_data == null)
                _data = new ClientGlobalData();
            return _data;
        }
        public Autodesk.Mechatronics.Core.ApplicationMgr MtApplicationMgr
        {
            get { return _mtAppMgr; }
        }
        public Autodesk.Electrical.Project.ProjectManager ClientProjectMgr
        {
            get { return Autodesk.Electrical.Project.ProjectManager.GetInstance(); }
        }

        public Autodesk.Electrical.Project.NavManager ClientNavMgr
        {
            get { return Autodesk.Electrical.Project.NavManager.GetInstance(); }
        }
        public Autodesk.Electrical.Project.Project GetClientActiveProject()
        {
            // Yields null either when there is no project manager or when it reports no active
            // project.
            if (ClientProjectMgr != null)
                return ClientProjectMgr.GetActiveProject();
            return null;
        }

        public string GetClientFullDbPath()
        {
            var prj = ClientProjectMgr.GetActiveProject();
            if (null != prj)
                return prj.GetDbFullPath();
            // With no active project the result is String.Empty rather than null.
            return String.Empty;
        }
    }
}

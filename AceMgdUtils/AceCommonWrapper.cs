using System;
using System.IO;
using AceMgdUtils;

namespace AceCommonWrapper
{
    /// <summary>
    /// Names common to the ACE add-ins.
    /// </summary>
    public class Common
    {
        /// <summary>
        /// The ACE help file, for Application.InvokeHelp.
        /// </summary>
        public const string ACE_HELPFILENAME = "acade.chm";
    }

    /// <summary>
    /// The client's view of the active ACE project.
    /// </summary>
    public class ClientGlobalData
    {
        private static ClientGlobalData _data;

        private ClientGlobalData()
        {
        }

        public static ClientGlobalData GetInstance()
        {
            if (_data == null)
                _data = new ClientGlobalData();
            return _data;
        }

        /// <summary>
        /// The project database of the active project: &lt;project name&gt;.mdb in the ACE user folder (LISP global
        /// GBL_wd_usr), or beside the project file when that is not set; "" when no project is active.
        /// </summary>
        public string GetClientFullDbPath()
        {
            string projectFile = ProjectUtil.GetActiveProjectFileName();
            if (string.IsNullOrEmpty(projectFile))
                return String.Empty;
            string folder = General.GetCachedGblValue("GBL_wd_usr");
            if (string.IsNullOrEmpty(folder))
                folder = Path.GetDirectoryName(projectFile);
            return Path.Combine(folder, Path.GetFileNameWithoutExtension(projectFile) + ".mdb");
        }
    }
}

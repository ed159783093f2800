using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Autodesk.Electrical.Project
{
    /// <summary>
    /// The ACE project manager: hands out the project that is active in the host.
    /// </summary>
    public class ProjectManager
    {
        private static ProjectManager _instance;

        private ProjectManager() { }

        /// <summary>
        /// Created lazily on the first call; later calls return the same instance.
        /// </summary>
        public static ProjectManager GetInstance()
        {
            if (_instance == null)
                _instance = new ProjectManager();
            return _instance;
        }

        /// <summary>
        /// The active project (its .wdp file, as the host names it), or null when there is none.
        /// </summary>
        public Project GetActiveProject()
        {
            string projectFile = AceMgdUtils.ProjectUtil.GetActiveProjectFileName();
            // Also null when the host names a project file that no longer exists on disk.
            if (string.IsNullOrEmpty(projectFile) || !File.Exists(projectFile))
                return null;
            return new Project(projectFile);
        }
    }

    /// <summary>
    /// The project navigator.
    /// </summary>
    public class NavManager
    {
        public enum LocationViewStatus
        {
            LocationExpanding
        }

        private static NavManager _instance;

        private NavManager() { }

        public static NavManager GetInstance()
        {
            if (_instance == null)
                _instance = new NavManager();
            return _instance;
        }

        /// <summary>
        /// Sets the state of the "Show in Mechanical project" location view; the host here shows no navigator.
        /// </summary>
        public void SetLocationViewStatus(LocationViewStatus status)
        {
        }
    }

    /// <summary>
    /// An ACE project: its project file (.wdp), the project database beside it, its drawings and
    /// the link to a mechatronics project, kept in the project file as the line "MTLINK=dir\name|key".
    /// </summary>
    public class Project
    {
        private const string MTLINK_PREFIX = "MTLINK=";
        private readonly string _projectFile;

        public Project(string projectFile)
        {
            _projectFile = projectFile;
        }

        /// <summary>
        /// Full path of the project file.
        /// </summary>
        public string GetProjectID()
        {
            return _projectFile;
        }

        /// <summary>
        /// Full path of the project database: the .mdb of the project's name in the ACE user folder
        /// (LISP global GBL_wd_usr), or beside the project file when that is not set.
        /// </summary>
        public string GetDbFullPath()
        {
            // Example: project C:\P\demo.wdp with GBL_wd_usr unset gives C:\P\demo.mdb. With
            // GBL_wd_usr set to D:\U it gives D:\U\demo.mdb.
            string folder = AceMgdUtils.General.GetCachedGblValue("GBL_wd_usr");
            if (string.IsNullOrEmpty(folder))
                folder = Path.GetDirectoryName(_projectFile);
            return Path.Combine(folder, Path.GetFileNameWithoutExtension(_projectFile) + ".mdb");
        }

        /// <summary>
        /// The stored link: the mechatronics project (folder and name, without extension) and its key.
        /// </summary>
        /// <returns>false when the project is not linked</returns>
        public bool GetProjectData(ref string mtProjectPath, ref string mtProjectKey, bool refresh)
        {
            // The first MTLINK line wins, and the prefix is matched case-insensitively.
            // "MTLINK=C:\mt\plant|k1" gives path C:\mt\plant and key k1. Without '|' the key is
            // empty.
            string line = ReadLines().FirstOrDefault(l => l.StartsWith(MTLINK_PREFIX, StringComparison.OrdinalIgnoreCase));
            if (line == null)
                return false;
            // Only the first two '|' fields are used, so anything after a second '|' is ignored.
            string[] parts = line.Substring(MTLINK_PREFIX.Length).Split('|');
            mtProjectPath = parts[0];
            mtProjectKey = parts.Length > 1 ? parts[1] : string.Empty;
            // A line with an empty path returns false, but mtProjectPath has already been
            // overwritten with the empty string.
            return !string.IsNullOrEmpty(mtProjectPath);
        }

        /// <summary>
        /// Stores the link; an empty path removes it.
        /// </summary>
        public bool SetProjectData(string mtProjectPath, string mtProjectKey)
        {
            try
            {
                // Every existing MTLINK line is dropped, so at most one link line remains. It is
                // appended after all other lines, which keep their order. A missing project file
                // is created holding only the link line.
                var lines = ReadLines().Where(l => !l.StartsWith(MTLINK_PREFIX, StringComparison.OrdinalIgnoreCase)).ToList();
                if (!string.IsNullOrEmpty(mtProjectPath))
                    lines.Add(MTLINK_PREFIX + mtProjectPath + "|" + mtProjectKey);
                File.WriteAllLines(_projectFile, lines);
                return true;
            }
            catch (IOException)
            {
                return false;
            }
            catch (UnauthorizedAccessException)
            {
                return false;
            }
        }

        /// <summary>
        /// The drawings of the project: drawing index to drawing file, as the project database numbers them.
        /// </summary>
        public IDictionary<int, string> GetFileIds()
        {
            // Returns an empty dictionary when the database cannot be connected; disconnect runs
            // only after a successful connect.
            var store = new Autodesk.Electrical.Database.ProjectStore(GetDbFullPath());
            if (!store.connect())
                return new Dictionary<int, string>();
            IDictionary<int, string> fileIds = store.getAllDrawingNames();
            store.disconnect();
            return fileIds;
        }

        /// <summary>
        /// Writes a copy of the project file whose drawing paths are absolute (for a copy placed elsewhere).
        /// </summary>
        public bool CopyWDPWithAbsoluteFilePath(string destination)
        {
            try
            {
                // Only lines ending in .dwg are rewritten. Unlike SetProjectData, an access error
                // is not turned into false here.
                File.WriteAllLines(destination, ReadLines().Select(l => IsDrawingLine(l) ? ToAbsolutePath(l) : l));
                return true;
            }
            catch (IOException)
            {
                return false;
            }
        }

        private string[] ReadLines()
        {
            return File.Exists(_projectFile) ? File.ReadAllLines(_projectFile) : new string[0];
        }

        private static bool IsDrawingLine(string line)
        {
            // A link line that happens to end in .dwg is still not treated as a drawing.
            return line.EndsWith(".dwg", StringComparison.OrdinalIgnoreCase) && !line.StartsWith(MTLINK_PREFIX, StringComparison.OrdinalIgnoreCase);
        }

        private string ToAbsolutePath(string drawing)
        {
            // Example: "sub\a.dwg" in C:\P\demo.wdp gives C:\P\sub\a.dwg. A drawing line that is
            // already rooted is kept as it is, apart from trimming.
            return Path.GetFullPath(Path.Combine(Path.GetDirectoryName(Path.GetFullPath(_projectFile)), drawing.Trim()));
        }
    }
}

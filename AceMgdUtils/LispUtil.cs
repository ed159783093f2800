using System;
using System.IO;
using AceMgdUtils;
using Autodesk.AutoCAD.DatabaseServices;

namespace Autodesk.ACE.LispUtil
{
    /// <summary>
    /// ACE files and settings as the ACE LISP layer finds them.
    /// </summary>
    public class LispUtil
    {
        private const string DEFAULT_CATALOG = "default_cat.mdb";

        /// <summary>
        /// The catalog database of the active project: &lt;project&gt;_cat.mdb or default_cat.mdb in the project folder,
        /// then default_cat.mdb in the ACE user and catalog folders, the ACE support folders and the host's search path,
        /// then the project's secondary database; "" when there is none.
        /// </summary>
        public static string getCatalogFile()
        {
            string path = string.Empty;
            string activeProjectFile = ProjectUtil.GetActiveProjectFileName();
            if (File.Exists(activeProjectFile))
            { // try file in project file directory
                path = Path.Combine(Path.GetDirectoryName(activeProjectFile), Path.GetFileNameWithoutExtension(activeProjectFile) + "_cat.mdb");
                if (File.Exists(path))
                    return path;
                path = Path.Combine(Path.GetDirectoryName(activeProjectFile), DEFAULT_CATALOG);
                if (File.Exists(path))
                    return path;
            }

            if (!string.IsNullOrEmpty(path = findInFolders(DEFAULT_CATALOG, "GBL_wd_usr", "GBL_wd_catalogs")))
                return path;
            // the host's search path comes before the ACE support folders when WD_ACADPATHFIRST is 1, else after them
            bool acadPathFirst = General.GetCachedGblValue("WD_ACADPATHFIRST") == "1";
            if (acadPathFirst && !string.IsNullOrEmpty(path = findOnSearchPath(DEFAULT_CATALOG)))
                return path;
            if (!string.IsNullOrEmpty(path = findInFolders(DEFAULT_CATALOG, "GBL_wd_sup_alt", "GBL_wd_DocSetWDBase", "GBL_wd_DocSetBase", "GBL_wd_sup", "GBL_wd_BaseInstall")))
                return path;
            if (!acadPathFirst && !string.IsNullOrEmpty(path = findOnSearchPath(DEFAULT_CATALOG)))
                return path;

            int secondaryDatabaseOptions = 0;
            path = string.Empty;
            if (ProjectUtil.GetProjectSetting(GblProjSetIndex.GBL_PRJ_SEC_DATABASE, ref secondaryDatabaseOptions) && secondaryDatabaseOptions == 1 &&
                ProjectUtil.GetProjectSetting(GblProjSetIndex.GBL_PRJ_SEC_DATABASE_DB, ref path) && File.Exists(path))
            {
                return path;
            }
            return string.Empty;
        }

        /// <summary>
        /// The file in the first of the folders (named by ACE LISP globals) that holds it, else null.
        /// </summary>
        private static string findInFolders(string fileName, params string[] folderGbls)
        {
            foreach (string folderGbl in folderGbls)
            {
                string folder = General.GetCachedGblValue(folderGbl);
                if (!string.IsNullOrEmpty(folder) && File.Exists(Path.Combine(folder, fileName)))
                    return Path.Combine(folder, fileName);
            }
            return null;
        }

        private static string findOnSearchPath(string fileName)
        {
            try
            {
                return HostApplicationServices.Current.FindFile(fileName, null, FindFileHint.Default);
            }
            catch (Autodesk.AutoCAD.Runtime.Exception)
            {
                // not found
                return null;
            }
        }
    }
}

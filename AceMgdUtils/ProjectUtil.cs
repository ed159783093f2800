using System;

namespace AceMgdUtils
{
    /// <summary>
    /// Settings of the active project. Each name is the LISP global in which the host keeps the setting
    /// while the project is active.
    /// </summary>
    public enum GblProjSetIndex
    {
        GBL_AL_LIBRARIES,
        GBL_PRJ_CATALOG_OVRD,
        GBL_PRJ_CATALOG_OVRD_FN,
        GBL_PRJ_SEC_DATABASE,
        GBL_PRJ_SEC_DATABASE_DB,
        GBL_PRJ_MISC_CAT_MODE
    }

    /// <summary>
    /// Access to the active project: its file and its settings.
    /// </summary>
    public class ProjectUtil
    {
        /// <summary>
        /// Library folders of the project (';'-separated).
        /// </summary>
        public const GblProjSetIndex LIBRARIES = GblProjSetIndex.GBL_AL_LIBRARIES;
        /// <summary>
        /// 1 = use the alternate (project) catalog database.
        /// </summary>
        public const GblProjSetIndex USE_ALTMFG = GblProjSetIndex.GBL_PRJ_CATALOG_OVRD;
        /// <summary>
        /// The alternate catalog database.
        /// </summary>
        public const GblProjSetIndex ALT_MFG_LOCATION = GblProjSetIndex.GBL_PRJ_CATALOG_OVRD_FN;
        /// <summary>
        /// How the miscellaneous catalog categories are used.
        /// </summary>
        public const GblProjSetIndex MISCMODE = GblProjSetIndex.GBL_PRJ_MISC_CAT_MODE;

        /// <summary>
        /// Reads a text setting of the active project.
        /// </summary>
        /// <returns>false (value unchanged) when the setting is not there</returns>
        public static bool GetProjectSetting(GblProjSetIndex setting, ref string value)
        {
            string text = General.GetCachedGblValue(setting.ToString());
            if (string.IsNullOrEmpty(text))
                return false;
            value = text;
            return true;
        }

        /// <summary>
        /// Reads a number setting of the active project.
        /// </summary>
        /// <returns>false (value unchanged) when the setting is not there or not a number</returns>
        public static bool GetProjectSetting(GblProjSetIndex setting, ref int value)
        {
            int number;
            if (!int.TryParse(General.GetCachedGblValue(setting.ToString()), out number))
                return false;
            value = number;
            return true;
        }

        /// <summary>
        /// The active project file (.wdp), LISP global GBL_wd_prj; "" when no project is active.
        /// </summary>
        public static string GetActiveProjectFileName()
        {
            return General.GetCachedGblValue("GBL_wd_prj");
        }

        /// <summary>
        /// The alternate catalog database the project uses, "" when it uses none.
        /// </summary>
        public static string GetAltCatalogFile()
        {
            int useAltCatalog = 0;
            string altCatalog = string.Empty;
            if (GetProjectSetting(USE_ALTMFG, ref useAltCatalog) && useAltCatalog == 1)
                GetProjectSetting(ALT_MFG_LOCATION, ref altCatalog);
            return altCatalog;
        }
    }
}

/*
 * Connects AutoCAD Electrical LISP calls to the catalog browser. It parses a catalog lookup
 * request buffer into CatLkupData, builds the buffer that goes back after a lookup, and resolves
 * file paths. To resolve a path, it walks an ordered chain of folders taken from cached global
 * values (set files, user, project, support, documentation and install folders) plus the AutoCAD
 * search path, and returns the first file that exists. getCatalogDatabaseFilePath uses this chain
 * for the catalog database and, as a last step, a secondary database named in the project
 * settings. The RT constants are the type codes used both when reading and when writing these
 * buffers.
 */
using System;
using System.IO;

using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.ApplicationServices;
using AceMgdUtils;
using System.Windows;
using Autodesk.AutoCAD.Windows;
using Autodesk.AutoCAD.Geometry;
using System.Windows.Interop;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.Electrical.SharedControl;

namespace Autodesk.Electrical.AceCatalogBrowser
{
    /// <summary>
    /// Description of LispUtil.
    /// </summary>
    public class LispUtil
    {
        #region Constructor(s)
        public LispUtil()
        { }
        #endregion Constructor(s)

        #region Field(s)

        /// <summary>
        /// processCatLookupInput compares TypedValue.TypeCode against these codes, and
        /// createLookupReturnBuf gives every value it adds one of these type codes.
        /// </summary>
        public const int RTREAL = 5001;  //A-E value don't confuse with acad's LispDataType values.
        public const int RTSHORT = 5003; //A-E value don't confuse with acad's LispDataType values.
        public const int RTSTR = 5005;   //A-E value don't confuse with acad's LispDataType values.
        public const int RT3DPOINT = 5009; //A-E value don't confuse with acad's LispDataType values.
        public const int RTLONG = 5010;    //A-E value don't confuse with acad's LispDataType values.
        public const int RTLB = 5016;    //A-E value don't confuse with acad's LispDataType values.
        public const int RTLE = 5017;    //A-E value don't confuse with acad's LispDataType values.
        public const int RTNIL = 5019;    //A-E value don't confuse with acad's LispDataType values.
        public const int RTT = 5021;    //A-E value don't confuse with acad's LispDataType values.

        public const string spaceStr = " ";
        public const string nilStr = "nil";
        public const string oneStr = "1";
        public const string listStartStr = "(list";
        public const string listStartBracket = "(";
        public const string listEndStr = ")";
        public const string doubleQuoteStr = "\"";

        /// <summary>
        /// processCatLookupInput compares family names with these, ignoring case, to set IsPLCIO or
        /// IsTRMS.
        /// </summary>
        private const string TRMS_FAMILY = "TRMS";
        private const string PLCIO_FAMILY = "PLCIO";

        #endregion Field(s)

        #region New public methods to support SplatDialog library calls into AutoCAD Electrical

        /// <summary>
        /// Supplies the primary database path for AssociateSymbolAceHost's catalog environment; the
        /// result is an empty string when no candidate file exists.
        /// </summary>
        internal static string getCatalogFile()
        {
            return getCatalogDatabaseFilePath();
        }

        #endregion New public methods to support SplatDialog library calls into AutoCAD Electrical

        /// <summary>
        /// Reads the buffer as a flat stream in which RTLB opens a list, raising topLevelCount, and
        /// RTLE closes it. Values in the first list fill the lookup fields by position, values in
        /// the second list fill the list box suffix and the filter flag, and values after the
        /// second list are not read. The method returns false only when an argument is null;
        /// otherwise it returns true, even when no field was set.
        /// </summary>
        internal static bool processCatLookupInput(ResultBuffer resBuf, CatLkupData catalogData)
        {
            if (resBuf == null || catalogData == null)
                return false;

            // topLevelCount counts the lists opened so far; i is the position within the current
            // list and is reset at each RTLB.
            int topLevelCount = 0;
            bool insideLE = false;

            int i = 0;

            TypedValue tv;
            ResultBufferEnumerator itor = resBuf.GetEnumerator();
            while (itor.MoveNext())
            {
                tv = itor.Current;
                // Lists are not tracked as nested: an RTLB met while insideLE is true falls to the
                // branches below and takes up a position like an ordinary value.
                if (tv.TypeCode == AceCatalogBrowser.LispUtil.RTLB && (!insideLE)) //beginning of a list.
                {
                    insideLE = true;
                    topLevelCount++;
                    i = 0;
                }
                else if (tv.TypeCode == AceCatalogBrowser.LispUtil.RTLE && (insideLE == true))  //end of a list.
                {
                    insideLE = false;
                }
                else if ((topLevelCount == 1) && (insideLE == true))
                {
                    switch (i)
                    {
                        case 0:
                            {
                                if (tv.TypeCode == AceCatalogBrowser.LispUtil.RTSTR)
                                {
                                    catalogData.DBFileName = (string)tv.Value; //data.dbfilename
                                }
                            } break;
                        case 1:
                            {
                                if (tv.TypeCode == AceCatalogBrowser.LispUtil.RTSTR)
                                {
                                    catalogData.TableName = (string)tv.Value; //data.tablename 
                                }
                            } break;
                        case 2:
                            {
                                if (tv.TypeCode == AceCatalogBrowser.LispUtil.RTSTR)
                                {
                                    catalogData.CatalogNum = (string)tv.Value; //data.catalognum 
                                }
                            } break;
                        case 3:
                            {
                                if (tv.TypeCode == AceCatalogBrowser.LispUtil.RTSTR)
                                {
                                    catalogData.Mfg = (string)tv.Value; //data.mfg 
                                }
                            } break;
                        case 4:
                            {
                                if (tv.TypeCode == AceCatalogBrowser.LispUtil.RTSTR)
                                {
                                    catalogData.AssemblyCode = (string)tv.Value; //data.assemblycode 
                                }
                            } break;
                        case 5:
                            {
                                if (tv.TypeCode == AceCatalogBrowser.LispUtil.RTSTR)
                                {
                                    catalogData.Type = (string)tv.Value; //data.type
                                }
                            } break;
                        case 6:
                            {
                                if (tv.TypeCode == AceCatalogBrowser.LispUtil.RTSTR)
                                {
                                    catalogData.FamilyName = (string)tv.Value; //data.family 
                                    // The comparison ignores case, so "plcio" also sets IsPLCIO.
                                    if (catalogData.FamilyName.Equals(PLCIO_FAMILY, StringComparison.OrdinalIgnoreCase))
                                    {
                                        catalogData.IsPLCIO = true;
                                    }
                                    else if (catalogData.FamilyName.Equals(TRMS_FAMILY, StringComparison.OrdinalIgnoreCase)) // the tb's use a "virtual" family subfamily named TRMS.
                                    {
                                        catalogData.IsTRMS = true;
                                    }
                                }
                            } break;
                        case 7:
                            {
                                if (tv.TypeCode == AceCatalogBrowser.LispUtil.RTSTR)
                                {
                                    catalogData.SubfamilyName = (string)tv.Value; //data.subfamilyname 
                                }
                            } break;
                        case 8:
                            {
                                // Any positive number counts as a cable: "2" gives true and "0"
                                // gives false. A string that int.Parse cannot read throws, and the
                                // exception leaves this method.
                                if (tv.TypeCode == AceCatalogBrowser.LispUtil.RTSTR)
                                {
                                    catalogData.IsCable = (int.Parse((string)tv.Value) > 0);
                                }
                                else if ((tv.TypeCode == AceCatalogBrowser.LispUtil.RTSHORT) || (tv.TypeCode == AceCatalogBrowser.LispUtil.RTLONG))
                                {
                                    int isc = int.Parse(tv.Value.ToString());
                                    catalogData.IsCable = ((isc > 0) ? true : false);
                                }
                            } break;
                        default:
                            break;
                    }
                    i++;
                }
                else if (topLevelCount == 2)
                {
                    if (insideLE)
                    {
                        // This break leaves the while loop, not a switch, so reaching position 4
                        // of the second list ends all parsing and the method returns true.
                        if (i > 3)
                        {
                            break;
                        }
                        switch (i)
                        {
                            case 0:
                                {
                                    if (tv.TypeCode == AceCatalogBrowser.LispUtil.RTSTR)
                                    {
                                        catalogData.ListBoxDefSuffix = (string)tv.Value; //data.listboxdefsuffix 
                                    }
                                    // else ignore to use existing listbox.dcl, this is the first occurance
                                    // use object from previous dialog box session?? ignore it
                                    // currently we will create a new one for each session.
                                }
                                break;
                            case 1:
                                {
                                    // The flag is inverted: 0, "0" or nil sets IsFilterByBLKNAM to
                                    // true, and any other number, such as 1, sets it to false.
                                    if (tv.TypeCode == AceCatalogBrowser.LispUtil.RTSHORT || tv.TypeCode == AceCatalogBrowser.LispUtil.RTLONG)
                                    {
                                        int is_blank_or_def = int.Parse(tv.Value.ToString());
                                        catalogData.IsFilterByBLKNAM = ((is_blank_or_def == 0) ? true : false); //flag to use blank
                                    }
                                    else if (tv.TypeCode == AceCatalogBrowser.LispUtil.RTSTR)
                                    {
                                        catalogData.IsFilterByBLKNAM = (int.Parse((string)tv.Value) == 0 ? true : false); //flag to use blank
                                    }
                                    else if (tv.TypeCode == AceCatalogBrowser.LispUtil.RTNIL)
                                    {
                                        catalogData.IsFilterByBLKNAM = true;
                                    }
                                }
                                break;
                            default:
                                break;
                        }
                        i++;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Builds the reply as eight RTSTR values in fixed order: database file name, catalog
        /// number, manufacturer, assembly code, web link, text value, family, and the success
        /// marker "1". The method returns null only when catInfo is null; catalogData.TableName
        /// must be non-null because Equals is called on it.
        /// </summary>
        internal static ResultBuffer createLookupReturnBuf(CatLkupData catalogData, RowInfo catInfo)
        {
            if (catInfo == null)
            {
                return null;
            }

            ResultBuffer rb = new ResultBuffer(); // need to add result to current result buffer

            string family = string.Empty;
            // Family is sent back only when it differs from the table name; for example, table
            // "MO" and family "mo" give an empty string.
            if (!catalogData.TableName.Equals(catInfo.FamilyName, StringComparison.CurrentCultureIgnoreCase))
            {
                family = catInfo.FamilyName;
            }

            rb = new ResultBuffer();
            rb.Add(new TypedValue(AceCatalogBrowser.LispUtil.RTSTR, catalogData.DBFileName));
            rb.Add(new TypedValue(AceCatalogBrowser.LispUtil.RTSTR, catInfo.CatalogNum));
            rb.Add(new TypedValue(AceCatalogBrowser.LispUtil.RTSTR, catInfo.Mfg));
            rb.Add(new TypedValue(AceCatalogBrowser.LispUtil.RTSTR, catInfo.AssemblyCode));
            rb.Add(new TypedValue(AceCatalogBrowser.LispUtil.RTSTR, catInfo.Weblink));
            rb.Add(new TypedValue(AceCatalogBrowser.LispUtil.RTSTR, catInfo.TextVal));
            rb.Add(new TypedValue(AceCatalogBrowser.LispUtil.RTSTR, family));
            rb.Add(new TypedValue(AceCatalogBrowser.LispUtil.RTSTR, oneStr)); //the SUCCESS value.

            return rb;
        }

        /// <summary>
        /// Search order: "&lt;project name&gt;_cat.mdb" next to the active project file,
        /// default_cat.mdb in that same folder, then in GBL_wd_usr, then in GBL_wd_catalogs, then
        /// the findAcadeFile chain, and last the secondary database. The first existing file wins;
        /// the result is an empty string when none exists.
        /// </summary>
        internal static string getCatalogDatabaseFilePath()
        {
            string path = string.Empty;
            string activeProjectFile = AceMgdUtils.ProjectUtil.GetActiveProjectFileName();
            
            if (File.Exists(activeProjectFile))
            { // try file in project file directory
                // For a project file "Proj\demo.wdp", this gives "Proj\demo_cat.mdb".
                path = Path.Combine(Path.GetDirectoryName(activeProjectFile), Path.GetFileNameWithoutExtension(activeProjectFile) + "_cat.mdb");
                if (File.Exists(path))
                    return path;
                path = Path.Combine(Path.GetDirectoryName(activeProjectFile), "default_cat.mdb");
                if (File.Exists(path))
                    return path;
            }
            if (!string.IsNullOrEmpty(path = getEnvValidFilePath("GBL_wd_usr", "default_cat.mdb"))) // try file in wd_usr folder
            {
                return path;
            }
            if (!string.IsNullOrEmpty(path = getEnvValidFilePath("GBL_wd_catalogs", "default_cat.mdb")))
            {
                return path;
            }
            // Option 0 skips the set files, catalogs and plc subfolder steps of findAcadeFile; its
            // other steps still run.
            if (!string.IsNullOrEmpty(path = findAcadeFile(0, "default_cat.mdb"))) // try file in search path
            {
                return path;
            }
            int secondryDatabaseOptions = 0;
            // The secondary database is returned only when the option setting reads as 1, its file
            // name setting is read, and that file exists.
            if (ProjectUtil.GetProjectSetting(AceMgdUtils.GblProjSetIndex.GBL_PRJ_SEC_DATABASE, ref secondryDatabaseOptions) && secondryDatabaseOptions == 1 &&
                ProjectUtil.GetProjectSetting(AceMgdUtils.GblProjSetIndex.GBL_PRJ_SEC_DATABASE_DB, ref path) 
                && File.Exists(path))
            {
                return path;
            }
            return string.Empty;
        }

        /// <summary>
        /// This is used to get files exist under wd_usr or the current project directory
        /// returns null in case they arent found, when we know that the
        /// file must exist in a folder then we should be using getEnvValidFilePath function
        /// </summary>
        /// <param name="filename"></param>
        /// <returns></returns>
        internal static string getPathUnderUserOrProject(string filename)
        {
            string path = string.Empty;

            // first check the search order for catalog paths
            if (General.GetCachedGblValue("WD_ACADPATHFIRST") == "1")
            {
                try
                {
                    // Any AutoCAD runtime exception from FindFile is caught here, and the search
                    // goes on to the user folder.
                    path = HostApplicationServices.Current.FindFile(filename, null, 0);
                    if (File.Exists(path))
                        return path;
                }
                catch (Autodesk.AutoCAD.Runtime.Exception)  //catch acad exceptions
                {
                    // File Not found exception does not need be logged
                }
            }

            // When GBL_wd_usr is cached, the file is looked for in that folder.
            path = Path.Combine(General.GetCachedGblValue("GBL_wd_usr"), filename);
            if (File.Exists(path))
                return path;
            string activeProjectFile = AceMgdUtils.ProjectUtil.GetActiveProjectFileName();
            if (File.Exists(activeProjectFile))
            {
                path = Path.Combine(System.IO.Path.GetDirectoryName(activeProjectFile),
                    filename);
                if (File.Exists(path))
                    return path;
            }

            return null;
        }

        /// <summary>
        /// Returns the WD_SET_FILES folder, or null when that folder does not exist.
        /// </summary>
        internal static string getSetFilesPath()
        {
          string path = General.GetCachedGblValue("WD_SET_FILES"); // Set Files directory
          if (!Directory.Exists(path))
            return null;

          return path;
        }

        /// <summary>
        /// options is a bit mask: 4 looks in the set files folder first, 1 adds the catalogs folder
        /// and 2 adds the plc subfolder of GBL_wd_DocSetWDBase. A rooted path to an existing file
        /// is returned unchanged. The remaining order is: user or project folder, GBL_wd_sup_alt,
        /// the optional folders, GBL_wd_DocSetWDBase, GBL_wd_DocSetBase, GBL_wd_sup,
        /// GBL_wd_BaseInstall, and then the AutoCAD search path. The result is null when the file
        /// is in none of these.
        /// </summary>
        internal static string findAcadeFile(int options, string filename)
        {
            if (Path.IsPathRooted(filename) && File.Exists(filename))
                return filename;

            string path = string.Empty;

            // For example, options 5 (4 | 1) turns on the set files and catalogs steps but not the
            // plc step.
            if ((4 == (options & 4))) // 4 looks in the set files folder first
            {
              string setFilesPath = getSetFilesPath();

              if (!string.IsNullOrEmpty(setFilesPath))
              {
                path = Path.Combine(setFilesPath, filename);
                if (File.Exists(path))
                  return path;
              }
            }

             path = getPathUnderUserOrProject(filename);
            if (!string.IsNullOrEmpty(path) && File.Exists(path))
            {
                return path;
            }

            if (!string.IsNullOrEmpty(path = getEnvValidFilePath("GBL_wd_sup_alt", filename)))
            {
                return path;
            }
            if (1 == (options & 1)) // only if the option is catalog
            {
                if (!string.IsNullOrEmpty(path = getEnvValidFilePath("GBL_wd_catalogs", filename)))
                {
                    return path;
                }
            }
            if (2 == (options & 2)) // if the option is setting then check plc acade folder
            {
                if (!string.IsNullOrEmpty(path = getEnvValidFilePath("GBL_wd_DocSetWDBase", filename, "plc")))
                {
                    return path;
                }
            }
            if (!string.IsNullOrEmpty(path = getEnvValidFilePath("GBL_wd_DocSetWDBase", filename)))
            {
                return path;
            }
            if (!string.IsNullOrEmpty(path = getEnvValidFilePath("GBL_wd_DocSetBase", filename)))
            {
                return path;
            }
            if (!string.IsNullOrEmpty(path = getEnvValidFilePath("GBL_wd_sup", filename)))
            {
                return path;
            }
            if (!string.IsNullOrEmpty(path = getEnvValidFilePath("GBL_wd_BaseInstall", filename)))
            {
                return path;
            }

            // now check the search order for catalog paths
            if (General.GetCachedGblValue("WD_ACADPATHFIRST") != "1")
            {
                try
                {
                    path = HostApplicationServices.Current.FindFile(filename, null, 0);
                    if (File.Exists(path))
                        return path;
                }
                catch (Autodesk.AutoCAD.Runtime.Exception)  //catch acad exceptions
                {
                    // file not found exception does not need be logged
                }
            }
            return null;
        }

        /// <summary>
        /// Joins the cached global folder, the optional relativepath and the file name, as in
        /// folder\plc\file. It returns null when the global value is empty or the file does not
        /// exist.
        /// </summary>
        private static string getEnvValidFilePath(string envvarname, string filename, string relativepath=null)
        {
            string gblname = General.GetCachedGblValue(envvarname);
            if (string.IsNullOrEmpty(gblname))
                return null;
            string path = string.IsNullOrEmpty(relativepath) ? Path.Combine(gblname, filename) : Path.Combine(gblname, relativepath, filename);
            if (!File.Exists(path))
                return null;
            return path;
        }

    }
}

using System.Collections.ObjectModel;
using Autodesk.Electrical.SharedControl;

using System.IO;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.ApplicationServices.Core;
using System;
using Microsoft.Win32;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.Runtime;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using AceMgdUtils;
using System.Collections.Generic;
using Autodesk.AutoCAD;
using System.Diagnostics;
using Autodesk.Electrical.AceCatalogBrowser.Resources;
using AceCommonWrapper;
using System.Runtime.InteropServices;
using System.Data;
using Autodesk.ACE.LispUtil;
using System.Windows.Media.Imaging;
using Autodesk.ACE.Utilities;
using System.Windows.Media;
using System.Windows;

namespace Autodesk.Electrical.AceCatalogBrowser
{
    public class CatalogControl : CatalogGridHostControl
    {
        #region Constants

        /// <summary>
        /// This value name is read under the product's machine registry key in getPublicFolder.
        /// </summary>
        private const string REGISTRY_PUBLICFOLD = "PublicAeFolder";
        /// <summary>
        /// The resource name of the thumbnail image used for DWG type 2 POLE IN.
        /// </summary>
        private const string TWOPOLEIMAGE = "Autodesk.Electrical.AceCatalogBrowser.Resources.Images.catalog2PoleIns.jpg";
        /// <summary>
        /// The resource name of the thumbnail image used for DWG type 3 POLE IN.
        /// </summary>
        private const string THREEPOLEIMAGE = "Autodesk.Electrical.AceCatalogBrowser.Resources.Images.catalog3PoleIns.jpg";
        /// <summary>
        /// The resource name of the thumbnail image used for DWG type PLC IN.
        /// </summary>
        private const string PLCIMAGE = "Autodesk.Electrical.AceCatalogBrowser.Resources.Images.catalogPLCIns.jpg";
        /// <summary>
        /// The resource name of the thumbnail image used for DWG type CUSTOM IN.
        /// </summary>
        private const string CUSTOMIMAGE = "Autodesk.Electrical.AceCatalogBrowser.Resources.Images.catalogCustomIns.jpg";

        /// <summary>
        /// The command name for the "Symbol" Icon menu.
        /// </summary>
        private const string ICON_MENU_CMD_NAME = "AECATALOGICONMENU";
        /// <summary>
        /// The command name for the "Symbol" Icon menu (EMX).
        /// </summary>
        private const string EMX_ICON_MENU_CMD_NAME = "AEEMXCATALOGICONMENU";
        /// <summary>
        /// The file name prefix for horizontal symbols
        /// </summary>
        private const string HORIZONTAL_SYMBOL_PREFIX = "H";
        /// <summary>
        /// The file name prefix for vertical symbols
        /// </summary>
        private const string VERTICAL_SYMBOL_PREFIX = "V";
        #endregion
        #region "Members"

        /// <summary>
        /// This flag will be set if Misc Categories settings were modified from previous use of Catalog Browser
        /// </summary>
        private int prevMiscModeState;

        /// <summary>
        /// Symbol data retrieved from the browse dialog after last use of symbol icon menu.
        /// </summary>
        private SymbolData m_iconMenuSymbolData;

        /// <summary>
        /// Data associated with Browse symbol command request.
        /// </summary>
        private BrowseCmdData m_browseCmdData;

        /// <summary>
        /// 2D symbol info associated with Browse symbol command.
        /// </summary>
        private RowInfo m_browseRowInfo;

        #endregion

        /// <summary>
        /// Each function has two entry points: the 32-bit export carries a leading underscore. The
        /// wrappers below pick one by pointer size.
        /// </summary>
        [DllImport("accore.dll", EntryPoint = "_acedPutSym", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        private static extern int acedPutSymx86([MarshalAs(UnmanagedType.LPWStr)] string args, IntPtr result);

        [DllImport("accore.dll", EntryPoint = "acedPutSym", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        private static extern int acedPutSymx64([MarshalAs(UnmanagedType.LPWStr)] string args, IntPtr result);

        [DllImport("accore.dll", EntryPoint = "_acedGetSym", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        private static extern int acedGetSymx86([MarshalAs(UnmanagedType.LPWStr)] string args, out IntPtr result);

        [DllImport("accore.dll", EntryPoint = "acedGetSym", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        private static extern int acedGetSymx64([MarshalAs(UnmanagedType.LPWStr)] string args, out IntPtr result);

        private static int acedPutSym(string args, IntPtr result )
        {
            // IntPtr.Size is 4 only in a 32-bit process.
            if( IntPtr.Size == 4)
            {
                return acedPutSymx86(args, result);
            }
            else
            {
                return acedPutSymx64(args, result);
            }
        }

        private static int acedGetSym(string args, out IntPtr result)
        {
            if (IntPtr.Size == 4)
            {
                return acedGetSymx86(args, out result);
            }
            else
            {
                return acedGetSymx64(args, out result);
            }
        }


        public CatalogControl()
            : base()
        { 
        }

        public CatalogControl(ICatalogControlHost parent, Mode modeType = Mode.Browse, CatLkupData catalogData = null)
            : base(parent, modeType, catalogData)
        {
            // If the base failed to initialize, no project settings are applied and no
            // database-change handler is attached.
            if (!GetInitializationStatus())
            {
                return;
            }
            ApplyActiveProjectSettings();

            var cgCtrl = GetCatalogGridCtrl();

            // This handler copies the chosen database into LISP globals, see OnChangeDatabase.
            cgCtrl.OnChangeDatabase += new CatalogGrid.OnChangeDatabaseHandler(this.OnChangeDatabase);
        }

        /// <summary>
        /// The help button event listener
        /// </summary>
        /// <param name="sender">the source of the event</param>
        /// <param name="e">the event data</param>
        protected override void OnHelp(object sender, EventArgs e)
        {
            Autodesk.AutoCAD.ApplicationServices.Application.InvokeHelp(AceCommonWrapper.Common.ACE_HELPFILENAME, "CatalogBrowserDialog");
        }

        /// <summary>
        /// The help button event listener for edit mode
        /// </summary>
        /// <param name="sender">the source of the event</param>
        /// <param name="e">the event data</param>
        protected override void OnEditHelp(object sender, EventArgs e)
        {
            Autodesk.AutoCAD.ApplicationServices.Application.InvokeHelp(AceCommonWrapper.Common.ACE_HELPFILENAME, "CatalogBrowserEditModeDialog");
        }

        /// <summary>
        /// The options help button event listener
        /// </summary>
        /// <param name="sender">the source of the event</param>
        /// <param name="e">the event data</param>
        protected override void OnOptionsHelp(object sender, EventArgs e)
        {
        }


        protected override void GetCatalogGridEnv(CatalogGridEnv cgEnv)
        {
            if (cgEnv == null)
                return;

            // The base fills cgEnv first. The assignments below override its values.
            base.GetCatalogGridEnv(cgEnv);
          
            //Get the MFG Catalog file paths from library data
            string pathInfo = "";
            ProjectUtil.GetProjectSetting(ProjectUtil.LIBRARIES, ref pathInfo);

            //Set the preference of using secondary catalog DB
            int useAltCatData = 0;
            ProjectUtil.GetProjectSetting(ProjectUtil.USE_ALTMFG, ref useAltCatData);

            string sPathInfo2 = "";
            // The alternate catalog path is read only when the setting is 1. Otherwise it stays
            // empty.
            if (useAltCatData == 1)
            {
                ProjectUtil.GetProjectSetting(ProjectUtil.ALT_MFG_LOCATION, ref sPathInfo2);
            }

            int miscCatMode = 0;
            ProjectUtil.GetProjectSetting(ProjectUtil.MISCMODE, ref miscCatMode);
            // prevMiscModeState starts at 0, so the first call with a nonzero mode already counts
            // as a change. This method only ever sets MiscCatChanged to true.
            if (prevMiscModeState != miscCatMode)
            {
                cgEnv.MiscCatChanged = true;
            }
            // The new mode is stored after the comparison, so the next call compares against this
            // one.
            prevMiscModeState = miscCatMode;

            cgEnv.PrimaryDbFullPath = LispUtil.getCatalogFile();
            cgEnv.SecondaryDbFullPath = sPathInfo2;

            cgEnv.MiscCatPreference = (CatalogGridEnv.MiscCatMode)miscCatMode;
            cgEnv.LibraryFullPaths = Util.ParseLibPaths(pathInfo);

            cgEnv.IsInventorMode = false;
            cgEnv.IsDisplay2DSymbols = true;
            cgEnv.DwgFileSearchMode = CatalogGridEnv.FileSearchMode.Anywhere;
            cgEnv.TemplateDbFullPath = GetTemplateDbFullPath(); ;
        }

        protected override void OnInsertSymbol(SymbolData button, RowInfo catalogItemInfo)
        {
            RaiseInsertEvent();
            insertSymbol(button, catalogItemInfo, SymbolScale.Drawing);
        }

        protected override void OnBrowseInsertSymbol(BrowseCmdData data, RowInfo catalogItemInfo)
        {
            // If there are already commands running
            if (anyCmdRunning())
            {
                TaskDialogHost.Popup(IntPtr.Zero, null, TaskDialogHost.TaskDialogType.OneBtnNote1);
                return;
            }

            RaiseInsertEvent();

            // This lisp function will set the INSUNITS to 0 (unitless) and
            // store the old INSUNITS value in a global.
            string acadCmd = "(wd_sym_bypass_INSUNITS) ";
            Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            doc.SendStringToExecute(acadCmd, true, false, false);

            // With no browse data, insertion is deferred. The icon menu command runs first, and
            // OnDocCmdEnded inserts using the row kept here.
            if (data == null)
            {
                m_browseCmdData = data;
                m_browseRowInfo = catalogItemInfo;
                execIconMenuCommand();//icon menu
                return;
            }

            SymbolData symData = BrowseSymbolInfo();
            if (symData == null)
                return;

            insertSymbol(symData, catalogItemInfo, SymbolScale.Drawing, true, data);
        }

        /// <summary>
        /// InsertSymbol handler for retrieving default symbol images when custom images do not exist.
        /// </summary>
        /// <param name="icoPath">icon path for the grid image source.</param>
        /// <param name="symbol">2D Symbol Data</param>
        protected override void OnGetDwgIconPath(ref object icoPath, SymbolData symbol)
        {
            // Built-in symbol types use an image embedded in this assembly. Only CustomImage looks
            // for files on disk.
            if (symbol.Type != SymbolData.SymbolType.CustomImage)
            {
                string strResImagePath = string.Empty;

                switch (symbol.Type)
                {
                    case SymbolData.SymbolType.TwoPole:
                        strResImagePath = CatalogControl.TWOPOLEIMAGE;
                        break;
                    case SymbolData.SymbolType.ThreePole:
                        strResImagePath = CatalogControl.THREEPOLEIMAGE;
                        break;
                    case SymbolData.SymbolType.Plc:
                        strResImagePath = CatalogControl.PLCIMAGE;
                        break;
                    default:
                        strResImagePath = CatalogControl.CUSTOMIMAGE;
                        break;
                }

                Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(strResImagePath);
                BitmapImage bi = new BitmapImage();
                bi.BeginInit();
                bi.StreamSource = stream;
                // OnLoad reads the whole stream during EndInit, so closing the stream below does
                // not affect the image.
                bi.CacheOption = BitmapCacheOption.OnLoad;
                bi.EndInit();
                stream.Close();

                icoPath = bi;
                return;
            }

            //Need custom/user selected image
            if (string.IsNullOrEmpty(symbol.ImagePath))
                return;

            //full path of dwg block including the name without the extension
            string dwgFullPath = symbol.ImagePath;
            string dwgNameExt = Path.GetFileNameWithoutExtension(dwgFullPath);
            string dwgPath = Path.GetDirectoryName(dwgFullPath);

            //If Images folder is already present in Dwg folder use it
            if (!string.IsNullOrEmpty(dwgNameExt) && !string.IsNullOrEmpty(dwgPath))
            {
                //check for images folder
                string imageFile = dwgPath + "\\Images\\" + dwgNameExt + ".jpg";
                if (File.Exists(imageFile))
                {
                    icoPath = imageFile;
                }
                else
                {
                    //Check in public images folder
                    imageFile = getPublicImageFolder(dwgFullPath) + dwgNameExt + ".jpg";
                    if (File.Exists(imageFile))
                    {
                        icoPath = imageFile;
                    }
                }
            }

            //check the images for staleness - compare the dates of the dwg and image files
            if (!string.IsNullOrEmpty(icoPath as string))
            {
                DateTime imageTimestamp = System.IO.File.GetLastWriteTime(icoPath as string);
                DateTime dwgTimestamp = System.IO.File.GetLastWriteTime(dwgFullPath);

                //if dwg is newer than the image - don't use images and force regenerate
                if (dwgTimestamp > imageTimestamp)
                {
                    icoPath = string.Empty;
                }
            }

            //Check whether we have write access to Dwg folder and the folder is present
            if (string.IsNullOrEmpty(icoPath as string))
            {
                // hasWriteAccessToFolder tests the folder of the path it is given, here the folder
                // holding the DWG.
                if (hasWriteAccessToFolder(dwgFullPath))
                {
                    string imageFile = dwgPath + "\\Images\\" + dwgNameExt + ".jpg";
                    if (!Directory.Exists(Path.GetDirectoryName(imageFile)))
                    {
                        Directory.CreateDirectory(Path.GetDirectoryName(imageFile));
                    }
                    // Icons are 44x44 on a white background, the same as OnGeneratePreviewImage.
                    PreviewUtils.SavePreviewImage(dwgFullPath, imageFile, new System.Drawing.Size(44, 44), ImageFormatType.Jpg, System.Drawing.Color.FromArgb(255, 255, 255, 255));
                    icoPath = imageFile;
                }
                else if (hasWriteAccessToFolder(getPublicImageFolder(dwgFullPath)))
                {
                    //Save in Public folder.
                    string imageFile = getPublicImageFolder(dwgFullPath) + dwgNameExt + ".jpg";
                    PreviewUtils.SavePreviewImage(dwgFullPath, imageFile, new System.Drawing.Size(44, 44), ImageFormatType.Jpg, System.Drawing.Color.FromArgb(255, 255, 255, 255));
                    icoPath = imageFile;
                }
            }
        }

        protected override void OnAssemblyDetails(string category, RowInfo catalogItemInfo)
        {
            //Show Electrical project assembly details.
            ResultBuffer rb = new ResultBuffer();
            if (rb == null)
                return;
            // Invoke calls the LISP function named first. The rest are its positional arguments,
            // and AssemblyList replaces an empty AssemblyCode.
            rb.Add(new TypedValue((int)LispDataType.Text, "wd_bomr_do_q_bom"));
            rb.Add(new TypedValue((int)LispDataType.Text, catalogItemInfo.Mfg));
            rb.Add(new TypedValue((int)LispDataType.Text, catalogItemInfo.CatalogNum));
            rb.Add(new TypedValue((int)LispDataType.Text, string.IsNullOrEmpty(catalogItemInfo.AssemblyCode) ? catalogItemInfo.AssemblyList : catalogItemInfo.AssemblyCode));
            rb.Add(new TypedValue((int)LispDataType.Nil));
            rb.Add(new TypedValue((int)LispDataType.Text, category));
            rb.Add(new TypedValue((int)LispDataType.Nil));
            rb.Add(new TypedValue((int)LispDataType.Nil));

            try
            {
                // AutoCAD errors from the LISP call are swallowed, so no details are shown.
                Autodesk.AutoCAD.ApplicationServices.Core.Application.Invoke(rb);
            }
            catch (Autodesk.AutoCAD.Runtime.Exception)
            {
            }
        }

        protected override void OnGeneratePreviewImage(ref object imageSource, string imageFile)
        {
            // This is null when the DWG holds no thumbnail.
            imageSource = PreviewUtils.GetPreviewBitmapSource(imageFile, new System.Drawing.Size(44, 44), System.Drawing.Color.FromArgb(255, 255, 255, 255));
        }

        public override bool IsThemed
        {
            get
            {
                return true;
            }
        }

        /* Callback to catch the end of the AutoCAD command. This is used to determine cancel action
        on our AeBrowse Icon Menu command. */
        public void OnDocCmdEnded(object sender, CommandEventArgs e)
        {
            // The only command we need to catch the end of, is the AeBrowse icon menu command.
            if ((e.GlobalCommandName.CompareTo(ICON_MENU_CMD_NAME) == 0)
                || (e.GlobalCommandName.CompareTo(EMX_ICON_MENU_CMD_NAME) == 0))
            {
                // Clean up document hook now that our command has ended.
                Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
                // The handler is removed first, so each BrowseInsertSymbol subscription handles
                // exactly one command end.
                doc.CommandEnded -= new Autodesk.AutoCAD.ApplicationServices.CommandEventHandler(this.OnDocCmdEnded);

                SymbolData symData = m_iconMenuSymbolData;
                BrowseCmdData cmdData = m_browseCmdData;
                RowInfo rowInfo = m_browseRowInfo;

                // No symbol was picked from the icon menu, so the browse is treated as cancelled.
                if (symData == null)
                {
                    RaiseBrowseSymbolCancelEvent();
                    return;
                }

                // Icon menu inserts use Global scale. Direct inserts use Drawing.
                insertSymbol(symData, rowInfo, SymbolScale.Global, true, cmdData);

                //Reset members
                m_iconMenuSymbolData = null;
                m_browseCmdData = null;
                m_browseRowInfo = null;
            }
            return;
        }

        #region Private Methods

        /// <summary>
        /// Sends the symbol insertion command to AutoCAD or updates the sub file record.
        /// </summary>
        /// <param name="symData">The symbol data.</param>
        /// <param name="catalogItemInfo">The catalog information for the menu item.</param>
        /// <param name="scale">The scale factor to apply on insertion.</param>
        /// <param name="browse">True if this is a browse insert request.</param>
        /// <param name="browsedData">The data of the browse request.</param>
        private void insertSymbol(SymbolData symData, RowInfo catalogItemInfo, SymbolScale scale, bool browse = false, BrowseCmdData browsedData = null)
        {
            // This is checked again because OnDocCmdEnded also reaches here, after the earlier
            // check.
            if (anyCmdRunning())
            {
                TaskDialogHost.Popup(IntPtr.Zero, null, TaskDialogHost.TaskDialogType.OneBtnNote1);
                return;
            }

            if (catalogItemInfo == null || symData == null)
                return;

            // Command symbols go through the legacy "2" parameter list. Block symbols go through
            // the "1" list built below.
            if (symData.IsCommand)
            {
                if (string.IsNullOrEmpty(symData.Command))
                    return;

                if (browse)
                {
                    var oldcatinfo = GetCatalogGridCtrl().GetOldDataGridContext();
                    // If association fails, nothing is inserted.
                    if (!AssociateSymbolHost.Associate(catalogItemInfo, symData, browsedData, oldcatinfo, false))
                        return;
                }

                SendLegacyInsertionCommand(symData, catalogItemInfo, scale);
            }
            else
            {
                if (browse)
                {
                    //Validate the path of incoming SYSYMBOLS DWG is inside project Libraries.
                    var libs = CatalogGridViewModel.GetInstance(true).CatalogEnvironment.LibraryFullPaths; 
                    // The ".dwg" test is case-sensitive. The first library folder holding the file
                    // wins.
                    var symbolF = symData.BlockName.EndsWith(".dwg") ? symData.BlockName : symData.BlockName + ".dwg";
                    foreach (string lib in libs)
                    {
                        //check inside the folder
                        string currPath = Path.Combine(lib, symbolF);
                        if (File.Exists(currPath))
                        {
                            // When found, BlockName becomes the full path. Backslashes are doubled
                            // here and undone at the Replace below, so the stored path ends with
                            // single backslashes. When no library holds the file, BlockName keeps
                            // the name it came with.
                            currPath = currPath.Replace("\\", "\\\\");
                            symData.BlockName = currPath;
                            break;
                        }
                    }

                    if (string.IsNullOrEmpty(symData.BlockName))
                    {
                        return;
                    }
                    symData.BlockName = symData.BlockName.Replace("\\\\", "\\");

                    var oldcatinfo = GetCatalogGridCtrl().GetOldDataGridContext();
                    if (!AssociateSymbolHost.Associate(catalogItemInfo, symData, browsedData, oldcatinfo, true))
                        return;
                }

                // These are positional parameters: description, block, "S", "N", catalog,
                // manufacturer, assembly code, text value, and a final null that is sent as nil.
                Collection<string> symList = new Collection<string>();
                symList.Add(catalogItemInfo.Desc);
                symList.Add(symData.BlockName);

                //insert symbol
                symList.Add("S");
                symList.Add("N");
                symList.Add(catalogItemInfo.CatalogNum);
                symList.Add(catalogItemInfo.Mfg);
                symList.Add(catalogItemInfo.AssemblyCode);
                symList.Add(catalogItemInfo.TextVal);
                symList.Add(null);

                SendInsertSymbolCommand("S", false, true, scale, symList, symData, catalogItemInfo);
            }
        }

        private void OnBeginSymbolInsertionCommand(RowInfo catalogItemInfo)
        {
            // While the insertion command runs, SkipAssociation skips this item. The value is
            // cleared in OnDocumentLockModeChanged.
            AssociateSymbolAceHost.ActiveCommandCatalogInfo = catalogItemInfo;
            Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.DocumentLockModeChanged += new DocumentLockModeChangedEventHandler(OnDocumentLockModeChanged);
        }

        /// <summary>
        /// Handles the inserted symbol event.
        /// </summary>
        private void OnDocumentLockModeChanged(object sender, DocumentLockModeChangedEventArgs e)
        {
            // Other commands' lock changes are ignored. The handler stays attached until the
            // wrapper command itself changes the lock, and each OnBeginSymbolInsertionCommand
            // attaches one more handler.
            if (-1 != m_symbolInsertionCmds.FindIndex(Util.ByCommandName(e.GlobalCommandName)))
            {
                RaiseInsertionCompleteEvent();

                Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.DocumentLockModeChanged -= new DocumentLockModeChangedEventHandler(OnDocumentLockModeChanged);
                AssociateSymbolAceHost.ActiveCommandCatalogInfo = null;

                //get scb flag, if not supported popup msg. we are hooking to the more general event, the symbol insert command doesn't have a flag to indicate whether previous command succeeded.
                if (!isSymCommandSupported())
                {
                    TaskDialogHost.Popup(IntPtr.Zero, null, TaskDialogHost.TaskDialogType.Error915);
                }
            }
        }
        /// <summary>
        /// Displays the symbol browse dialog and return the name of the selected symbol.
        /// </summary>
        public void BrowseInsertSymbol()
        {
            // The picked symbol is kept for OnDocCmdEnded, which runs when the icon menu command
            // finishes.
            m_iconMenuSymbolData = BrowseSymbolInfo();
            string acadCmd = "(wd_sym_restore_INSUNITS) ";
            Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            doc.SendStringToExecute(acadCmd, true, false, false);
            // OnDocCmdEnded removes this subscription when an icon menu command ends.
            doc.CommandEnded += new Autodesk.AutoCAD.ApplicationServices.CommandEventHandler(this.OnDocCmdEnded);
        }

        /// <summary>
        /// Sends the legacy insert symbol command to AutoCAD.
        /// </summary>
        /// <param name="symData">The symbol data.</param>
        /// <param name="catalogItemInfo">The catalog item info.</param>
        /// <param name="scale">The insertion scale.</param>
        private void SendLegacyInsertionCommand(SymbolData symData, RowInfo catalogItemInfo, SymbolScale scale)
        {
            // Family TRMS uses "FPT". Every other family uses "FP".
            string fpCommand = catalogItemInfo.FamilyName == "TRMS" ? "FPT" : "FP";
            string globalScaleFactor = GetLispGlobal("GBL_WD_M");

            Collection<string> ParaList = new Collection<string>();

            //null check, needed string.empty.
            ParaList.Add( symData.Command.Replace("\\", "\\\\") ?? "");
            ParaList.Add( symData.Flag ?? "");

            ResultBuffer callBuf = new ResultBuffer();
            // The list is ("2" fp (command flag) scale GBL_WD_M textvalue weblink (component
            // data)).
            callBuf.Add(new TypedValue((int)LispDataType.ListBegin));
            callBuf.Add(new TypedValue((int)LispDataType.Text, "2"));
            callBuf.Add(new TypedValue((int)LispDataType.Text, fpCommand ?? ""));
            callBuf.Add(new TypedValue((int)LispDataType.ListBegin));
            foreach (string param in (ParaList))
            {
                callBuf.Add(new TypedValue((int)LispDataType.Text, param ?? ""));
            }
            callBuf.Add(new TypedValue((int)LispDataType.ListEnd));

            if (scale == SymbolScale.Default)
            {
                callBuf.Add(new TypedValue((int)LispDataType.Nil));
            }
            else
            {
                // Global is sent as 1 and Drawing as 2. Default is sent as nil above.
                callBuf.Add(new TypedValue((int)LispDataType.Int16, (int)scale));
            }

            callBuf.Add(new TypedValue((int)LispDataType.Text, globalScaleFactor ?? ""));
            callBuf.Add(new TypedValue((int)LispDataType.Text, catalogItemInfo.TextVal ?? ""));
            callBuf.Add(new TypedValue((int)LispDataType.Text, catalogItemInfo.Weblink?? ""));

            preparePrepopulatedData(symData, catalogItemInfo, ref callBuf);
            
            callBuf.Add(new TypedValue((int)LispDataType.ListEnd));

            // The wrapper command takes its parameters from this global. It must hold them by the
            // time the command string below runs.
            acedPutSym("GBL_inscat_main_wrapper_params", callBuf.UnmanagedObject);

            // Send symbol insertion command.
            // Add a space at the end of the command, since AutoCAD does not end the command
            // until a space is sent.
            string cmd = "wd_inscat_main_wrapper";
            // The trailing space ends the command name.
            cmd += " ";
            Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            doc.SendStringToExecute(cmd, true, false, false);
            OnBeginSymbolInsertionCommand(catalogItemInfo);
        }

        /// <summary>
        /// Utility function to access a LISP global and return a string.
        /// </summary>
        /// <param name="varName">Name of the LISP variable.</param>
        /// <returns>The text value of the variable, or an empty string.</returns>
        private static string GetLispGlobal(string varName)
        {
            bool isError = false;
            string retVal = string.Empty;

            try
            {
                // Call AutoCAD's LISP evaluator to get the value of the variable.
                IntPtr result = IntPtr.Zero;
                int val = acedGetSym(varName, out result);
                if (val == 5100 && result != IntPtr.Zero)
                {
                    // Get the value from result buffer.

                    ResultBuffer rb = ResultBuffer.Create(result, true);
                    ResultBufferEnumerator re = rb.GetEnumerator();
                    // The first text item wins. A value with no text item yields an empty string.
                    while (re.MoveNext())
                    {
                        TypedValue trb = re.Current;
                        if (trb.TypeCode == (int)LispDataType.Text)
                        {
                            retVal = re.Current.Value.ToString();
                            break;
                        }
                    }
                }
            }
            catch (System.Exception)
            {
                // Any failure while reading the value yields an empty string.
                isError = true;
            }
            finally
            {
                if (isError)
                {
                    retVal = string.Empty;
                }
            }

            return retVal;
        }

        private bool isSymCommandSupported()
        {
            // Get the insert status.
            String status = String.Empty;
            try
            {
                IntPtr result2 = IntPtr.Zero;

                // Convert to string, some commands return str instead int.
                int val = acedGetSym("GBL_main_wrapper_ret", out result2);
                if (val == 5100 && result2 != IntPtr.Zero)
                {
                    // Get the value from result buffer.

                    ResultBuffer rb = ResultBuffer.Create(result2, true);
                    ResultBufferEnumerator re = rb.GetEnumerator();
                    // Only the first item is read, converted to a string. A number 1 and the text
                    // "1" therefore compare the same.
                    re.MoveNext();
                    status = re.Current.Value.ToString();
                }
            }
            catch (System.Exception )
            {
                // If the status cannot be read, the command is reported as not supported.
                return false;
            }

            if (status == "1")
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Checks if any AutoCAD command is currently running
        /// </summary>
        /// <returns>True if a command is running.</returns>
        private bool anyCmdRunning()
        {
            // CMDNAMES lists the names of the active commands. An empty value means none is
            // running.
            string cmdName = (string)Autodesk.AutoCAD.ApplicationServices.Core.Application.GetSystemVariable("CMDNAMES");
            if (string.IsNullOrEmpty(cmdName))
                return false;

            return true;
        }

        /// <summary>
        /// Checks if the folder of the given path has write access or not.
        /// </summary>
        /// <param name="folderPath">A path inside the folder to check.</param>
        /// <returns>True if a file can be created in the folder.</returns>
        private bool hasWriteAccessToFolder(string folderPath)
        {
            // The argument is a path inside the folder, and its last segment is removed here.
            string dirPath = Path.GetDirectoryName(folderPath);
            if (Directory.Exists(dirPath))
            {
                try
                {   // Attempt to create a temporary file in the folder.
                    // This will raise an exception if the folder is read only or access is denied
                    using ( File.Create(Path.Combine(dirPath, Path.GetRandomFileName()), 1, FileOptions.DeleteOnClose))
                    {}
                    return true;

                } 
                catch
                {}
            }

            return false;
        }

        /// <summary>
        /// Returns the public image folder path based on the full name of incoming image - using folder hash to create the folder.
        /// </summary>
        /// <param name="imageFile">The full path of the file.</param>
        /// <returns>The image folder path.</returns>
        private string getPublicImageFolder(string imageFile)
        {
            string dwgPath = Path.GetDirectoryName(imageFile);
            // A different DWG folder gives a different image folder. The hash is case-sensitive,
            // so "C:\A" and "c:\a" map to different folders.
            string dwgPathHash = calculateHash(dwgPath);//Look for Images folder inside Public Path using the folder hash.

            // The public path is concatenated directly, so it must end with a separator. The
            // folder is created on every first use.
            string imageFolder = this.getPublicFolder() + "Images\\" + dwgPathHash + "\\";
            if (!System.IO.Directory.Exists(imageFolder))
            {
                System.IO.Directory.CreateDirectory(imageFolder);
            }

            return imageFolder;
        }

        /// <summary>
        /// Calculate MD5 hash of a string value.
        /// </summary>
        /// <returns>The hexadecimal hash string.</returns>
        private string calculateHash(string input)
        {
            MD5 md5 = System.Security.Cryptography.MD5.Create();
            byte[] inputBytes = System.Text.Encoding.ASCII.GetBytes(input);
            byte[] hash = md5.ComputeHash(inputBytes);

            // Convert the byte array to hexadecimal string
            StringBuilder output = new StringBuilder();
            for (int i = 0; i < hash.Length; i++)
            {
                // Two lowercase hex digits per byte: a 16-byte MD5 gives 32 characters.
                output.Append(hash[i].ToString("x2"));
            }

            return output.ToString();
        }

        /// <summary>
        /// Gets public AceData folder path from the Registry.
        /// </summary>
        /// <returns>The public folder path.</returns>
        private string getPublicFolder()
        {
            string strPublicPath = string.Empty;

            //Build registry key path
            RegistryKey machineKey = Registry.LocalMachine;
            string regKeyPath = HostApplicationServices.Current.MachineRegistryProductRootKey;
            // The key path is cut before its last ':'.
            regKeyPath = regKeyPath.Substring(0, regKeyPath.LastIndexOf(':'));

            if (machineKey == null)
                return "";

            try
            {
                RegistryKey phkResult = null;
                if ((phkResult = machineKey.OpenSubKey(regKeyPath, false)) != null)
                {
                    object valueObjResult = phkResult.GetValue(REGISTRY_PUBLICFOLD);
                    if (valueObjResult != null)
                    {
                        strPublicPath = valueObjResult.ToString();
                        phkResult.Close();//Close the open key
                    }
                }
            }
            catch (System.Exception)
            { //Bad Registry Access
            }
            machineKey.Close();
            return strPublicPath;
        }

        /// <summary>
        /// Returns the pin list for the given component by querying the dwg file.
        /// </summary>
        /// <param name="mfg">Manufacturer</param>
        /// <param name="catalogNum">Catalog Number</param>
        /// <param name="assemblyCode">Assembly Code</param>
        /// <returns>The list of pins.</returns>
        private Collection<string> getPinListInfo(string mfg, string catalogNum, string assemblyCode)
        {
            char[] blankAndParan = { '(', ')' };
            // With LispDataType.Text this prefix is "5005,". Pins are read from the string form of
            // the result, not from its typed values.
            string strPropCode = ((int)LispDataType.Text).ToString() + ',';

            Collection<string> pinListCol = new Collection<string>();

            // Call ACE Lisp function: (wd_pins_luk4_pinlist Mfg CatalogNum AssemblyCode)
            ResultBuffer args = new ResultBuffer();
            args.Add(new TypedValue((int)LispDataType.Text, "wd_pins_luk4_pinlist"));
            args.Add(new TypedValue((int)LispDataType.Text, mfg ?? ""));
            args.Add(new TypedValue((int)LispDataType.Text, catalogNum ?? ""));
            args.Add(new TypedValue((int)LispDataType.Text, assemblyCode ?? ""));

            //returns a list of pins: 
            //((5005 . "1") (5005 . "COM") (5005 . "I") (5005 . "IG") (5005 . "N.O.") (5005 . "NC") (5005 . "T1") (5005 . "T3") (5019))
            string pinList = Convert.ToString(Autodesk.AutoCAD.ApplicationServices.Core.Application.Invoke(args));

            if (!string.IsNullOrEmpty(pinList))
            {
                //If pin list is valid and has more information
                if (pinList.Contains(strPropCode))
                {
                    // For example, the segment "5005,COM" yields the pin "COM". Empty segments and
                    // the list-end item do not start with the prefix, so they are skipped.
                    pinList = pinList.Trim(blankAndParan);
                    string[] allPins = pinList.Split(blankAndParan);
                    if (allPins != null && allPins.Length > 0)
                    {
                        for (int index = 0; index < allPins.Length; index++)
                        {
                            string strPin = allPins[index];
                            strPin = strPin.Trim();
                            if (!string.IsNullOrEmpty(strPin) && strPin.StartsWith(strPropCode))
                            {
                                strPin = strPin.Substring(strPropCode.Length);
                                strPin = strPin.Trim();
                                pinListCol.Add(strPin);
                            }
                        }
                    }
                }
            }

            return pinListCol;
        }

        /// <summary>
        /// Gets the fully qualified filename for the template directory database (default_cat.mdb).
        /// </summary>
        /// <returns>The fully qualified path name.</returns>
        private static string GetTemplateDbFullPath()
        {
            // Start with filename containing current process name.
            string modulePath = Process.GetCurrentProcess().MainModule.FileName;
            // acadDir keeps its trailing backslash.
            int pos = modulePath.LastIndexOf('\\');
            string acadDir = modulePath.Substring(0, pos + 1);

            // Next, append Template directory path to the search path.
            string lang = General.GetCurrentLanguage();

            // For example, "C:\P\acad.exe" with language L gives
            // "C:\P\Acade\L\DB\default_cat.mdb". The file is not checked for existence.
            string templateDir = string.Concat(acadDir, @"Acade\", lang, @"\DB\default_cat.mdb");

            return templateDir;
        }

        /// <summary>
        /// Provides access to the icon menu
        /// </summary>
        /// <returns>The symbol data structure</returns>
        protected virtual SymbolData BrowseSymbolInfo()
        {
            SymbolData symData = null;

            // The icon menu returns the symbol name first and, for custom symbols, a file path
            // second.
            ResultBuffer resultBuffer = new ResultBuffer(new TypedValue((int)LispDataType.Text, @"c:AEICONMENU"));
            ResultBuffer returnedResult = Autodesk.AutoCAD.ApplicationServices.Core.Application.Invoke(resultBuffer);
            if (returnedResult == null)
                return symData;

            // Check first and second parameters of returned result for the symbol name
            // and the optional symbol file path respectively.
            TypedValue[] resultArray = returnedResult.AsArray();
            if ((resultArray.Length >= 1) && (resultArray[0].TypeCode == (int)LispDataType.Text))
            {
                string symName = (string)resultArray[0].Value;
                if ((resultArray.Length >= 2) && (resultArray[1].TypeCode == (int)LispDataType.Text))
                {
                    // Full path for custom symbol passed as second parameter
                    symData = new SymbolData(symName, (string)resultArray[1].Value);
                }
                else
                {
                    // No path passed, we need to handle special case where vertical or horizontal
                    // is indicated by the GBL_wd_symdef lisp global - not passed as part of the symbol name.
                    string symDef = GetLispGlobal("GBL_wd_symdef");

                    // GBL_wd_symdef sets the orientation, and only the first letter is replaced:
                    // with "H", "VPB11" becomes "HPB11". symDef itself is compared
                    // case-sensitively.
                    if (symDef.Equals(HORIZONTAL_SYMBOL_PREFIX) && symName.ToUpper().StartsWith(VERTICAL_SYMBOL_PREFIX))
                    {
                        symName = HORIZONTAL_SYMBOL_PREFIX + symName.Substring(1);
                    }
                    else if (symDef.Equals(VERTICAL_SYMBOL_PREFIX) && symName.ToUpper().StartsWith(HORIZONTAL_SYMBOL_PREFIX))
                    {
                        symName = VERTICAL_SYMBOL_PREFIX + symName.Substring(1);
                    }

                    symData = new SymbolData(symName, null);
                }
            }
            returnedResult.Dispose();

            return symData;
        }

        /// <summary>
        /// Sends the symbol insertion command through lisp.
        /// </summary>
        /// <param name="symbolType">The symbol type.</param>
        /// <param name="showDlg">Shows attribute value dialogs if true.</param>
        /// <param name="showEditDlg">To hide the Edit Mode Props dialog use the value false.</param>
        /// <param name="scale">The insertion scale.</param>
        /// <param name="insertSymList">The list of parameters for symbol insertion.</param>
        protected virtual void SendInsertSymbolCommand(string symbolType, bool showDlg, bool showEditDlg, SymbolScale scale, Collection<string> insertSymList, SymbolData symData, RowInfo catalogItemInfo)
        {
            ResultBuffer callBuf = new ResultBuffer();
            callBuf.Add(new TypedValue((int)LispDataType.ListBegin));
            // Both insert paths write the same global. This list starts with "1", the legacy one
            // with "2".
            callBuf.Add(new TypedValue((int)LispDataType.Text, "1"));
            callBuf.Add(new TypedValue((int)LispDataType.Text, symbolType ?? ""));

            if (showDlg == true)
            {
                callBuf.Add(new TypedValue((int)LispDataType.Text, "1"));
            }
            else
            {
                callBuf.Add(new TypedValue((int)LispDataType.Nil));
            }

            //show Edit Mode Props dlg
            if (showEditDlg == true)
            {
                callBuf.Add(new TypedValue((int)LispDataType.Text, "1"));
            }
            else
            {
                callBuf.Add(new TypedValue((int)LispDataType.Nil));
            }

            if (scale == SymbolScale.Default)
            {
                callBuf.Add(new TypedValue((int)LispDataType.Nil));
            }
            else
            {
                callBuf.Add(new TypedValue((int)LispDataType.Int16, (int)scale));
            }
            // The slot after the scale is always nil.
            callBuf.Add(new TypedValue((int)LispDataType.Nil));

            callBuf.Add(new TypedValue((int)LispDataType.ListBegin));

            // Null entries go in as nil, all others as text.
            foreach (string param in insertSymList)
            {
                prepareCommandParam(ref callBuf, param);
            }
            callBuf.Add(new TypedValue((int)LispDataType.ListEnd));

            //dlg field prepopulated data
            preparePrepopulatedData(symData, catalogItemInfo, ref callBuf);
            callBuf.Add(new TypedValue((int)LispDataType.ListEnd));

            acedPutSym("GBL_inscat_main_wrapper_params", callBuf.UnmanagedObject);

            // Send symbol insertion command.
            // Add a space at the end of the command, since AutoCAD does not end the command
            // until a space is sent.
            string cmd = "wd_inscat_main_wrapper";
            cmd += " ";
            Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            doc.SendStringToExecute(cmd, true, false, false);
            OnBeginSymbolInsertionCommand(catalogItemInfo);
        }

        /// <summary>
        /// Customize UI with prepopulated data.
        /// </summary>
        /// <param name="symData">The symbol data.</param>
        /// <param name="catalogItemInfo">The RowInfo for the grid row.</param>
        /// <param name="callBuf">The buffer the data is added to.</param>
        protected void preparePrepopulatedData(SymbolData symData, RowInfo catalogItemInfo, ref ResultBuffer callBuf)
        {
            if (symData == null || catalogItemInfo == null)
                return;

            CatLkupData catLkupData = null;

            //In edit mode we have to get custom text value coming from symbol attributes
            string textValue = catalogItemInfo.TextVal;
            // Only Emx mode uses the catalog lookup data. It fills an empty text value and the
            // installation, location and description fields, which otherwise go to LISP as nil.
            if (this.ModeType == Mode.Emx)
            {
                //get text value from Cat Lkup data
                catLkupData = GetCatalogData();

                if (catLkupData != null &&  string.IsNullOrEmpty(textValue))
                {
                    textValue = catLkupData.TextVal;
                }
            }

            //get prepopulated catalog data to be replaced on insert symbol UI.
            string category = string.Empty;

            // The category is "H" plus the family only when the block name does not already
            // contain the family, ignoring case. Otherwise it is sent as an empty string, not nil.
            if (!symData.BlockName.ToUpperInvariant().Contains(catalogItemInfo.FamilyName.ToUpperInvariant()))
            {
                category = "H" + catalogItemInfo.FamilyName.ToUpperInvariant();
            }

            EditComponentData edCompData = new EditComponentData();
            edCompData.CatalogNumber = catalogItemInfo.CatalogNum;
            edCompData.Manufacturer = catalogItemInfo.Mfg;
            edCompData.AssemblyCode = catalogItemInfo.AssemblyCode;
            edCompData.TextValue = textValue;
            edCompData.Category = category;
            edCompData.WebLink = catalogItemInfo.Weblink;

            //Collect pin list info
            edCompData.PinList =  getPinListInfo(catalogItemInfo.Mfg, catalogItemInfo.CatalogNum, catalogItemInfo.AssemblyCode);

            if (catLkupData != null)
            {
                edCompData.Installation = catLkupData.Installation;
                edCompData.Location = catLkupData.Location;
                edCompData.Description1 = catLkupData.Description1;
                edCompData.Description2 = catLkupData.Description2;
                edCompData.Description3 = catLkupData.Description3;
            }

            edCompData.AddToResultBuffer(callBuf);
        }

        /// <summary>
        /// Adds the param to the command parameter list.
        /// </summary>
        /// <param name="param">The command parameter.</param>
        private void prepareCommandParam(ref ResultBuffer rb, string param)
        {
            if (param == null)
            {
                rb.Add(new TypedValue((int)LispDataType.Nil));
                return;
            }
            rb.Add(new TypedValue((int)LispDataType.Text, param ?? ""));
        }

        /// <summary>
        /// Database change event handler
        /// </summary>
        /// <param name="primary">True if the primary catalog lookup was modified.</param>
        /// <param name="dbFile">The new data file.</param>
        protected void OnChangeDatabase(bool primary, string dbFile)
        {
            // Set the value of database in the LISP global variable.
            ResultBuffer callBuf = new ResultBuffer();
            // This LISP global holds a one-item list with the file path.
            callBuf.Add(new TypedValue((int)LispDataType.ListBegin, -1));
            callBuf.Add(new TypedValue((int)LispDataType.Text, dbFile));
            callBuf.Add(new TypedValue((int)LispDataType.ListEnd, -1));
            acedPutSym("GBL_wd_last_get_cat_lukup_fnam", callBuf.UnmanagedObject);

            callBuf = new ResultBuffer();

            // For the primary database GBL_wd_use_alt_catmdb is set to nil, for the secondary to
            // T.
            if (primary)
            {
                callBuf.Add(new TypedValue((int)LispDataType.Nil, -1));
            }
            else
            {
                callBuf.Add(new TypedValue((int)LispDataType.T_atom, -1));
            }
            acedPutSym("GBL_wd_use_alt_catmdb", callBuf.UnmanagedObject);
        }

        /// <summary>
        /// Show Symbol Select dialog box from Edit Switchboard.
        /// </summary>
        public void BrowseSelectSymbol()
        {
            m_iconMenuSymbolData = BrowseSymbolInfo();

            //variable to hold the symbol name with extension
            string symName = null;
            if (m_iconMenuSymbolData != null)
            {
                // When the browse is cancelled, a null name is passed on to the grid.
                symName = m_iconMenuSymbolData.FormatSymbolName(null);
            }

            // Update the 2D Symbol Name field
            GetCatalogGridCtrl().Update2DSymRowData(symName);
        }

        /// <summary>
        /// Constructs and sends the command for the AeBrowse Icon menu.
        /// </summary>
        private void execIconMenuCommand()
        {
            string acadCmd = string.Empty;
            Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;

            if (this.ModeType == Mode.Emx)
            {
                // These match the names OnDocCmdEnded listens for. The trailing space ends the
                // command.
                acadCmd = "AEEMXCATALOGICONMENU ";
            }
            else
            {
                acadCmd = "AECATALOGICONMENU ";
            }

            doc.SendStringToExecute(acadCmd, true, false, false);
        }
        /// <summary>
        /// Command name mapping for symbol insertion work flow LISP interface
        /// </summary>
        private static List<String> m_symbolInsertionCmds = new List<String> { 
            "(C:WD_INSCAT_MAIN_WRAPPER" //symbol insertion LISP command entry
        };

        #endregion

        /// <summary>
        /// Scale values for insertion
        /// </summary>
        protected enum SymbolScale
        {
            /// <summary>
            /// The numeric value is sent to LISP as Int16. Default is sent as nil.
            /// </summary>
            Default = 0,
            Global = 1,
            Drawing = 2
        }
    }
}

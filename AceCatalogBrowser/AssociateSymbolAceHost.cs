using acadApp = Autodesk.AutoCAD.ApplicationServices.Application;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.IO;
using AcadEx = Autodesk.AutoCAD.Runtime.Exception;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.Electrical.Database;
using Autodesk.Electrical.SharedControl;
using AceMgdUtils;
using System.IO.Packaging;

namespace Autodesk.Electrical.AceCatalogBrowser
{
    /// <summary>
    ///  This is a application specific host class for AssociateSymbol
    /// </summary>
    class AssociateSymbolAceHost : AssociateSymbolHost
    {
        /// <summary>
        ///  Determines user iinput decision as cancel or not
        /// </summary>
        /// <param name="choice">input c-value indicating user decision</param>
        /// <returns>true if user canceled the operation</returns>
        protected override bool IsCancel(int choice)
        {
            return choice == 2; 
           
        }

        /// <summary>
        /// A-E specific input decision to indicate User said Yes
        /// </summary>
        /// <param name="choice">input decision</param>
        /// <returns>true if choice indicates as yes</returns>
        protected override bool IsYes(int choice)
        {
            return  (choice == 1001); 
            
        }
        /// <summary>
        /// A-E specific input decision to indicate User said No
        /// </summary>
        /// <param name="choice">input decision</param>
        /// <returns>true if choice indicates as no</returns>
        protected override bool IsNo(int choice)
        {
            return (choice == 1002);
        }

        /// <summary>
        /// A-E specific implementation to add symbols to ACCDB database
        /// </summary>
        /// <param name="catalogItemInfo">input catalog item for which symbols are registered</param>
        /// <param name="symbolNames">input symbol names</param>
        protected override void AddSymbolNames(RowInfo catalogItemInfo, IList<string> symbolNames)
        {
            // Every override here works on the store of the shared CatalogGridViewModel. That is
            // the file ApplyActiveProjectSettingsInternal last assigned to it.
            CatalogGridViewModel catalogGridModel = CatalogGridViewModel.GetInstance(true);
            AccessDbCatalogStore catalogStore = catalogGridModel.CatalogStore;
            // A catalog item is keyed by (Mfg, CatalogNum, AssemblyCode). GetAssociatedSymbolNames
            // and SkipAssociation use the same triple.
            catalogStore.add2dBlockNames(catalogItemInfo.FamilyName, new CatalogItemID(catalogItemInfo.Mfg, catalogItemInfo.CatalogNum, catalogItemInfo.AssemblyCode), symbolNames, null, catalogGridModel.CurCatalogView);
 
        }


        /// <summary>
        /// A-E specific implementation to get dictionary from ACCDB cache
        /// </summary>
        /// <param name="catName">catalog item name</param>
        /// <param name="catId">catlog id</param>
        /// <returns>dictionary of block names</returns>
        protected override OrderedDictionary GetSymbolsDict(string catName, CatalogItemID catId)
        {
            CatalogGridViewModel catalogGridModel = CatalogGridViewModel.GetInstance(true);
            AccessDbCatalogStore catalogStore = catalogGridModel.CatalogStore;
            OrderedDictionary dict = null;
            // The found/not-found result is not checked. Callers get whatever the store puts into
            // dict.
            catalogStore.get2dBlockNames(catName, catId, out dict);
            return dict;
        }

        /// <summary>
        /// A-E specific implementation to update ACCDB cache
        /// </summary>
        /// <param name="catName">catalog item name</param>
        /// <param name="catId">catalog id</param>
        /// <param name="blockName">block name</param>
        /// <param name="viewForUpdate">data view recieved from ACDB</param>
        protected override void UpdateCachedDataView(string catName, CatalogItemID catId, string blockName, DataView viewForUpdate)
        {
            CatalogGridViewModel catalogGridModel = CatalogGridViewModel.GetInstance(true);
            AccessDbCatalogStore catalogStore = catalogGridModel.CatalogStore;

            // same stays false when no view is passed, so in that case only the cached table is
            // updated.
            bool same = false;
            DataTable cachedTable = catalogStore.getCachedTable();
            if (viewForUpdate != null)
            {
                catalogStore.updateCachedSymbolNames(catName, catId, true, blockName, viewForUpdate);
                 // If the passed view wraps the cached table itself, the second update below is
                 // skipped, so one table is never updated twice.
                 same = viewForUpdate.Table == cachedTable;
            }

            // With no cached table and no view, nothing is updated.
            if (cachedTable != null && !same)
            {
                catalogStore.updateCachedSymbolNames(catName, catId, true, blockName, cachedTable.AsDataView());
            }
        }


        /// <summary>
        /// A-E specific implementation to populate data structure for block names from ACCDB
        /// </summary>
        /// <param name="catalogItemInfo">input catalog item for which symbols are to be retrieved</param>
        /// <param name="symbolNames">dictionary of block names</param>
        /// <returns>returns true if any block name is found</returns>
        protected override bool GetAssociatedSymbolNames(RowInfo catalogItemInfo, out OrderedDictionary symbolNames)
        {
            CatalogGridViewModel catalogGridModel = CatalogGridViewModel.GetInstance(true);
            AccessDbCatalogStore catalogStore = catalogGridModel.CatalogStore;
            return catalogStore.get2dBlockNames(catalogItemInfo.FamilyName,
                new CatalogItemID(catalogItemInfo.Mfg, catalogItemInfo.CatalogNum, catalogItemInfo.AssemblyCode),  out symbolNames);
        }
        /// <summary>
        /// A-E specific implementation to skip association for the current selected catalog from CATALOG BROWSER
        /// This is required to ensure that the CATALOG BROWSER shows the command name on reopening
        /// </summary>
        /// <param name="catalogItemInfo">input catalog item</param>
        /// <returns>true if current command from CATALOG BROWSER</returns>
        protected override bool SkipAssociation(RowInfo catalogItemInfo)
        {
            // All three key parts are compared ignoring case. With no active command item,
            // association is never skipped.
            return (m_activeCommandCatalogInfo != null &&
            m_activeCommandCatalogInfo.Mfg.Equals(catalogItemInfo.Mfg, StringComparison.CurrentCultureIgnoreCase) &&
            m_activeCommandCatalogInfo.CatalogNum.Equals(catalogItemInfo.CatalogNum, StringComparison.CurrentCultureIgnoreCase) &&
            m_activeCommandCatalogInfo.AssemblyCode.Equals(catalogItemInfo.AssemblyCode, StringComparison.CurrentCultureIgnoreCase));
           
  
        }
        /// <summary>
        /// Override to get the list of names of associated symbols
        /// </summary>
        /// <param name="catalogItemInfo">the input catalog data for which symbol names are to be retrieved</param>
        /// <param name="symbolInfo">data structure holding the user choices</param>
        /// <param name="associateBothOrientation">flag indicating the users request whether only same oroientation or both orientaions of a symbol name to be queried</param>
        /// <returns>List of symbol names associated with the input catalog item</returns>
        protected override IList<string> GetSymbolNames(RowInfo catalogItemInfo, SymbolData symbolInfo, bool associateBothOrientation)
        {
            // The other orientation is added only when the base returns exactly one name and the
            // symbol is not a command.
            IList<string> symbolNames = base.GetSymbolNames(catalogItemInfo, symbolInfo, associateBothOrientation);
            //if the user asked for both orientations, also add the symbol name of the other orientation
            if (symbolNames.Count == 1 && !symbolInfo.IsCommand)
            {
                if (associateBothOrientation)
                {
                    string symbolName = symbolNames[0];
                    string otherSymbolName = null;
                    // Only the first letter is swapped and the rest is kept, e.g. "HPB11" gives
                    // "VPB11". Names starting with any other letter get no partner.
                    switch (symbolName.ToUpper()[0])
                    {
                        case 'H':
                            otherSymbolName = "V" + symbolName.Substring(1);
                            break;
                        case 'V':
                            otherSymbolName = "H" + symbolName.Substring(1);
                            break;
                    }
                    if (!string.IsNullOrEmpty(otherSymbolName))
                    {
                        // This adds to the list the base returned, so that list must allow Add.
                        symbolNames.Add(otherSymbolName);
                    }
                }
            }
            return symbolNames;
        }

        /// <summary>
        /// A-E specific implementation to configure the singleton data structures
        /// specially CateGridViewModel that implements search in access DB 
        /// does not use wiring of databse path based on change of project file
        /// hence necessity to overload to configure using A-E specifc settings
        /// </summary>
        protected override void ApplyActiveProjectSettingsInternal()
        {
            CatalogGridEnv catalogEnv = GetCatalogGridEnv();
            CatalogGridViewModel catalogGridModel = CatalogGridViewModel.GetInstance(true);
            catalogGridModel.CatalogEnvironment = catalogEnv;

            AccessDbCatalogStore catalogStore = catalogGridModel.CatalogStore;
            string fullPath = catalogGridModel.GetDatabasePath(true);

            // If the path is empty or the file is missing, the store keeps its previous file.
            if (!string.IsNullOrEmpty(fullPath) && File.Exists(fullPath))
                catalogStore.FileName = fullPath;
        }

        private CatalogGridEnv GetCatalogGridEnv()
        {
            CatalogGridEnv cge = new CatalogGridEnv();
            cge.ModeType = Mode.Castor;
            
            string libpath = String.Empty;
            ProjectUtil.GetProjectSetting(GblProjSetIndex.GBL_AL_LIBRARIES, ref libpath);
            
            int miscCatPref = 0;
            string secondaryDbProjSettings = String.Empty;

            ProjectUtil.GetProjectSetting(GblProjSetIndex.GBL_PRJ_CATALOG_OVRD, ref miscCatPref);
            // The override file name is read only when the override setting is 1. Otherwise the
            // secondary path stays empty.
            if (miscCatPref == 1)
                ProjectUtil.GetProjectSetting(GblProjSetIndex.GBL_PRJ_CATALOG_OVRD_FN, ref secondaryDbProjSettings);

            int secondryDatabaseOptions = 0;
            ProjectUtil.GetProjectSetting(GblProjSetIndex.GBL_PRJ_SEC_DATABASE, ref secondryDatabaseOptions);

            // Although Acad Splat Dialog does not have Misc related (secondary DB) support, 
            // still, go ahead and retrieve these properties and pass it along in CatalogGridEnv, as is needed in SaveDefaultDwgSettingsAsProjectSettings Splat support
            cge.PrimaryDbFullPath = LispUtil.getCatalogFile();
            cge.SecondaryDbFullPath = secondaryDbProjSettings;
            // The project setting is cast as is, so any stored integer becomes an enum value.
            cge.SecondaryDatabaseOptions = (CatalogGridEnv.SecDbMode)secondryDatabaseOptions;
            // The misc preference is always Default here, whatever the project setting holds.
            cge.MiscCatPreference = CatalogGridEnv.MiscCatMode.Default;
            cge.LibraryFullPaths = AceCatalogBrowser.Util.ParseLibPaths(libpath);
            cge.IsInventorMode = false;
            cge.IsDisplay2DSymbols = true;
            // Search here, whereas CatalogControl.GetCatalogGridEnv uses Anywhere.
            cge.DwgFileSearchMode = CatalogGridEnv.FileSearchMode.Search;
            cge.CatalogLookupData = null
;
            cge.TemplateDbFullPath = null;
            return cge;
        }

        /// <summary>
        /// this is needed to keep track that we are not associating the current input catalog
        /// due to switching out of command
        /// </summary>
        private RowInfo m_activeCommandCatalogInfo;
        /// <summary>
        /// get and set the m_activeCommandCatalogInfo property on when updating this catalog browser's active command
        /// </summary>
        public static RowInfo ActiveCommandCatalogInfo
        {
            get
            {
                // When the registered host is another type, get returns null and set does nothing.
                if (!(AssociateSymbolHost.Instance is AssociateSymbolAceHost))
                    return null;
                return ((AssociateSymbolAceHost)AssociateSymbolHost.Instance).m_activeCommandCatalogInfo;
            }
            set
            {
                if (AssociateSymbolHost.Instance is AssociateSymbolAceHost)
                    ((AssociateSymbolAceHost)AssociateSymbolHost.Instance).m_activeCommandCatalogInfo = value;
            }
        }

        /// <summary>
        /// This is the enums currently supported in the serial arguments
        /// </summary>
        private enum ArgsIndex
        {
            /// <summary>
            /// These are the argument positions of (AEAssociateSymbol family mfg catalog assycode
            /// symbolpath).
            /// </summary>
            Family=0, /*RTSTR*/
            Manufacturer =1,    /*RTSTR*/
            CatalogNumber =2,   /*RTSTR*/
            AssemblyCode =3,    /*RTSTR*/
            SymbolPath = 4, /*RTSTR*/
        }

        //function called from AutoCAD Electrical for associating symbol
        [LispFunction("AEAssociateSymbol")]
// ReSharper disable once InconsistentNaming
        public static ResultBuffer AssociateSymbol(ResultBuffer args)
        {
            ResultBuffer returnBuff = null;
            if (args == null)
                return returnBuff;

            TypedValue[] argsArr = args.AsArray();
            if (argsArr == null)
                return returnBuff;
            int argCount = argsArr.Length;
            // Anything other than exactly five strings returns null, which LISP receives as nil.
            if ((argCount == 5) &&
                (argsArr[0].TypeCode == (int)LispDataType.Text) &&
                (argsArr[1].TypeCode == (int)LispDataType.Text) &&
                (argsArr[2].TypeCode == (int)LispDataType.Text) &&
                (argsArr[3].TypeCode == (int)LispDataType.Text) &&
                (argsArr[4].TypeCode == (int)LispDataType.Text))
            {
                RowInfo rowInfo = new RowInfo();
                rowInfo.FamilyName = argsArr[(int)ArgsIndex.Family].Value as string;
                rowInfo.Mfg = argsArr[(int)ArgsIndex.Manufacturer].Value as string;
                rowInfo.CatalogNum = argsArr[(int)ArgsIndex.CatalogNumber].Value as string;
                rowInfo.AssemblyCode = argsArr[(int)ArgsIndex.AssemblyCode].Value as string;

                // The last argument becomes the symbol name, with no file path.
                SymbolData symbolInfo = new SymbolData(argsArr[(int)ArgsIndex.SymbolPath].Value as string, null);

                // The result of Associate is not checked, so T is returned whenever the five
                // arguments are valid.
                Associate(rowInfo, symbolInfo, null, null, false);

                returnBuff = new ResultBuffer();
                returnBuff.Add(new TypedValue((int)LispDataType.T_atom)); //T for true
            }

            return returnBuff;
        }

    }
}

/*
 * Holds the table names, column names, column widths and schema version strings that the project
 * database code builds its SQL from, plus three lookup collections built from them.
 * WdMAttrNamesToFileTimeColumn ties a WD_M attribute name to the FILETIME column and width that
 * hold the same value. WdMDataParameters gives name, type and size triples for WD_M columns, and
 * UniqueFileTimeColumn lists FILETIME columns that are not reached through that attribute mapping.
 */
using System.Collections.Generic;

namespace Autodesk.Electrical.Data
{
	/// <summary>
    ///  Constants for Accessing project aal database values.
    /// </summary>
    static class DBProjectDataConstants
    {
	    #region Table Names
		/// <summary>
		/// DATAMODEL is checked by name against the set of objects to create in
		/// DBProjectDataInternal, so its value must equal the name that the schema script's
		/// statements yield.
		/// </summary>
		public const string TableDataModel = "DATAMODEL";
		public const string TableFileTime = "FILETIME";
		public const string TableWdM = "WD_M";
		public const string TablePDSDwgIndex = "PDS_DWGINDEX";
		public const string TableWFRM2ALL = "WFRM2ALL";
		public const string TableWIREFRM2_S = "WIREFRM2_S";
		public const string TableWNETLST =  "WNETLST";
		public const string TablePDSSettings = "PDS_SETTINGS";
		#endregion // Table Names
		#region Column Names
		/// <summary>
		/// BuildDateTimeInsertQuery fills VERSION, DESCRIPTION and CREATIONTIME, and UpdateDatabase
		/// later stamps UPDATETIME on the rows it selects.
		/// </summary>
		public const string DataModelColumnVersion = "VERSION";
		public const string DataModelColumnDescription = "DESCRIPTION";
		public const string DataModelColumnCreationTime = "CREATIONTIME";
		public const string DataModelColumnUpdateTime = "UPDATETIME";
		
		/// <summary>
		/// FILETIME and WD_M key drawings by DWGIX, while PDS_DWGINDEX below spells it DWGIDX; the
		/// two rename helpers each use their own table's spelling.
		/// </summary>
		public const string FileTimeColumnDwgIndex = "DWGIX";
		public const string FileTimeColumnStamp = "STAMP";
		public const string FileTimeColumnDwgName = "DWGNAME";
		public const string FileTimeColumnSheet = "SH";
		public const string FileTimeColumnSheetDwgName = "SHDWGNAM";
		public const string FileTimeColumnIecProj = "IEC_P";
		public const string FileTimeColumnIecInst = "IEC_I";
		public const string FileTimeColumnIecLoc = "IEC_L";
		public const string FileTimeColumnAltXRefFmt = "ALTXREFFMT";
		public const string FileTimeColumnWdLev = "WDLEV";
		public const string FileTimeColumnOffsetX = "PNL_X";
		public const string FileTimeColumnOffsetY = "PNL_Y";
		public const string FileTimeColumnOffsetZ = "PNL_Z";
		public const string FileTimeColumnWdMHD = "WD_M_HDL";
		public const string FileTimeColumnWStamp = "WSTAMP";

		public const string PDSDwgIndexColumnDwgIndex = "DWGIDX";
		public const string PDSDwgIndexColumnDwgName = "DWGNAME";
		public const string PDSDwgIndexColumnDwgCrc = "DWGCRC";

		public const string WdMColumnDwgIndex = "DWGIX";
		public const string WdMColumnAttrName = "ATTR_NAME";
		public const string WdMColumnAttrHdl = "ATTR_HDL";
		public const string WdMColumnAttrVal = "ATTR_VAL";

		public const string PrimitiveColumnDwgIndex = "DWGIX";
        public const string IsComponent = "ISCMP";

        /// <summary>
        /// These are widths for the FILETIME text columns fed from WD_M attributes, and each is
        /// paired with its column name in WdMAttrNamesToFileTimeColumn.
        /// </summary>
        public const int FileTimeColumnSheetLength = 12;
		public const int FileTimeColumnSheetDwgNameLength = 40;
		public const int FileTimeColumnIecProjLength = 16;
		public const int FileTimeColumnIecInstLength = 255;
		public const int FileTimeColumnIecLocLength = 255;
		public const int FileTimeColumnAltXRefFmtLength = 16;

		public const string WFRM2ALLColumnDwgIndex1 = "DWGIX1";
		public const string WFRM2ALLColumnDwgIndex2 = "DWGIX2";

        public const string PDSSettingsColumnSetting = "SETTING";
        public const string PDSSettingsColumnValue = "VALUE";

        public const string FileTimeWStampQuestionMark = "???";

		/// <summary>
		/// This value is written into DATAMODEL.VERSION whenever a new DATAMODEL row is inserted,
		/// so an updated database gains a row carrying it.
		/// </summary>
		public const string DataSchemaVersion = "14.1.0.2";
		public const string DataSchemaVersionName = "AutoCAD Electrical 2025 Project Database Schema";
        /// <summary>
        /// For example, the WD_M attribute "IEC_INST" resolves to ("IEC_I", 255). Keys use the
        /// default case-sensitive comparer, so "sheet" is not found.
        /// </summary>
        public static readonly Dictionary<string, (string, int)> WdMAttrNamesToFileTimeColumn =
		new Dictionary<string, (string, int)>()
		{
			{"SHEET", (FileTimeColumnSheet, FileTimeColumnSheetLength) },
			{"SHEETDWGNAME", (FileTimeColumnSheetDwgName, FileTimeColumnSheetDwgNameLength) },
			{"IEC_PROJ", (FileTimeColumnIecProj, FileTimeColumnIecProjLength) },
			{"IEC_INST", (FileTimeColumnIecInst, FileTimeColumnIecInstLength) },
			{"IEC_LOC",  (FileTimeColumnIecLoc, FileTimeColumnIecLocLength) },
			{"ALT_XREFFMT",  (FileTimeColumnAltXRefFmt, FileTimeColumnAltXRefFmtLength) }
		};


		/// <summary>
		/// The tuples have the (name, DataType, size) shape that ExtractParametersFromDataObjects
		/// produces. The value column is the long text type, with -1 in place of a width.
		/// </summary>
		public static readonly List<(string, DataType, int)> WdMDataParameters = new List<(string, DataType, int)>
	    {
			(WdMColumnAttrName, DataType.kVarChar, 64),
		    (WdMColumnAttrHdl, DataType.kVarChar, 18),
		    (WdMColumnAttrVal, DataType.kLongVarChar, -1)
		};

        /// <summary>
        /// These are the FILETIME columns outside WdMAttrNamesToFileTimeColumn: index, stamp, name,
        /// level, the three panel offsets and the WD_M handle.
        /// </summary>
        public static readonly List<string> UniqueFileTimeColumn = new List<string>()
        {
            FileTimeColumnDwgIndex,
            FileTimeColumnStamp,
            FileTimeColumnDwgName,
            FileTimeColumnWdLev,
            FileTimeColumnOffsetX,
            FileTimeColumnOffsetY,
            FileTimeColumnOffsetZ,
            FileTimeColumnWdMHD
        };
#endregion
    }
}

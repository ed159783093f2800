/*
 * Gathers the string names of project store tables and their columns, plus the code values some
 * columns hold, as constants grouped into one class per table or value set. The classes hold no
 * state and no logic. Derived classes such as ProjectStoreTerminalAttributes inherit their base's
 * constants, so component column names can also be reached through the terminal class. Several
 * tables reuse the same column name, such as DWGIX and HDL, and several value sets reuse the same
 * code string, so a value only has meaning together with the table and column it came from.
 */
namespace Autodesk.Electrical.Data
{
    #region Project Tables
    public class ProjectStoreTables
    {
        /// <summary>
        /// Schematic Cross-Reference Table Name
        /// </summary>
        public const string kComponents = "COMP";
        /// <summary>
        /// Panel counterpart of kComponents, kept as a separate table name.
        /// </summary>
        public const string kPanelComponents = "PNLCOMP"; // In Panel Server

        /// <summary>
        /// List of Drawings Table Name
        /// </summary>
        public const string kDrawings = "PDS_DWGINDEX";
        /// <summary>
        /// Drawing properties sit in this table as name and value rows, whose columns are listed in
        /// ProjectStoreDrawingPropertyAttributes.
        /// </summary>
        public const string kDrawingProperties = "WD_M";

        /// <summary>
        /// Project Properties Table Name
        /// </summary>
        public const string kProjectProperties = "PDS_SETTINGS";

        /// <summary>
        /// Network Signals Table Name
        /// </summary>
        public const string kSignals = "SIG";

        /// <summary>
        /// The pin columns are listed in ProjectStoreComponentPinAttributes.
        /// </summary>
        public const string kComponentPins = "COMPPINS";
        public const string kPlcIO = "PLCIO";

        /// <summary>
        /// The terminal column set is ProjectStoreTerminalAttributes, which also includes every
        /// component column.
        /// </summary>
        public const string kTerminals = "TERMS";
        public const string kPanelTerminals = "PNLTERM"; // In Panel Server

        /// <summary>
        /// The columns of FILETIME, WFRM2ALL and WIRETYPE are listed in the Additional
        /// Tables/Attributes region.
        /// </summary>
        public const string kFileTime = "FILETIME";
        public const string kWireFromToAll = "WFRM2ALL";
        public const string kWireType = "WIRETYPE";
    }
    #endregion

    #region Project Table Attributes
    /// <summary>
    /// The drawing table spells its index column DWGIDX, while the other tables shown spell their
    /// drawing index column DWGIX, so the two constants are not interchangeable.
    /// </summary>
    public class ProjectStoreDrawingAttributes
    {
        /// <summary>
        /// Drawing Name Attribute
        /// </summary>
        public const string kDwgName = "DWGNAME";
        /// <summary>
        /// Drawing Index Attribute
        /// </summary>
        public const string kDwgIndex = "DWGIDX";
    }

    /// <summary>
    /// Project settings are kept as SETTING and VALUE pairs;
    /// ProjectStoreProjectPropertyAttributeValues holds one known pair.
    /// </summary>
    public class ProjectStoreProjectPropertyAttributes
    {
        /// <summary>
        /// Setting Name
        /// </summary>
        public const string kProjectPropName = "SETTING";

        /// <summary>
        /// Setting Value
        /// </summary>
        public const string kProjectPropVal = "VALUE";
    }

    public class ProjectStoreDrawingPropertyAttributes
    {
        public const string kDwgIndex = "DWGIX";

        /// <summary>
        /// Each row is one name and value pair; the known names are in
        /// ProjectStoreDrawingPropertyAttributeValues.
        /// </summary>
        public const string kDwgPropName = "ATTR_NAME";

        public const string kDwgPropVal = "ATTR_VAL";
    }

    /// <summary>
    /// Component column names; terminals reuse and extend this set through inheritance.
    /// </summary>
    public class ProjectStoreComponentAttributes
    {
        /// <summary>
        /// Drawing Index
        /// </summary>
        public const string kDwgIndex = "DWGIX";
        /// <summary>
        /// Installation Code
        /// </summary>
        public const string kInstallation = "INST";
        /// <summary>
        /// Location
        /// </summary>
        public const string kLocation = "LOC";
        /// <summary>
        /// Tag Name of Equipment
        /// </summary>
        public const string kTagName = "TAGNAME";
        /// <summary>
        /// Entity Handle
        /// </summary>
        public const string kEntityHandle = "HDL";
        public const string kRef = "REF";
        /// <summary>
        /// Relative level of parent/child
        /// </summary>
        public const string kPar1_Chld2 = "PAR1_CHLD2";
        public const string kContact = "CONTACT";
        public const string kWDType = "WDTYPE";
        public const string kManufacturer = "MFG";
        /// <summary>
        /// Catalog Number
        /// </summary>
        public const string kCatalogNumber = "CAT";
        public const string kAssemblyCode = "ASSYCODE";
        public const string kDesc1 = "DESC1";
        public const string kDesc2 = "DESC2";
        public const string kDesc3 = "DESC3";
        public const string kItem = "ITEM";
        public const string kRating1 = "RATING1";
        public const string kRating2 = "RATING2";
        /// <summary>
        /// Wd Block Name
        /// </summary>
        public const string kWDBlockName = "WDBLKNAM";
        /// <summary>
        /// Catalog Category Name
        /// </summary>
        public const string kCatalogCategory = "*CATALOGCATEGORY";
        /// <summary>
        /// A separate name from kCatalogCategory; the two strings differ only by its leading
        /// asterisk.
        /// </summary>
        public const string kCategory = "CATEGORY";
        public const string kDispName = "DISPNAME";

    }

    // Signal attributes
    public class ProjectStoreSignalAttributes
    {
        /// <summary>
        /// Shares DWGIX, HDL and REF with the component table; the TYP codes are in
        /// ProjectStoreSignalAttributeValues.
        /// </summary>
        public const string kDwgIndex = "DWGIX";
        public const string kSignalCode = "SIGCODE";
        public const string kEntityHandle = "HDL";
        public const string kRef = "REF";
        public const string kType = "TYP";
    }

    // Terminal attributes
    public class ProjectStoreTerminalAttributes : ProjectStoreComponentAttributes
    {
        public const string kTagstrip = "TAGSTRIP";
        /// <summary>
        /// Terminal Number
        /// </summary>
        public const string kTermNumber = "TERM";
        /// <summary>
        /// Level style
        /// </summary>
        public const string kTermLevel = "LNUMBER";
        /// <summary>
        /// Jumper Term info
        /// </summary>
        public const string kLinkTerm = "LINKTERM";
        public const string kStripSequence = "STRIPSEQ";
        public const string kWireNumber = "WIRENO";
        public const string kLevelLabel = "LABEL";
        public const string kLevelInternalPinName = "PINL";
        public const string kLevelExternalPinName = "PINR";
        /// <summary>
        /// The TERMFLAG codes live in ProjectStoreTerminalAttributeValue, the singular-named class,
        /// not in ProjectStoreTerminalAttributeValues.
        /// </summary>
        public const string kTermFlag = "TERMFLAG";
    }

    public class ProjectStoreTerminalAttributeValue
    {
        /// <summary>
        /// The only TERMFLAG code defined here.
        /// </summary>
        public const string kTermFlag_UseWireNo = "0";
    }
    #endregion

    #region Values for string type attributes
    public class ProjectStoreComponentAttributeValues
    {
        public const string kPar1Chld2_Parent = "1";
        public const string kPar1Chld2_Child = "2";
        public const string kCategory_PLCIO = "P";
        public const string kCategory_BasicConnector = "J";
        /// <summary>
        /// kCategory_ParametricConnector, kPar1Chld2_Child and kCategory_Term_DummySchematic all
        /// use the string 2, so a 2 has to be read by its column and table.
        /// </summary>
        public const string kCategory_ParametricConnector = "2";
        public const string kCategory_Cable = "C";
    }

    public class ProjectStoreTerminalAttributeValues : ProjectStoreComponentAttributeValues
    {
        /// <summary>
        /// Inherits the component category codes, so one class exposes both the component and the
        /// terminal CATEGORY codes; only 1, 2, 3 and T are terminal-specific.
        /// </summary>
        public const string kCategory_Term_Schematic = "1";
        public const string kCategory_Term_DummySchematic = "2";
        public const string kCategory_Term_Accessory = "3";
        public const string kCategory_Term_Tabular = "T";
    }
    
    public class ProjectStoreProjectPropertyAttributeValues
    {
        /// <summary>
        /// A SETTING of IECmode with a VALUE of 1 represents IEC mode switched on.
        /// </summary>
        public const string kSetting_IECmode = "IECmode";
        public const string kValue_IECmode_TRUE = "1";
    }

    public class ProjectStoreDrawingPropertyAttributeValues
    {
        /// <summary>
        /// Property names held in the ATTR_NAME column of the drawing property rows.
        /// </summary>
        public const string kATTRNAME_IEC_INST = "IEC_INST";
        public const string kATTRNAME_IEC_LOC = "IEC_LOC";
        public const string kATTRNAME_IEC_PROJ = "IEC_PROJ";
        public const string kATTRNAME_SHEET = "SHEET";
        public const string kATTRNAME_DWGNAME = "SHEETDWGNAME";
        public const string kATTRNAME_XREFFMT = "XREFFMT";
        public const string kATTRNAME_ALT_XREFFMT = "ALT_XREFFMT";
        public const string kATTRNAME_XREF_TXTBTWN = "XREF_TXTBTWN";
    }

    public class ProjectStoreSignalAttributeValues
    {
        /// <summary>
        /// S and D mark source and destination, and A and B are their standalone forms.
        /// </summary>
        public const string kTyp_Source = "S";
        public const string kTyp_Destination = "D";
        public const string kTyp_SourceStandalone = "A";
        public const string kTyp_DestinationStandalone = "B";
    }

    public class ProjectStoreComponentPinAttributes
    {
        /// <summary>
        /// Same DWGIX and HDL names as the component table, so the same constants serve both.
        /// </summary>
        public const string kDwgIndex = "DWGIX";
        public const string kEntityHandle = "HDL";
        public const string kTerm = "TERM";
        public const string kTermCode = "TERMCODE";
        public const string kXTermHdl = "XTERMHDL";
        public const string kTermDesc = "TERMDESC";
        public const string kAddress = "ADDR";
    }

    #endregion

    #region Additional Tables/Attributes
    public class ProjectStoreFileTimeAttributes
    {
        public const string kDwgIndex = "DWGIX";
        public const string kStamp = "STAMP";
    }

    public class ProjectStoreWireFromToAllAttributes
    {
        public const string kDwgIndex1 = "DWGIX1";
        public const string kDwgIndex2 = "DWGIX2";
        public const string kNamHdl1  = "NAMHDL1";
        public const string kNamHdl2 = "NAMHDL2";
        public const string kXTermHdl1 = "XTERMHDL1";
        public const string kXTermHdl2 = "XTERMHDL2";
        public const string kWireNo = "WIRENO";
        public const string kCable = "CBL";
        public const string kColor = "CBL_WCLR";
        public const string kCableDwgIndex = "CBL_DWGIX";
        public const string kCableHdl = "CBL_HDL";
        public const string kLayerName1 = "WLAY1";
        public const string kLayerName2 = "WLAY2";
        public const string kPin1 = "PIN1";
        public const string kPin2 = "PIN2";
        public const string kTermDesc1 = "TERMDESC1";
        public const string kTermDesc2 = "TERMDESC2";
    }

    public class ProjectStoreWireFromToAllAttributeValues
    {
        public const string kTermDesc_Internal = "I";
        public const string kTermDesc_External = "E";
    }

    public class ProjectStoreConnectorTypes            
    {
        // PinName is between; 
        //   connector is parent
        //   connector is always DummyTerm
        //   accessory or parametric connector might be child
        // DescName1 is used to check the type, PlugGroup or JackGroup 

        /// <summary>
        /// Plug Group
        /// </summary>
        public const string kConnector_Plug = "P"; 
        /// <summary>
        /// Jack Group
        /// </summary>
        public const string kConnector_Jack = "J";
    }

    public class ProjectStoreWireTypeAttributes
    {
        public const string kDwgIndex = "DWGIX";
        public const string kLayerName = "LAYNAME";
        /// <summary>
        /// The wire color column here is WIRECOLOR, unlike CBL_WCLR in WFRM2ALL.
        /// </summary>
        public const string kColor = "WIRECOLOR";
        public const string kGauge = "WIRESIZE";
    }
    #endregion
}

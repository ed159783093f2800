/*
 * Declares enums that each pair a name string, given by EnumMapping, with a list of fields, where
 * every member carries an EnumValueMapping of field name, DataType and size. No member is given an
 * explicit value, so C# numbers each enum's members 0, 1, 2 and so on in declaration order. Any
 * code that stores, sends or compares those numbers therefore depends on the order written here.
 * Many field names recur across enums, such as TAGNAME, HDL, REF, MFG, CAT, INST, LOC and RATING1
 * to RATING12. Most keep the same DataType and size everywhere, but a few, such as CATEGORY,
 * WIRENO and TERM, differ from enum to enum.
 */
namespace Autodesk.Electrical.Data.ProjectPrimitives
{
    /// <summary>
    /// Component's members take ordinals by position: kPar1Chld2 is 0, kFamily 1, kTagname 2, and
    /// kRating1 is 16 after the three DESC fields, REF, MFG, CAT, ASSYCODE, the three MAX fields,
    /// CONTACT, INST and LOC. Inserting a member anywhere above the end shifts every later number.
    /// </summary>
    [
        EnumMapping("COMP")
    ]
    public enum Component
    {
        /// <summary>
        /// The mapped string and the member name are spelled differently. Look up a field by the
        /// string in the attribute, not by the member name.
        /// </summary>
        [EnumValueMapping("PAR1_CHLD2", DataType.kVarChar, 3)]
        kPar1Chld2,

        [EnumValueMapping("FAMILY", DataType.kVarChar, 8)]
        kFamily,

        /// <summary>
        /// TAGNAME is 255 wide here and in every other enum that maps it.
        /// </summary>
        [EnumValueMapping("TAGNAME", DataType.kVarChar, 255)]
        kTagname,

        [EnumValueMapping("DESC1", DataType.kVarChar, 60)]
        kDesc1,

        [EnumValueMapping("DESC2", DataType.kVarChar, 60)]
        kDesc2,

        [EnumValueMapping("DESC3", DataType.kVarChar, 60)]
        kDesc3,

        [EnumValueMapping("REF", DataType.kVarChar, 12)]
        kRef,

        [EnumValueMapping("MFG", DataType.kVarChar, 24)]
        kManufacturer,

        [EnumValueMapping("CAT", DataType.kVarChar, 60)]
        kCatalogNumber,

        [EnumValueMapping("ASSYCODE", DataType.kVarChar, 60)]
        kAssemblyCode,

        /// <summary>
        /// MAXNO, MAXNC, MAXNONC and MAXTYPE4 are all three-character kVarChar, so any count in
        /// them is held as text.
        /// </summary>
        [EnumValueMapping("MAXNO", DataType.kVarChar, 3)]
        kMaxNo,

        [EnumValueMapping("MAXNC", DataType.kVarChar, 3)]
        kMaxNc,

        [EnumValueMapping("MAXNONC", DataType.kVarChar, 3)]
        kMaxNonc,

        [EnumValueMapping("CONTACT", DataType.kVarChar, 16)]
        kContact,

        [EnumValueMapping("INST", DataType.kVarChar, 255)]
        kInstallation,

        [EnumValueMapping("LOC", DataType.kVarChar, 255)]
        kLocation,

        /// <summary>
        /// RATING1 to RATING12 run in order as a block of twelve 60-character fields. The same
        /// block appears in PanelComponent, PanelTerminal and Terminal.
        /// </summary>
        [EnumValueMapping("RATING1", DataType.kVarChar, 60)]
        kRating1,

        [EnumValueMapping("RATING2", DataType.kVarChar, 60)]
        kRating2,

        [EnumValueMapping("RATING3", DataType.kVarChar, 60)]
        kRating3,

        [EnumValueMapping("RATING4", DataType.kVarChar, 60)]
        kRating4,

        [EnumValueMapping("RATING5", DataType.kVarChar, 60)]
        kRating5,

        [EnumValueMapping("RATING6", DataType.kVarChar, 60)]
        kRating6,

        [EnumValueMapping("RATING7", DataType.kVarChar, 60)]
        kRating7,

        [EnumValueMapping("RATING8", DataType.kVarChar, 60)]
        kRating8,

        [EnumValueMapping("RATING9", DataType.kVarChar, 60)]
        kRating9,

        [EnumValueMapping("RATING10", DataType.kVarChar, 60)]
        kRating10,

        [EnumValueMapping("RATING11", DataType.kVarChar, 60)]
        kRating11,

        [EnumValueMapping("RATING12", DataType.kVarChar, 60)]
        kRating12,

        [EnumValueMapping("BLOCK", DataType.kVarChar, 60)]
        kBlock,

        /// <summary>
        /// HDL is 18 characters. Every handle-style field in these enums uses that same size,
        /// including HDL1, HDL2, XTERMHDL, HDLPTR, WNUM_HDL, COMP_HDL, CABLE_HDL and CONNHDL.
        /// </summary>
        [EnumValueMapping("HDL", DataType.kVarChar, 18)]
        kEntityHandle,

        /// <summary>
        /// CATEGORY is one character here, in PanelComponent and in PanelTerminal. It is 4 in
        /// ComponentPins, PlcModule and PosList, 25 in PinList and 3 in PnlWDLev, so a value that
        /// fits one enum's CATEGORY may not fit another's.
        /// </summary>
        [EnumValueMapping("CATEGORY", DataType.kVarChar, 1)]
        kCategory,

        [EnumValueMapping("CNT", DataType.kVarChar, 10)]
        kCnt,

        [EnumValueMapping("UM", DataType.kVarChar, 10)]
        kUm,

        [EnumValueMapping("WDBLKNAM", DataType.kVarChar, 60)]
        kWDBlockName,

        [EnumValueMapping("ITEM", DataType.kVarChar, 12)]
        kItem,

        [EnumValueMapping("MAXTYPE4", DataType.kVarChar, 3)]
        kMaxType4,

        [EnumValueMapping("WDTAGALT", DataType.kVarChar, 255)]
        kWdTagAlt,

        [EnumValueMapping("WDTYPE", DataType.kVarChar, 4)]
        kWDType,

        [EnumValueMapping("XREFFLAG", DataType.kVarChar, 1)]
        kXrefFlag,

        /// <summary>
        /// COILPINS is one of the few fields typed kLongVarChar. In every such field the size
        /// argument is -1, and -1 never appears with kVarChar.
        /// </summary>
        [EnumValueMapping("COILPINS", DataType.kLongVarChar, -1)]
        kCoilPins,

        /// <summary>
        /// kFlags is last, so new members appended after it leave all existing ordinals unchanged.
        /// </summary>
        [EnumValueMapping("FLAGS", DataType.kVarChar, 10)]
        kFlags
    }

    /// <summary>
    /// ComponentLink holds only two handles, kEntityHandle1 = 0 and kEntityHandle2 = 1, each the
    /// same 18-character width as HDL.
    /// </summary>
    [
        EnumMapping("COMPLINK")
    ]
    public enum ComponentLink
    {
        [EnumValueMapping("HDL1", DataType.kVarChar, 18)]
        kEntityHandle1,

        [EnumValueMapping("HDL2", DataType.kVarChar, 18)]
        kEntityHandle2
    }

    /// <summary>
    /// ComponentPins maps the same TAGNAME string as Component but names the member kTagName with a
    /// capital N. Member spelling is not consistent across enums for one field.
    /// </summary>
    [
        EnumMapping("COMPPINS")
    ]
    public enum ComponentPins
    {
        [EnumValueMapping("TAGNAME", DataType.kVarChar, 255)]
        kTagName,

        [EnumValueMapping("TERM", DataType.kVarChar, 10)]
        kTerm,

        [EnumValueMapping("TERMDESC", DataType.kVarChar, 128)]
        kTermDesc,

        /// <summary>
        /// WIRENO is 80 characters here but 24 in PanelTerminal, PlcModule, Signal, Terminal and
        /// WireError.
        /// </summary>
        [EnumValueMapping("WIRENO", DataType.kVarChar, 80)]
        kWireNo,

        [EnumValueMapping("TERMCODE", DataType.kVarChar, 6)]
        kTermCode,

        [EnumValueMapping("HDL", DataType.kVarChar, 18)]
        kHdl,

        [EnumValueMapping("CATEGORY", DataType.kVarChar, 4)]
        kCategory,

        [EnumValueMapping("XTERMHDL", DataType.kVarChar, 18)]
        kXTermHdl,

        /// <summary>
        /// The XTERM_X, XTERM_Y and XTERM_Z coordinates are 20-character kVarChar. No field in
        /// these enums uses a numeric DataType, so positions and counts are all held as text.
        /// </summary>
        [EnumValueMapping("XTERM_X", DataType.kVarChar, 20)]
        kXTermX,

        [EnumValueMapping("XTERM_Y", DataType.kVarChar, 20)]
        kXTermY,

        [EnumValueMapping("XTERM_Z", DataType.kVarChar, 20)]
        kXTermZ,

        [EnumValueMapping("XTERMDATA", DataType.kVarChar, 40)]
        kXTermData,

        /// <summary>
        /// XPIN is 16 characters and closes the list at ordinal 12.
        /// </summary>
        [EnumValueMapping("XPIN", DataType.kVarChar, 16)]
        kXPin
    }

    /// <summary>
    /// Conduit maps CAT and ASSYCODE at the same size 60 as Component, but names the members kCat
    /// and kAssyCode instead of kCatalogNumber and kAssemblyCode.
    /// </summary>
    [
        EnumMapping("CONDUIT")
    ]
    public enum Conduit
    {
        [EnumValueMapping("TAGNAME", DataType.kVarChar, 255)]
        kTagName,

        [EnumValueMapping("SIZE", DataType.kVarChar, 24)]
        kSize,

        [EnumValueMapping("MFG", DataType.kVarChar, 24)]
        kManufacturer,

        [EnumValueMapping("CAT", DataType.kVarChar, 60)]
        kCat,

        [EnumValueMapping("ASSYCODE", DataType.kVarChar, 60)]
        kAssyCode,

        [EnumValueMapping("DESC1", DataType.kVarChar, 60)]
        kDesc1,

        [EnumValueMapping("DESC2", DataType.kVarChar, 60)]
        kDesc2,

        [EnumValueMapping("DESC3", DataType.kVarChar, 60)]
        kDesc3,

        [EnumValueMapping("HDL", DataType.kVarChar, 18)]
        kEntityHandle
    }

    /// <summary>
    /// Ladder holds just REFBEG and REFEND, both 12 characters, the same width REF has elsewhere.
    /// </summary>
    [
        EnumMapping("LADDERS")
    ]
    public enum Ladder
    {
        [EnumValueMapping("REFBEG", DataType.kVarChar, 12)]
        kRefBeg,

        [EnumValueMapping("REFEND", DataType.kVarChar, 12)]
        kRefEnd
    }

    /// <summary>
    /// PanelComponent shares most field strings with Component, but in a different order, so
    /// same-named members carry different numbers. kTagname is 1 here but 2 in Component, and kCnt
    /// is 9 here but 31 in Component. Casting a value from one enum to the other therefore changes
    /// which field it means.
    /// </summary>
    [
        EnumMapping("PNLCOMP")
    ]
    public enum PanelComponent
    {
        [EnumValueMapping("PAR1_CHLD2", DataType.kVarChar, 3)]
        kPar1Chld2,

        [EnumValueMapping("TAGNAME", DataType.kVarChar, 255)]
        kTagname,

        [EnumValueMapping("DESC1", DataType.kVarChar, 60)]
        kDesc1,

        [EnumValueMapping("DESC2", DataType.kVarChar, 60)]
        kDesc2,

        [EnumValueMapping("DESC3", DataType.kVarChar, 60)]
        kDesc3,

        [EnumValueMapping("REF", DataType.kVarChar, 12)]
        kRef,

        [EnumValueMapping("MFG", DataType.kVarChar, 24)]
        kManufacturer,

        [EnumValueMapping("CAT", DataType.kVarChar, 60)]
        kCatalogNumber,

        [EnumValueMapping("ASSYCODE", DataType.kVarChar, 60)]
        kAssemblyCode,

        [EnumValueMapping("CNT", DataType.kVarChar, 10)]
        kCnt,

        [EnumValueMapping("UM", DataType.kVarChar, 10)]
        kUm,

        [EnumValueMapping("INST", DataType.kVarChar, 255)]
        kInstallation,

        [EnumValueMapping("LOC", DataType.kVarChar, 255)]
        kLocation,

        /// <summary>
        /// MOUNT and GROUPWITH are both 24 characters. They appear here and in PanelTerminal but
        /// not in Component.
        /// </summary>
        [EnumValueMapping("MOUNT", DataType.kVarChar, 24)]
        kMount,

        [EnumValueMapping("GROUPWITH", DataType.kVarChar, 24)]
        kGroupWith,

        /// <summary>
        /// The member is spelled kWDBLKName, while Component, PanelTerminal and Terminal map the
        /// same WDBLKNAM string to kWDBlockName.
        /// </summary>
        [EnumValueMapping("WDBLKNAM", DataType.kVarChar, 60)]
        kWDBLKName,

        [EnumValueMapping("RATING1", DataType.kVarChar, 60)]
        kRating1,

        [EnumValueMapping("RATING2", DataType.kVarChar, 60)]
        kRating2,

        [EnumValueMapping("RATING3", DataType.kVarChar, 60)]
        kRating3,

        [EnumValueMapping("RATING4", DataType.kVarChar, 60)]
        kRating4,

        [EnumValueMapping("RATING5", DataType.kVarChar, 60)]
        kRating5,

        [EnumValueMapping("RATING6", DataType.kVarChar, 60)]
        kRating6,

        [EnumValueMapping("RATING7", DataType.kVarChar, 60)]
        kRating7,

        [EnumValueMapping("RATING8", DataType.kVarChar, 60)]
        kRating8,

        [EnumValueMapping("RATING9", DataType.kVarChar, 60)]
        kRating9,

        [EnumValueMapping("RATING10", DataType.kVarChar, 60)]
        kRating10,

        [EnumValueMapping("RATING11", DataType.kVarChar, 60)]
        kRating11,

        [EnumValueMapping("RATING12", DataType.kVarChar, 60)]
        kRating12,

        [EnumValueMapping("ITEM", DataType.kVarChar, 12)]
        kItem,

        [EnumValueMapping("BLOCK", DataType.kVarChar, 60)]
        kBlock,

        [EnumValueMapping("HDL", DataType.kVarChar, 18)]
        kEntityHandle,

        [EnumValueMapping("CATEGORY", DataType.kVarChar, 1)]
        kCategory,

        [EnumValueMapping("FLAGS", DataType.kVarChar, 10)]
        kFlags
    }

    /// <summary>
    /// PanelTerminal starts with PAR1_CHLD2 at ordinal 0, as Component and PanelComponent do. It
    /// also carries the same level and jumper fields as Terminal, at the same sizes: LABEL,
    /// WIREPERC, INJUMP, PINL, PINR, JUMPER_ID, ISINTJUMP and LNUMBER.
    /// </summary>
    [
        EnumMapping("PNLTERM")
    ]
    public enum PanelTerminal
    {
        [EnumValueMapping("PAR1_CHLD2", DataType.kVarChar, 3)]
        kPar1Chld2,

        /// <summary>
        /// TAGSTRIP is 64 characters, narrower than the 255 used for TAGNAME.
        /// </summary>
        [EnumValueMapping("TAGSTRIP", DataType.kVarChar, 64)]
        kTagsTrip,

        [EnumValueMapping("TERM", DataType.kVarChar, 10)]
        kTermNumber,

        [EnumValueMapping("WIRENO", DataType.kVarChar, 24)]
        kWireNo,

        [EnumValueMapping("REF", DataType.kVarChar, 12)]
        kRef,

        [EnumValueMapping("MFG", DataType.kVarChar, 24)]
        kManufacturer,

        [EnumValueMapping("CAT", DataType.kVarChar, 60)]
        kCatalogNumber,

        [EnumValueMapping("ASSYCODE", DataType.kVarChar, 60)]
        kAssemblyCode,

        [EnumValueMapping("CNT", DataType.kVarChar, 10)]
        kCNT,

        [EnumValueMapping("UM", DataType.kVarChar, 10)]
        kUM,

        [EnumValueMapping("INST", DataType.kVarChar, 255)]
        kInstallation,

        [EnumValueMapping("LOC", DataType.kVarChar, 255)]
        kLocation,

        [EnumValueMapping("MOUNT", DataType.kVarChar, 24)]
        kMount,

        [EnumValueMapping("GROUPWITH", DataType.kVarChar, 24)]
        kGroupWith,

        [EnumValueMapping("WDBLKNAM", DataType.kVarChar, 60)]
        kWDBlockName,

        [EnumValueMapping("ITEM", DataType.kVarChar, 12)]
        kItem,

        [EnumValueMapping("BLOCK", DataType.kVarChar, 60)]
        kBlock,

        [EnumValueMapping("HDL", DataType.kVarChar, 18)]
        kEntityHandle,

        [EnumValueMapping("DESC1", DataType.kVarChar, 60)]
        kDesc1,

        [EnumValueMapping("DESC2", DataType.kVarChar, 60)]
        kDesc2,

        [EnumValueMapping("DESC3", DataType.kVarChar, 60)]
        kDesc3,

        [EnumValueMapping("RATING1", DataType.kVarChar, 60)]
        kRating1,

        [EnumValueMapping("RATING2", DataType.kVarChar, 60)]
        kRating2,

        [EnumValueMapping("RATING3", DataType.kVarChar, 60)]
        kRating3,

        [EnumValueMapping("RATING4", DataType.kVarChar, 60)]
        kRating4,

        [EnumValueMapping("RATING5", DataType.kVarChar, 60)]
        kRating5,

        [EnumValueMapping("RATING6", DataType.kVarChar, 60)]
        kRating6,

        [EnumValueMapping("RATING7", DataType.kVarChar, 60)]
        kRating7,

        [EnumValueMapping("RATING8", DataType.kVarChar, 60)]
        kRating8,

        [EnumValueMapping("RATING9", DataType.kVarChar, 60)]
        kRating9,

        [EnumValueMapping("RATING10", DataType.kVarChar, 60)]
        kRating10,

        [EnumValueMapping("RATING11", DataType.kVarChar, 60)]
        kRating11,

        [EnumValueMapping("RATING12", DataType.kVarChar, 60)]
        kRating12,

        [EnumValueMapping("CATEGORY", DataType.kVarChar, 1)]
        kCategory,

        [EnumValueMapping("LINKTERM", DataType.kVarChar, 60)]
        kLinkTerm,

        [EnumValueMapping("LTOTAL", DataType.kVarChar, 8)]
        kLTotal,

        /// <summary>
        /// HDLPTR is a second 18-character handle kept alongside HDL in the same enum.
        /// </summary>
        [EnumValueMapping("HDLPTR", DataType.kVarChar, 18)]
        kEntityHandlePtr,

        [EnumValueMapping("STRIPSEQ", DataType.kVarChar, 8)]
        kStripSequence,

        /// <summary>
        /// Several member names add words that the mapped strings lack. LABEL becomes kLevelLabel,
        /// WIREPERC becomes kLevelWirePerC, and PINL and PINR become kLevelInternalPinName and
        /// kLevelExternalPinName.
        /// </summary>
        [EnumValueMapping("LABEL", DataType.kVarChar, 60)]
        kLevelLabel,

        [EnumValueMapping("WIREPERC", DataType.kVarChar, 3)]
        kLevelWirePerC,

        [EnumValueMapping("INJUMP", DataType.kVarChar, 255)]
        kInJump,

        [EnumValueMapping("PINL", DataType.kVarChar, 12)]
        kLevelInternalPinName,

        [EnumValueMapping("PINR", DataType.kVarChar, 12)]
        kLevelExternalPinName,

        [EnumValueMapping("JUMPER_ID", DataType.kVarChar, 26)]
        kJumperId,

        [EnumValueMapping("ISINTJUMP", DataType.kVarChar, 2)]
        kIsIntJump,

        /// <summary>
        /// LNUMBER maps to kTermLevel. Terminal has both this field and a separate LEVEL field as
        /// kLevel, so the two must not be confused.
        /// </summary>
        [EnumValueMapping("LNUMBER", DataType.kVarChar, 8)]
        kTermLevel,

        [EnumValueMapping("FLAGS", DataType.kVarChar, 10)]
        kFlags
    }

    /// <summary>
    /// PinList uses PINLIST both as the enum's mapping name and as its kLongVarChar field name.
    /// </summary>
    [
        EnumMapping("PINLIST")
    ]
    public enum PinList
    {
        [EnumValueMapping("TAGNAME", DataType.kVarChar, 255)]
        kTagName,

        [EnumValueMapping("PINLIST", DataType.kLongVarChar, -1)]
        kPinList,

        [EnumValueMapping("HDL", DataType.kVarChar, 18)]
        kEntityHandle,

        /// <summary>
        /// CATEGORY is 25 characters here, the widest of any CATEGORY field.
        /// </summary>
        [EnumValueMapping("CATEGORY", DataType.kVarChar, 25)]
        kCategory
    }

    /// <summary>
    /// PlcModule is mapped to PLCIO, not to a name derived from the enum.
    /// </summary>
    [
        EnumMapping("PLCIO")
    ]
    public enum PlcModule
    {
        [EnumValueMapping("TAGNAME", DataType.kVarChar, 255)]
        kTagName,

        [EnumValueMapping("ADDR", DataType.kVarChar, 32)]
        kAddress,

        [EnumValueMapping("TERM", DataType.kVarChar, 10)]
        kTerm,

        [EnumValueMapping("TERMDESC", DataType.kVarChar, 128)]
        kTermDesc,

        /// <summary>
        /// DESCA to DESCE are five separate 60-character fields, distinct from the single DESC at
        /// the end of this enum.
        /// </summary>
        [EnumValueMapping("DESCA", DataType.kVarChar, 60)]
        kDescA,

        [EnumValueMapping("DESCB", DataType.kVarChar, 60)]
        kDescB,

        [EnumValueMapping("DESCC", DataType.kVarChar, 60)]
        kDescC,

        [EnumValueMapping("DESCD", DataType.kVarChar, 60)]
        kDescD,

        [EnumValueMapping("DESCE", DataType.kVarChar, 60)]
        kDescE,

        [EnumValueMapping("REF", DataType.kVarChar, 12)]
        kRef,

        [EnumValueMapping("WIRENO", DataType.kVarChar, 24)]
        kWireNumber,

        [EnumValueMapping("INST", DataType.kVarChar, 255)]
        kInstallation,

        [EnumValueMapping("LOC", DataType.kVarChar, 255)]
        kLocation,

        [EnumValueMapping("MFG", DataType.kVarChar, 24)]
        kManufacturer,

        [EnumValueMapping("CAT", DataType.kVarChar, 60)]
        kCatalogNumber,

        [EnumValueMapping("ASSYCODE", DataType.kVarChar, 60)]
        kAssemblyCode,

        [EnumValueMapping("LINE1", DataType.kVarChar, 24)]
        kLine1,

        [EnumValueMapping("LINE2", DataType.kVarChar, 24)]
        kLine2,

        [EnumValueMapping("HDL", DataType.kVarChar, 18)]
        kEntityHandle,

        [EnumValueMapping("XTERMHDL", DataType.kVarChar, 18)]
        kXtermHdl,

        [EnumValueMapping("TERMCODE", DataType.kVarChar, 6)]
        kTermCode,

        [EnumValueMapping("CATEGORY", DataType.kVarChar, 4)]
        kCategory,

        /// <summary>
        /// DESC is last, so kDesc is ordinal 22, after the 22 members above it.
        /// </summary>
        [EnumValueMapping("DESC", DataType.kVarChar, 60)]
        kDesc
    }

    /// <summary>
    /// Signal's TYP field holds a single character, and SIGCODE allows 32.
    /// </summary>
    [
        EnumMapping("SIG")
    ]
    public enum Signal
    {
        [EnumValueMapping("WIRENO", DataType.kVarChar, 24)]
        kWireNo,

        [EnumValueMapping("SIGCODE", DataType.kVarChar, 32)]
        kSignalCode,

        [EnumValueMapping("REF", DataType.kVarChar, 12)]
        kRef,

        [EnumValueMapping("TYP", DataType.kVarChar, 1)]
        kType,

        [EnumValueMapping("HDL", DataType.kVarChar, 18)]
        kEntityHandle,

        [EnumValueMapping("ATTPROMPT", DataType.kVarChar, 32)]
        kAttPrompt,

        [EnumValueMapping("DESC1", DataType.kVarChar, 60)]
        kDesc1
    }

    /// <summary>
    /// Terminal has the most members here. Its shared fields sit at the top in roughly the same
    /// order as PanelTerminal, but without PAR1_CHLD2 first, so matching members differ in number.
    /// kTagsTrip is 0 here and 1 in PanelTerminal.
    /// </summary>
    [
        EnumMapping("TERMS")
    ]
    public enum Terminal
    {
        [EnumValueMapping("TAGSTRIP", DataType.kVarChar, 64)]
        kTagsTrip,

        [EnumValueMapping("TERM", DataType.kVarChar, 10)]
        kTermNumber,

        [EnumValueMapping("WIRENO", DataType.kVarChar, 24)]
        kWireNo,

        [EnumValueMapping("INST", DataType.kVarChar, 255)]
        kInstallation,

        [EnumValueMapping("LOC", DataType.kVarChar, 255)]
        kLocation,

        [EnumValueMapping("REF", DataType.kVarChar, 12)]
        kRef,

        [EnumValueMapping("MFG", DataType.kVarChar, 24)]
        kManufacturer,

        [EnumValueMapping("CAT", DataType.kVarChar, 60)]
        kCatalogNumber,

        [EnumValueMapping("ASSYCODE", DataType.kVarChar, 60)]
        kAssemblyCode,

        [EnumValueMapping("BLOCK", DataType.kVarChar, 60)]
        kBlock,

        [EnumValueMapping("HDL", DataType.kVarChar, 18)]
        kEntityHandle,

        [EnumValueMapping("PAR1_CHLD2", DataType.kVarChar, 3)]
        kPar1Chld2,

        [EnumValueMapping("CNT", DataType.kVarChar, 10)]
        kCNT,

        [EnumValueMapping("UM", DataType.kVarChar, 10)]
        kUM,

        [EnumValueMapping("WDBLKNAM", DataType.kVarChar, 60)]
        kWDBlockName,

        [EnumValueMapping("ITEM", DataType.kVarChar, 12)]
        kItem,

        [EnumValueMapping("DESC1", DataType.kVarChar, 60)]
        kDesc1,

        [EnumValueMapping("DESC2", DataType.kVarChar, 60)]
        kDesc2,

        [EnumValueMapping("DESC3", DataType.kVarChar, 60)]
        kDesc3,

        [EnumValueMapping("RATING1", DataType.kVarChar, 60)]
        kRating1,

        [EnumValueMapping("RATING2", DataType.kVarChar, 60)]
        kRating2,

        [EnumValueMapping("RATING3", DataType.kVarChar, 60)]
        kRating3,

        [EnumValueMapping("RATING4", DataType.kVarChar, 60)]
        kRating4,

        [EnumValueMapping("RATING5", DataType.kVarChar, 60)]
        kRating5,

        [EnumValueMapping("RATING6", DataType.kVarChar, 60)]
        kRating6,

        [EnumValueMapping("RATING7", DataType.kVarChar, 60)]
        kRating7,

        [EnumValueMapping("RATING8", DataType.kVarChar, 60)]
        kRating8,

        [EnumValueMapping("RATING9", DataType.kVarChar, 60)]
        kRating9,

        [EnumValueMapping("RATING10", DataType.kVarChar, 60)]
        kRating10,

        [EnumValueMapping("RATING11", DataType.kVarChar, 60)]
        kRating11,

        [EnumValueMapping("RATING12", DataType.kVarChar, 60)]
        kRating12,

        /// <summary>
        /// TERMFLAG is 4 characters and appears only in Terminal.
        /// </summary>
        [EnumValueMapping("TERMFLAG", DataType.kVarChar, 4)]
        kTermFlag,

        [EnumValueMapping("STRIPSEQ", DataType.kVarChar, 8)]
        kStripSequence,

        [EnumValueMapping("LINKTERM", DataType.kVarChar, 60)]
        kLinkTerm,

        /// <summary>
        /// WIRESEQ2 is 60 characters here but 255 in WireFromTo.
        /// </summary>
        [EnumValueMapping("WIRESEQ2", DataType.kVarChar, 60)]
        kWireSeq2,

        [EnumValueMapping("LNUMBER", DataType.kVarChar, 8)]
        kTermLevel,

        [EnumValueMapping("LTOTAL", DataType.kVarChar, 8)]
        kLTotal,

        [EnumValueMapping("HDLPTR", DataType.kVarChar, 18)]
        kEntityHandlePtr,

        [EnumValueMapping("LABEL", DataType.kVarChar, 60)]
        kLevelLabel,

        [EnumValueMapping("WIREPERC", DataType.kVarChar, 3)]
        kLevelWirePerC,

        [EnumValueMapping("INJUMP", DataType.kVarChar, 255)]
        kInJump,

        [EnumValueMapping("PINL", DataType.kVarChar, 12)]
        kLevelInternalPinName,

        [EnumValueMapping("PINR", DataType.kVarChar, 12)]
        kLevelExternalPinName,

        [EnumValueMapping("JUMPER_ID", DataType.kVarChar, 26)]
        kJumperId,

        [EnumValueMapping("ISINTJUMP", DataType.kVarChar, 2)]
        kIsIntJump,

        /// <summary>
        /// LEVEL is kept apart from LNUMBER, which maps to kTermLevel above.
        /// </summary>
        [EnumValueMapping("LEVEL", DataType.kVarChar, 8)]
        kLevel,

        [EnumValueMapping("WDTYPE", DataType.kVarChar, 4)]
        kWDType
    }

    /// <summary>
    /// WireFromTo links a wire-number handle, a component handle and an optional cable handle, all
    /// 18 characters. TERM is 64 characters here, against 10 in the other enums that map TERM.
    /// </summary>
    [
        EnumMapping("WIREFRM2")
    ]
    public enum WireFromTo
    {
        [EnumValueMapping("WNUM_HDL", DataType.kVarChar, 18)]
        kWireNoEntityHandle,

        [EnumValueMapping("COMP_HDL", DataType.kVarChar, 18)]
        kComponentEntityHandle,

        [EnumValueMapping("TERM", DataType.kVarChar, 64)]
        kTermNumber,

        [EnumValueMapping("WIRELAY", DataType.kVarChar, 255)]
        kWireLayer,

        /// <summary>
        /// WIRESEQ allows 32 characters, while WIRESEQ2 in the next member allows 255.
        /// </summary>
        [EnumValueMapping("WIRESEQ", DataType.kVarChar, 32)]
        kWireSequence,

        [EnumValueMapping("WIRESEQ2", DataType.kVarChar, 255)]
        kWireSequenceForConnection,

        [EnumValueMapping("CABLE_HDL", DataType.kVarChar, 18)]
        kCableEntityHandle
    }

    /// <summary>
    /// WireNet has three 18-character handles plus a one-character START field.
    /// </summary>
    [
        EnumMapping("WIRENET")
    ]
    public enum WireNet
    {
        [EnumValueMapping("HDL", DataType.kVarChar, 18)]
        kEntityHandle,

        [EnumValueMapping("CONNHDL", DataType.kVarChar, 18)]
        kConnectionEntityHandle,

        [EnumValueMapping("XTERMHDL", DataType.kVarChar, 18)]
        kXTerminalEntityHandle,

        [EnumValueMapping("START", DataType.kVarChar, 1)]
        kStart
    }
}

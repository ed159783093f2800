/*
 * Holds the Browser's fixed English texts as constants: the column names of the component detail
 * and wire grids, item labels and tooltip formats with numbered placeholders, and export texts.
 * The column names also serve as keys and as stored column-setting names, so changing one also
 * changes what those lookups and stored settings match.
 */
namespace Autodesk.Mechatronics.CommonCtrls.Resources
{
    /// <summary>
    /// Texts of the Browser: column names (also the keys of the comparable rows, the names of the
    /// column settings and the export column names) and the messages and formats of the items.
    /// </summary>
    internal static class StringResource
    {
        #region Component detail columns
        /// <summary>
        /// Names of the detail grid columns; the same strings must be used wherever a detail row or
        /// column setting is looked up by name.
        /// </summary>
        public const string TagColumn = "Tag";
        public const string ManufacturerColumn = "Manufacturer";
        public const string CatalogNoColumn = "Catalog Number";
        public const string Description1Column = "Description 1";
        public const string Description2Column = "Description 2";
        public const string Description3Column = "Description 3";
        public const string TerminalStripColumn = "Terminal Strip";
        public const string ItemNoColumn = "Item Number";
        public const string AssemblyCodeColumn = "Assembly Code";
        public const string CategoryColumn = "Category";
        public const string Rating1Column = "Rating 1";
        public const string Rating2Column = "Rating 2";
        public const string TerminalNoColumn = "Terminal Number";
        public const string InstallationColumn = "Installation";
        public const string LocationColumn = "Location";
        #endregion

        #region Wire connection columns
        /// <summary>
        /// Names of the wire grid columns, which serve as lookup keys in the same way as the detail
        /// names above.
        /// </summary>
        public const string WireNoColumn = "Wire Number";
        public const string WireIdColumn = "Wire ID";
        public const string FromComponentColumn = "From Component";
        public const string FromInstallationColumn = "From Installation";
        public const string FromLocationColumn = "From Location";
        public const string FromPinColumn = "From Pin";
        public const string ToComponentColumn = "To Component";
        public const string ToInstallationColumn = "To Installation";
        public const string ToLocationColumn = "To Location";
        public const string ToPinColumn = "To Pin";
        public const string CableColumn = "Cable";
        public const string CableInstallationColumn = "Cable Installation";
        public const string CableLocationColumn = "Cable Location";
        public const string TypeColumn = "Type";
        public const string ColorColumn = "Color";
        public const string GaugeColumn = "Gauge";
        public const string LengthColumn = "Length";
        #endregion

        #region Items and tooltips
        public const string BlankTagStripTermDesc = "Terminals with blank tag strip";
        /// <summary>
        /// Each ends with a space, so the rating value can be appended directly after it.
        /// </summary>
        public const string CompRating1 = "Rating 1: ";
        public const string CompRating2 = "Rating 2: ";
        // {0} state marker, {1} tag label, {2} description, {3} manufacturer, {4} catalog, {5} assembly, {6} description lines
        public const string ComponentTTFormat = "{0}{1}: {2}\r\nManufacturer: {3}\r\nCatalog: {4}\r\nAssembly: {5}\r\nDescription: {6}";
        public const string GenericComponentTag = "Tag";
        public const string TerminalTagStrip = "Tag strip";
        public const string LinkedComps = "Linked";
        /// <summary>
        /// Label for linked components whose sides differ, next to the plain linked label above.
        /// </summary>
        public const string LinkedWithDiffComps = "Linked with differences";
        // {0} state, {1} description
        public const string ModifiedComponentTT_HeaderFormat = "{0}: {1}";
        // {0} property, {1} value
        public const string ModifiedComponentTT_DiffAceFormat = "{0} (AutoCAD Electrical): {1}";
        /// <summary>
        /// Same placeholders as the AutoCAD Electrical format above: {0} property, {1} value.
        /// </summary>
        public const string ModifiedComponentTT_DiffInvFormat = "{0} (Inventor): {1}";
        public const string ModifiedComponentTT_More = "More differences are shown in the details.";
        /// <summary>
        /// One placeholder, {0}, for the pin number.
        /// </summary>
        public const string PinNodeLabel = "Pin {0}";
        public const string PinNumberTTFormat = "Pin: {0}";
        #endregion

        #region Export
        /// <summary>
        /// Header text of the link-state column.
        /// </summary>
        public const string compStateCol = "State";
        public const string FileCannotCreate = "Cannot create the file";
        public const string FileFormatNotSupported = "The file format is not supported.";
        /// <summary>
        /// Filter string of pipe-separated description and pattern pairs, as file dialogs use: .xls
        /// is the first entry and .csv the second, so filter index 1 is .xls and 2 is .csv.
        /// </summary>
        public const string XlsCsvFilterString = "Excel 97-2003 Workbook (*.xls)|*.xls|CSV (Comma delimited) (*.csv)|*.csv";
        #endregion
    }
}

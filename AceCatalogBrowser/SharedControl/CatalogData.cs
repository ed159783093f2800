using System.IO;

namespace Autodesk.Electrical.SharedControl
{
    /// <summary>
    /// One catalog row of a category (family) table.
    /// </summary>
    public class RowInfo
    {
        /// <summary>The category (table) of the row.</summary>
        public string FamilyName { get; set; }
        public string Mfg { get; set; }
        public string CatalogNum { get; set; }
        public string AssemblyCode { get; set; }
        public string AssemblyList { get; set; }
        public string Desc { get; set; }
        public string TextVal { get; set; }
        public string Weblink { get; set; }
    }

    /// <summary>
    /// A 2D symbol of a catalog row: a block (DWG) name, or a legacy insertion command written "(command flag)".
    /// </summary>
    public class SymbolData
    {
        /// <summary>
        /// The kind of thumbnail a symbol shows.
        /// </summary>
        public enum SymbolType
        {
            /// <summary>A block whose DWG file was found: its own preview.</summary>
            CustomImage,
            /// <summary>A block without a DWG file.</summary>
            Custom,
            TwoPole,
            ThreePole,
            Plc
        }

        public SymbolData(string name, string path)
        {
            BlockName = name;
            ImagePath = path;
            // No path means no DWG file was found, so there is no preview.
            Type = string.IsNullOrEmpty(path) ? SymbolType.Custom : SymbolType.CustomImage;
            // A name in parentheses and longer than "()" is a command. For example, "(mycmd 2)"
            // gives Command "mycmd", Flag "2" and type TwoPole.
            if (name != null && name.Length > 2 && name[0] == '(' && name[name.Length - 1] == ')')
            {
                // The split is at the first space only, so a flag containing spaces stays whole. A
                // name like "( )" gives an empty Command that still counts as a command.
                string[] parts = name.Substring(1, name.Length - 2).Trim().Split(new[] { ' ' }, 2);
                Command = parts[0];
                Flag = parts.Length > 1 ? parts[1].Trim() : null;
                // Any other flag, or no flag, gives Custom, even when a DWG path was passed. "PLC"
                // matches in any case.
                Type = Flag == "2" ? SymbolType.TwoPole : Flag == "3" ? SymbolType.ThreePole :
                       "PLC".Equals(Flag, System.StringComparison.OrdinalIgnoreCase) ? SymbolType.Plc : SymbolType.Custom;
            }
        }

        public SymbolType Type { get; private set; }
        /// <summary>The full path of the DWG file, when found.</summary>
        public string ImagePath { get; private set; }
        public string Command { get; private set; }
        public string Flag { get; private set; }
        /// <summary>
        /// Command is set only by the constructor, so changing BlockName later does not change
        /// this.
        /// </summary>
        public bool IsCommand { get { return Command != null; } }
        public string BlockName { get; set; }

        /// <summary>
        /// The symbol name with its file extension (".dwg" when <paramref name="extension"/> is null).
        /// </summary>
        public string FormatSymbolName(string extension)
        {
            // Commands, empty names and names that already have an extension come back unchanged.
            // For example, "MOTOR1" gives "MOTOR1.dwg", while "MOTOR1.dxf" stays as it is.
            if (IsCommand || string.IsNullOrEmpty(BlockName) || Path.HasExtension(BlockName))
                return BlockName;
            return BlockName + (extension ?? ".dwg");
        }
    }

    /// <summary>
    /// The parameters of a catalog lookup (LISP API), or the prefill of the electro-mechanical window.
    /// </summary>
    public class CatLkupData
    {
        public string DBFileName { get; set; }
        public string TableName { get; set; }
        public string CatalogNum { get; set; }
        public string Mfg { get; set; }
        public string AssemblyCode { get; set; }
        public string Type { get; set; }
        public string FamilyName { get; set; }
        public string SubfamilyName { get; set; }
        public string ListBoxDefSuffix { get; set; }
        public bool IsPLCIO { get; set; }
        public bool IsTRMS { get; set; }
        public bool IsCable { get; set; }
        /// <summary>Show only the rows whose WDBLKNAM matches the block name.</summary>
        public bool IsFilterByBLKNAM { get; set; }
        public string TextVal { get; set; }
        public string Installation { get; set; }
        public string Location { get; set; }
        public string Description1 { get; set; }
        public string Description2 { get; set; }
        public string Description3 { get; set; }
    }

    /// <summary>
    /// The data of a browse-symbol request.
    /// </summary>
    public class BrowseCmdData
    {
    }
}

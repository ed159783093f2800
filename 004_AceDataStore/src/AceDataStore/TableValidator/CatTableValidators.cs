using System.Data;

namespace Autodesk.Electrical.Database
{
    // The catalog table types; each detects its type as the SQL*TableValidator of the same name.

    public class CatCompTableValidator : AceTableValidator
    {
        public CatCompTableValidator(DataTable standard) : base(standard) { }

        public override AceTableType TableType { get { return AceTableType.CAT_COMPONENT; } }

        /// <summary>The comp table has a RECNUM column at index 18, and it's Int32 type.</summary>
        public static bool isThisType(DataTable table)
        {
            return table.Columns.Count >= 19 && isFieldLongType(table.Columns, 18);
        }
    }

    public class CatPinlistTableValidator : AceTableValidator
    {
        public CatPinlistTableValidator(DataTable standard) : base(standard) { }

        public override AceTableType TableType { get { return AceTableType.CAT_PIN_LIST; } }

        public static bool isThisType(DataTable table)
        {
            return isNamedType(table, "_PINLIST", 8, 0);
        }
    }

    public class CatConductorTableValidator : AceTableValidator
    {
        public CatConductorTableValidator(DataTable standard) : base(standard) { }

        public override AceTableType TableType { get { return AceTableType.CAT_CABLE_WIRE_CONDUCTOR_LIST; } }

        public static bool isThisType(DataTable table)
        {
            return isNamedType(table, "_W0_CBLWIRES", 5, 4);
        }
    }

    public class CatListBoxDefTableValidator : AceTableValidator
    {
        public CatListBoxDefTableValidator(DataTable standard) : base(standard) { }

        public override AceTableType TableType { get { return AceTableType.CAT_LIST_BOX_DEF; } }

        public static bool isThisType(DataTable table)
        {
            return isNamedType(table, "_LISTBOX_DEF", 18, 17);
        }
    }

    public class CatTermPropsTableValidator : AceTableValidator
    {
        public CatTermPropsTableValidator(DataTable standard) : base(standard) { }

        public override AceTableType TableType { get { return AceTableType.CAT_TERM_PROPS; } }

        public static bool isThisType(DataTable table)
        {
            return isNamedType(table, "_TERMPROPS", 9, 0);
        }
    }

    public class CatXRefGraphicsTableValidator : AceTableValidator
    {
        public CatXRefGraphicsTableValidator(DataTable standard) : base(standard) { }

        public override AceTableType TableType { get { return AceTableType.CAT_XREF_GRAPHICS; } }

        public static bool isThisType(DataTable table)
        {
            return isNamedType(table, "_XREF_GRAPHICS", 5, 0);
        }
    }

    public class CatFamilyDescTableValidator : AceTableValidator
    {
        public CatFamilyDescTableValidator(DataTable standard) : base(standard) { }

        public override AceTableType TableType { get { return AceTableType.CAT_FAMILY_DESC; } }

        public static bool isThisType(DataTable table)
        {
            return isNamedType(table, "_FAMILY_DESCRIPTION", 3, 0);
        }
    }

    public class CatVersionTableValidator : AceTableValidator
    {
        public CatVersionTableValidator(DataTable standard) : base(standard) { }

        public override AceTableType TableType { get { return AceTableType.CAT_VERSION; } }

        public static bool isThisType(DataTable table)
        {
            return isNamedType(table, "DataModel", 3, 0);
        }
    }
}

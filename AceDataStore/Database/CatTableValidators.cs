/*
 * Binds each catalog table type to the shared schema check of AceTableValidator. Each class passes
 * only its first template table to the base and reports a fixed AceTableType. Column comparison,
 * further standards through addStandard, and logging all stay in the base.
 */
using System.Data;

namespace Autodesk.Electrical.Database
{
    public class CatCompTableValidator : AceTableValidator
    {
        /// <summary>
        /// A null standard is skipped by addStandard. The validator then has no standards, and its
        /// validate returns true for any non-null table.
        /// </summary>
        public CatCompTableValidator(DataTable standard) : base(standard) { }

        /// <summary>
        /// The type is fixed per class, and the base never compares it with the table's detected
        /// type. The caller must therefore pair each table with the validator of its type.
        /// </summary>
        public override AceTableType TableType { get { return AceTableType.CAT_COMPONENT; } }
    }

    public class CatPinlistTableValidator : AceTableValidator
    {
        public CatPinlistTableValidator(DataTable standard) : base(standard) { }

        public override AceTableType TableType { get { return AceTableType.CAT_PIN_LIST; } }
    }

    public class CatConductorTableValidator : AceTableValidator
    {
        public CatConductorTableValidator(DataTable standard) : base(standard) { }

        public override AceTableType TableType { get { return AceTableType.CAT_CABLE_WIRE_CONDUCTOR_LIST; } }
    }

    public class CatListBoxDefTableValidator : AceTableValidator
    {
        public CatListBoxDefTableValidator(DataTable standard) : base(standard) { }

        public override AceTableType TableType { get { return AceTableType.CAT_LIST_BOX_DEF; } }
    }

    public class CatTermPropsTableValidator : AceTableValidator
    {
        public CatTermPropsTableValidator(DataTable standard) : base(standard) { }

        public override AceTableType TableType { get { return AceTableType.CAT_TERM_PROPS; } }
    }

    public class CatXRefGraphicsTableValidator : AceTableValidator
    {
        public CatXRefGraphicsTableValidator(DataTable standard) : base(standard) { }

        public override AceTableType TableType { get { return AceTableType.CAT_XREF_GRAPHICS; } }
    }

    public class CatFamilyDescTableValidator : AceTableValidator
    {
        public CatFamilyDescTableValidator(DataTable standard) : base(standard) { }

        public override AceTableType TableType { get { return AceTableType.CAT_FAMILY_DESC; } }
    }

    public class CatVersionTableValidator : AceTableValidator
    {
        public CatVersionTableValidator(DataTable standard) : base(standard) { }

        /// <summary>
        /// The version table is checked by its columns only, like the others; its rows are not
        /// compared.
        /// </summary>
        public override AceTableType TableType { get { return AceTableType.CAT_VERSION; } }
    }
}

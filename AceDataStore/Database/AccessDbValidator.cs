/*
 * Checks that an Access catalog database has the table layouts found in a template database.
 * validate accepts only an AccessDbCatalogStore for the CATALOG type and hands it to
 * validateCatStore. validateCatStore classifies each category table by its schema and runs the
 * matching table validator on it. The validators are built lazily from the template on first use:
 * initValidators opens the template, groups its tables by detected type and keeps one validator
 * per type. A passing result is cached by the base class under the store's connection context, so
 * repeated calls on the same database return at once unless force is set.
 */
#region Namespaces
using System.Collections.Generic;
using System.Linq;
#endregion

namespace Autodesk.Electrical.Database
{
    internal class AccessDbValidator : AceDatabaseValidator
    {
        private Dictionary<AceTableType, AceTableValidator> mValidators = new Dictionary<AceTableType, AceTableValidator>();

        public AccessDbValidator(string templateDbPath) : base(templateDbPath) { }

        /// <summary>
        /// Any type other than CATALOG returns true without checking anything; for CATALOG, a store
        /// that is not an AccessDbCatalogStore fails.
        /// </summary>
        public override bool validate(object IStore, AceDbType type = AceDbType.CATALOG, bool force = false)
        {

            bool bRet = true;
            if (type == AceDbType.CATALOG)
            {
                ICatalogStore catStore = IStore as AccessDbCatalogStore;
                if (catStore != null)
                {
                    bRet = validateCatStore(catStore, force);
                }
                else
                {
                    return false;
                }
            }

            return bRet;
        }

        private bool validateCatStore(ICatalogStore catStore, bool force)
        {
            // Only an earlier passing result on the same connection context is reused; a failed
            // one is always recomputed.
            if (!force && IsCachedResultValid(catStore.DbStore.ConnectionContext))
                return mLastResult;

            var bRet = true;
            var CategoryNames = catStore.getCategoryNames().ToList();
            ValidationLog log = null;


            // Without logging the loop stops at the first failing table; with logging it goes on,
            // so every failing table gets its own entry in ValidationCodex.
            foreach (var catname in CategoryNames)
            {
                // A fresh log per category keeps entries per table; log stays null when logging is
                // off.
                if (mLogging)
                    log = new ValidationLog(catname);
                var schema = catStore.getTableSchema(catname);
                var tableType = AceTableValidator.DetectTableType(schema, AceDbType.CATALOG);
                if (tableType == AceTableType.UNKNOWN)
                {
                    bRet = false;
                    if (!mLogging)
                        break;

                    log.addError("[" + catname + "]'s table schema is unknown");
                    ValidationCodex.Add(log);
                    continue;
                }

                // A null validator, for a type the template did not supply or one with no
                // validator class, means the table is not checked and counts as passing.
                var validator = getTableValidator(catStore, tableType);

                if ((validator != null) && (!validator.validate(schema, log)))
                {
                    bRet = false;
                    if (!mLogging)
                        break;
                    ValidationCodex.Add(log);
                }

            } //end of foreach (var catname in CategoryNames)

            // Stored even when bRet is false, but IsCachedResultValid ignores a failed result.
            mLastDbName = catStore.DbStore.ConnectionContext;
            mLastResult = bRet;
            return bRet;
        }

        protected AceTableValidator getTableValidator(ICatalogStore dbStore, AceTableType type)
        {
            // The map is filled on first request; if the template cannot be opened it stays empty
            // and the next call tries again.
            if ((mValidators == null) || (mValidators.Count == 0))
                initValidators();
            if (!mValidators.ContainsKey(type))
                return null;
            return mValidators[type];

        }

        protected void initValidators()
        {
            var WizCatStore = CatalogStoreFactory.Instance.CreateCatalogStore(DbStoreMode.AccessMode, TemplatePath);
            if (!WizCatStore.DbStore.connect())
                return;

            var CategoryNames = WizCatStore.getCategoryNames();
            foreach (var catname in CategoryNames)
            {
                var schema = WizCatStore.getTableSchema(catname);
                var tableType = AceTableValidator.DetectTableType(schema, AceDbType.CATALOG);
                // When the template has several tables of one type, the first creates the
                // validator and the later ones are added to it with addStandard.
                if (tableType != AceTableType.UNKNOWN)
                {
                    if (mValidators.ContainsKey(tableType))
                    {
                        mValidators[tableType].addStandard(schema);
                    }
                    else
                    {
                        AceTableValidator validator = null;
                        if (tableType == AceTableType.CAT_COMPONENT)
                        {
                            validator = new CatCompTableValidator(schema);
                        }
                        else if (tableType == AceTableType.CAT_PIN_LIST)
                        {
                            validator = new CatPinlistTableValidator(schema);
                        }
                        else if (tableType == AceTableType.CAT_CABLE_WIRE_CONDUCTOR_LIST)
                        {
                            validator = new CatConductorTableValidator(schema);
                        }
                        else if (tableType == AceTableType.CAT_LIST_BOX_DEF)
                        {
                            validator = new CatListBoxDefTableValidator(schema);
                        }
                        else if (tableType == AceTableType.CAT_TERM_PROPS)
                        {
                            validator = new CatTermPropsTableValidator(schema);
                        }
                        else if (tableType == AceTableType.CAT_XREF_GRAPHICS)
                        {
                            validator = new CatXRefGraphicsTableValidator(schema);
                        }
                        else if (tableType == AceTableType.CAT_FAMILY_DESC)
                        {
                            validator = new CatFamilyDescTableValidator(schema);
                        }
                        else if (tableType == AceTableType.CAT_VERSION)
                        {
                            validator = new CatVersionTableValidator(schema);
                        }
                        // Types with no branch above store null here, which getTableValidator then
                        // returns as no validator.
                        mValidators[tableType] = validator;
                    }

                }
            }
            // Reached only after a successful connect; the early return above leaves nothing open.
            WizCatStore.DbStore.disconnect();
        }
    }
}

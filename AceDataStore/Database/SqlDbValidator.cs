/*
 * Validates SQL catalog and footprint stores. validate picks the store kind by AceDbType and reads
 * the schema of the DataModel table. It then requires a DataModel row whose description names the
 * database and whose version is V21.0.0.1. For catalogs it also classifies and checks every
 * category table. Results are remembered per connection context in mLastDbName and mLastResult, so
 * a repeat call for the same connection skips the work unless force is set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using Autodesk.Electrical.AceDataStore.Common;

namespace Autodesk.Electrical.Database
{
    internal class SqlDbValidator : AceDatabaseValidator
    {
        /// <summary>
        /// Holds one validator per table type, created on first use by GetSQLCatTableValidator and
        /// reused for later tables of that type.
        /// </summary>
        private Dictionary<AceTableType, SQLTableValidator> m_Validators = new Dictionary<AceTableType, SQLTableValidator>();

        public SqlDbValidator(string templateDbPath)
            : base(templateDbPath)
        {
        }

        public override bool validate(object IStore, AceDbType type = AceDbType.CATALOG, bool force = false)
        {
            bool bret = true;
            // A store of the wrong class for the requested type gives false; a type other than
            // CATALOG or FOOTPRINT matches no case, so the method returns true without checking
            // anything.
            switch (type)
            {
                case (AceDbType.CATALOG):
                    {
                        SqlDbCatalogStore catStore = IStore as SqlDbCatalogStore;
                        if (catStore != null)
                        {
                            bret = validateSqlCatStore(catStore, force);
                        }
                        else
                        {
                            return false;
                        }
                        break;
                    }
                case (AceDbType.FOOTPRINT):
                    {
                        SqlDbFootprintStore fpStore = IStore as SqlDbFootprintStore;
                        if (fpStore != null)
                        {
                            bret = validateSqlFootprintStore(fpStore, force);
                        }
                        else
                        {
                            return false;
                        }
                        break;
                    }
            }

            return bret;
        }

        private bool validateSqlCatStore(ICatalogStore catStore, bool force)
        {
            try
            {
                // Check if we already validated this file previously
                if (!force && IsCachedResultValid(catStore.DbStore.ConnectionContext))
                {
                    return mLastResult;
                }

                bool bret = true;
                DataTable dataModel = GetDataModelTable(catStore.DbStore);

                // A null data model returns false before the cache fields are set, so the next
                // call for this connection repeats the check.
                if (dataModel == null)
                {
                    return false;
                }

                bret = SqlDbVersionValidation(catStore.DbStore, dataModel, "Catalog Database", @"V21.0.0.1");
                if (bret)
                {
                    // Table checks run only after the version check passed, so an outdated catalog
                    // fails without scanning its categories.
                    bret = ValidateSqlCatCompTable(catStore);
                }
                mLastDbName = catStore.DbStore.ConnectionContext;
                mLastResult = bret;

                return bret;
            }
            catch(AceDataAccessException)
            {
                throw;
            }
            catch(Exception exc)
            {
                throw new AceDbValidationException(exc);
            }
        }

        private bool validateSqlFootprintStore(IFootprintStore fpStore, bool force)
        {
            try
            {
                // Check if we already validated this file previously
                if (!force && IsCachedResultValid(fpStore.DbStore.ConnectionContext))
                {
                    return mLastResult;
                }

                bool bret = true;
                DataTable dataModel = GetDataModelTable(fpStore.DbStore);

                if (dataModel == null)
                {
                    return false;
                }

                // Footprint stores get only the version check, with no per-table checks.
                bret = SqlDbVersionValidation(fpStore.DbStore, dataModel, "Footprint Database", @"V21.0.0.1");

                mLastDbName = fpStore.DbStore.ConnectionContext;
                mLastResult = bret;

                return bret;
            }
            catch (AceDataAccessException)
            {
                throw;
            }
            catch (Exception exc)
            {
                throw new AceDbValidationException(exc);
            }
        }

        private DataTable GetDataModelTable(DataStore dbStore)
        {
            try
            {
                // Reads the column schema of DataModel, one row per column, which
                // SqlDbVersionValidation scans through its ColumnName field.
                return dbStore.GetSchemaTable(@"DataModel");
            }
            catch (AceDbSqlException exc)
            {
                // A SQL error with code 208 becomes a validation exception; every other SQL error
                // propagates as thrown.
                if (exc.ErrorCode == 208)
                {
                    throw new AceDbValidationException(exc);
                }
                else
                {
                    throw;
                }
            }
        }

        private bool SqlDbVersionValidation(DataStore dbStore, DataTable dataModel, string strDescToCheck, string strVersionToCheck)
        {
            try
            {
                // Gets the DataModel column names so that the query below runs only when both
                // VERSION and DESCRIPTION exist; otherwise the result is false.
                List<string> versionCols = dataModel.AsEnumerable().Select(x => x.Field<string>("ColumnName").ToString()).ToList();
                if(versionCols.Contains("VERSION") && versionCols.Contains("DESCRIPTION"))
                {
                    DataTable dtLatestUpdate = null;
                    // Rows with any UPDATEDATE value are ignored.
                    string queryModelVersion = @"SELECT [VERSION], [DESCRIPTION] FROM [DataModel] WHERE UPDATEDATE IS NULL";
                    if(dbStore.execQuery(queryModelVersion, ref dtLatestUpdate))
                    {
                        if (dtLatestUpdate.AsEnumerable().Where(x => x.Field<string>("DESCRIPTION").ToString().Contains(strDescToCheck)).Select(x => x.Field<string>("VERSION")).ToList().Any(x => x == strVersionToCheck))
                        {
                            return true;
                        }
                    }
                }
            }
            catch (Exception)
            {
                throw;
            }

            return false;
        }

        private bool ValidateSqlCatCompTable(ICatalogStore catStore)
        {
            bool bret = true;

            // An empty category list leaves the result true; the first table that is unclassified
            // or fails its validator stops the loop with false.
            foreach (string catName in catStore.getCategoryNames().ToList())
            {
                DataTable compTable = catStore.getTableSchema(catName);
                AceTableType type = SQLTableValidator.DetectTableType(compTable, AceDbType.CATALOG);
                if (type == AceTableType.UNKNOWN)
                {
                    bret = false;
                    break;
                }

                // Among the validators here, only the component one overrides validate, so in
                // effect only component tables get their column names checked.
                if (!GetSQLCatTableValidator(type).validate(compTable))
                {
                    bret = false;
                    break;
                }
            }

            return bret;
        }

        private SQLTableValidator GetSQLCatTableValidator(AceTableType tableType)
        {
            SQLTableValidator validator = null;

            // On a miss, the validator for the detected type is built and stored for reuse.
            if (m_Validators.ContainsKey(tableType))
            {
                validator = m_Validators[tableType];
            }
            else
            {

                switch (tableType)
                {
                    case (AceTableType.CAT_COMPONENT):
                        validator = new SQLCompTableValidator();
                        break;
                    case (AceTableType.CAT_PIN_LIST):
                        validator = new SQLPinlistTableValidator();
                        break;
                    case (AceTableType.CAT_CABLE_WIRE_CONDUCTOR_LIST):
                        validator = new SQLConductorTableValidator();
                        break;
                    case (AceTableType.CAT_LIST_BOX_DEF):
                        validator = new SQLListBoxDefTableValidator();
                        break;
                    case (AceTableType.CAT_TERM_PROPS):
                        validator = new SQLTermPropsTableValidator();
                        break;
                    case (AceTableType.CAT_XREF_GRAPHICS):
                        validator = new SQLXRefGraphicsTableValidator();
                        break;
                    case (AceTableType.CAT_FAMILY_DESC):
                        validator = new SQLFamilyDescTableValidator();
                        break;
                    case (AceTableType.CAT_VERSION):
                        validator = new SQLVersionTableValidator();
                        break;
                }

                m_Validators.Add(tableType, validator); 
            }

            return validator;
        }
    }
}

/*
 * Builds validators through AceDbValidatorCreator and checks catalog and footprint stores. In
 * Access mode it compares a catalog against a template catalog and reads the differences from
 * ValidationCodex; in SQL Server mode it checks the data model of each store.
 */
using Autodesk.Electrical.AceDataStore.Common;
using Autodesk.Electrical.Database;
using Xunit;

namespace AceDataStore.Tests
{
    /// <summary>A catalog checked against the template catalog, the differences in the validation logs.</summary>
    public class ValidationTests
    {
        [Fact]
        public void AccessDbValidator_checks_a_catalog_against_the_template()
        {
            // The template and the checked catalog are separate copies made from the same script,
            // so an unchanged copy validates with no codex entries.
            AceDatabaseValidator validator = new AceDbValidatorCreator().CreateAceDatabaseValidator(DbStoreMode.AccessMode, TestDb.Create("catalog.sql"));
            validator.setLogging(true);
            Assert.True(validator.validate(new AccessDbCatalogStore(TestDb.Create("catalog.sql"))));  // _PINLIST_AB is a pin list
            Assert.Empty(validator.ValidationCodex);

            string changed = TestDb.Create("catalog.sql");                  // CR loses DESCRIPTION, NOTES has no known layout
            TestDb.Run(changed, "ALTER TABLE CR RENAME COLUMN DESCRIPTION TO DESCR; CREATE TABLE NOTES (NOTE TEXT);");
            Assert.False(validator.validate(new AccessDbCatalogStore(changed)));
            // Each codex entry names a table and lists its messages; these are flattened to
            // "table: message" and sorted.
            Assert.Equal(new[] { "CR: [CR] lacks the column [DESCRIPTION]", "NOTES: [NOTES]'s table schema is unknown" },
                         validator.ValidationCodex.SelectMany(l => l.Messages.Select(m => l.TableName + ": " + m)).OrderBy(s => s));
        }

        [Fact]
        public void SqlDbValidator_checks_the_version_of_sql_catalog_and_footprint_databases()
        {
            // SQL Server mode is given no template path.
            AceDatabaseValidator validator = new AceDbValidatorCreator().CreateAceDatabaseValidator(DbStoreMode.SqlServerMode, null);
            Assert.True(validator.validate(new SqlDbCatalogStore(SqlServerModeTests.SqlDb("catalog.sql"))));
            Assert.True(validator.validate(new SqlDbFootprintStore(SqlServerModeTests.SqlDb("footprint.sql")), AceDbType.FOOTPRINT));
            Assert.False(validator.validate(new AccessDbCatalogStore(TestDb.Create("catalog.sql"))));    // not a SQL Server store

            // This store is built without SqlDb, so sql_datamodel.sql never runs; validation then
            // throws instead of answering false.
            var noVersion = new SqlDbCatalogStore("Data Source=" + TestDb.Create("catalog.sql"));   // no DataModel table
            Assert.Throws<AceDbValidationException>(() => validator.validate(noVersion));
        }
    }
}

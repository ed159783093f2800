/*
 * Chooses a database validator for a template path: SqlServerMode gets a SqlDbValidator, and any
 * other mode gets an AccessDbValidator built from the same path.
 */
using System.Linq;
using Autodesk.Electrical.AceDataStore;

namespace Autodesk.Electrical.Database
{
    class AceDbValidatorCreator
    {
        public AceDatabaseValidator CreateAceDatabaseValidator(DbStoreMode tempmode,string templateDbPath)
        {
            if (tempmode == DbStoreMode.SqlServerMode)
            {

            return new SqlDbValidator(templateDbPath);//Dbvalidator should come from Sql dbvalidator
            }
            else
            {
            return new AccessDbValidator(templateDbPath);
            }
        }
    }
   
}

/*
 * Internal contract for SQL Server setup: it lists instances directly or as a Task, tests a
 * connection string, and fills a list of database names through an out parameter.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Autodesk.Electrical.Database
{
    internal interface IDbConfigurationService
    {
        IReadOnlyList<string> GetAvailableSqlServerInstances();

        Task<IReadOnlyList<string>> GetAvailableSqlServerInstancesAsync();

        bool TryToConnect(string connectionString);

        bool GetDatabaseNames(string connectionString, out List<string> nameList);
    }
}

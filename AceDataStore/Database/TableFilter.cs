/*
 * Delegate type that takes a table name and returns a bool for it.
 */
using System.Data;
using System.Data.Common;
using System.Security;
using Autodesk.Electrical.DataService;
using Microsoft.Data.SqlClient;
using IsolationLevel = System.Data.IsolationLevel;

namespace Autodesk.Electrical.Database
{
    public delegate bool TableFilter(string tableName);
}

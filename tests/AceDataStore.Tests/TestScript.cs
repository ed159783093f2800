using Microsoft.Data.Sqlite;

namespace AceDataStore.Tests
{
    /// <summary>Runs SQL on a database the tests made: a statement, or a script beside the tests.</summary>
    internal static class TestScript
    {
        public static void Run(string path, string sql)
        {
            using var conn = new SqliteConnection($"Data Source={path};Pooling=False");
            conn.Open();
            using var cmd = conn.CreateCommand();
            cmd.CommandText = sql.EndsWith(".sql") ? File.ReadAllText(Path.Combine(AppContext.BaseDirectory, sql)) : sql;
            cmd.ExecuteNonQuery();
        }
    }
}

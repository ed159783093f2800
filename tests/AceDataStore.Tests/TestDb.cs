using Microsoft.Data.Sqlite;

namespace AceDataStore.Tests
{
    /// <summary>Builds a database from a script beside the tests; the Access stand-in opens the SQLite file as the .mdb.</summary>
    internal static class TestDb
    {
        public static string Create(string script)
        {
            string dir = Path.Combine(Path.GetTempPath(), "AceDataStore.Tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            string path = Path.Combine(dir, Path.ChangeExtension(script, ".mdb"));
            using (var conn = new SqliteConnection($"Data Source={path};Pooling=False"))
            {
                conn.Open();
                using var cmd = conn.CreateCommand();
                cmd.CommandText = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, script));
                cmd.ExecuteNonQuery();
            }
            return path;
        }
    }
}

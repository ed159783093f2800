using Microsoft.Data.Sqlite;

namespace AceDataStore.Tests
{
    /// <summary>Builds a database from a script beside the tests; the Access stand-in opens the SQLite file as the .mdb.</summary>
    internal static class TestDb
    {
        public static string Create(string script)
        {
            // Every call gets its own GUID folder, so no two tests ever share a database file.
            string dir = Path.Combine(Path.GetTempPath(), "AceDataStore.Tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            // The file keeps the script's name with the extension changed, e.g. catalog.sql gives
            // catalog.mdb.
            string path = Path.Combine(dir, Path.ChangeExtension(script, ".mdb"));
            Run(path, script);
            return path;
        }

        /// <summary>Runs a statement, or a script beside the tests, on a database.</summary>
        public static void Run(string path, string sql)
        {
            // With pooling off, the file is released when this connection is disposed, before the
            // store opens it.
            using var conn = new SqliteConnection($"Data Source={path};Pooling=False");
            conn.Open();
            using var cmd = conn.CreateCommand();
            // An argument ending in .sql is read from the test output folder; anything else runs
            // as SQL text.
            cmd.CommandText = sql.EndsWith(".sql") ? File.ReadAllText(Path.Combine(AppContext.BaseDirectory, sql)) : sql;
            cmd.ExecuteNonQuery();
        }
    }
}

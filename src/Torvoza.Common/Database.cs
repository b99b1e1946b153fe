/*
 * Opens SQLite connections from the Torvoza connection string and builds the database from a
 * schema script when its file is absent. Query opens a connection, binds its arguments through
 * Command and fills a DataTable, and Quote escapes names for the places where parameters cannot
 * go.
 */
using System;
using System.Configuration;
using System.Data;
using System.Data.Common;
using System.IO;
using Mono.Data.Sqlite;

namespace Torvoza.Common
{
    public static class Database
    {
        /// <summary>
        /// Null when the configuration has no Torvoza entry.
        /// </summary>
        public static string ConnectionString = ConfigurationManager.ConnectionStrings["Torvoza"]?.ConnectionString;

        // Opens the database, creating it from Schema.sql (beside the exe) when the file does not exist yet.
        public static SqliteConnection Open()
        {
            string file = (string)new DbConnectionStringBuilder { ConnectionString = ConnectionString }["Data Source"];
            // Checked before cn.Open, because opening SQLite creates a missing file and would hide
            // that the schema still has to run.
            bool create = !File.Exists(file);
            SqliteConnection cn = new SqliteConnection(ConnectionString);
            cn.Open();
            try
            {
                string schema = create ? File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Schema.sql")) : "";
                // foreign_keys is a per-connection setting in SQLite, so every connection turns it
                // on; the schema script, when there is one, runs in the same command after it.
                using (SqliteCommand cmd = Command(cn, "PRAGMA foreign_keys=ON;" + schema))
                {
                    cmd.ExecuteNonQuery();
                }
                return cn;
            }
            catch
            {
                cn.Dispose();
                if (create)
                {
                    File.Delete(file); // leave no half-made database
                }
                throw;
            }
        }

        // A command whose arguments are bound as @p0, @p1, ...
        public static SqliteCommand Command(SqliteConnection cn, string sql, params object[] args)
        {
            SqliteCommand cmd = new SqliteCommand(sql, cn);
            for (int i = 0; i < args.Length; i++)
            {
                cmd.Parameters.AddWithValue("@p" + i, args[i] ?? DBNull.Value);
            }
            return cmd;
        }

        public static DataTable Query(string sql, params object[] args)
        {
            using (SqliteConnection cn = Open())
            using (SqliteCommand cmd = Command(cn, sql, args))
            {
                DataTable dt = new DataTable();
                // The connection closes when the using ends, but the filled DataTable stays
                // usable.
                new SqliteDataAdapter(cmd).Fill(dt);
                return dt;
            }
        }

        public static string Quote(string name)
        {
            // Doubles embedded double quotes, so my"name becomes "my""name".
            return "\"" + name.Replace("\"", "\"\"") + "\"";
        }
    }
}

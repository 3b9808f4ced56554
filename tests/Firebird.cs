/*
 * Helpers that create Firebird databases on the local server from a schema script and run single
 * SQL statements against them, each statement over its own short-lived connection.
 */
using System;
using System.IO;
using System.Linq;
using FirebirdSql.Data.FirebirdClient;

namespace KP.Tests
{
    // Świeże bazy danych KP na lokalnym serwerze Firebird, tworzone ze schematu dostarczanego z KpDb.
    internal static class Firebird
    {
        public const string Server = "127.0.0.1";
        public const string User = "SYSDBA";
        /// <summary>
        /// The SYSDBA password comes from the ISC_PASSWORD environment variable.
        /// </summary>
        public static readonly string Password = Environment.GetEnvironmentVariable("ISC_PASSWORD");

        // Nowy folder, w którym serwer Firebird (użytkownik firebird) może zapisywać.
        public static string NewFolder()
        {
            string folder = Path.Combine(Path.GetTempPath(), "kp-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            // The folder is made writable for everyone, because the Firebird server runs as its
            // own user and must create and write the database files here.
            Processes.Run("chmod", "777 " + folder, out _);
            return folder;
        }

        public static string Create(string file, string schema)
        {
            FbConnection.CreateDatabase(ConnectionString(file));
            // The schema is split on every semicolon, and each non-blank piece runs as a separate
            // statement.
            foreach (string statement in File.ReadAllText(schema).Split(';').Where(s => s.Trim() != ""))
            {
                Execute(file, statement);
            }
            return file;
        }

        public static object Execute(string file, string sql, params object[] values)
        {
            using (var connection = new FbConnection(ConnectionString(file)))
            {
                connection.Open();
                var command = new FbCommand(sql, connection);
                for (int i = 0; i < values.Length; i++)
                {
                    // Values bind in order to @p0, @p1 and so on, which is how callers name
                    // parameters in their SQL.
                    command.Parameters.AddWithValue("@p" + i, values[i]);
                }
                // ExecuteScalar returns the first column of the first row, or null for statements
                // without a result set.
                return command.ExecuteScalar();
            }
        }

        private static string ConnectionString(string file)
        {
            return "DataSource=" + Server + ";User=" + User + ";Password=" + Password + ";Database=" + file;
        }
    }
}

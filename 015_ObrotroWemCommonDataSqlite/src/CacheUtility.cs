/*
 * Static helpers that work on the encrypted SQLite cache file directly through
 * Microsoft.Data.Sqlite, without an EF context. IsValidCache probes a file read-only and turns
 * every failure into false. GetSqliteLocalValues reads the LocalValues name/value table into a
 * dictionary, and SetSqliteLocalValues creates that table if needed and upserts entries into it.
 * Each call builds its own connection, applies the key with SetDatabaseKey and disposes the
 * connection before returning.
 */
using Microsoft.Data.Sqlite;
using System.Collections.Generic;
using System.Data.Common;
using System;
using System.IO;
using Obrotro.Wem.DBSync.Common;

namespace Obrotro.Wem.Common.Data.Sqlite
{
    public static class CacheUtility
    {
        /// <summary>
        /// Returns true only when the file exists and reading the sync schema version after
        /// applying the key raises no exception; the missing-file throw and every other error fall
        /// into the empty catch, giving false with no message or log.
        /// </summary>
        public static bool IsValidCache(string filePath, string key)
        {
            try
            {
                if (!File.Exists(filePath))
                {
                    throw new ArgumentException($"Cache file not found: {filePath}");
                }

                SqliteConnectionStringBuilder connBuilder = new SqliteConnectionStringBuilder();
                connBuilder.DataSource = filePath;
                connBuilder.Mode = SqliteOpenMode.ReadOnly;

                using (SqliteConnection conn = new SqliteConnection(connBuilder.ConnectionString))
                {
                    // read schema version
                    conn.SetDatabaseKey(key);
                    conn.GetSyncSchemaVersion();
                }

                return true;
            }
            catch
            {
            }

            return false;
        }

        /// <summary>
        /// Maps null to DBNull.Value, the value ADO.NET parameters use for SQL NULL, so a null
        /// dictionary value is stored as NULL in ValueData.
        /// </summary>
        private static object GetDataObject(object data)
        {
            if (data == null)
            {
                return DBNull.Value;
            }
            else
            {
                return data;
            }
        }

        /// <summary>
        /// Unlike IsValidCache, failures reach the caller: a missing file throws ArgumentException,
        /// and errors from TestDatabaseKey or from the query itself propagate.
        /// </summary>
        public static Dictionary<string, string> GetSqliteLocalValues(string filePath, string key)
        {
            if (!File.Exists(filePath))
            {
                throw new ArgumentException($"Cache file not found: {filePath}");
            }

            SqliteConnectionStringBuilder connBuilder = new SqliteConnectionStringBuilder();
            connBuilder.DataSource = filePath;
            connBuilder.Mode = SqliteOpenMode.ReadOnly;

            using (SqliteConnection conn = new SqliteConnection(connBuilder.ConnectionString))
            {
                conn.SetDatabaseKey(key);
                conn.TestDatabaseKey();

                Dictionary<string, string> dict = new Dictionary<string, string>();
                using (SqliteCommand cmd = conn.CreateCommand())
                {
                    cmd.CommandText = "SELECT * FROM LocalValues;";
                    using (SqliteDataReader dataReader = cmd.ExecuteReader())
                    {
                        while (dataReader.Read())
                        {
                            // In the table SetSqliteLocalValues creates, ValueName is NOT NULL, so
                            // the direct cast holds, while a NULL ValueData becomes null through
                            // the as cast; rows (A, 'x') and (B, NULL) give {A: "x", B: null}.
                            string valueName = (string)dataReader["ValueName"];
                            string valueData = dataReader["ValueData"] as string;
                            dict[valueName] = valueData;
                        }
                    }
                }

                return dict;
            }
        }

        public static void SetSqliteLocalValues(string filePath, string key, Dictionary<string, string> valueDict)
        {
            if (!File.Exists(filePath))
            {
                throw new ArgumentException($"Cache file not found: {filePath}");
            }

            SqliteConnectionStringBuilder connBuilder = new SqliteConnectionStringBuilder();
            // No read-only mode here because this method writes; the existence check above keeps
            // it from working on a path with no file.
            connBuilder.DataSource = filePath;

            using (SqliteConnection conn = new SqliteConnection(connBuilder.ConnectionString))
            {
                conn.SetDatabaseKey(key);
                conn.TestDatabaseKey();

                using (SqliteCommand cmd = conn.CreateCommand())
                {
                    cmd.CommandText = "CREATE TABLE IF NOT EXISTS LocalValues (ValueId INTEGER PRIMARY KEY, ValueName TEXT NOT NULL UNIQUE, ValueData TEXT);";
                    cmd.ExecuteNonQuery();
                }

                using (SqliteCommand cmd = conn.CreateCommand())
                {
                    // The upsert depends on the UNIQUE constraint on ValueName: a new name inserts
                    // a row, and an existing name only has its ValueData replaced.
                    cmd.CommandText = "INSERT INTO LocalValues (ValueName, ValueData) VALUES (@ValueName, @ValueData) ON CONFLICT(ValueName) DO UPDATE SET ValueData = @ValueData;";

                    // Both parameters are created once and rebound for each entry, so one command
                    // runs once per kept pair; no transaction wraps the loop, so an error partway
                    // leaves earlier entries written.
                    var param1 = cmd.CreateParameter();
                    param1.ParameterName = "@ValueName";
                    param1.SqliteType = SqliteType.Text;
                    cmd.Parameters.Add(param1);

                    var param2 = cmd.CreateParameter();
                    param2.ParameterName = "@ValueData";
                    param2.SqliteType = SqliteType.Text;
                    cmd.Parameters.Add(param2);

                    foreach (KeyValuePair<string, string> kvp in valueDict)
                    {
                        // Null, empty or whitespace-only keys are skipped without being stored.
                        if (string.IsNullOrWhiteSpace(kvp.Key))
                        {
                            continue;
                        }

                        param1.Value = GetDataObject(kvp.Key);
                        param2.Value = GetDataObject(kvp.Value);
                        cmd.ExecuteNonQuery();
                    }
                }
            }
        }
    }
}

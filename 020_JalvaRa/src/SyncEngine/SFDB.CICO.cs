/*
 * Persists the list of checked-out files in a SQLite table keyed by local path. Each row holds the
 * checkout expiry as UTC ticks and a 0/1 flag for whether this client made the checkout. The
 * constructor creates the table on first use, with case-insensitive path keys unless the file
 * system is case sensitive. Add writes rows through a parameterized insert that replaces any row
 * with the same path, and Remove deletes by path. GetCheckedOutFiles reads every row back, latest
 * expiry first, as CheckedOutFile objects.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using JalvaRa;
using JalvaRa.Diagnostics;
using JalvaRa.FileVersion;
using JalvaRa.Plugins;
using JalvaRa.SQLite;
using JalvaRa.SyncEngine.Dashboard;

namespace JalvaRa.SyncEngine
{
    class SFDB_Table_CICO : SFPrimeGlobal
    {
        /// <summary>
        /// The column order here matches the positional reads in GetCheckedOutFiles: index 0 is the
        /// path, 1 the ticks and 2 the flag.
        /// </summary>
        private static string getQuery = "SELECT FilePath, COExpirationDateTicks, CheckedOutBySelf FROM " + TableName + " ORDER BY COExpirationDateTicks DESC";
        /// <summary>
        /// Because the FilePath key is declared ON CONFLICT REPLACE, inserting a path that is
        /// already present overwrites its row, so Add also serves as an update.
        /// </summary>
        private static string insertQuery = "INSERT INTO " + TableName + " (FilePath, COExpirationDateTicks, CheckedOutBySelf) VALUES ( @FILEPATH, @TICKS, @BY_SELF)";
        private static string deleteQuery = "DELETE FROM " + TableName + " WHERE FilePath = @FILEPATH";

        public SFDB_Table_CICO(string additionalConnectionStringOptions = "journal mode=WAL;", bool fileSystemCaseSensitive = false)
            : base(additionalConnectionStringOptions)
        {
            FunctionTrace ft = FunctionTrace.Enter(System.Reflection.MethodInfo.GetCurrentMethod(), FunctionTraceLevel.Full);
            // Table creation is skipped when no database connection is available; CREATE TABLE IF
            // NOT EXISTS makes a repeated call harmless.
            if (SqlDb != null && !SqlDb.TableExists(TableName))
            {
                CreateEmptyTable(fileSystemCaseSensitive);
            }
            ft.Exit();
        }

        private void CreateEmptyTable(bool fileSystemCaseSensitive)
        {
            if (SqlDb != null)
            {
                string cmdText = "";

                if(fileSystemCaseSensitive)
                {
                    cmdText = "CREATE TABLE IF NOT EXISTS [" + TableName + "] (" +
                                            "[FilePath] TEXT PRIMARY KEY ON CONFLICT REPLACE, " +
                                            "[CheckedOutBySelf] INTEGER, " +
                                            "[COExpirationDateTicks] INTEGER" +
                                            ")";
                }
                else
                {
                    // COLLATE NOCASE makes paths that differ only in letter case, such as
                    // C:\Docs\A.txt and c:\docs\a.txt, share one key, so a later insert replaces
                    // the earlier row and a delete by either spelling matches it.
                    cmdText = "CREATE TABLE IF NOT EXISTS [" + TableName + "] (" +
                                            "[FilePath] TEXT COLLATE NOCASE PRIMARY KEY ON CONFLICT REPLACE, " +
                                            "[CheckedOutBySelf] INTEGER, " +
                                            "[COExpirationDateTicks] INTEGER" +
                                            ")";
                }

                SqlDb.ExecuteNonQuery(cmdText);
            }
        }

        public IEnumerable<CheckedOutFile> GetCheckedOutFiles()
        {
            var result = new List<CheckedOutFile>();

            DataSet ds = this.ExecuteQuery(SFDB_Table_CICO.getQuery);

            if (ds.Tables.Count > 0)
            {
                foreach (DataRow dr in ds.Tables[0].Rows)
                {
                    // Ticks are rebuilt as a UTC DateTime, the inverse of the Ticks value written
                    // by Add, and any nonzero stored flag converts to true.
                    CheckedOutFile checkOutFile = new CheckedOutFile(dr[0].ToString(), new DateTime(Convert.ToInt64(dr[1]), DateTimeKind.Utc), Convert.ToBoolean(dr[2]));
                    result.Add(checkOutFile);
                }
            }

            return result;
        }

        public void Add(IEnumerable<CheckedOutFile> files)
        {
            this.ExecuteNonQueries(SFDB_Table_CICO.insertQuery, files, (object obj) =>
            {
                var checkout = obj as CheckedOutFile;
                // The flag is stored as 0 or 1; parameter names must match the placeholders in
                // insertQuery, while their order in the array does not matter.
                return new[]{new DbParameter("@BY_SELF", DbType.Int32, Convert.ToInt32(checkout.CheckedOutBySelf)),
                            new DbParameter("@TICKS", DbType.Int64, checkout.CheckoutExpiresAtUtc.Ticks),
                            new DbParameter("@FILEPATH", DbType.String, checkout.LocalPath)};
            });
        }

        public void Remove(IEnumerable<CheckedOutFile> files)
        {
            this.ExecuteNonQueries(SFDB_Table_CICO.deleteQuery, files, (object obj) =>
            {
                var checkout = obj as CheckedOutFile;
                return new[]{new DbParameter("@FILEPATH", DbType.String, checkout.LocalPath)};
            });
        }

        private const string TableName = "CICO";
    }
}

/*
 * Stores recent-file entries in the Files table of the SQLite database opened by the SFPrimeGlobal
 * base: one row per local path holding either a sync time with creator details or an error code.
 * The constructor either creates the table and its indexes or, when the base reports an upgrade,
 * runs in order each schema step whose version check matches, so columns added by earlier steps
 * exist before later steps read them. AddRecentFiles writes synced and errored entries and then
 * prunes. GetFiles and GetRecentFiles read rows back as SFPrimeGlobalFile objects and turn them
 * into SyncedFile or ErroredFile. The last upgrade step copies checkout columns into
 * SFDB_Table_CICO.
 */
using JalvaRa.AppState;
using JalvaRa.SQLite;
using JalvaRa.SyncEngine.Dashboard;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;

namespace JalvaRa.SyncEngine
{
    public class SFDB_Table_Files : SFPrimeGlobal
    {
        private const string FileTableName = "Files";
        /// <summary>
        /// Chooses the column collation when the table is created and is passed on to the CICO
        /// table during migration, so it must be assigned before CreateEmptyTable runs.
        /// </summary>
        private bool FileSystemCaseSensitive;

        /// <summary>
        /// Marker written into Creator for rows uploaded by the sync user; the version-4 step fills
        /// it in and the version-5 step reads it back.
        /// </summary>
        public const string SyncUserFileCreator = "Self";

        public SFDB_Table_Files(string additionalConnectionStringOptions = "journal mode=WAL;", bool fileSystemCaseSensitive = false)
            : base(additionalConnectionStringOptions)
        {
            var functionTrace = Diagnostics.FunctionTrace.Enter(MethodBase.GetCurrentMethod(), Diagnostics.FunctionTraceLevel.Full);

            // Set before the table check below, because CreateEmptyTable reads it to pick between
            // exact and NOCASE path matching.
            FileSystemCaseSensitive = fileSystemCaseSensitive;

            // The upgrade steps below are separate ifs rather than else-ifs, so an old database
            // runs every later step in turn; for example a version-3 database runs the version-4,
            // version-5 and version-6 steps.
            if (SqlDb != null && !SqlDb.TableExists(FileTableName))
            {
                CreateEmptyTable();
            }
            else if (isUpgradingDb)
            {
                //Handle cicoversion
                if (SFDB_VersionInDisk == 1)
                {
                    if (!SqlDb.ColumnExists(FileTableName, "CheckedOut"))
                    {
                        SqlDb.ExecuteNonQuery("alter table [" + FileTableName + "] add [CheckedOut] INTEGER");
                    }
                    else
                    {
                        // A column that already exists is only logged, and the data updates in
                        // this step still run.
                        functionTrace.Error("Unexpected column 'CheckedOut'");
                    }

                    // Moves old checkout markers out of FileAction into the new CheckedOut column
                    // and resets FileAction to None: ServerCheckedOut rows become ServerCheckedOut
                    // state and CheckedOut rows become CheckedoutBySelf.
                    SqlDb.ExecuteNonQuery("update " + FileTableName + " set CheckedOut = " + (int)SFCheckedOutState.ServerCheckedOut +
                                            ", FileAction = " + (int)FileActions.None + " where FileAction = " + (int)FileActions.ServerCheckedOut);
                    SqlDb.ExecuteNonQuery("update " + FileTableName + " set CheckedOut = " + (int)SFCheckedOutState.CheckedoutBySelf +
                                            ", FileAction = " + (int)FileActions.None + " where FileAction = " + (int)FileActions.CheckedOut);
                }

                //Handle recent files tab addtion
                if (SFDB_VersionInDisk < 3)
                {
                    if (!SqlDb.ColumnExists(FileTableName, "ErrorCode"))
                    {
                        SqlDb.ExecuteNonQuery("alter table [" + FileTableName + "] add [" + "ErrorCode" + "] INTEGER");
                    }
                    else
                    {
                        functionTrace.Error("Unexpected column 'ErrorCode'");
                    }

                    // IF NOT EXISTS makes the same statement inside CreateIndex a no-op for this
                    // index.
                    var createErrorCodeIndex = "CREATE INDEX IF NOT EXISTS ErrorCode_Index ON " + FileTableName + " (ErrorCode DESC)";
                    SqlDb.ExecuteNonQuery(createErrorCodeIndex);
                    // The full index set needs the ErrorCode column added just above.
                    CreateIndex();
                    // Gives every existing row NoError, so no row keeps a null ErrorCode that the
                    // SFPrimeGlobalFile row mapping would have to convert.
                    SqlDb.ExecuteNonQuery("update Files set ErrorCode = " + (int)FileErrorCode.NoError);
                }

                //Handle Notifications
                if (SFDB_VersionInDisk < 4)
                {
                    if (!SqlDb.ColumnExists(FileTableName, "Creator"))
                    {
                        SqlDb.ExecuteNonQuery("alter table [" + FileTableName + "] add [" + "Creator" + "] TEXT");
                    }
                    else
                    {
                        functionTrace.Error("Unexpected column 'Creator'");
                    }
                    //Fill Sync user rows
                    SqlDb.ExecuteNonQuery("update Files set Creator = '" + SyncUserFileCreator + "' where FileAction = " + (int)FileActions.SynchronizedUpload);

                    // MigrateCICO reads this column later, in the version-6 step.
                    if (!SqlDb.ColumnExists(FileTableName, "COExpirationDateTicks"))
                    {
                        SqlDb.ExecuteNonQuery("alter table [" + FileTableName + "] add [" + "COExpirationDateTicks" + "] INTEGER");
                    }
                    else
                    {
                        functionTrace.Error("Unexpected column 'COExpirationDateTicks'");
                    }
                }

                //Handle Reconsent
                if (SFDB_VersionInDisk < 5)
                {
                    if (!SqlDb.ColumnExists(FileTableName, "CreatedBySelf"))
                    {
                        SqlDb.ExecuteNonQuery("alter table [" + FileTableName + "] add [" + "CreatedBySelf" + "] INTEGER");
                    }
                    else
                    {
                        functionTrace.Error("Unexpected column 'CreatedBySelf'");
                    }

                    // Relies on the Creator column filled by the version-4 step. For example, a
                    // row with FileAction SynchronizedUpload, or with Creator equal to the marker,
                    // gets TRUE, and any other row gets FALSE.
                    SqlDb.ExecuteNonQuery("UPDATE " + FileTableName + " SET CreatedBySelf = CASE " +
                                            " WHEN FileAction = " + (int)FileActions.SynchronizedUpload  + " THEN " + (int)SFDB_BOOL.TRUE + 
                                            " WHEN Creator = '" + SyncUserFileCreator + "' THEN " + (int)SFDB_BOOL.TRUE + 
                                            " ELSE " + (int)SFDB_BOOL.FALSE + 
                                            " END");
                }

                if (SFDB_VersionInDisk < 6)
                {
                    // Runs last so the CheckedOut and COExpirationDateTicks columns it selects
                    // have already been added by the earlier steps.
                    MigrateCICO();
                }
            }

            functionTrace.Exit();
        }

        /// <summary>
        /// The fresh schema has no CheckedOut or COExpirationDateTicks columns, so MigrateCICO can
        /// only run on the upgrade path.
        /// </summary>
        private void CreateEmptyTable()
        {
            if (SqlDb != null)
            {
                var createTableString = "";
                // Case-sensitive mode keeps SQLite's default binary comparison, so "A.txt" and
                // "a.txt" are two separate keys.
                if (FileSystemCaseSensitive)
                {
                    // ON CONFLICT REPLACE makes a plain insert with an existing path overwrite
                    // that row, as the INSERT OR REPLACE statements below also do.
                    createTableString = "CREATE TABLE IF NOT EXISTS [" + FileTableName + "] (" +
                                                    "[FilePath] TEXT PRIMARY KEY ON CONFLICT REPLACE, " +
                                                    "[ID] TEXT, " +
                                                    "[FileAction] INTEGER, " +
                                                    "[ActionDateTicks] INTEGER, " +
                                                    "[Error] TEXT, " +
                                                    "[ErrorCode] INTEGER, " +
                                                    "[Creator] TEXT, " +
                                                    "[CreatedBySelf] INTEGER" +
                                                    ")";
                }
                else
                {
                    // With NOCASE, "C:\Docs\A.txt" and "c:\docs\a.txt" are the same primary key,
                    // so writing the second replaces the first row; SQLite's NOCASE folds ASCII
                    // letters only.
                    createTableString = "CREATE TABLE IF NOT EXISTS [" + FileTableName + "] (" +
                                                    "[FilePath] TEXT COLLATE NOCASE PRIMARY KEY ON CONFLICT REPLACE, " +
                                                    "[ID] TEXT COLLATE NOCASE, " +
                                                    "[FileAction] INTEGER, " +
                                                    "[ActionDateTicks] INTEGER, " +
                                                    "[Error] TEXT COLLATE NOCASE, " +
                                                    "[ErrorCode] INTEGER, " +
                                                    "[Creator] TEXT COLLATE NOCASE, " +
                                                    "[CreatedBySelf] INTEGER" +
                                                    ")";
                }

                SqlDb.ExecuteNonQuery(createTableString);

                // The indexes cover FileAction, Error and ErrorCode, the columns that upgrades,
                // pruning and cleanup filter on.
                CreateIndex();
            }
        }

        /// <summary>
        /// Called both for a new table and from the version-3 upgrade; IF NOT EXISTS lets it run on
        /// a table that already has some of these indexes.
        /// </summary>
        private void CreateIndex()
        {
            // Create File Action Index (FileActionIndex) if it does not exist
            var createFileActionIndexString = "CREATE INDEX IF NOT EXISTS FileActionIndex ON " + FileTableName + " (FileAction DESC)";

            // Create Error Index (Error_Index) if it does not exist
            var createFileErrorIndexString = "CREATE INDEX IF NOT EXISTS Error_Index ON " + FileTableName + " (Error DESC)";

            // Create Error Code Index (ErrorCode_Index) if it does not exist
            var createErrorCodeIndexString = "CREATE INDEX IF NOT EXISTS ErrorCode_Index ON " + FileTableName + " (ErrorCode DESC)";

            SqlDb.ExecuteNonQuery(createFileActionIndexString);
            SqlDb.ExecuteNonQuery(createFileErrorIndexString);
            SqlDb.ExecuteNonQuery(createErrorCodeIndexString);
        }



        #region Files

        /// <summary>
        /// Rows come back newest first; the selected column order is the order the
        /// SFPrimeGlobalFile constructor reads by index.
        /// </summary>
        private List<SFPrimeGlobalFile> GetFiles(int? limit = null, string whereClause = null)
        {
            var result = new List<SFPrimeGlobalFile>();
            // The whereClause text is inserted as written after WHERE. For example, limit 10 with
            // no clause gives "... FROM Files ORDER BY ActionDateTicks DESC LIMIT 10".
            var command = "SELECT FilePath, ID, ActionDateTicks, ErrorCode, Creator, CreatedBySelf FROM Files " +
                        ((whereClause != null) ? ("WHERE " + whereClause) : "") +
                        " ORDER BY ActionDateTicks DESC " +
                        (limit.HasValue ? ("LIMIT " + limit.ToString()) : "");

            var queryResult = ExecuteQuery(command);
            // A result with no table gives an empty list rather than an error.
            if (queryResult.Tables.Count > 0)
            {
                foreach (DataRow row in queryResult.Tables[0].Rows)
                {
                    result.Add(new SFPrimeGlobalFile(row));
                }
            }

            return result;
        }

        /// <summary>
        /// Because errored rows are stored with 0 ticks, they sort after every synced row, so a
        /// small limit can leave them out of the result.
        /// </summary>
        public ICollection<RecentFile> GetRecentFiles(int? limit = null)
        {
            var recentFiles = new List<RecentFile>();
            foreach (var file in GetFiles(limit))
            {
                // NoError rows become SyncedFile entries and every other code becomes an
                // ErroredFile entry.
                if (file.ErrorCode == FileErrorCode.NoError)
                {
                    // Stored ticks are read back as a UTC time, matching the SyncedAtUtc ticks
                    // written by AddRecentFiles.
                    var syncedFile = new SyncedFile(file.FullFilePath, new DateTime(file.ActionDateUtcTicks, DateTimeKind.Utc), file.Creator, file.CreatedBySelf);
                    recentFiles.Add(syncedFile);
                }
                else
                {
                    var erroredFile = new ErroredFile(file.FullFilePath, file.ErrorCode);
                    recentFiles.Add(erroredFile);
                }
            }

            return recentFiles;
        }

        internal void Prune()
        {
            // Runs pruneQuery, which caps synced rows and never deletes errored rows.
            ExecuteNonQuery(pruneQuery);
        }

        public void AddRecentFiles(IEnumerable<RecentFile> files)
        {
            // Both queries are deferred and filter by runtime type, so files is enumerated once
            // for each write; entries that are neither SyncedFile nor ErroredFile are not written.
            var synced = from f in files where f is SyncedFile select f as SyncedFile;

            var errored = from f in files where f is ErroredFile select f as ErroredFile;

            // Parameters are bound by name, so their order in the array need not match the SQL.
            ExecuteNonQueries(addSyncedFileQuery, synced, (object obj) =>
            {
                var file = obj as SyncedFile;
                return new DbParameter[]{ 
                                    new DbParameter("@TICKS", DbType.Int64, file.SyncedAtUtc.Ticks),
                                    new DbParameter("@CREATOR", DbType.String, file.CreatorName),
                                    new DbParameter("@CREATED_BY_SELF", DbType.Int32, file.CreatedBySelf ? 1 : 0),
                                    new DbParameter("@FILEPATH", DbType.String, file.LocalPath),
                                    };
            });

            // An errored path that already has a synced row replaces it, because both statements
            // use INSERT OR REPLACE on the FilePath key.
            ExecuteNonQueries(addErroredFileQuery, errored, (object obj) =>
            {
                var file = obj as ErroredFile;
                return new DbParameter[]{
                                     new DbParameter("@CODE", DbType.Int32, (int)file.ErrorCode),
                                     new DbParameter("@FILEPATH", DbType.String, file.LocalPath),
                                     };
            });

            // Pruning after both writes applies the 100-row cap to the merged set of old and new
            // synced rows.
            Prune();
        }

        public void RemoveRecentFiles(IEnumerable<RecentFile> files)
        {
            // The delete only matches NoError rows, so passing an ErroredFile here removes
            // nothing.
            ExecuteNonQueries(removeSyncedFileQuery, files, (obj) =>
            {
                var file = obj as RecentFile;
                return new DbParameter[] { new DbParameter("@FILEPATH", DbType.String, file.LocalPath) };
            });
        }

        public void CleanFailedFiles()
        {
            // Throws at once when the base has no database object, before any attempt to reopen a
            // connection.
            if (SqlDb == null)
            {
                throw new Exception("Failed to initialize SFPrimeGlobal database");
            }
            if (SqlDb.Connection.State != ConnectionState.Open)
            {
                // Reopens a closed connection before deleting, so the cleanup does not depend on
                // earlier calls leaving the connection open.
                OpenDatabase();
            }

            // Deletes every errored row regardless of its age; synced rows are left alone.
            var command = "delete from Files where ErrorCode <> " + (int)FileErrorCode.NoError;
            ExecuteNonQuery(command, null);
        }
        #endregion

        #region CICO
        /// <summary>
        /// Keeps the 100 newest NoError rows by ActionDateTicks. For example, with 105 synced rows
        /// the 5 oldest are deleted, and errored rows are never touched.
        /// </summary>
        private static string pruneQuery = "DELETE FROM Files WHERE FilePath NOT IN (SELECT FilePath FROM Files WHERE ErrorCode = " + (int)FileErrorCode.NoError + " ORDER BY ActionDateTicks DESC LIMIT 100) AND ErrorCode = " + (int)FileErrorCode.NoError;
        /// <summary>
        /// OR REPLACE overwrites an existing row for the same path, so adding again updates both
        /// its time and its error code.
        /// </summary>
        private static string addSyncedFileQuery = "INSERT OR REPLACE INTO Files (FilePath, ActionDateTicks, Creator, CreatedBySelf, ErrorCode) VALUES ( @FILEPATH, @TICKS, @CREATOR, @CREATED_BY_SELF, " + ((int)FileErrorCode.NoError).ToString() + ")";
        /// <summary>
        /// Errored rows get 0 ticks, an empty Creator and CreatedBySelf 1; only the path and the
        /// error code carry information.
        /// </summary>
        private static string addErroredFileQuery = "INSERT OR REPLACE INTO Files (FilePath, ActionDateTicks, Creator, CreatedBySelf, ErrorCode) VALUES ( @FILEPATH, 0, '', 1, @CODE)";
        /// <summary>
        /// Removes only synced rows, matching the RemoveRecentFiles rule.
        /// </summary>
        private static string removeSyncedFileQuery = "DELETE FROM Files WHERE FilePath = @FILEPATH AND ErrorCode = " + (int)FileErrorCode.NoError;
        /// <summary>
        /// Columns are read by position in MigrateCICO: path, expiry ticks, then checkout state.
        /// </summary>
        private static string selectCICOQuery = "SELECT FilePath, COExpirationDateTicks, CheckedOut FROM Files";
        private void MigrateCICO()
        {
            var checkouts = new List<CheckedOutFile>();
            var queryResult = ExecuteQuery(selectCICOQuery);
            if (queryResult.Tables.Count > 0)
            {
                foreach (DataRow row in queryResult.Tables[0].Rows)
                {
                    // A row whose values fail to convert is skipped and the loop carries on with
                    // the next row.
                    try
                    {
                        var localPath = row[0] is DBNull ? "" : row[0].ToString();
                        // Expiry ticks are read as UTC; a null expiry stays null and causes the
                        // row to be skipped below.
                        var cicoExpirationDateUtc = (row[1] is DBNull) ? (DateTime?)null :
                                                                         new DateTime(Convert.ToInt64(row[1]), DateTimeKind.Utc);
                        var checkedOutState = (row[2] is DBNull) ? (SFCheckedOutState?)null :
                                                                         (SFCheckedOutState)Convert.ToInt32(row[2]);

                        // Rows with an empty path, a null or zero checkout state, or no expiry
                        // hold no checkout, so they are not copied.
                        if ((string.IsNullOrEmpty(localPath)) || checkedOutState == null || checkedOutState == 0 || cicoExpirationDateUtc == null)
                            continue;

                        var file = new CheckedOutFile(localPath,
                                                        cicoExpirationDateUtc.Value,
                                                        (checkedOutState == SFCheckedOutState.CheckedoutBySelf));
                        checkouts.Add(file);
                    }
                    catch 
                    {
                    }
                }
            }

            // Opens the CICO table with the base's DefaultConnectStringOptions and the same case
            // sensitivity, and disposes it once all collected checkouts have been added in a
            // single call.
            using (var dbCheckout = new SFDB_Table_CICO(additionalConnectionStringOptions: DefaultConnectStringOptions, fileSystemCaseSensitive: FileSystemCaseSensitive))
            {
                dbCheckout.Add(checkouts);
            }
        }
        #endregion
    }

    /// <summary>
    /// Read-only view of one Files row as returned by GetFiles; only CreatedBySelf can be changed
    /// after construction, and only within the assembly.
    /// </summary>
    public class SFPrimeGlobalFile
    {
        public string FullFilePath { get; private set; }
        public string FileName { get; private set; }
        public string ID { get; private set; }
        public long ActionDateUtcTicks { get; private set; }
        public FileErrorCode ErrorCode { get; private set; }
        public string Creator { get; private set; }
        public bool CreatedBySelf { get; internal set; }

        /// <summary>
        /// Indices follow the column order of the SELECT in GetFiles: path, ID, ticks, error code,
        /// creator, created-by-self.
        /// </summary>
        public SFPrimeGlobalFile(DataRow row)
        {
            FullFilePath = row[0].ToString();
            ID = row[1].ToString();
            // Takes the last path segment, so "/docs/report.txt" gives "report.txt".
            FileName = System.IO.Path.GetFileName(FullFilePath);
            ActionDateUtcTicks = Convert.ToInt64(row[2]);
            // Enum.ToObject accepts any integer, so a stored code with no named member still
            // becomes a FileErrorCode value.
            ErrorCode = (FileErrorCode)Enum.ToObject(typeof(FileErrorCode), Convert.ToInt32(row[3]));
            Creator = row[4].ToString();
            // Any nonzero stored number gives true and 0 gives false.
            CreatedBySelf = Convert.ToBoolean(row[5]);
        }
    }
}

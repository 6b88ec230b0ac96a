namespace JalvaRa.SyncEngine
{
    using System;
    using System.IO;
    using System.Collections.Generic;
    using System.Data;
    using System.Reflection;

    using JalvaRa.Diagnostics;
    using JalvaRa.Device;
    using JalvaRa.FileSystem;
    using JalvaRa.SQLite;

    /// <summary>
    /// This class represents a global prime database - one per <see cref="Device"/>, lasting for its lifetime in mapping from user to <see cref="MeldaRixMappingRecord"/>.
    /// Currently at the time of writing, it uses an <see cref="SQLite"/> database.
    /// </summary>
    public abstract class SFPrimeGlobal : IDisposable
    {
        /// <summary>
        /// Directory containing the Prime database.
        /// </summary>
        public const string GlobalDbDirectoryPath = ".Database";

        /// <summary>
        /// The name of the SQLite prime database file
        /// </summary>
        public const string GlobalPrimeDBName = ".syncdb";

        /// <summary>
        /// Default connect string - journal mode is set to WAL which is the sqlite alternate that allows multiple connections and 
        /// connections to be opened both for reading and writing in the same process
        /// </summary>
        protected const string DefaultConnectStringOptions = "journal mode=WAL;";

        /// <summary>
        /// Current version of the global prime database schema
        /// </summary>
        protected const int SFDB_Version = 6;

        /// <summary>
        /// Name of the version table
        /// </summary>
        private const string VersionTableName = "Version";

        /// <summary>
        /// This is used by the inherited classes to determine whether the database is upgrading
        /// </summary>
        private bool _isUpgradingDb = false;

        /// <summary>
        /// The SQLite database instance
        /// </summary>
        private SQLiteDatabase _sqldb;

        /// <summary>
        /// The path of the database file
        /// </summary>
        private string _databaseFilename;

        /// <summary>
        /// Indicate this object is disposed.
        /// </summary>
        private bool _disposed;// false by default

        /// <summary>
        /// Gets the SQLite database
        /// </summary>
        protected SQLiteDatabase SqlDb
        {
            get
            {
                return _sqldb;
            }
        }

        /// <summary>
        /// Gets the file name
        /// </summary> 
        protected string DatabaseFilename
        {
            get
            {
                return _databaseFilename;
            }
        }

        /// <summary>
        /// version backend SQL DB
        /// </summary>
        protected int SFDB_VersionInDisk
        {
            get
            {
                // The last row read wins, and an empty or missing result leaves 0. Since 0 is
                // below SFDB_Version, an empty Version table counts as an upgrade.
                string sql = "SELECT SFDB_Version FROM Version LIMIT 1";
                int version = 0;
                DataSet ds = this.ExecuteQuery(sql);

                if (ds.Tables.Count > 0)
                {
                    foreach (DataRow row in ds.Tables[0].Rows)
                    {
                        version = Convert.ToInt32(row[0]);
                    }
                }

                return version;
            }

            set
            {
                // Deleting before inserting keeps the Version table at exactly one row, so the
                // getter's LIMIT 1 always sees the value just written.
                string sql = @"DELETE FROM Version; INSERT INTO Version (
                             SFDB_Version
                           ) values 
                           (
                             @version
                           )";

                this.ExecuteNonQuery(sql, new DbParameter("@version", DbType.Int32, value));
            }
        }

        /// <summary>
        /// This is used by the inherited classes to determine whether the database is upgrading 
        /// </summary>
        public bool isUpgradingDb
        {
            get
            {
                return _isUpgradingDb;
            }
        }

        /// <summary>
        /// Set the database version number to latest 
        /// </summary>
        public void FinishUpgrade()
        {
            // The version is written before the flag is cleared. If the write throws,
            // isUpgradingDb stays true and the upgrade is still seen as pending.
            this.SFDB_VersionInDisk = SFDB_Version;
            _isUpgradingDb = false;
        }

        #region Constructors and Destructors

        /// <summary>
        /// Initializes a new instance of the <see cref="SFPrimeGlobal"/> class. 
        /// </summary>
        /// <param name="additionalConnectionStringOptions">Any additional connection string options: optional</param>
        /// <remarks>Note that the resultant object will have a valid SQLite database connection, but only if it was successfully constructed</remarks>
        public SFPrimeGlobal(string additionalConnectionStringOptions = DefaultConnectStringOptions)
        {
            FunctionTrace trace = FunctionTrace.Enter(MethodBase.GetCurrentMethod(), FunctionTraceLevel.Full);

            // This runs outside the try block. A missing root folder, a pending wipe or a
            // permission failure propagates without the error log or the trace exit below.
            _databaseFilename = GetGlobalDatabaseFilePath(trace);

            try
            {
                // check whether database exists if not create empty database
                if (!File.Exists(_databaseFilename))
                {
                    this.CreateEmptyDatabase(additionalConnectionStringOptions);
                }
                else
                {
                    FileInfo fileInfo = new FileInfo(_databaseFilename);
                    // A zero-length file is handled the same as a missing one: it is rebuilt with
                    // a fresh Version table.
                    if (fileInfo.Length == 0)
                    {
                        this.CreateEmptyDatabase(additionalConnectionStringOptions);
                    }
                    else 
                    {
                        // load the database
                        this._sqldb = new SQLiteDatabase(_databaseFilename, false, additionalConnectionStringOptions);

                        // if query database is null or if Version table not exists then create new database
                        if ((_sqldb == null) || (!_sqldb.TableExists(VersionTableName)))
                        {
                            // The existing file is not deleted here. Any other tables stay, and
                            // only the Version table is added with the current version.
                            this.CreateEmptyDatabase(additionalConnectionStringOptions);
                        }
                        else if (this.SFDB_VersionInDisk < SFDB_Version)
                        {
                            _isUpgradingDb = true;

                            trace.Log(FunctionTraceLevel.Activity, "Global Prime database is upgrading");
                        }
                        else if (this.SFDB_VersionInDisk > SFDB_Version)
                        {
                            // if version is greater than the app version we must have downgraded so reset the database
                            _sqldb.Dispose();
                            _sqldb = null;
                            File.Delete(_databaseFilename);
                            this.CreateEmptyDatabase(additionalConnectionStringOptions);

                            trace.Log(FunctionTraceLevel.Activity, "Global Prime database is downgrading, resetting database");
                        }
                    }
                }
            }
            catch (Exception e)
            {
                trace.Error("Failed to open or create the SFPrimeGlobal database for path '{0}'.", _databaseFilename);

                trace.Except(e);

                // The constructor rethrows, so the caller never gets an object to dispose; any
                // connection opened so far is released here.
                if (_sqldb!=null)
                {
                    _sqldb.Dispose();
                }
                trace.Exit();

                // A bare throw keeps the original stack trace.
                throw;
            }
            trace.Exit();
        }

        /// <summary>
        /// Resets the global prime databse 
        /// </summary>
        /// <param name="additionalConnectionStringOptions">Any additional connection string options: optional</param>
        public static void ResetDatabase(string additionalConnectionStringOptions = DefaultConnectStringOptions)
        {
            FunctionTrace trace = FunctionTrace.Enter(MethodBase.GetCurrentMethod(), FunctionTraceLevel.Full);

            String path = GetGlobalDatabaseFilePath(trace);

            if (File.Exists(path))
            {
                File.Delete(path);
            }

            CreateEmptyDatabase(path, additionalConnectionStringOptions);

            trace.Exit();
        }

        /// <summary>
        /// Gets the folder path that contains the global database file, if any.  If this folder doesn't exist, it is created- however, note that this 
        /// could potentially throw an <see cref="UnauthorizedAccessException"/> .
        /// </summary>
        /// <param name="trace">Current function trace</param>
        /// <returns>The absolute path of database folder.</returns>
        protected static string GetGlobalDatabaseFolderPath(FunctionTrace trace)
        {
            // Only the .Database subfolder is created; the root folder must already exist.
            string dbFolder = SyncSettings.GetRootFolderLocation();

            if (!Directory.Exists(dbFolder))
            {
                throw new IOException(String.Format("Path does not refer to an existing directory: '{0}'", dbFolder));
            }

            dbFolder = Path.Combine(dbFolder, GlobalDbDirectoryPath);

            if (!Directory.Exists(dbFolder))
            {
                // A non-empty wipe token stops the folder from being created. The trace is exited
                // here because the throw leaves the caller's trace open. trace is null when called
                // from the static CreateEmptyDatabase.
                if (Device.Device.ReadDeviceWipeTokenFromUserStorage().Length > 0)
                {
                    if (trace != null)
                    {
                        trace.Exit("Wipe pending for device. Creation of Prime DB not required.");
                    }

                    throw new Exception("Wipe pending for device.");
                }

                SFPrimeGlobal.CreateGlobalDbDirectory(dbFolder);
            }

            // ensure that the folder has the right permissions, in case it was just created, or they have been altered in some way
            // note that an exception will be thrown here if ACLs cannot be changed
            PermissionManagerFactory.GetPermissionManager().SetFolderPermissions(Permissions.JobFolderPermissions, dbFolder);

            return dbFolder;
        }

        /// <summary>
        /// Gets the file and path of the global database file.
        /// </summary>
        /// <param name="trace">Current function trace</param>
        /// <returns>The path of the database as a string.</returns>
        protected static string GetGlobalDatabaseFilePath(FunctionTrace trace)
        {
            return Path.Combine(SFPrimeGlobal.GetGlobalDatabaseFolderPath(trace), SFPrimeGlobal.GlobalPrimeDBName);
        }

        /// <summary>
        /// Closes the SQLite database.
        /// </summary>
        protected void Close()
        {
            // This only closes the connection. _sqldb stays set, and the query helpers reopen it
            // on the next call.
            if (this._sqldb != null && this._sqldb.Connection.State == ConnectionState.Open)
            {
                this._sqldb.Connection.Close();
            }
        }

        /// <summary>
        /// Dispose method implementation of IDisposable interface.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            // Dispose(true) has already released the database, so the finalizer is not needed.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Dispose method implementation for IDisposable
        /// </summary>
        /// <param name="disposing">indicate whether it is called by managed code.</param>
        protected virtual void Dispose(bool disposing)
        {
            if (!this._disposed)
            {
                // The finalizer passes false, so _sqldb is only touched on an explicit Dispose.
                if (disposing)
                {
                    // free managed resources
                    if (_sqldb != null)
                    {
                        _sqldb.Dispose();
                    }
                }

                // Note disposing has been done.
                this._disposed = true;
            }
        }

        /// <summary>
        /// Deconstructor method is to make sure the database file is closed.
        /// </summary>
        ~SFPrimeGlobal()
        {
            // Do not re-create Dispose clean-up code here.
            // Calling Dispose(false) is optimal in terms of
            // readability and maintainability.
            this.Dispose(false);
        }

        /// <summary>
        /// Creates the global database directory at the path given
        /// </summary>
        /// <param name="folderPath">Path where database resides when created</param>
        /// <exception cref="IOException">If the path points to an existing file</exception>
        /// <remarks>
        /// These exceptions are documented here: http://msdn.microsoft.com/en-us/library/system.io.directory.createdirectory.aspx
        /// </remarks>
        private static void CreateGlobalDbDirectory(string folderPath)
        {
            // Full control on the root folder is requested only for the length of this using
            // block, while the subfolder is created inside it.
            using (PermissionManagerFactory.GetPermissionManager().GuaranteeFolderPermissions(Permissions.FullControlPermissions, SyncSettings.GetRootFolderLocation(), true))
            {
                // The directory is created and then marked hidden in one step.
                Directory.CreateDirectory(folderPath).Attributes = FileAttributes.Hidden | FileAttributes.Directory;
            }
        }

        private void CreateEmptyDatabase(string additionalConnectStringSettings = null)
        {
            // Any earlier instance is disposed before it is replaced, so the old connection is not
            // left open.
            if (_sqldb != null)
            {
                _sqldb.Dispose();
            }
            _sqldb = CreateEmptyDatabase(_databaseFilename, additionalConnectStringSettings);
        }

        private static SQLiteDatabase CreateEmptyDatabase(string databaseFileName, string additionalConnectStringSettings)
        {
            // This reapplies the folder permissions and can throw on a pending wipe. The folder it
            // returns is used only for permissions; the file path comes from databaseFileName.
            string path = SFPrimeGlobal.GetGlobalDatabaseFolderPath(null);
            IPermissionManager permMgr = PermissionManagerFactory.GetPermissionManager();

            using (permMgr.GuaranteeFolderPermissions(Permissions.FullControlPermissions, path, true))
            {
                SQLiteDatabase db = new SQLiteDatabase(databaseFileName, false, additionalConnectStringSettings);
                
                // create the Version table
                string sql = "CREATE TABLE [Version] ([SFDB_Version] INTEGER)";

                // There is no IF NOT EXISTS, so this throws if a Version table is already present.
                // Callers only reach here for a missing or empty file, a file without the table,
                // or after a delete.
                db.ExecuteNonQuery(sql);

                sql = @"INSERT INTO Version (
                            SFDB_Version
                        ) values 
                        (
                            @version
                        )";

                DbParameter[] parameters = new DbParameter[]
                {
                    new DbParameter("@version", DbType.Int32, SFDB_Version)
                };

                // insert global version number
                db.ExecuteNonQuery(sql, parameters);

                // Setting attributes needs the file on disk, so this comes after the writes.
                File.SetAttributes(databaseFileName, File.GetAttributes(databaseFileName) | FileAttributes.Hidden);

                // Job-folder permissions are restored on the folder before the full-control
                // guarantee ends.
                permMgr.SetFolderPermissions(Permissions.JobFolderPermissions, path);

                return db;
            }
        }

        /// <summary>
        /// Re-opens the database, which should typically be already closed. Needed after upgrade process
        /// </summary>
        public void OpenDatabase()
        {
            if (this._sqldb == null)
            {
                throw new Exception("Failed to initialize SFPrimeGlobal database");
            }

            if (this._sqldb.Connection.State != ConnectionState.Open)
            {
                this._sqldb.Connection.Open();
            }
        }

        /// <summary>
        /// Runs a sql-query against the database, using keyed parameters
        /// </summary>
        protected DataSet ExecuteQuery(string sql, params DbParameter[] parameters)
        {
            // _sqldb is null only if construction never assigned it.
            if (this._sqldb == null)
            {
                throw new Exception("Failed to initialize SFPrimeGlobal database");
            }

            // The connection is reopened lazily, so the helpers work after Close().
            if (this._sqldb.Connection.State != ConnectionState.Open)
            {
                this.OpenDatabase();
            }

            return this._sqldb.ExecuteQuery(sql, parameters);
        }

        /// <summary>
        /// Runs a non-query against the database, using keyed parameters
        /// </summary>
        protected void ExecuteNonQuery(string sql, params DbParameter[] parameters)
        {
            if (this._sqldb == null)
            {
                throw new Exception("Failed to initialize SFPrimeGlobal database");
            }

            if (this._sqldb.Connection.State != ConnectionState.Open)
            {
                this.OpenDatabase();
            }

            this._sqldb.ExecuteNonQuery(sql, parameters);
        }
        
        /// <summary>
        /// Runs a series of non-queries against the database, using keyed parameters
        /// </summary>
        protected int ExecuteNonQueries(string sql, IEnumerable<object> objects, Func<object, DbParameter[]> parameterGenerator)
        {
            if (this._sqldb == null)
            {
                throw new Exception("Failed to initialize SFPrimeGlobal database");
            }

            if (this._sqldb.Connection.State != ConnectionState.Open)
            {
                this.OpenDatabase();
            }

            // do as one transaction
            return this._sqldb.ExecuteNonQueries(sql, objects, parameterGenerator);
        }

        #endregion Constructors and Destructors
    }
}

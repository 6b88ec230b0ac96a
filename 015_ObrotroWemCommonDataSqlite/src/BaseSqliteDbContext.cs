/*
 * Supplies an EF Core context over a SQLite file through one connection per instance, created on
 * first use and handed to UseSqlite in OnConfiguring. SetDatabaseKey is applied to the connection
 * before EF Core gets it. ReadOnly is read only when the connection is first built, so it must be
 * set before the context is first used. Dispose releases the base context, then closes and
 * disposes the connection.
 */
using System;
using Microsoft.EntityFrameworkCore;
using Microsoft.Data.Sqlite;
using Obrotro.Wem.Common.Data;
using Obrotro.Wem.DBSync.Common;
using Dravenor.Utilities.Common;
using Dravenor.Vuem.Common.Libraries;

namespace Obrotro.Wem.Common.Data.Sqlite
{
    public abstract class BaseSqliteDbContext : DbContext
    {
        protected readonly ILogger Logger;
        private readonly string _key;
        private volatile SqliteConnection _connection;
        private bool _disposed = false;
        private readonly object _connLock = new object();
        /// <summary>
        /// Static, so every context instance shares one debug logger factory, attached only while
        /// the debug flag is on.
        /// </summary>
        static readonly Microsoft.Extensions.Logging.LoggerFactory _debugLoggerFactory = new Microsoft.Extensions.Logging.LoggerFactory(new[] { new DbContextLoggerProvider() });

        public BaseSqliteDbContext(ILogger logger, string filePath, string key)
        {
            // Both path and key are required, but the logger is stored without a null check.
            if (string.IsNullOrWhiteSpace(filePath) || string.IsNullOrWhiteSpace(key))
            {
                throw new ArgumentException("Invalid sqlite database parameters.");
            }
            Logger = logger;
            FilePath = filePath;
            _key = key;
        }

        public string FilePath { get; private set; }
        public bool ReadOnly { get; set; }
        protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
        {
            if (VuemValues.DbContextDebugMode)
            {
                optionsBuilder.UseLoggerFactory(_debugLoggerFactory);
            }
            optionsBuilder.UseSqlite(DbConn);
        }

        protected SqliteConnection DbConn
        {
            get
            {
                // Double-checked locking: the volatile field lets the unlocked read see a finished
                // connection, and the second check inside the lock stops two threads from each
                // creating one.
                if (_connection == null)
                {
                    lock (_connLock)
                    {
                        if (_connection == null)
                        {
                            _connection = CreateDbConnection();
                        }
                    }
                }
                return _connection;
            }
        }

        private SqliteConnection CreateDbConnection()
        {
            var builder = new SqliteConnectionStringBuilder()
            {
                DataSource = FilePath
            };

            // Setting ReadOnly to true after DbConn was first read has no effect, because the
            // cached connection is reused.
            if (ReadOnly)
            {
                builder.Mode = SqliteOpenMode.ReadOnly;
            }
            var conn = new SqliteConnection(builder.ConnectionString);
            conn.SetDatabaseKey(_key);
            return conn;
        }

        public override void Dispose()
        {
            if (!_disposed)
            {
                base.Dispose();
                CloseDbConnection();
                // Set only after cleanup, so a second Dispose call does nothing.
                _disposed = true;
            }
        }

        private void CloseDbConnection()
        {
            if (_connection == null)
            {
                return;
            }

            // Errors from Close are swallowed so that Dispose and the null reset still run.
            try
            {
                _connection.Close();
            }
            catch
            {
                // ignored
            }

            _connection.Dispose();
            _connection = null;
        }
    }
}

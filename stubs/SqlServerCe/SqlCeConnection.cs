// Stands in for System.Data.SqlServerCe.SqlCeConnection (SQL Server Compact 4.0, Windows only and not
// served by NuGet here): hands the database file named by "Data Source" on to SQLite. The other keys of
// a SQL CE connection string (Password, Max Database Size, ...) are not carried.
using System;
using System.Data;
using System.Data.Common;
using Microsoft.Data.Sqlite;

namespace System.Data.SqlServerCe
{
    public sealed class SqlCeConnection : IDisposable
    {
        internal readonly SqliteConnection Inner;

        public SqlCeConnection(string connectionString)
        {
            var given = new DbConnectionStringBuilder { ConnectionString = connectionString };
            // Like SQL CE, opening does not create a missing database file.
            Inner = new SqliteConnection(new SqliteConnectionStringBuilder
            {
                DataSource = given.TryGetValue("Data Source", out var source) ? source.ToString() : string.Empty,
                Mode = SqliteOpenMode.ReadWrite
            }.ToString());
        }

        public ConnectionState State => Inner.State;

        public void Open() => Inner.Open();

        public void Close() => Inner.Close();

        public void Dispose() => Inner.Dispose();
    }
}

/*
 * Sqlite sync provider whose every connection has SetDatabaseKey applied with the key given to the
 * constructor before the connection is handed back, so the database file is opened with that key.
 */
namespace Obrotro.Wem.DBSync.Client.Agent
{
    using System.Data.Common;
    using Obrotro.Wem.DBSync.Common;
    using Microsoft.Data.Sqlite;
    using Dotmim.Sync.Sqlite;

    internal class SqlcipherAgentLocalProvider : SqliteSyncProvider
    {
        private readonly string _key;

        public SqlcipherAgentLocalProvider(string filePath, string key)
            : base(filePath)
        {
            this._key = key;
        }

        public override DbConnection CreateConnection()
        {
            var connection = new SqliteConnection(this.ConnectionString);

            connection.SetDatabaseKey(this._key);

            return connection;
        }
    }
}

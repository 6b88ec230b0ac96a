namespace Obrotro.Wem.DBSync.Common;

using System;
using System.Data.Common;

public static class SqlcipherExtension
{
    /// <summary>
    /// Opens the connection itself, so it expects a closed one.
    /// </summary>
    public static void SetDatabaseKey(this DbConnection connection, string key)
    {
        connection.Open();
        string quotedKey;
        // An encrypted file refuses every statement before its key is set, so the key is quoted on
        // a separate in-memory connection of the same provider.
        using (DbConnection memory = OpenInMemory(connection))
        using (DbCommand command = memory.CreateCommand())
        {
            command.CommandText = "SELECT quote(@password)";
            DbParameter parameter = command.CreateParameter();
            parameter.ParameterName = "@password";
            parameter.Value = key;
            parameter.DbType = System.Data.DbType.String;
            command.Parameters.Add(parameter);
            quotedKey = (string) command.ExecuteScalar();
        }

        using (DbCommand command = connection.CreateCommand())
        {
            command.CommandText = "PRAGMA key = " + quotedKey;
            command.ExecuteNonQuery();
        }
    }

    private static DbConnection OpenInMemory(DbConnection connection)
    {
        // Builds the same provider type through its parameterless constructor, so the connection
        // class needs one; the in-memory database disappears when disposed.
        var memory = (DbConnection) Activator.CreateInstance(connection.GetType());
        memory.ConnectionString = "Data Source=:memory:";
        memory.Open();
        return memory;
    }

    public static void TestDatabaseKey(this DbConnection connection)
    {
        using (DbCommand command = connection.CreateCommand())
        {
            command.CommandText = "SELECT count(*) FROM sqlite_master";
            command.ExecuteScalar();
        }
    }
}

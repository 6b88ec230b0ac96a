// Stands in for System.Data.SqlServerCe.SqlCeDataReader (SQL Server Compact 4.0): SQLite hands back
// every integer as Int64, so a column's value is turned into the CLR type that SQL CE gives for the
// type the column was declared with (INT -> Int32, BIT -> Boolean, DATETIME -> DateTime, ...).
// INTEGER, SQLite's own row-id type, stays Int64 like BIGINT.
using System;
using Microsoft.Data.Sqlite;

namespace System.Data.SqlServerCe
{
    public sealed class SqlCeDataReader : IDisposable
    {
        private readonly SqliteDataReader _inner;

        internal SqlCeDataReader(SqliteDataReader inner)
        {
            _inner = inner;
        }

        public object this[string name] => GetValue(_inner.GetOrdinal(name));

        public bool Read() => _inner.Read();

        public int GetOrdinal(string name) => _inner.GetOrdinal(name);

        public Guid GetGuid(int ordinal) => _inner.GetGuid(ordinal);

        public void Dispose() => _inner.Dispose();

        private object GetValue(int ordinal)
        {
            if (_inner.IsDBNull(ordinal))
                return DBNull.Value;

            var declared = _inner.GetDataTypeName(ordinal).ToUpperInvariant();
            if (declared.StartsWith("BIGINT") || declared.StartsWith("INTEGER"))
                return _inner.GetInt64(ordinal);
            if (declared.StartsWith("INT") || declared.StartsWith("SMALLINT") || declared.StartsWith("TINYINT"))
                return _inner.GetInt32(ordinal);
            if (declared.StartsWith("BIT"))
                return _inner.GetBoolean(ordinal);
            if (declared.StartsWith("DATETIME"))
                return _inner.GetDateTime(ordinal);
            if (declared.StartsWith("FLOAT") || declared.StartsWith("REAL"))
                return _inner.GetDouble(ordinal);
            if (declared.StartsWith("UNIQUEIDENTIFIER"))
                return _inner.GetGuid(ordinal);
            return _inner.GetValue(ordinal);
        }
    }
}

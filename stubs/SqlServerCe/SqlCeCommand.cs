// Stands in for System.Data.SqlServerCe.SqlCeCommand, SqlCeParameter and SqlCeParameterCollection
// (SQL Server Compact 4.0): runs the given SQL as it is on the SQLite connection, with the parameters
// passed by name.
using System;
using System.Collections.Generic;
using System.Data;
using Microsoft.Data.Sqlite;

namespace System.Data.SqlServerCe
{
    public sealed class SqlCeCommand : IDisposable
    {
        private readonly SqliteCommand _inner;

        public SqlCeCommand(string commandText, SqlCeConnection connection)
        {
            _inner = new SqliteCommand(commandText, connection.Inner);
        }

        /// <summary>0 waits with no limit, as in SQL CE.</summary>
        public int CommandTimeout
        {
            get => _inner.CommandTimeout;
            set => _inner.CommandTimeout = value;
        }

        public SqlCeParameterCollection Parameters { get; } = new SqlCeParameterCollection();

        public SqlCeDataReader ExecuteReader()
        {
            Bind();
            return new SqlCeDataReader(_inner.ExecuteReader());
        }

        public int ExecuteNonQuery()
        {
            Bind();
            return _inner.ExecuteNonQuery();
        }

        public void Dispose() => _inner.Dispose();

        /// <summary>
        /// Parameters are bound by name and value only, so the SqlDbType set on a SqlCeParameter is
        /// ignored and SQLite takes the type from the value, unlike SQL CE, which converts the
        /// value to the parameter's SqlDbType.
        /// </summary>
        private void Bind()
        {
            _inner.Parameters.Clear();
            foreach (var parameter in Parameters)
                _inner.Parameters.AddWithValue(parameter.ParameterName, parameter.Value ?? DBNull.Value);
        }
    }

    public sealed class SqlCeParameterCollection : List<SqlCeParameter>
    {
        public new SqlCeParameter Add(SqlCeParameter parameter)
        {
            base.Add(parameter);
            return parameter;
        }
    }

    public sealed class SqlCeParameter
    {
        public SqlCeParameter()
        {
        }

        public SqlCeParameter(string parameterName, SqlDbType dbType)
        {
            ParameterName = parameterName;
            SqlDbType = dbType;
        }

        public string ParameterName { get; set; }

        public object Value { get; set; }

        public SqlDbType SqlDbType { get; set; }

        public ParameterDirection Direction { get; set; } = ParameterDirection.Input;
    }
}

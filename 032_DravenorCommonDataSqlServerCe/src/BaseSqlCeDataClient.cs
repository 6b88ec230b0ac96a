/*
 * Wraps one SqlCeConnection for derived data clients. Open creates and opens it from
 * ConnectionString, Close or Abort release it and set DbConn back to null, and State reports its
 * state. It also provides static helpers for binding and reading values: GetDataValue,
 * ReplaceDateIfOverlow and ConvertFromDbVal.
 */
namespace Dravenor.Common.Data.SqlServerCe
{
    using System;
    using System.Data;
    using System.Data.SqlServerCe;

    [Obsolete("SQL CE functions are obsolete", true)]
    public abstract class BaseSqlCeDataClient
    {
        private string _connectionString;
        protected SqlCeConnection DbConn;

        protected BaseSqlCeDataClient()
        {
        }
        
        /// <summary>
        /// With no connection this reports Broken rather than Closed.
        /// </summary>
        public ConnectionState State => DbConn?.State ?? ConnectionState.Broken;

        public bool IsOpened => DbConn != null && State == ConnectionState.Open;

        public string ConnectionString
        {
            get => _connectionString;
            set => _connectionString = value;
        }

        public void Open()
        {
            // A second Open does nothing while DbConn is set, even if that connection is not open;
            // only Close or Abort make room for a new one.
            if (DbConn != null)
                return;

            // DbConn is assigned before opening, so if DbConn.Open throws, the unopened connection
            // remains in DbConn.
            DbConn = new SqlCeConnection(ConnectionString);
            DbConn.Open();
        }

        public void Close()
        {
            if (DbConn == null)
                return;

            DbConn.Close();
            DbConn = null;
        }

        public void Abort()
        {
            if (DbConn == null)
                return;

            // Dispose releases the connection in place of Close; BaseCachedDataClient calls this
            // for a connection in the Broken state.
            DbConn.Dispose();
            DbConn = null;
        }
        
        protected static object GetDataValue(object value)
        {
            // Maps null to DBNull.Value, which parameters need in order to send SQL NULL; any
            // other value passes through unchanged.
            return value ?? DBNull.Value;
        }

        //you cannot store DateTime.MaxValue in SQL due to overflow. So round it.
        protected static DateTime ReplaceDateIfOverlow(DateTime dateFrom)
        {
            //SqlData time range
            if (dateFrom.Year < 1753)
                dateFrom = dateFrom.AddYears(1754 - dateFrom.Year);
            // The year branch above lands on 1754: 1500-07-04 becomes 1754-07-04. Only
            // DateTime.MaxValue itself passes this test, and it becomes 9999-12-31
            // 23:59:59.9989999.
            if (dateFrom >= DateTime.MaxValue)
                dateFrom = DateTime.MaxValue.AddMilliseconds(-1);
            return dateFrom;
        }
        
        protected static T ConvertFromDbVal<T>(object obj)
        {
            // DBNull.Value is a singleton, so the reference comparison detects it. Any other value
            // must be exactly T when boxed, or the cast throws InvalidCastException; a boxed int
            // read as long is one example.
            if (obj == null || obj == DBNull.Value)
                return default(T);
            return (T)obj;
        }
    }
}

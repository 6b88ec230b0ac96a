using System;
using System.Data.SQLite;
using System.Data;
using System.Data.Sql;
using System.Reflection;
using System.Diagnostics;
using JalvaRa;
using JalvaRa.Diagnostics;
using System.Collections.Generic;
using System.Linq;
using System.IO;

namespace JalvaRa.SQLite
{
    /// <summary>
    /// Represents a SQLite database.  Wraps ADO.NET objects to provide higher-level functionality.
    /// </summary>
    public class SQLiteDatabase : IDisposable
    {
        private string _databaseFilename = null;
        private SQLiteConnection _conn = null;
        private bool _disposed = false;

        public SQLiteDatabase(string filename, bool toFullPath = false, string additionalConnectStringSettings = null)
        {
            FunctionTrace trace = FunctionTrace.Enter(MethodBase.GetCurrentMethod(), FunctionTraceLevel.Full);

            // A failure to clear the read-only flag is only logged, so opening continues either
            // way.
            EnsureDatabaseIsWritable(filename);

            // All paths, relative and absolute, are absolute when passed to us. Since we open connection
            // to SQLite with the ToFullPath setting to false, then the SQLite code will check to see if the 
            // specified filename contains "\\" (two backslashes). If so, then SQLite treats the specified
            // filename as a full path (although only on shares literally prefixed by '\\' - such as a UNC path).
            // Since we are not using shares, we need to swap UNC paths for a literal drive/directory.
            if (filename.Contains(@"\\"))
            {
                var oldFilename = filename;
                // Every pair of backslashes becomes four: a path starting "\\srv" is passed on
                // starting "\\\\srv".
                filename = filename.Replace(@"\\", @"\\\\");
                trace.Log(FunctionTraceLevel.Short, "SQLite database specified fileName: '{0}' contains'\\\\' => adjusted to: '{1}'",
                    oldFilename, filename);
            }

            // create the SQLite database
            _databaseFilename = filename;
            // The bool formats as "True" or "False" and the extra settings are appended verbatim,
            // null as empty: Data Source="C:\x\s.db";Version=3;ToFullPath=False;journal mode=WAL;
            var connectionString = string.Format("Data Source=\"{0}\";Version=3;ToFullPath={1};{2}", _databaseFilename, toFullPath, 
                additionalConnectStringSettings);
            _conn = new SQLiteConnection(connectionString);
            _conn.Open();

            trace.Exit();
        }

        /// <summary>
        /// Errors are logged and swallowed. A missing file is only logged; SQLite creates it when
        /// the connection opens.
        /// </summary>
        public void EnsureDatabaseIsWritable(string fileName)
        {
            FunctionTrace trace = FunctionTrace.Enter(MethodBase.GetCurrentMethod(), FunctionTraceLevel.Full);
            try
            {
                // since sqlite driver does not always handle readonly attribute, correct for it here
                if (File.Exists(fileName))
                {
                    var fi = new FileInfo(fileName);
                    if (fi.IsReadOnly)
                    {
                        trace.Log(FunctionTraceLevel.Activity, "Database file '{0}' is read-only. Attempting to remove attritbute.",
                            fileName);
                        fi.IsReadOnly = false;
                    }
                }
                else
                    trace.Log("Database file does not exist: {0}", fileName);
            }
            catch (Exception ex)
            {
                trace.Error("Exception occurred attempting to clear read-only attribute on file: {0}",
                    fileName);
                trace.Except(ex);
            }
        }

        public SQLiteConnection Connection
        {
            get { return _conn; }
        }

        private void Close()
        {
            _conn.Close();
        }

        #region IDisposeable Members

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                // From the finalizer the connection is left alone, since it may already have been
                // finalized.
                if (disposing)
                    if (_conn != null)
                        _conn.Dispose();
                _disposed = true;
            }
        }

        // Use C# destructor syntax for finalization code.
        // This destructor will run only if the Dispose method  
        // does not get called.
        // It gives your base class the opportunity to finalize.
        // Do not provide destructors in types derived from this class.
        ~SQLiteDatabase()
        {
            // Do not re-create Dispose clean-up code here.
            // Calling Dispose(false) is optimal in terms of
            // readability and maintainability.
            Dispose(false);
        }

        #endregion

        public void Delete()
        {
            // Closing first releases the connection's hold on the file before it is deleted.
            if (_conn.State != ConnectionState.Closed)
                _conn.Close();
            System.IO.File.Delete(_databaseFilename);
        }

        public bool TableExists(string tableName)
        {
            // The name is concatenated into a DataTable filter, so any quote is rejected outright.
            if (tableName.IndexOf('\'') != -1)
                throw new ApplicationException("Bad table name!");
            return _conn.GetSchema("Tables").Select("Table_Name = '" + tableName + "'").Length > 0;
        }

        public bool ColumnExists(string tableName, string columnName)
        {
            // Quotes are doubled for the DataTable filter and null becomes an empty name; exactly
            // one matching column row counts as existing.
            var safeTableName = (tableName ?? "").Replace("'", "''");
            var safeColumnName = (columnName ?? "").Replace("'", "''");
            return _conn.GetSchema("Columns").Select(string.Format("Table_Name = '{0}' AND COLUMN_NAME='{1}'", safeTableName, safeColumnName)).Length == 1;
        }

        public DataSet ExecuteQuery(string sql, params DbParameter[] parameters)
        {
            // Runs outside any transaction, unlike the non-query methods.
            using (var cmd = new SQLiteCommand(_conn))
            {
                cmd.CommandText = sql;
                if (parameters != null)
                {
                    foreach (var p in parameters)
                    {
                        // The name must match the placeholder used in the SQL text.
                        var param = new SQLiteParameter(p.Name, p.Type);
                        param.Value = p.Value;
                        cmd.Parameters.Add(param);
                    }
                }
                
                var da = new SQLiteDataAdapter(cmd);
                var ds = new DataSet();
                da.Fill(ds);

                cmd.Parameters.Clear();
                return ds;
            }
        }

        // execute a nonquery in the context of a transaction
        public int ExecuteNonQuery(string sql, params DbParameter[] parameters)
        {
            var trace = FunctionTrace.Enter(MethodBase.GetCurrentMethod(), FunctionTraceLevel.Full);
            int rowsAffected;
            // Disposing the transaction without Commit rolls it back, so a failing statement
            // leaves nothing applied.
            using (var t = _conn.BeginTransaction())
            {
                rowsAffected = ExecuteNonQueryCmd(trace, sql, parameters);
                t.Commit();
            }
            trace.Exit();
            return rowsAffected;
        }

        // execute multiple nonqueries within a single transaction
        public int ExecuteNonQueries(string sql, IEnumerable<object> objects, Func<object,DbParameter[]> parameterGenerator)
        {
            var trace = FunctionTrace.Enter(MethodBase.GetCurrentMethod(), FunctionTraceLevel.Full);
            var totalRowsAffected = 0;
            // All statements commit together or none do. Negative row counts are skipped so they
            // cannot lower the total; an empty sequence commits nothing and returns 0.
            using (var t = _conn.BeginTransaction())
            {
                // apply parameterGenerator to each object and execute the corresponding SQL statement
                foreach (var o in objects)
                {
                    var parameters = parameterGenerator(o);
                    var rowsAffected = ExecuteNonQueryCmd(trace, sql, parameters);
                    if (rowsAffected > 0)
                        totalRowsAffected += rowsAffected;
                }
                t.Commit();
            }
            trace.Exit();
            return totalRowsAffected;
        }

        // execute non-query statement.  used by ExecuteNonQuery and ExecuteNonQueries
        private int ExecuteNonQueryCmd(FunctionTrace trace, string sql, DbParameter[] parameters)
        {
            int rowsAffected;
            using (var cmd = _conn.CreateCommand())
            {
                cmd.CommandText = sql;
                if (parameters != null)
                {
                    foreach (var p in parameters)
                    {
                        var param = new SQLiteParameter(p.Name, p.Type) { Value = p.Value };
                        cmd.Parameters.Add(param);
                    }
                }

                try
                {
                    rowsAffected = cmd.ExecuteNonQuery();
                }
                catch (Exception ex)
                {
                    // The SQL and parameter values are logged before the exception is rethrown, so
                    // the caller's transaction rolls back.
                    trace.Error("Exception executing nonquery. Sql = '{0}', parameters = '{1}'",
                        sql, parameters == null ? "" : string.Join(",", parameters.Select(p => p.Value)));
                    trace.Except(ex);
                    throw;
                }
            }
            return rowsAffected;
        }

        /// <summary>
        /// Inverse of DateTimeToString: UTC ticks become local time. Non-numeric text or ticks
        /// outside the DateTime range yield DateTime.MinValue. One second is 10,000,000 ticks.
        /// </summary>
        public static DateTime StringToDateTime(string value)
        {
            long i = 0;
            try
            {
                if (long.TryParse(value, out i))
                {
                    var dt = new DateTime(i, DateTimeKind.Utc);
                    dt = dt.ToLocalTime();
                    return dt;
                }
                else
                    return DateTime.MinValue;
            }
            catch { return DateTime.MinValue; }
        }

        /// <summary>
        /// Stores UTC ticks so the text does not depend on the local zone; an Unspecified kind is
        /// treated as local.
        /// </summary>
        public static string DateTimeToString(DateTime value)
        {
            return value.ToUniversalTime().Ticks.ToString();
        }
    }

    public class DbParameter
    {
        public string Name;
        public DbType Type;
        public object Value;

        /// <summary>
        /// Defaults to an unnamed AnsiString parameter with a null value.
        /// </summary>
        public DbParameter()
        {
            Name = "";
            Type = DbType.AnsiString;
            Value = null;
        }

        public DbParameter(string parameterName, DbType parameterDbType, object parameterValue)
        {
            Name = parameterName;
            Type = parameterDbType;
            Value = parameterValue;
        }
    }
}

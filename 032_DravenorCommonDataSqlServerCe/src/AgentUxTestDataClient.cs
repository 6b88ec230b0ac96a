/*
 * Reads, inserts and deletes rows of the LocalSystemData table, mapping each row to a
 * LocalSystemMonitoringEntry. All four methods build a parameterized command on the inherited
 * DbConn, so the base Open must have run first to set the connection. The two date-range methods
 * pass both bounds through ReplaceDateIfOverlow before binding them, and each range includes both
 * of its ends. Obsolete with true turns any reference from non-obsolete code into a compile-time
 * error.
 */
namespace Dravenor.Common.Data.SqlServerCe
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.SqlServerCe;
    using Vuem.Common.Libraries;

    [Obsolete("SQL CE functions are obsolete", true)]
    public class AgentUxTestDataClient : BaseSqlCeDataClient
    {
        /// <summary>
        /// Sets nothing up: the connection string is assigned afterwards through the inherited
        /// property, and no connection exists until Open is called.
        /// </summary>
        public AgentUxTestDataClient()
        {
        }

        //Local Ux test entries

        public List<LocalSystemMonitoringEntry> GetLocalTestEntries(DateTime startDate, DateTime endDate)
        {
            // A start later than the end matches no rows, so the method returns an empty list, not
            // null.
            const string query =
                @"SELECT SampleId, SampleTimeStamp, PercentProcessorTime, ProcessorQueueLength, AvailableMBytes, PercentCommittedBytesInUse, ContextSwitchesPerSecond, FileReadOperationsPerSecond, FileWriteOperationsPerSecond, DiskQueueLength, PageFileUsage, ProcessTotalPercentProcessorTime, ProcessTotalWorkingSetPrivate, ProcessTotalWorkingSet, TotalSessions FROM LocalSystemData WHERE SampleTimeStamp >= @startDate AND SampleTimeStamp <= @endDate";

            var list = new List<LocalSystemMonitoringEntry>();

            using (var sqlCommand = new SqlCeCommand(query, DbConn) {CommandTimeout = 0})
            {
                //overflow check
                startDate = ReplaceDateIfOverlow(startDate);
                // For example, DateTime.MinValue as the start becomes 1754-01-01, and
                // DateTime.MaxValue as the end becomes one millisecond earlier.
                endDate = ReplaceDateIfOverlow(endDate);

                sqlCommand.Parameters.Add(new SqlCeParameter
                {
                    ParameterName = "@startDate",
                    Value = startDate,
                    SqlDbType = SqlDbType.DateTime,
                    Direction = ParameterDirection.Input
                });
                sqlCommand.Parameters.Add(new SqlCeParameter
                {
                    ParameterName = "@endDate",
                    Value = endDate,
                    SqlDbType = SqlDbType.DateTime,
                    Direction = ParameterDirection.Input
                });

                using (var reader = sqlCommand.ExecuteReader())
                {
                    // Every row is copied into the list before the reader is disposed, so the
                    // whole result is materialized before the method returns.
                    while (reader.Read())
                    {
                        // Each value is unboxed to its exact stored type. SampleId must come back
                        // as a long, and each measurement as a double before it is narrowed to
                        // float, so a NULL or a differently typed column throws
                        // InvalidCastException. Narrowing keeps about seven significant digits:
                        // 123456789.0 reads back as 123456792.
                        var entry = new LocalSystemMonitoringEntry
                        {
                            SampleId = (long) reader["SampleId"],
                            SampleTimeStamp = (DateTime) reader["SampleTimeStamp"],
                            PercentProcessorTime = (float) (double) reader["PercentProcessorTime"],
                            ProcessorQueueLength = (float) (double) reader["ProcessorQueueLength"],
                            AvailableMBytes = (float) (double) reader["AvailableMBytes"],
                            PercentCommittedBytesInUse = (float) (double) reader["PercentCommittedBytesInUse"],
                            ContextSwitchesPerSecond = (float) (double) reader["ContextSwitchesPerSecond"],
                            FileReadOperationsPerSecond = (float) (double) reader["FileReadOperationsPerSecond"],
                            FileWriteOperationsPerSecond = (float) (double) reader["FileWriteOperationsPerSecond"],
                            DiskQueueLength = (float) (double) reader["DiskQueueLength"],
                            PageFileUsage = (float) (double) reader["PageFileUsage"],
                            ProcessTotalPercentProcessorTime = (float) (double) reader["ProcessTotalPercentProcessorTime"],
                            ProcessTotalWorkingSetPrivate = (float) (double) reader["ProcessTotalWorkingSetPrivate"],
                            ProcessTotalWorkingSet = (float) (double) reader["ProcessTotalWorkingSet"],
                            TotalSessions = (float) (double) reader["TotalSessions"]
                        };

                        list.Add(entry);
                    }
                }
            }

            return list;
        }

        /// <summary>
        /// Inserts one row and returns true when at least one row was affected. SampleId is not in
        /// the column list, so the entry's own SampleId is never written.
        /// </summary>
        public bool CreateLocalTestEntry(LocalSystemMonitoringEntry entry)
        {
            const string commandText =
                @"INSERT INTO LocalSystemData(SampleTimeStamp, PercentProcessorTime, ProcessorQueueLength, AvailableMBytes, PercentCommittedBytesInUse, ContextSwitchesPerSecond, FileReadOperationsPerSecond, FileWriteOperationsPerSecond, DiskQueueLength, PageFileUsage, ProcessTotalPercentProcessorTime, ProcessTotalWorkingSetPrivate, ProcessTotalWorkingSet, TotalSessions) 
                                VALUES (@SampleTimeStamp,@PercentProcessorTime,@ProcessorQueueLength,@AvailableMBytes,@PercentCommittedBytesInUse,@ContextSwitchesPerSecond,@FileReadOperationsPerSecond,@FileWriteOperationsPerSecond,@DiskQueueLength,@PageFileUsage,@ProcessTotalPercentProcessorTime,@ProcessTotalWorkingSetPrivate,@ProcessTotalWorkingSet,@TotalSessions)";

            using (var cmd = new SqlCeCommand(commandText, DbConn) {CommandTimeout = 0})
            {
                // Placeholders are matched by name. The timestamp is bound as is, while each
                // measurement goes through GetDataValue, which substitutes DBNull.Value for a
                // null.
                cmd.Parameters.Add(new SqlCeParameter("@SampleTimeStamp", SqlDbType.DateTime) {Value = entry.SampleTimeStamp});
                cmd.Parameters.Add(new SqlCeParameter("@PercentProcessorTime", SqlDbType.Float) {Value = GetDataValue(entry.PercentProcessorTime)});
                cmd.Parameters.Add(new SqlCeParameter("@ProcessorQueueLength", SqlDbType.Float) {Value = GetDataValue(entry.ProcessorQueueLength)});
                cmd.Parameters.Add(new SqlCeParameter("@AvailableMBytes", SqlDbType.Float) {Value = GetDataValue(entry.AvailableMBytes)});
                cmd.Parameters.Add(new SqlCeParameter("@PercentCommittedBytesInUse", SqlDbType.Float) {Value = GetDataValue(entry.PercentCommittedBytesInUse)});
                cmd.Parameters.Add(new SqlCeParameter("@ContextSwitchesPerSecond", SqlDbType.Float) {Value = GetDataValue(entry.ContextSwitchesPerSecond)});
                cmd.Parameters.Add(new SqlCeParameter("@FileReadOperationsPerSecond", SqlDbType.Float) {Value = GetDataValue(entry.FileReadOperationsPerSecond)});
                cmd.Parameters.Add(new SqlCeParameter("@FileWriteOperationsPerSecond", SqlDbType.Float) {Value = GetDataValue(entry.FileWriteOperationsPerSecond)});
                cmd.Parameters.Add(new SqlCeParameter("@DiskQueueLength", SqlDbType.Float) {Value = GetDataValue(entry.DiskQueueLength)});
                cmd.Parameters.Add(new SqlCeParameter("@PageFileUsage", SqlDbType.Float) {Value = GetDataValue(entry.PageFileUsage)});
                cmd.Parameters.Add(new SqlCeParameter("@ProcessTotalPercentProcessorTime", SqlDbType.Float) {Value = GetDataValue(entry.ProcessTotalPercentProcessorTime)});
                cmd.Parameters.Add(new SqlCeParameter("@ProcessTotalWorkingSetPrivate", SqlDbType.Float) {Value = GetDataValue(entry.ProcessTotalWorkingSetPrivate)});
                cmd.Parameters.Add(new SqlCeParameter("@ProcessTotalWorkingSet", SqlDbType.Float) {Value = GetDataValue(entry.ProcessTotalWorkingSet)});
                cmd.Parameters.Add(new SqlCeParameter("@TotalSessions", SqlDbType.Float) {Value = GetDataValue(entry.TotalSessions)});

                // A failing insert surfaces as an exception from ExecuteNonQuery rather than as a
                // false result.
                return cmd.ExecuteNonQuery() > 0;
            }
        }

        /// <summary>
        /// Deletes the row whose SampleId equals entryId. An id with no matching row deletes
        /// nothing and raises no error.
        /// </summary>
        public bool DeleteLocalTestEntry(long entryId)
        {
            const string commandText =
                @"DELETE FROM LocalSystemData WHERE SampleId= @SampleId";

            using (var cmd = new SqlCeCommand(commandText, DbConn) {CommandTimeout = 0})
            {
                cmd.Parameters.Add(new SqlCeParameter("@SampleId", SqlDbType.BigInt) {Value = entryId});

                return cmd.ExecuteNonQuery() >= -1;
            }
        }

        /// <summary>
        /// Uses the same bounds and the same clamping as GetLocalTestEntries, so for equal
        /// arguments it removes exactly the rows that query would return.
        /// </summary>
        public bool DeleteLocalTestEntries(DateTime startDate, DateTime endDate)
        {
            const string commandText =
                @"DELETE FROM LocalSystemData WHERE SampleTimeStamp >= @startDate AND SampleTimeStamp <= @endDate";

            using (var cmd = new SqlCeCommand(commandText, DbConn) {CommandTimeout = 0})
            {
                //overflow check
                startDate = ReplaceDateIfOverlow(startDate);
                // For example, a start of 1700-06-15 becomes 1754-06-15 before it is bound.
                endDate = ReplaceDateIfOverlow(endDate);

                cmd.Parameters.Add(new SqlCeParameter
                {
                    ParameterName = "@startDate",
                    Value = startDate,
                    SqlDbType = SqlDbType.DateTime,
                    Direction = ParameterDirection.Input
                });
                cmd.Parameters.Add(new SqlCeParameter
                {
                    ParameterName = "@endDate",
                    Value = endDate,
                    SqlDbType = SqlDbType.DateTime,
                    Direction = ParameterDirection.Input
                });

                return cmd.ExecuteNonQuery() >= -1;
            }
        }
    }
}

/*
 * Keeps one SQLite data client behind a reader-writer lock, so that queries can run together under
 * the read lock while creates, updates, deletes and take calls run one at a time under the write
 * lock. Open builds the client and, unless told not to, starts a long-running maintenance task
 * that replaces the client with a new one every hour under the write lock. Close stops that task
 * and waits for it before disposing the client, and Dispose calls Close and then disposes the
 * lock. Every data method throws InvalidOperationException while no client exists, so Open must
 * come first.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Obrotro.Wem.Common.Data.Sqlite;
using Dravenor.Common.Data;
using Dravenor.Utilities.Common;
using Dravenor.Utilities.Extensions.Threading;
using Dravenor.Utilities.Utils;
using Dravenor.Vuem.Common.Libraries;
using Dravenor.Vuem.Common.Libraries.Report;

namespace Obrotro.Wem.Common.Data.Agent.Sqlite
{
	public class AgentLocalDatabaseProvider : IAgentLocalDataProvider, IDisposable
	{
		/// <summary>
		/// Guards every access to m_data and every replacement of it. The data calls, Open, Close
		/// and the maintenance loop all share this lock.
		/// </summary>
		private readonly ReaderWriterLockSlim m_lock = new ReaderWriterLockSlim();
		private readonly ILogger m_logger;
		private readonly string m_filePath;
		private readonly string m_key;
		/// <summary>
		/// Null means closed, and IsOpened tests exactly this. The maintenance loop replaces it in
		/// place while holding the write lock.
		/// </summary>
		private AgentLocalDbSqliteDataClient m_data;
		/// <summary>
		/// Non-null from the time Open starts maintenance until Close has stopped and joined it.
		/// Open and Close also use it as the flag for whether maintenance is running.
		/// </summary>
		private ManualResetEvent m_maintenanceStopEvent;
		private Task m_maintenanceTask;
		private bool m_disposed;

		private void Maintenance(ManualResetEvent stopEvent)
		{
			try
			{
				// WaitOne returns false after an hour with no signal, which triggers a reconnect.
				// Once Close sets the event, WaitOne returns true at once and the loop ends
				// without waiting out the hour.
				while (!stopEvent.WaitOne(TimeSpan.FromHours(1)))
				{
					//周期性关闭并重新打开数据库连接
					using (m_lock.GetWriteLock())
					{
						try
						{
							// A failure to dispose only logs a warning. The finally block still
							// builds the new client, so other callers do not see null after the
							// write lock is released unless that constructor throws.
							m_data.Dispose();
							m_data = null;
						}
						catch (Exception ex)
						{
							m_logger.AddWarning(MiscUtils.GetCodePath(), $@"failed to close local database: {ex}");
						}
						finally
						{
							// If this constructor throws, the exception leaves the loop and is
							// logged below. Maintenance then ends with m_data null, and later data
							// calls throw InvalidOperationException until Open is called again.
							m_data = new AgentLocalDbSqliteDataClient(m_logger, m_filePath, m_key);
						}
					}
				}
			}
			catch (Exception ex)
			{
				// The exception is swallowed here, so the task finishes normally and the Wait in
				// Close returns without throwing.
				m_logger.AddException(MiscUtils.GetCodePath(), $@"exception: {ex}");
			}
		}

		public AgentLocalDatabaseProvider(ILogger logger, string filePath, string key)
		{
			m_logger = logger;
			m_filePath = filePath;
			m_key = key;
		}

		/// <summary>
		/// Calling Open again returns early while a client exists, and that return also skips the
		/// maintenance check. For example, Open(true) followed by Open() leaves maintenance off.
		/// </summary>
		public void Open(bool noMaintenance = false)
		{
			using (m_lock.GetWriteLock())
			{
				if (m_data != null)
				{
					return;
				}

				m_data = new AgentLocalDbSqliteDataClient(m_logger, m_filePath, m_key);
			}

			// This point is reached only when this call created the client, and it sits outside
			// the lock.
			if (m_maintenanceStopEvent == null && !noMaintenance)
			{
				var stopEvent = new ManualResetEvent(false);
				// LongRunning gives the loop its own thread, because it blocks for up to an hour
				// on each wait.
				m_maintenanceTask = Task.Factory.StartNew(() => Maintenance(stopEvent), TaskCreationOptions.LongRunning);
				// The event is passed to the lambda through a local variable, so the task and the
				// field refer to the same instance.
				m_maintenanceStopEvent = stopEvent;
			}
		}

		public void Close()
		{
			// Maintenance is stopped before the client is disposed. Otherwise the loop could build
			// a new client after Close had cleared m_data.
			if (m_maintenanceStopEvent != null)
			{
				m_maintenanceStopEvent.Set();
				//等待维护线程退出
				m_maintenanceTask.Wait();
				m_maintenanceStopEvent.Dispose();
				m_maintenanceStopEvent = null;
				m_maintenanceTask = null;
			}

			using (m_lock.GetWriteLock())
			{
				// A second Close, or a Close before Open, finds null and returns without doing
				// anything.
				if (m_data == null)
				{
					return;
				}

				m_data.Dispose();
				m_data = null;
			}
		}

		/// <summary>
		/// This is read without the lock, so a caller outside it may briefly see false while
		/// maintenance swaps the client.
		/// </summary>
		public bool IsOpened => m_data != null;

		private void CheckOpened()
		{
			if (!IsOpened)
			{
				throw new InvalidOperationException(@"操作无效");
			}
		}

		/// <summary>
		/// The read lock stops the maintenance loop and Close from swapping or disposing the client
		/// during func, while other reads may run at the same time. CheckOpened runs inside the
		/// lock so the test and the call see the same client.
		/// </summary>
		private T ReadFunc<T>(Func<T> func)
		{
			using (m_lock.GetReadLock())
			{
				CheckOpened();
				return func();
			}
		}

		/// <summary>
		/// The write lock is exclusive, so no other read, write or client swap overlaps func. Every
		/// mutating and take call goes through here.
		/// </summary>
		private T WriteFunc<T>(Func<T> func)
		{
			using (m_lock.GetWriteLock())
			{
				CheckOpened();
				return func();
			}
		}

		/// <summary>
		/// No finalizer calls this with false, and m_disposed makes repeat calls do nothing. Close
		/// runs before the lock is disposed because Close still needs the lock.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if (!m_disposed)
			{
				if (disposing)
				{
					Close();
					m_lock.Dispose();
				}

				m_disposed = true;
			}
		}

		public void Dispose()
		{
			Dispose(true);
		}

		/// <summary>
		/// The default startId of -1 is passed to the client unchanged, and the client decides what
		/// that value means.
		/// </summary>
		public IList<LocalSystemMonitoringEntry> GetLocalSystemMonitoringEntries(DateTime startDate, DateTime endDate, long startId = -1L)
		{
			return ReadFunc(() => m_data.GetLocalSystemMonitoringEntries(startDate, endDate, startId));
		}

		public bool CreateLocalSystemMonitoringEntry(LocalSystemMonitoringEntry entry)
		{
			return WriteFunc(() => m_data.CreateLocalSystemMonitoringEntry(entry));
		}

		/// <summary>
		/// Like every mutation below, this forwards to the client under the write lock and returns
		/// the client's bool unchanged.
		/// </summary>
		public bool DeleteLocalSystemMonitoringEntry(long entryId)
		{
			return WriteFunc(() => m_data.DeleteLocalSystemMonitoringEntry(entryId));
		}

		public bool DeleteLocalSystemMonitoringEntries(DateTime startDate, DateTime endDate)
		{
			return WriteFunc(() => m_data.DeleteLocalSystemMonitoringEntries(startDate, endDate));
		}

		/// <summary>
		/// Like every getter here, this runs under the read lock, so it can run alongside other
		/// getters but waits for any write.
		/// </summary>
		public IList<LocalProcessMonitoringEntry> GetLocalProcessMonitoringEntries()
		{
			return ReadFunc(() => m_data.GetLocalProcessMonitoringEntries());
		}

		public bool CreateLocalProcessMonitoringEntry(LocalProcessMonitoringEntry entry)
		{
			return WriteFunc(() => m_data.CreateLocalProcessMonitoringEntry(entry));
		}

		public bool DeleteLocalProcessMonitoringEntry(long entryId)
		{
			return WriteFunc(() => m_data.DeleteLocalProcessMonitoringEntry(entryId));
		}

		public bool DeleteAllLocalProcessMonitoringEntries()
		{
			return WriteFunc(() => m_data.DeleteAllLocalProcessMonitoringEntries());
		}

		public IList<LocalProcessEntry> GetLocalProcessEntries()
		{
			return ReadFunc(() => m_data.GetLocalProcessEntries());
		}

		public bool CreateLocalProcessEntry(LocalProcessEntry entry)
		{
			return WriteFunc(() => m_data.CreateLocalProcessEntry(entry));
		}

		public bool DeleteLocalProcessEntry(long entryId)
		{
			return WriteFunc(() => m_data.DeleteLocalProcessEntry(entryId));
		}

		public IList<LocalUserEntry> GetLocalUserEntries()
		{
			return ReadFunc(() => m_data.GetLocalUserEntries());
		}

		public bool CreateLocalUserEntry(LocalUserEntry entry)
		{
			return WriteFunc(() => m_data.CreateLocalUserEntry(entry));
		}

		public bool DeleteLocalUserEntry(long entryId)
		{
			return WriteFunc(() => m_data.DeleteLocalUserEntry(entryId));
		}

		public IList<LocalProcessOptimizationEntry> GetLocalProcessOptimizationEntries()
		{
			return ReadFunc(() => m_data.GetLocalProcessOptimizationEntries());
		}

		public bool CreateLocalProcessOptimizationEntry(LocalProcessOptimizationEntry entry)
		{
			return WriteFunc(() => m_data.CreateLocalProcessOptimizationEntry(entry));
		}

		public bool DeleteLocalProcessOptimizationEntry(long entryId)
		{
			return WriteFunc(() => m_data.DeleteLocalProcessOptimizationEntry(entryId));
		}

		public bool DeleteAllLocalProcessOptimizationEntries()
		{
			return WriteFunc(() => m_data.DeleteAllLocalProcessOptimizationEntries());
		}

		public IList<LocalUserStatisticEntry> GetLocalUserStatisticEntries(DateTime startDate, DateTime endDate)
		{
			return ReadFunc(() => m_data.GetLocalUserStatisticEntries(startDate, endDate));
		}

		public bool CreateLocalUserStatisticEntry(LocalUserStatisticEntry entry)
		{
			return WriteFunc(() => m_data.CreateLocalUserStatisticEntry(entry));
		}

		public bool DeleteLocalUserStatisticEntry(long entryId)
		{
			return WriteFunc(() => m_data.DeleteLocalUserStatisticEntry(entryId));
		}

		public bool DeleteLocalUserStatisticEntries(DateTime startDate, DateTime endDate)
		{
			return WriteFunc(() => m_data.DeleteLocalUserStatisticEntries(startDate, endDate));
		}

		public IList<LocalAgentStatisticEntry> GetLocalAgentStatisticEntries(DateTime startDate, DateTime endDate)
		{
			return ReadFunc(() => m_data.GetLocalAgentStatisticEntries(startDate, endDate));
		}

		public bool CreateLocalAgentStatisticEntry(LocalAgentStatisticEntry entry)
		{
			return WriteFunc(() => m_data.CreateLocalAgentStatisticEntry(entry));
		}

		public bool DeleteLocalAgentStatisticEntry(long entryId)
		{
			return WriteFunc(() => m_data.DeleteLocalAgentStatisticEntry(entryId));
		}

		public bool DeleteLocalAgentStatisticEntries(DateTime startDate, DateTime endDate)
		{
			return WriteFunc(() => m_data.DeleteLocalAgentStatisticEntries(startDate, endDate));
		}

		/// <summary>
		/// Take calls go through WriteFunc, so they run alone even though they return data.
		/// </summary>
		public List<VUEMAgentLogItem> TakeLocalAgentLogEntries()
		{
			return WriteFunc(() => m_data.TakeLocalAgentLogEntries());
		}

		public bool CreateLocalAgentLogEntries(List<VUEMAgentLogItem> entries)
		{
			return WriteFunc(() => m_data.CreateLocalAgentLogEntries(entries));
		}

		public IList<LocalUxMonitoringEntry> GetLocalUxMonitoringEntries(DateTime startDate, DateTime endDate, long startId = -1L)
		{
			return ReadFunc(() => m_data.GetLocalUxMonitoringEntries(startDate, endDate, startId));
		}

		public bool CreateLocalUxMonitoringEntry(LocalUxMonitoringEntry entry)
		{
			return WriteFunc(() => m_data.CreateLocalUxMonitoringEntry(entry));
		}

		public bool DeleteLocalUxMonitoringEntry(long entryId)
		{
			return WriteFunc(() => m_data.DeleteLocalUxMonitoringEntry(entryId));
		}

		public bool DeleteLocalUxMonitoringEntries(DateTime startDate, DateTime endDate)
		{
			return WriteFunc(() => m_data.DeleteLocalUxMonitoringEntries(startDate, endDate));
		}

		/// <summary>
		/// Returns the client's list exactly as given.
		/// </summary>
		public IList<LocalUploadHistoryEntry> GetLastLocalUploadHistoryEntry()
		{
			return ReadFunc(() => m_data.GetLastLocalUploadHistoryEntry());
		}

		public bool CreateLocalUploadHistoryEntry(LocalUploadHistoryEntry entry)
		{
			return WriteFunc(() => m_data.CreateLocalUploadHistoryEntry(entry));
		}

		public bool DeleteLocalUploadHistoryEntries(DateTime startDate, DateTime endDate)
		{
			return WriteFunc(() => m_data.DeleteLocalUploadHistoryEntries(startDate, endDate));
		}

		public IList<LocalProcessOptimizationHistoryEntry> GetLocalProcessOptimizationHistoryEntries(DateTime startDate, DateTime endDate)
		{
			return ReadFunc(() => m_data.GetLocalProcessOptimizationHistoryEntries(startDate, endDate));
		}

		public bool CreateLocalProcessOptimizationHistoryEntry(LocalProcessOptimizationHistoryEntry entry)
		{
			return WriteFunc(() => m_data.CreateLocalProcessOptimizationHistoryEntry(entry));
		}

		public bool UpdateLocalProcessOptimizationHistoryEntry(LocalProcessOptimizationHistoryEntry entry)
		{
			return WriteFunc(() => m_data.UpdateLocalProcessOptimizationHistoryEntry(entry));
		}

		public bool DeleteLocalProcessOptimizationHistoryEntries(DateTime startDate, DateTime endDate)
		{
			return WriteFunc(() => m_data.DeleteLocalProcessOptimizationHistoryEntries(startDate, endDate));
		}

		/// <summary>
		/// The whole list is handed to the client in one call, so the batch runs under a single
		/// hold of the write lock.
		/// </summary>
		public bool WriteLocalProcessOptimizationHistoryEntries(List<LocalProcessOptimizationHistoryEntry> historyEntries)
		{
			return WriteFunc(() => m_data.WriteLocalProcessOptimizationHistoryEntries(historyEntries));
		}

		public bool CreateLocalAgentReportEntry(AgentReportData data)
		{
			return WriteFunc(() => m_data.CreateLocalAgentReportEntry(data));
		}

		public IList<AgentReportData> GetLocalAgentReportEntries()
		{
			return ReadFunc(() => m_data.GetLocalAgentReportEntries());
		}

		public bool DeleteLocalAgentReportEntry(long localReportId)
		{
			return WriteFunc(() => m_data.DeleteLocalAgentReportEntry(localReportId));
		}

		public bool SaveUniversalClaim(UniversalClaimItem item)
		{
			return WriteFunc(() => m_data.SaveUniversalClaim(item));
		}

		public UniversalClaimItem GetCachedUniversalClaim(string oid)
		{
			return ReadFunc(() => m_data.GetCachedUniversalClaim(oid));
		}

		public bool DeleteCachedUniversalClaim(string oid)
		{
			return WriteFunc(() => m_data.DeleteCachedUniversalClaim(oid));
		}

		/// <summary>
		/// Like TakeLocalAgentLogEntries, this uses the write lock instead of the read lock.
		/// </summary>
		public IList<AgentReportData> TakeLocalUsageReportEntries()
		{
			return WriteFunc(() => m_data.TakeLocalUsageReportEntries());
		}

		public bool WriteLocalUsageReportEntries(IList<AgentReportData> reports)
		{
			return WriteFunc(() => m_data.WriteLocalUsageReportEntries(reports));
		}

		/// <summary>
		/// The int count comes from the client and is passed through unchanged.
		/// </summary>
		public int TrimLocalDatabase()
		{
			return WriteFunc(() => m_data.TrimLocalDatabase());
		}

		/// <summary>
		/// Even schema creation needs an open client, because WriteFunc checks CheckOpened before
		/// calling it.
		/// </summary>
		public bool CreateDatabase()
		{
			return WriteFunc(() => m_data.CreateDatabase());
		}
	}
}

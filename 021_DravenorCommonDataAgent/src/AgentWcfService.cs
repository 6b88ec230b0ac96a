/*
 * Exposes agent local data and agent commands over WCF, with one service object serving all calls
 * concurrently. Each query method reads from the local data repository given at construction,
 * turns a null result into an empty list, and returns the list as a JSON string. When a query
 * fails, it logs the exception and ends with a FaultException that carries a DataReaderFault.
 * SendAgentCommand instead only logs and returns normally.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization.Json;
using System.ServiceModel;
using System.Text;
using Obrotro.Wem.Common.Data.Shared;
using Dravenor.Common.Data.Faults;
using Dravenor.Utilities.Common;
using Dravenor.Utilities.Utils;
using Dravenor.Vuem.Common.Libraries;

namespace Dravenor.Common.Data.Agent
{
    /// <summary>
    /// Single instance with Multiple concurrency means the same object handles overlapping requests
    /// on several threads, so its only state is readonly fields set in the constructor.
    /// </summary>
    [ServiceBehavior(
        ConcurrencyMode = ConcurrencyMode.Multiple,
        InstanceContextMode = InstanceContextMode.Single)]
    public class AgentWcfService : IAgentWcfService
    {
        private readonly AgentHostCommandProcessor _agentHostCommandProcessor;
        private readonly IVuemLocalDataRepository _agentLocalDataRepository;

        private readonly ILogger _logger;

        public AgentWcfService(ILogger logger, AgentHostCommandProcessor commandProcessor,
            IVuemLocalDataRepository agentLocalDataRepository)
        {
            _logger = logger;
            _agentHostCommandProcessor = commandProcessor;
            _agentLocalDataRepository = agentLocalDataRepository;
        }

        public void SendAgentCommand(int command)
        {
            try
            {
                // Enum.IsDefined rejects integers with no named AgentHostCommand value before the
                // cast, which by itself would accept any number; the rejection is caught below and
                // only logged.
                if (!Enum.IsDefined(typeof(AgentHostCommand), command))
                    throw new ArgumentException("Unknown agent command");
                _agentHostCommandProcessor.ProcessCommand((AgentHostCommand) command);
            }
            catch (Exception e)
            {
                // Errors are swallowed here, so a WCF caller gets no fault for an unknown or
                // failed command.
                _logger.AddException(MiscUtils.GetCodePath(), "Exception: SendAgentCommand(int command)" + e.Message);
            }
        }

        public string GetLocalSystemMonitoringEntries(DateTime startDate, DateTime endDate)
        {
            try
            {
                var entries = _agentLocalDataRepository.GetLocalSystemMonitoringEntries(startDate, endDate, -1);
                return ToJson<IList<LocalSystemMonitoringEntry>>(entries ?? new List<LocalSystemMonitoringEntry>());
            }

            catch (Exception e)
            {
                _logger.AddException(MiscUtils.GetCodePath(),
                    "Exception: GetLocalSystemMonitoringEntries(DateTime startDate, DateTime endDate)" + e.Message);
                throw GetDataReaderFault(e);
            }
        }

        public string GetLocalProcessEntries()
        {
            try
            {
                var entries = _agentLocalDataRepository.LocalProcessEntries;
                return ToJson<IList<LocalProcessEntry>>(entries ?? new List<LocalProcessEntry>());
            }
            catch (Exception e)
            {
                _logger.AddException(MiscUtils.GetCodePath(),
                    "Exception: GetLocalProcessEntries()" + e.Message);
                throw GetDataReaderFault(e);
            }
        }

        public string GetLocalUserEntries()
        {
            try
            {
                var entries = _agentLocalDataRepository.LocalUserEntries;
                return ToJson<IList<LocalUserEntry>>(entries ?? new List<LocalUserEntry>());
            }

            catch (Exception e)
            {
                _logger.AddException(MiscUtils.GetCodePath(),
                    "Exception: GetLocalPersonalEntries()" + e.Message);
                throw GetDataReaderFault(e);
            }
        }

        public string GetLocalProcessMonitoringEntries(DateTime startDate, DateTime endDate)
        {
            try
            {
                // An endDate of DateTime.MinValue removes the upper bound, so only entries at or
                // after startDate are kept; any other endDate makes both bounds inclusive.
                var entries =
                    _agentLocalDataRepository.GetLocalProcessMonitoringEntries()
                        .Where(
                            e => e.SampleTimeStamp >= startDate && (endDate == DateTime.MinValue || e.SampleTimeStamp <= endDate)).ToList();
                return ToJson<IList<LocalProcessMonitoringEntry>>(entries ?? new List<LocalProcessMonitoringEntry>());
            }
            catch (Exception e)
            {
                _logger.AddException(MiscUtils.GetCodePath(),
                    "Exception: GetLocalProcessMonitoringEntries()" + e.Message);
                throw GetDataReaderFault(e);
            }
        }

        public string GetLocalProcessOptimizationEntries(DateTime startDate, DateTime endDate)
        {
            try
            {
                // Uses the same bound rules as the process monitoring filter, applied to
                // ActionTimeStamp.
                var entries =
                    _agentLocalDataRepository.GetLocalProcessOptimizationEntries()
                        .Where(
                            e => e.ActionTimeStamp >= startDate && (endDate == DateTime.MinValue || e.ActionTimeStamp <= endDate)).ToList();
                return ToJson<IList<LocalProcessOptimizationEntry>>(entries ?? new List<LocalProcessOptimizationEntry>());
            }
            catch (Exception e)
            {
                _logger.AddException(MiscUtils.GetCodePath(),
                    "Exception: GetLocalProcessOptimizationEntries()" + e.Message);
                throw GetDataReaderFault(e);
            }
        }

        public string GetLocalUxMonitoringEntries(DateTime startDate, DateTime endDate)
        {
            try
            {
                IList<LocalUxMonitoringEntry> entries = _agentLocalDataRepository.GetLocalUxMonitoringEntries(startDate, endDate, -1);
                return ToJson<IList<LocalUxMonitoringEntry>>(entries ?? new List<LocalUxMonitoringEntry>());
            }

            catch (Exception e)
            {
                _logger.AddException(MiscUtils.GetCodePath(),
                    "Exception: GetLocalUxMonitoringEntries(DateTime startDate, DateTime endDate)" + e.Message);
                throw GetDataReaderFault(e);
            }
        }

        /// <summary>
        /// The fault is thrown from inside this method, and the return type lets callers write it
        /// in a throw statement so each catch block ends without needing a return value.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static FaultException<DataReaderFault> GetDataReaderFault(Exception e)
        {

            // Issue is fixed text; only Details carries the caught exception's message to the
            // client.
            var fault = new DataReaderFault
            {
                Issue = "Wcf request was handled incorrectly",
                Details = e.Message
            };
            throw new FaultException<DataReaderFault>(fault);
        }

        /// <summary>
        /// Serializes with the data contract of T rather than the runtime type of item, and the
        /// serializer writes UTF-8 bytes that are decoded back into a string.
        /// </summary>
        private static string ToJson<T>(object item)
        {
            var ms = new MemoryStream();
            try
            {
                var serializer = new DataContractJsonSerializer(typeof(T));
                serializer.WriteObject(ms, item);
                // ToArray copies the buffer, so the bytes stay usable after the stream is closed.
                var json = ms.ToArray();
                ms.Close();
                return Encoding.UTF8.GetString(json);
            }
            finally
            {
                ms.Dispose();
            }
        }
    }
}

/*
 * Serves the elevation engine's pipe one connection at a time on the worker's thread, while a
 * timer refreshes rule state in the background. Both contexts are created before the timer and the
 * loop start, because the timer callback and the request handlers both use them. Each pass opens a
 * fresh server pipe, waits for a client, reads one length-framed request and hands it with the
 * pipe to the handler for its type. The pipe is disposed once the handler returns.
 */
using System;
using System.IO;
using System.IO.Pipes;
using System.Threading;
using Dravenor.Agents.Configuration;
using Dravenor.Utilities.Common;
using Dravenor.Utilities.Utils;

namespace Elevation.Engine.Controller
{
    /// <summary>
    /// Hosts the elevation agents: refreshes their rules from the agent on the SQL settings
    /// refresh period, and answers the elevation engine's pipe requests with the matching handler.
    /// A request starts with a 12-byte header: a 4-byte tag, the 4-byte packet length and the
    /// 4-byte request type (1/2 elevation, 8 process hierarchy).
    /// </summary>
    public class ElevationEngineController : BaseWorker
    {
        internal const string PipeName = "Dravenor.ElevationEngine";
        private const int HeaderLength = 12;

        private readonly IAgentServiceSettings agentServiceSettings;
        private ElevationContext elevationContext;
        private ProcessHierarchyAgent processHierarchyAgent;

        public ElevationEngineController(ILogger logger, IAgentServiceSettings agentServiceSettings) : base(logger)
        {
            this.agentServiceSettings = agentServiceSettings;
        }

        protected override void InternalRun(CancellationToken token)
        {
            try
            {
                elevationContext = new ElevationContext(Logger, false);
                processHierarchyAgent = new ProcessHierarchyAgent(Logger, true);

                // The refresh delay is in minutes, so a delay of 15 gives 15*60*1000 = 900000 ms.
                // Math.Max keeps the period at 1 ms or more when the product is zero or negative.
                var period = agentServiceSettings.ServiceAdvancedOptions.AgentSqlSettingsRefreshDelay * 60 * 1000;
                // A due time of 0 runs the first cycle at once, on a thread-pool thread, alongside
                // requests served here. The using block keeps the timer until the loop ends.
                using (new Timer(_ => RunCycles(), null, 0, Math.Max(period, 1)))
                {
                    while (!token.IsCancellationRequested)
                        ServeRequest(token);
                }
            }
            catch (ThreadAbortException) { }
            catch (OperationCanceledException) { }
            catch (AggregateException ex) when (ex.InnerException is OperationCanceledException) { }
            catch (Exception ex)
            {
                Logger.AddException(MiscUtils.GetCodePath(), ex.Message);
            }
        }

        private void RunCycles()
        {
            elevationContext.RunCycle();
            processHierarchyAgent.RunCycle();
        }

        private void ServeRequest(CancellationToken token)
        {
            using (var pipe = new NamedPipeServerStream(PipeName, PipeDirection.InOut, NamedPipeServerStream.MaxAllowedServerInstances,
                       PipeTransmissionMode.Byte, PipeOptions.Asynchronous))
            {
                // Cancelling the token makes Wait throw OperationCanceledException, or an
                // AggregateException around one when the wait task itself is cancelled.
                // InternalRun catches both quietly as a normal stop.
                pipe.WaitForConnectionAsync(token).Wait(token);
                try
                {
                    var request = ReadRequest(pipe);
                    // ReadRequest has already logged a null request. An unknown type makes
                    // CreateHandler return null, so nothing is handled and the pipe just closes.
                    if (request != null)
                        CreateHandler(request, request.Length, pipe)?.HandleRequest();
                }
                catch (Exception ex)
                {
                    Logger.AddException(MiscUtils.GetCodePath(), ex.Message);
                }
            }
        }

        /// <summary>
        /// Reads one request: the header, then the rest of the packet length it gives.
        /// </summary>
        public byte[] ReadRequest(Stream pipe)
        {
            var header = new byte[HeaderLength];
            if (!ReadExactly(pipe, header, 0, HeaderLength))
            {
                Logger.AddWarning(MiscUtils.GetCodePath(), "Incomplete elevation request header.");
                return null;
            }

            // Bytes 4-7 hold the total packet length, header included, in the machine's byte
            // order. A length of 20 means 8 more bytes follow the header.
            var length = BitConverter.ToInt32(header, 4);
            // Any value shorter than the header, negative ones included, is rejected before
            // anything is allocated.
            if (length < HeaderLength)
            {
                Logger.AddWarning(MiscUtils.GetCodePath(), "Invalid elevation request length " + length);
                return null;
            }

            var request = new byte[length];
            Buffer.BlockCopy(header, 0, request, 0, HeaderLength);
            // With a length of exactly 12 the count is 0, and ReadExactly succeeds without
            // reading.
            if (!ReadExactly(pipe, request, HeaderLength, length - HeaderLength))
            {
                Logger.AddWarning(MiscUtils.GetCodePath(), "Incomplete elevation request of length " + length);
                return null;
            }

            return request;
        }

        private static bool ReadExactly(Stream stream, byte[] buffer, int offset, int count)
        {
            while (count > 0)
            {
                // Read may return fewer bytes than asked for, so the loop runs until count reaches
                // zero. A return of 0 means the client closed early and gives false.
                var read = stream.Read(buffer, offset, count);
                if (read <= 0) return false;
                offset += read;
                count -= read;
            }

            return true;
        }

        /// <summary>
        /// The handler for the request type in bytes 8-11 of the request, or null for an unknown type.
        /// </summary>
        public PipeHandlerBase CreateHandler(byte[] request, int length, NamedPipeServerStream pipe)
        {
            // The cast accepts any int, so values that match no case reach default.
            var requestType = (AgentRequestType)BitConverter.ToInt32(request, 8);
            switch (requestType)
            {
                case AgentRequestType.ApplProcessElevationRequest:
                case AgentRequestType.SelfElevationRequest:
                    return new PipeElevationHandler(request, length, elevationContext, pipe, Logger, requestType);
                case AgentRequestType.ProcessHierarchyRequst:
                    return new ProcessHierarchyController(request, length, processHierarchyAgent, pipe, Logger);
                default:
                    Logger.AddWarning(MiscUtils.GetCodePath(), "Unknown elevation request type " + (int)requestType);
                    return null;
            }
        }
    }
}

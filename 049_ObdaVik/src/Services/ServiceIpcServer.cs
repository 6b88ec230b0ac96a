/*
 * Runs a named-pipe command server that handles one client at a time, in a loop, until cancelled.
 * Each connection follows a fixed sequence: read the client's Windows session id, exchange fixed
 * handshake lines, read a JSON CommandRequest, run the command the factory builds for it, and
 * write the JSON CommandResponse back. The pipe is then disconnected so the next client can
 * connect. Run creates the pipe and starts the loop once, and later calls return the same task.
 * When the loop ends, the pipe is disposed.
 */
using System;
using System.IO;
using System.IO.Pipes;
using System.Runtime.InteropServices;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using ObdaVik.Commands;
using Newtonsoft.Json;
using Serilog;
using ShareFile.Client.Windows.Models.Converters;
using ShareFile.Client.Windows.Models.Exceptions.Service;
using ShareFile.Client.Windows.Models.Types.ServiceCommands;

namespace ObdaVik.Services
{
    public class ServiceIpcServer : IServiceIpcServer
    {
        private const string PipeName = "ObdaVik-CommandPipe";
        private const string LogTag = "ServiceIpcServer";
        /// <summary>
        /// Guards the check-and-create in Run so that concurrent callers start only one pipe and
        /// one loop.
        /// </summary>
        private readonly SemaphoreSlim syncSemaphore = new SemaphoreSlim(1, 1);

        /// <summary>
        /// The single pipe instance is shared by the loop, DisconnectConnection and Stop; Stop
        /// disposes it and sets it to null.
        /// </summary>
        private NamedPipeServerStream namedPipeServerStream;
        /// <summary>
        /// Once set, this field is never cleared, so later Run calls return the same task even
        /// after the loop has finished.
        /// </summary>
        private Task pipeConnectionTask;
        private readonly ILogger logger;
        private readonly ICommandFactory commandFactory;

        public ServiceIpcServer(ICommandFactory commandFactory, ILogger logger)
        {
            this.commandFactory = commandFactory;
            this.logger = logger;
        }

        public Task Run(CancellationToken ct)
        {
            this.logger.Debug($"ServiceIpcServer starting...");
            try
            {
                this.syncSemaphore.Wait();
                if (this.pipeConnectionTask == null)
                {
                    // An already cancelled token yields a completed task without creating a pipe
                    // or storing a task, so a later Run with a live token can still start the
                    // server.
                    if(ct.IsCancellationRequested)
                    {
                        return Task.CompletedTask;
                    }
                    this.namedPipeServerStream = this.CreateNamedPipeServerStream();

                    this.logger.Debug($"ServiceIpcServer Created NamedPipeServerStream...");
                    // HandleConnection runs synchronously only up to its first await, the wait for
                    // a client, so the semaphore is released without waiting for any connection.
                    this.pipeConnectionTask = this.HandleConnection(ct);
                    this.logger.Debug($"ServiceIpcServer connection task started");
                }
                return this.pipeConnectionTask;
            }
            finally
            {
                this.syncSemaphore.Release();
            }
        }

        private void Stop()
        {
            this.logger.Information($"ServiceIpcServer stopping...");
            this.DisconnectConnection();
            // Called only from HandleConnection's outer finally, after the loop has exited, so no
            // connection is in progress.
            this.namedPipeServerStream.Dispose();
            this.namedPipeServerStream = null;
        }

        private void DisconnectConnection()
        {
            try
            {
                // Only a connected pipe is flushed and drained; WaitForPipeDrain blocks until the
                // client has read everything written, then Disconnect frees the single instance
                // for the next WaitForConnectionAsync. Errors are logged and swallowed because
                // this runs inside finally blocks.
                if (this.namedPipeServerStream.IsConnected)
                {
                    this.namedPipeServerStream.Flush();
                    this.namedPipeServerStream.WaitForPipeDrain();
                    this.namedPipeServerStream.Disconnect();
                }
            }
            catch (Exception e)
            {
                this.logger.Error(e, "Caught exception while disconnecting connection");
            }
        }

        private NamedPipeServerStream CreateNamedPipeServerStream()
        {
            this.logger.Debug("ServiceIpcServer Creating NamedPipeServerStream...");

            // Allow authenticated users to read and write.
            var pipeOwnerSid = new SecurityIdentifier(WellKnownSidType.AuthenticatedUserSid, null);
            var pipeSecurity = new PipeSecurity();
            var allowOwnerAccessRule = new PipeAccessRule(pipeOwnerSid, PipeAccessRights.ReadWrite, AccessControlType.Allow);
            pipeSecurity.AddAccessRule(allowOwnerAccessRule);

            // One server instance means one client at a time. Message mode lets ReadRequest use
            // IsMessageComplete, and the Asynchronous option enables overlapped I/O for the
            // awaited pipe calls.
            return new NamedPipeServerStream(
                pipeName: PipeName,
                direction: PipeDirection.InOut,
                maxNumberOfServerInstances: 1,
                transmissionMode: PipeTransmissionMode.Message,
                options: PipeOptions.Asynchronous,
                inBufferSize: 1024,
                outBufferSize: 1024,
                pipeSecurity: pipeSecurity);

        }

        private async Task HandleConnection(CancellationToken ct)
        {
            try
            {
                while (!ct.IsCancellationRequested)
                {
                    try
                    {
                        this.logger.Information($"ServiceIpcServer Waiting for connection...");
                        // Cancelling the token while waiting throws OperationCanceledException,
                        // which ends the loop through the catch below.
                        await this.namedPipeServerStream.WaitForConnectionAsync(ct);
                        // The session id is read before the handshake; a failed lookup or session
                        // 0 throws, and only this connection is dropped.
                        var clientSessionId = this.GetClientSessionId();
                        this.logger.Information($"{LogTag} Got connection from session {clientSessionId}.");

                        // disposed of with namedPipeServerStream
                        var reader = new StreamReader(namedPipeServerStream);
                        // disposed of with namedPipeServerStream
                        var writer = new StreamWriter(namedPipeServerStream);

                        // Cancellation is checked between stages, so a stop request ends the loop
                        // at the next stage boundary rather than being noticed only at the next
                        // wait.
                        ct.ThrowIfCancellationRequested();
                        await this.HandleHandshake(reader, writer);
                        ct.ThrowIfCancellationRequested();
                        CommandRequest commandRequest = await this.ReadRequest(reader);

                        ct.ThrowIfCancellationRequested();
                        CommandResponse commandResponse = await this.HandleCommand(writer, clientSessionId, commandRequest);
                        ct.ThrowIfCancellationRequested();
                        await this.WriteResponse(writer, commandResponse);
                    }
                    catch (OperationCanceledException)
                    {
                        // Breaking here ends the loop; the outer finally then calls Stop.
                        this.logger.Information($"ServiceIpcServer Cancellation requested; stopping...");
                        break;
                    }
                    catch (Exception e)
                    {
                        // Any other failure, such as a bad handshake or a malformed request, ends
                        // only this connection; the loop goes on to wait for the next client.
                        this.logger.Error(e, $"ServiceIpcServer Error handling connection");
                    }
                    finally
                    {
                        // Runs after every connection, whether it succeeded or failed, so the
                        // single pipe instance is free before the next wait.
                        this.DisconnectConnection();
                    }
                }

            }
            finally
            {
                this.Stop();
            }
        }

        private async Task HandleHandshake(StreamReader reader, StreamWriter writer)
        {
            var handshakeCode = await reader.ReadLineAsync();
            // The client must send this exact line first and then receives a fixed reply line; any
            // other value, including null at end of stream, throws InvalidHandshakeException.
            if (handshakeCode != "40FF555B-452C-44FD-8C2B-FE24D9CD4479")
            {
                throw new InvalidHandshakeException("invalid handshake code sent by the client: " + handshakeCode);
            }
            await writer.WriteLineAsync("156F243E-7703-47BB-BC5A-8C2A6DD4FEE1");
            await writer.FlushAsync();
        }

        private async Task<CommandRequest> ReadRequest(StreamReader reader)
        {
            var stringBuilder = new StringBuilder();
            // Lines are read until the current pipe message is complete and are joined without
            // newlines, so a request sent over several lines becomes one JSON string.
            do
            {
                stringBuilder.Append(await reader.ReadLineAsync());
            }
            while (!this.namedPipeServerStream.IsMessageComplete);

            // A body that deserializes to null, such as the literal null, is rejected as
            // malformed; invalid JSON throws from DeserializeObject and is caught by the loop.
            var commandRequest = JsonConvert.DeserializeObject<CommandRequest>(stringBuilder.ToString(), new CommandRequestConverter());
            if (commandRequest == null)
            {
                throw new InvalidDataException("Received malformed command");
            }
            return commandRequest;
        }

        private async Task WriteResponse(StreamWriter writer, CommandResponse response)
        {
            var responseJson = JsonConvert.SerializeObject(response);
            // The response is written as one JSON line and flushed, so it is in the pipe before
            // DisconnectConnection waits for the drain.
            await writer.WriteLineAsync(responseJson);
            await writer.FlushAsync();
        }

        private async Task<CommandResponse> HandleCommand(StreamWriter writer, uint clientSessionId, CommandRequest commandRequest)
        {
            this.logger.Information($"{LogTag} Command from the client: {commandRequest.CommandType}");
            ICommand command = this.commandFactory.GetCommand(commandRequest);
            // The command also receives the client's session id and the writer, so it can act in
            // the caller's session and write to the client before the final response.
            return await command.Execute(clientSessionId, writer);
        }

        private uint GetClientSessionId()
        {
            if (!NativeMethods.GetNamedPipeClientSessionId(namedPipeServerStream.SafePipeHandle, out var clientSessionId))
            {
                throw new InvalidOperationException(string.Format("Failed to get client session id; last error: {0}", Marshal.GetLastWin32Error()));
            }
            // Session 0 is rejected, so only clients in a non-zero session are served.
            if (clientSessionId == 0)
            {
                throw new InvalidOperationException(string.Format("Invalid client session id received: {0}", clientSessionId));
            }
            return clientSessionId;
        }
    }
}

/*
 * Runs an update through the update service and streams download progress to the client while it
 * waits. Execute subscribes to the service's progress and completion events, asks the service to
 * start, and then awaits a completion source that the completion event fills. Progress events
 * reach a background loop through a queue paired with a semaphore, and that loop writes each
 * percentage as one JSON line to the writer. When the install finishes, the loop is cancelled,
 * drains what is left and is awaited before the final response is returned.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Threading;
using ObdaVik.Enums;
using ObdaVik.Services;
using Newtonsoft.Json;
using Serilog;
using ShareFile.Client.Windows.Models.Types.ServiceCommands;
using Threads = System.Threading.Tasks;

namespace ObdaVik.Commands
{
    public class InstallUpgradeCommand : ICommand
    {
        private static readonly string LogTag = "[InstallUpgradeCommand]";

        private readonly ILogger logger;
        private readonly IUpdateService updateService;
        private readonly Version canaryVersion;
        /// <summary>
        /// The install-complete event fills this, and Execute awaits its task, so the command
        /// finishes when the service reports success or failure.
        /// </summary>
        private readonly Threads.TaskCompletionSource<InstallCompleteEventArgs> installCompletionSource = new Threads.TaskCompletionSource<InstallCompleteEventArgs>();
        private readonly ConcurrentQueue<int> downloadProgressQueue = new ConcurrentQueue<int>();
        /// <summary>
        /// Starts at zero and is released once per queued percentage, so its count tracks the queue
        /// length and the monitor loop wakes once for each item.
        /// </summary>
        private readonly SemaphoreSlim queueDataAvailable = new SemaphoreSlim(0);

        public InstallUpgradeCommand(ILogger logger, IUpdateService updateService, InstallUpgradeRequest request)
        {
            this.logger = logger;
            this.updateService = updateService;
            canaryVersion = request.CanaryVersion;
        }

        public async Threads.Task<CommandResponse> Execute(uint clientSessionId, TextWriter writer)
        {
            // Handlers are attached before StartUpdate because the service can raise the
            // completion event during that call, for example when the download throws at once.
            // Subscribing afterwards would miss that event and leave the await below waiting.
            RegisterEventHandlers();

            try
            {
                var result = updateService.StartUpdate(canaryVersion, clientSessionId);
                // A refusal, such as an update already in progress or no update available, becomes
                // an error response. Nothing was started, so no completion event will arrive.
                if (result != StartUpdateResult.Started)
                {
                    UnregisterEventHandlers();
                    return GetErrorResponse(result);
                }

                using (CancellationTokenSource cts = new CancellationTokenSource())
                {
                    Threads.Task progressTask = MonitorDownloadProgress(writer, cts.Token);

                    var installResult = await installCompletionSource.Task;
                    cts.Cancel();
                    // Awaiting the monitor after cancelling lets it write every queued percentage
                    // before the final response goes to the same writer.
                    await progressTask;

                    UnregisterEventHandlers();

                    if (installResult.Success)
                    {
                        return new CommandResponse();
                    }
                    else
                    {
                        return new CommandResponse(installResult.Exception);
                    }
                }
            }
            finally
            {
                // Runs on every path, including an exception thrown by StartUpdate, so the command
                // never stays subscribed to the service's events.
                UnregisterEventHandlers();
            }
        }

        private static CommandResponse GetErrorResponse(StartUpdateResult startUpdateResult)
        {
            switch (startUpdateResult)
            {
                case StartUpdateResult.UpdateInProgress:
                    return new CommandResponse("Update currently in progress");
                case StartUpdateResult.NoUpdateAvailable:
                    return new CommandResponse("No update available");
                default:
                    return new CommandResponse($"Unknown error starting update: {startUpdateResult}");
            }
        }

        private void RegisterEventHandlers()
        {
            updateService.DownloadProgressChangedEvent += UpdateService_DownloadProgressChangedEvent;
            updateService.InstallCompleteEvent += UpdateService_InstallCompleteEvent;
        }

        private void UnregisterEventHandlers()
        {
            updateService.DownloadProgressChangedEvent -= UpdateService_DownloadProgressChangedEvent;
            updateService.InstallCompleteEvent -= UpdateService_InstallCompleteEvent;
        }

        private void UpdateService_InstallCompleteEvent(object sender, InstallCompleteEventArgs e)
        {
            installCompletionSource.SetResult(e);
        }

        private void UpdateService_DownloadProgressChangedEvent(object sender, int progressPercentage)
        {
            downloadProgressQueue.Enqueue(progressPercentage);
            queueDataAvailable.Release();
        }

        /// <summary>
        /// WaitAsync throws OperationCanceledException once the token is cancelled, which breaks
        /// the first loop. The second loop then empties the queue without waiting. Example:
        /// percentages 40 and 80 still queued at cancellation are written in that order.
        /// </summary>
        private async Threads.Task MonitorDownloadProgress(TextWriter writer, CancellationToken ct)
        {
            while (!ct.IsCancellationRequested)
            {
                try
                {
                    await queueDataAvailable.WaitAsync(ct);

                    if (downloadProgressQueue.TryDequeue(out int progressPercent))
                    {
                        await WriteDownloadProgressResponse(writer, progressPercent);
                    }
                    else
                    {
                        logger.Error(LogTag + " Failed to dequeue download progress");
                    }

                }
                catch (OperationCanceledException)
                {
                    break;
                }
            }

            // Writer any queued updates softly ignoring the cancellation token
            while (!downloadProgressQueue.IsEmpty)
            {
                if (downloadProgressQueue.TryDequeue(out int progressPercent))
                {
                    await WriteDownloadProgressResponse(writer, progressPercent);
                }
                else
                {
                    logger.Error(LogTag + " Failed to dequeue download progress during cleanup");
                }
            }
        }

        /// <summary>
        /// Each update becomes one serialized DownloadProgressResponse on its own line. It is
        /// flushed immediately so the client sees progress while the download is still running.
        /// </summary>
        private async Threads.Task WriteDownloadProgressResponse(TextWriter writer, int percent)
        {
            var progressResponse = new DownloadProgressResponse(percent);

            string progressString = JsonConvert.SerializeObject(progressResponse);
            await writer.WriteLineAsync(progressString);
            await writer.FlushAsync();
        }
    }
}

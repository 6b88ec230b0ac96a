using System;
using System.IO.Pipes;
using Dravenor.Utilities.Common;
using Dravenor.Utilities.Utils;
using Dravenor.Vuem.Common.Libraries;

/// <summary>
/// One request read from the elevation engine's pipe: the received bytes, their length and the
/// connected pipe the reply goes to. The derived handler parses the bytes and answers in
/// HandleRequest.
/// </summary>
public abstract class PipeHandlerBase
{
    protected readonly byte[] originalData;
    protected readonly int procDataLen;
    protected readonly NamedPipeServerStream _ongoingStream;
    protected readonly ILogger _logger;

    protected PipeHandlerBase(byte[] IncomingData, int ExpectedLen, NamedPipeServerStream NamedPipeServerConnection, ILogger MyLogger)
    {
        originalData = IncomingData;
        procDataLen = ExpectedLen;
        _ongoingStream = NamedPipeServerConnection;
        _logger = MyLogger;
    }

    public abstract void HandleRequest();

    /// <summary>
    /// Writes a handler message to the log.
    /// </summary>
    protected void NamedPipeResponseError(string message)
    {
        _logger.AddEvent(MiscUtils.GetCodePath(1), message);
    }

    /// <summary>
    /// Buffers an entry for the agent's elevation log; the agent sends it with its next cycle.
    /// </summary>
    protected void AddAgentLog(ElevationAgentBase agent, AgentLogAction action, string message, string details)
    {
        agent.AddLogItem(new VUEMAgentLogItem
        {
            Type = LogParam.LogType.Event,
            Action = action,
            UserName = agent.GetUserName(),
            Message = message,
            Details = details,
            Timestamp = DateTime.Now
        });
    }
}

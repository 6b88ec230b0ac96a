/*
 * Writes log and report lines to standard output, serialised by one shared SemaphoreSlim so lines
 * from concurrent sync and async callers written here do not interleave. With EncodeOutput on,
 * each line is pipe-delimited and the text is UTF-8 then Base64 encoded, so newlines or pipes
 * inside a message cannot split a record; with it off, log lines are plain text and reports are
 * dropped. Any exception while writing is swallowed.
 */
namespace Obrotro.Wem.DBSync.Common.Logging;

using System;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Text;

public static class ConsoleLogger
{
    /// <summary>
    /// A lock statement cannot be awaited, so a count-1 semaphore guards both LogAsync and the
    /// blocking methods.
    /// </summary>
    private static readonly SemaphoreSlim _lock = new SemaphoreSlim(1);
    public static bool EncodeOutput { get; set; } = true;

    public static async Task LogAsync(
        LogLevel level,
        object message,
        [CallerMemberName] string caller = null
    )
    {
        await _lock.WaitAsync();
        try
        {
            WriteToConsole(level, message, caller);
        }
        catch
        {
            // Ignore, the console has potentially been closed
        }
        // The catch swallows every exception, so this release is always reached after the wait
        // succeeds.
        _lock.Release();
    }

    public static void Log(LogLevel level, object message, [CallerMemberName] string caller = null)
    {
        _lock.Wait();
        try
        {
            WriteToConsole(level, message, caller);
        }
        catch
        {
            // Ignore, the console has potentially been closed
        };
        _lock.Release();
    }

    /// <summary>
    /// Takes the lock even when EncodeOutput is off and nothing is printed; a null message becomes
    /// empty text, giving a bare REPORT| line.
    /// </summary>
    public static void Report(string message)
    {
        _lock.Wait();
        try
        {
            if (EncodeOutput)
                Console.WriteLine($"REPORT|{Convert.ToBase64String(Encoding.UTF8.GetBytes(message ?? string.Empty))}");
        }
        catch
        {
            // Ignore, the console has potentially been closed
        };
        _lock.Release();
    }

    private static void WriteToConsole(LogLevel level, object message, string caller)
    {
        // A null message throws here and the caller's catch swallows it, so nothing is written.
        string strMessage = message.ToString();
        if (EncodeOutput)
        {
            // E.g. the message "ok" is sent as b2s=.
            var base64message = Convert.ToBase64String(Encoding.UTF8.GetBytes(strMessage));
            Console.WriteLine($"LOG|{level}|{caller}|{base64message}");
        }
        else
        {
            Console.WriteLine($"{DateTime.Now} {level} > {caller}() : {strMessage}");
        }
    }
}

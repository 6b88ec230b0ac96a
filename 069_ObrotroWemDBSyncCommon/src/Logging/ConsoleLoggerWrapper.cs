/*
 * Instance adapter exposing the static ConsoleLogger through ILogging; each call forwards level,
 * message and caller unchanged.
 */
namespace Obrotro.Wem.DBSync.Common.Logging;

using System.Runtime.CompilerServices;
using System.Threading.Tasks;

public class ConsoleLoggerWrapper : ILogging
{
    /// <summary>
    /// The caller is passed on explicitly so ConsoleLogger records the original caller, not this
    /// method's name.
    /// </summary>
    public async Task LogAsync(
        LogLevel level,
        object message,
        [CallerMemberName] string caller = null
    )
    {
        await ConsoleLogger.LogAsync(level, message, caller);
    }

    public void Log(LogLevel level, object message, [CallerMemberName] string caller = null)
    {
        ConsoleLogger.Log(level, message, caller);
    }
}

/*
 * ILogger that discards every call, for callers that require a logger but want no output from it.
 */
namespace Obrotro.Authentication.UserCredentialServices.Tracing
{
    public class QuietLogger : ILogger
    {
      public void TraceError(string message, params object[] parameters)
      {
      }

      public void TraceInformation(string message, params object[] parameters)
      {
      }

      public void TraceSecurity(int code, string message, params object[] inserts)
      {
      }

      public void TraceWarning(string message, params object[] parameters)
      {
      }
    }
}

using System.Diagnostics;

public abstract partial class ElevationAgentBase
{
    /// <summary>
    /// Token information classes passed to GetTokenInformation.
    /// </summary>
    protected enum TokenInformationClass
    {
        TokenUser = 1,
        TokenGroups = 2
    }

    /// <summary>
    /// The id of the explorer process of the session, whose token carries the session user's
    /// groups; zero when the session has none.
    /// </summary>
    protected int GetProcessIdByRdsSessionId(int sessionId)
    {
        foreach (Process process in Process.GetProcessesByName("explorer"))
        {
            if (process.SessionId == sessionId)
            {
                return process.Id;
            }
        }
        return 0;
    }
}

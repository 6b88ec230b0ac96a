using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using Dravenor.Common.Data.Agent;
using Dravenor.Utilities.Common;
using Dravenor.Utilities.Extensions.Threading;
using Dravenor.Utilities.Utils;
using Dravenor.Vuem.Common.Libraries.PrivilegeMgmt.PrivilegeMgmtModel.Rules;
using Dravenor.Vuem.Common.Libraries.PrivilegeMgmt.PrivilegeMgmtModel.Settings;

/// <summary>
/// The elevation agent that PipeElevationHandler answers for: each cycle takes the privilege
/// management settings and this session's rules from the agent, and the handlers read copies of
/// them.
/// </summary>
public class ElevationContext : ElevationAgentBase
{
    private readonly ReaderWriterLockSlim settingsLock = new ReaderWriterLockSlim(LockRecursionPolicy.SupportsRecursion);
    private IList<WemPrivilegeMgmtSetting> settings = new List<WemPrivilegeMgmtSetting>();
    private IList<WemPrivilegeMgmtRule> rules = new List<WemPrivilegeMgmtRule>();

    /// <summary>
    /// When set, only a request whose caller is the Windows explorer counts as a forced
    /// self-elevation.
    /// </summary>
    public readonly bool ExplorerOnly;

    [DllImport("wtsapi32.dll", SetLastError = true)]
    private static extern bool WTSQueryUserToken(uint sessionId, out IntPtr token);

    public ElevationContext(ILogger logger, bool isLimitedMode) : base(logger, isLimitedMode)
    {
        bool parsed = bool.TryParse(ConfigurationManager.AppSettings[ConstantStrings.Config_KEY_SelfElevationExplorerOnly], out bool explorerOnly);
        ExplorerOnly = parsed && explorerOnly;
    }

    protected override void ProcessProxyClient(AgentProxyClient proxyClient)
    {
        try
        {
            using (settingsLock.GetWriteLock())
            {
                settings = proxyClient.GetElevationSettings().ToList();
                rules = proxyClient.GetElevationRules((uint)GetSessionId(), GetUserSid()).ToList();
            }
            logger.AddEvent(MiscUtils.GetCodePath(), string.Format("Received data: {0} elevation settings and {1} rules", settings.Count, rules.Count));
        }
        catch (Exception ex)
        {
            logger.AddException(MiscUtils.GetCodePath(), ex.Message);
        }
    }

    /// <summary>
    /// The token of the user logged on to this session, or IntPtr.Zero; the caller closes it
    /// with CloseToken.
    /// </summary>
    public IntPtr GetSessionUserToken()
    {
        IntPtr token;
        if (WTSQueryUserToken((uint)GetSessionId(), out token))
        {
            return token;
        }
        logger.AddException(MiscUtils.GetCodePath(), "WTSQueryUserToken failed: " + Marshal.GetLastWin32Error());
        return IntPtr.Zero;
    }

    public static void CloseToken(IntPtr token)
    {
        CloseHandle(token);
    }

    /// <summary>
    /// A copy of the privilege management settings.
    /// </summary>
    public IList<WemPrivilegeMgmtSetting> GetSettings()
    {
        using (settingsLock.GetReadLock())
        {
            return settings.ToList();
        }
    }

    /// <summary>
    /// A copy of the privilege management rules of this session's user.
    /// </summary>
    public IList<WemPrivilegeMgmtRule> GetRules()
    {
        using (settingsLock.GetReadLock())
        {
            return rules.ToList();
        }
    }
}

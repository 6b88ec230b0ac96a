/*
 * Exposes four machine-phase trace switches as boolean properties on top of the PolicySettingsBase
 * lookup. A process-wide instance is created once through Initialize and published in Settings.
 * The public constructors instead build separate instances bound to a session id, a session key,
 * or chosen locking and caching modes. Every constructor path sets its options before calling
 * Init, so those options are in place when Init runs.
 */
using Obrotro.GroupPolicy.Accessors;

namespace Obrotro.Ica
{
    public class AgentParametersAccessors : PolicySettingsBase
    {
        public static AgentParametersAccessors Settings { get; private set; }

        public static void Initialize()
        {
            Initialize(false);
        }

        public static void Initialize(bool preload)
        {
            // Settings is never cleared here, so a second Initialize call, with either argument,
            // throws instead of replacing the shared instance.
            if (Settings != null)
            {
                throw new System.InvalidOperationException("AgentParametersAccessors.Initialize called repeatedly");
            }

            Settings = new AgentParametersAccessors();

            // Caching is set before Init is called, because the private constructor leaves Init to
            // this method.
            if (preload) 
                Settings.Caching = CacheSetting.Preload;

            Settings.Init();
        }

        public AgentParametersAccessors(int sessionId)
        {
            ExplicitSession = sessionId;
            Init();
        }

        public AgentParametersAccessors(System.Guid sessionKey)
        {
            ExplicitSessionKey = sessionKey;
            Init();
        }

        public AgentParametersAccessors(LockSetting locking, CacheSetting caching)
        {
            Locking = locking;
            Caching = caching;
            Init();
        }

        private AgentParametersAccessors()
        {
        }

        [PolicySettingsBase.PolicySetting(Phase = PolicySettingsBase.Phase.Machine,
            Path = "Trace", Value = "TraceSessionParameters",
            BasePath = @"SOFTWARE\Obrotro\VirtualDesktopAgent",
            Default = false)]
        public bool TraceSessionParameters
        {
            get
            {
                // The stored value is read as an int, so 0 gives false and any other number, such
                // as 1 or 2, gives true.
                return FindSetting<int>() != 0;
            }
        }

        [PolicySettingsBase.PolicySetting(Phase = PolicySettingsBase.Phase.Machine,
            Path = "Trace", Value = "TraceGroupPolicyLoadBalancing",
            BasePath = @"SOFTWARE\Obrotro\VirtualDesktopAgent",
            Default = false)]
        public bool TraceLoadBalancingGroupPolicy
        {
            get
            {
                return FindSetting<int>() != 0;
            }
        }

        [PolicySettingsBase.PolicySetting(Phase = PolicySettingsBase.Phase.Machine,
            Path = "Trace", Value = "TraceLoadBalancing",
            BasePath = @"SOFTWARE\Obrotro\VirtualDesktopAgent",
            Default = false)]
        public bool TraceLoadBalancing
        {
            get
            {
                return FindSetting<int>() != 0;
            }
        }

        [PolicySettingsBase.PolicySetting(Phase = PolicySettingsBase.Phase.Machine,
            Path = "Trace", Value = "TraceNotifications",
            BasePath = @"SOFTWARE\Obrotro\VirtualDesktopAgent",
            Default = false)]
        public bool TraceNotifications
        {
            get
            {
                return FindSetting<int>() != 0;
            }
        }
    }
}

/*
 * Reads VirtualDesktopAgent machine policy: controller list and registration, IPv6 options,
 * condition thresholds and monitoring switches. A process-wide instance is created once through
 * Initialize and exposed as Settings. Other instances can be built for an explicit session id, a
 * session key, or chosen locking and caching modes. Every constructor except the private one calls
 * Init itself. Each property hands its own name to FindSetting. Its PolicySetting attribute names
 * the key path, the value name and the default, and boolean settings are read as integers and
 * compared with zero.
 */
using Obrotro.GroupPolicy.Accessors;
using System;

namespace Obrotro.XenDesktop
{
    public class VirtualDesktopAgentAccessors : PolicySettingsBase
    {
        /// <summary>
        /// Stays null until Initialize runs. The setter is private, so Initialize is the only code
        /// in this class that assigns it.
        /// </summary>
        public static VirtualDesktopAgentAccessors Settings { get; private set; }
        public static void Initialize()
        {
            Initialize(false);
        }

        /// <summary>
        /// A second call throws InvalidOperationException rather than replacing Settings. With
        /// preload set, Caching becomes CacheSetting.Initialize before Init runs. That is why the
        /// private constructor leaves Init to this method.
        /// </summary>
        public static void Initialize(bool preload)
        {
            if (Settings != null)
                throw new InvalidOperationException(nameof(VirtualDesktopAgentAccessors) + ".Initialize called repeatedly");
            Settings = new VirtualDesktopAgentAccessors();
            if (preload)
                Settings.Caching = CacheSetting.Initialize;
            Settings.Init();
        }
        /// <summary>
        /// Builds an instance bound to one Windows session id. ExplicitSession is set before Init
        /// so the lookup can use it.
        /// </summary>
        public VirtualDesktopAgentAccessors(int sessionId)
        {
            ExplicitSession = sessionId;
            Init();
        }
        /// <summary>
        /// Same as the session-id constructor but keyed by session GUID. ExplicitSessionKey is set
        /// before Init.
        /// </summary>
        public VirtualDesktopAgentAccessors(Guid sessionKey)
        {
            ExplicitSessionKey = sessionKey;
            Init();
        }
        /// <summary>
        /// Locking and caching are both assigned before Init, so both modes are in place when it
        /// runs.
        /// </summary>
        public VirtualDesktopAgentAccessors(LockSetting locking, CacheSetting caching)
        {
            Locking = locking;
            Caching = caching;
            Init();
        }
        /// <summary>
        /// Used only by Initialize. It skips Init so Initialize can set Caching before Init runs.
        /// </summary>
        private VirtualDesktopAgentAccessors()
        {
        }

        /// <summary>
        /// The property name differs from the policy value read. SiteGUID looks up "FarmGUID" and
        /// Controllers looks up "ListOfDDCs", so search by the attribute's Value when tracing a
        /// registry entry.
        /// </summary>
        [PolicySetting(Phase = Phase.Machine, Path = @"VirtualDesktopAgent", Value = "FarmGUID", Default = "")]
        public string SiteGUID => base.FindSetting<string>(nameof(SiteGUID));

        /// <summary>
        /// Booleans are fetched as int and tested against zero. A stored 0 gives false, and any
        /// other number, such as 1 or 2, gives true.
        /// </summary>
        [PolicySetting(Phase = Phase.Machine, Path = @"VirtualDesktopAgent", Value = "OnlyUseIPv6ControllerRegistration", Default = false)]
        public bool OnlyUseIPv6ControllerRegistration => base.FindSetting<int>(nameof(OnlyUseIPv6ControllerRegistration)) != 0;

        [PolicySetting(Phase = Phase.Machine, Path = @"VirtualDesktopAgent", Value = "ControllerRegistrationIPv6Netmask", Default = "")]
        public string ControllerRegistrationIPv6Netmask => base.FindSetting<string>(nameof(ControllerRegistrationIPv6Netmask));

        [PolicySetting(Phase = Phase.Machine, Path = @"VirtualDesktopAgent", Value = "ListOfDDCs", Default = "")]
        public string Controllers => base.FindSetting<string>(nameof(Controllers));

        [PolicySetting(Phase = Phase.Machine, Path = @"VirtualDesktopAgent", Value = "ListOfSIDs", Default = "")]
        public string ControllerSIDs => base.FindSetting<string>(nameof(ControllerSIDs));

        [PolicySetting(Phase = Phase.Machine, Path = @"VirtualDesktopAgent", Value = "ControllerRegistrarPort", Default = 80)]
        public int ControllerRegistrationPort => base.FindSetting<int>(nameof(ControllerRegistrationPort));

        [PolicySetting(Phase = Phase.Machine, Path = @"VirtualDesktopAgent", Value = "EnableAutoUpdateOfControllers", Default = true)]
        public bool EnableAutoUpdateOfControllers => base.FindSetting<int>(nameof(EnableAutoUpdateOfControllers)) != 0;



        [PolicySetting(Phase = Phase.Machine, Path = @"VirtualDesktopAgent\Conditions", Value = "CPU_Enable", Default = true)]
        public bool CPUUsageMonitoring_Enable => base.FindSetting<int>(nameof(CPUUsageMonitoring_Enable)) != 0;

        [PolicySetting(Phase = Phase.Machine, Path = @"VirtualDesktopAgent\Conditions", Value = "CPU_ThresholdPercent", Default = 95)]
        public int CPUUsageMonitoring_Threshold => base.FindSetting<int>(nameof(CPUUsageMonitoring_Threshold));

        [PolicySetting(Phase = Phase.Machine, Path = @"VirtualDesktopAgent\Conditions", Value = "CPU_PeriodSeconds", Default = 60)]
        public int CPUUsageMonitoring_Period => base.FindSetting<int>(nameof(CPUUsageMonitoring_Period));

        /// <summary>
        /// MachineAndUser phase, unlike the machine-only CPU conditions above. The ICA latency and
        /// profile load-time settings all use this phase.
        /// </summary>
        [PolicySetting(Phase = Phase.MachineAndUser, Path = @"VirtualDesktopAgent\Conditions", Value = "ICALatency_Enable", Default = true)]
        public bool ICALatencyMonitoring_Enable => base.FindSetting<int>(nameof(ICALatencyMonitoring_Enable)) != 0;

        [PolicySetting(Phase = Phase.MachineAndUser, Path = @"VirtualDesktopAgent\Conditions", Value = "ICALatency_ThresholdMs", Default = 200)]
        public int ICALatencyMonitoring_Threshold => base.FindSetting<int>(nameof(ICALatencyMonitoring_Threshold));

        [PolicySetting(Phase = Phase.MachineAndUser, Path = @"VirtualDesktopAgent\Conditions", Value = "ICALatency_PeriodSeconds", Default = 30)]
        public int ICALatencyMonitoring_Period => base.FindSetting<int>(nameof(ICALatencyMonitoring_Period));

        [PolicySetting(Phase = Phase.MachineAndUser, Path = @"VirtualDesktopAgent\Conditions", Value = "UPMLogonTime_Enable", Default = true)]
        public bool ProfileLoadTimeMonitoring_Enable => base.FindSetting<int>(nameof(ProfileLoadTimeMonitoring_Enable)) != 0;

        [PolicySetting(Phase = Phase.MachineAndUser, Path = @"VirtualDesktopAgent\Conditions", Value = "UPMLogonTime_ThresholdSec", Default = 60)]
        public int ProfileLoadTimeMonitoring_Threshold => base.FindSetting<int>(nameof(ProfileLoadTimeMonitoring_Threshold));


        [PolicySetting(Phase = Phase.Machine, Path = @"VirtualDesktopAgent\Monitoring", Value = "EnableResourceMonitoring", Default = true)]
        public bool EnableResourceMonitoring => base.FindSetting<int>(nameof(EnableResourceMonitoring)) != 0;

        [PolicySetting(Phase = Phase.Machine, Path = @"VirtualDesktopAgent\Monitoring", Value = "EnableProcessMonitoring", Default = false)]
        public bool EnableProcessMonitoring => base.FindSetting<int>(nameof(EnableProcessMonitoring)) != 0;

        /// <summary>
        /// This is an int, not a bool. The number is returned as stored, with 3 as the declared
        /// default, and is not reduced to true or false.
        /// </summary>
        [PolicySetting(Phase = Phase.Machine, Path = @"VirtualDesktopAgent\Monitoring", Value = "EnableAppFailureMonitoring", Default = 3)]
        public int EnableAppFailureMonitoring => base.FindSetting<int>(nameof(EnableAppFailureMonitoring));

        [PolicySetting(Phase = Phase.Machine, Path = @"VirtualDesktopAgent\Monitoring", Value = "EnableWorkstationVDAFaultMonitoring", Default = false)]
        public bool EnableWorkstationVDAFaultMonitoring => base.FindSetting<int>(nameof(EnableWorkstationVDAFaultMonitoring)) != 0;

        /// <summary>
        /// A single string with an empty default. Any splitting into separate entries is left to
        /// the caller.
        /// </summary>
        [PolicySetting(Phase = Phase.Machine, Path = @"VirtualDesktopAgent\Monitoring", Value = "AppFailureExclusionList", Default = "")]
        public string AppFailureExclusionList => base.FindSetting<string>(nameof(AppFailureExclusionList));

    }
}

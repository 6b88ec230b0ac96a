/*
 * Maps a CasComponent enum value to the component name string used in CAS event payloads.
 */
using System;

namespace Obrotro.Xaxd.DistributedTracing
{
    public static class CasComponentExtension
    {
        public static string MapToPayload(this CasComponent component)
        {
            switch (component)
            {
                // Unset yields null instead of a name, so callers get no component string for an
                // unset value.
                case CasComponent.Unset:
                    return null;
                // Returned names need not match the enum member: Broker, BrokerAgent, MCS and HCL
                // get a dotted prefix, and Wem becomes WemAgent.
                case CasComponent.Broker:
                    return "XenDesktop.Broker";
                case CasComponent.BrokerAgent:
                    return "XenDesktop.BrokerAgent";
                case CasComponent.VdaICAStack:
                    return "VdaICAStack";
                case CasComponent.VdaSessionMgrTS:
                    return "VdaSessionMgrTS";
                case CasComponent.VdaSessionMgrWS:
                    return "VdaSessionMgrWS";
                case CasComponent.VdaSessionMgr:
                    return "VdaSessionMgr";
                case CasComponent.MCS:
                    return "XenDesktop.MCS";
                case CasComponent.UPM:
                    return "UPM";
                case CasComponent.Wem:
                    return "WemAgent";
                case CasComponent.XaxdProxy:
                    return "XaxdProxy";
                case CasComponent.HCL:
                    return "XenDesktop.HCL";
                case CasComponent.UnitTest:
                    return "UnitTest";
                // Any value without a case, including an integer cast to the enum that matches no
                // member, throws; a new enum member needs its own case here or it will throw too.
                default:
                    throw new ArgumentOutOfRangeException(nameof(component), component, "Unknown Cas Component");
            }
        }
    }
}

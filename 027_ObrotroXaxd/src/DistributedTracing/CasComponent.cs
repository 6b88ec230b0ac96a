namespace Obrotro.Xaxd.DistributedTracing
{
    /// <summary>
    /// Component that sends or receives a Cas event; CasComponentExtension.MapToPayload gives its
    /// payload name.
    /// </summary>
    public enum CasComponent
    {
        Unset = 0,
        Broker,
        BrokerAgent,
        VdaICAStack,
        VdaSessionMgrTS,
        VdaSessionMgrWS,
        VdaSessionMgr,
        MCS,
        UPM,
        Wem,
        XaxdProxy,
        HCL,
        UnitTest,
    }

    /// <summary>A Cas payload put on an activity under the "cas.event" or "cas.error" tag.</summary>
    public interface ICasActivityBase
    {
    }

    /// <summary>Cas event descriptor (see BaseCasActivity).</summary>
    public interface ICasActivity : ICasActivityBase
    {
    }

    /// <summary>Cas error descriptor (see BaseCasActivityError).</summary>
    public interface ICasActivityError : ICasActivityBase
    {
    }
}

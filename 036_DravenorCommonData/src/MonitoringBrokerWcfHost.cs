namespace Dravenor.Common.Data
{
    using Dravenor.Utilities.Common;

    /// <summary>
    /// <para>Class which runs the monitoring broker Wcf service hosts.</para>
    /// </summary>
    public class MonitoringBrokerWcfHost : BaseBrokerWcfServiceHost, IMonitoringBrokerWcfHost
    {
        #region Constructors

        /// <summary>
        /// Adds no behaviour of its own; the logger, service host and port checker go straight to
        /// the base host.
        /// </summary>
        public MonitoringBrokerWcfHost(ILogger logger, IServiceHostWrapper serviceHost, PortChecker portChecker)
            : base(logger, serviceHost, portChecker)
        {
        }

        #endregion
    }
}

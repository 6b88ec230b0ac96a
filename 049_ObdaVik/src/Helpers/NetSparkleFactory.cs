/*
 * Creates a new NetSparkleWrapper for each configuration, so callers obtain the updater only
 * through an interface.
 */
using ShareFile.Client.Windows.NetSparkle;

namespace ObdaVik.Helpers
{
    public class NetSparkleFactory : INetSparkleFactory
    {
        public INetSparkle CreatInstance(NetSparkleConfiguration config)
        {
            return new NetSparkleWrapper(config);
        }
    }
}

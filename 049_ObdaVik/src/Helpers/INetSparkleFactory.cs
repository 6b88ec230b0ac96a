/*
 * Builds an update helper instance from a given NetSparkle configuration.
 */
using ShareFile.Client.Windows.NetSparkle;

namespace ObdaVik.Helpers
{
    public interface INetSparkleFactory
    {
        INetSparkle CreatInstance(NetSparkleConfiguration config);
    }
}

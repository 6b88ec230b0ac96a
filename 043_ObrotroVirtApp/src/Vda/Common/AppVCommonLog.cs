/*
 * Supplies the log source that AppVCommonLog uses: the factory builds a LogSourceModule from fixed
 * name and identifier strings, and the private constructor prevents outside code from creating
 * instances.
 */
namespace Obrotro.VirtApp.Vda.Common
{
    using Obrotro.Fma.Sdk.Utilities;
    using Obrotro.Fma.Sdk.Utilities.Logging;

    public sealed class AppVCommonLogSource : IStaticLogHelperFactory
    {
        #region Public Methods and Operators

        public IFmaLog BuildFmaLog()
        {
            return new LogSourceModule("GALRETIA_DLL_DorteTor", "6F2643CA-53F4-49B6-A3BC-F52DA217156F");
        }

        #endregion
    }

    public class AppVCommonLog : StaticLogHelper<AppVCommonLogSource>
    {
        private AppVCommonLog()
        {
        }
    }
}

using System.Collections.Generic;
using System.Threading.Tasks;

namespace ObdaVik.Services
{
    public interface IInstallerService
    {
        /// <summary>
        /// Gets a list of Product codes from the registry given the upgrade code
        /// </summary>
        /// <param name="upgradeCode">Upgrade code we will use to find the product code</param>
        /// <returns>An empty collection if none is found</returns>
        IList<string> GetProductCodes(string upgradeCode);
        /// <summary>
        /// Uninstall a product
        /// </summary>
        /// <param name="silent">true if you want to perform a silent uninstall</param>
        /// <returns>0 if successful</returns>
        Task<int> Uninstall(string productCode, bool silent);

    }
}

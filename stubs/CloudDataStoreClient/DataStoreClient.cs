// Stands in for the cloud data-store client library (feature flags of the cloud service), which
// can't be had here: every feature reads as empty, so features are off.
using System.Collections.Generic;

namespace Obrotro.XenDesktop.Cloud.DataStore.Client
{
    public interface IDataStoreClient
    {
        /// <summary>The settings of a feature, such as "Enabled".</summary>
        IDictionary<string, string> GetFeature(string featureName);
    }

    public class DataStoreClient : IDataStoreClient
    {
        public IDictionary<string, string> GetFeature(string featureName)
        {
            return new Dictionary<string, string>();
        }
    }
}

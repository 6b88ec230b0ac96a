// Stands in for the request settings of the maker's cloud client library (not available): where
// ApiClientBase sends its requests and what it signs them with.
namespace Obrotro.UpdateServices.UpdateAgent
{
    internal class RequestSettings
    {
        public string ServiceUri { get; set; }

        public ServiceKeyParameters ServiceKeyParameters { get; set; }

        public string CustomerId { get; set; }

        public string VirtualSiteId { get; set; }

        public string AuthType { get; set; }
    }

    internal class ServiceKeyParameters
    {
        public string PrivateKey { get; set; }

        public string ServiceName { get; set; }

        public string InstanceId { get; set; }
    }
}

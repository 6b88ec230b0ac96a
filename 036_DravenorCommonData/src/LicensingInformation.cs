/*
 * Declares a serializable data-contract class that implements ILicensingInformation but adds no
 * members of its own.
 */
namespace Dravenor.Common.Data
{
    using System.Runtime.Serialization;

    using Dravenor.Common.Data.Monitoring;


    [DataContract]
    public class LicensingInformation : ILicensingInformation
    {
    }
}

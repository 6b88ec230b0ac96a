/*
 * Carries the credentials for opening a session by FMA trust authentication; IsValid requires all
 * five strings to be non-empty before a token is accepted.
 */
using System;
using System.Runtime.Serialization;

namespace Obrotro.Wem.DBSync.Contract
{
    [Serializable]
    [DataContract]
    public class FMATrustAuthToken
    {
        [DataMember]
        public string CloudServieUrl { get; set; }

        [DataMember]
        public string CustomerId { get; set; }

        [DataMember]
        public string VdaHostId { get; set; }

        [DataMember]
        public string MachineName { get; set; }

        [DataMember]
        public string ServiceKey { get; set; }

        public override string ToString()
        {
            // MachineName is printed under the label Agent, and ServiceKey and the URL are left
            // out.
            return "FMATrustAuthToken[CustomerId:(" + CustomerId + "), VdaHostId:(" + VdaHostId + "), Agent:(" + MachineName + ")]";
        }

        public static bool IsValid(FMATrustAuthToken token)
        {
            if (token == null)
            {
                return false;
            }

            // Unlike ConnectorAuthToken.IsValid, this checks only for null or empty, so a value of
            // spaces such as " " passes.
            if (string.IsNullOrEmpty(token.CloudServieUrl) || string.IsNullOrEmpty(token.CustomerId) || string.IsNullOrEmpty(token.VdaHostId) || string.IsNullOrEmpty(token.MachineName) || string.IsNullOrEmpty(token.ServiceKey))
            {
                return false;
            }

            return true;
        }
    }
}

/*
 * Carries the credentials a client sends to open a session by connector authentication, serialized
 * by data contract; IsValid checks that the four identity fields hold text.
 */
using System;
using System.Runtime.Serialization;

namespace Obrotro.Wem.DBSync.Contract
{
    [Serializable]
    [DataContract]
    public class ConnectorAuthToken
    {
        [DataMember]
        public string CustomerId { get; set;  }

        [DataMember]
        public string Agent { get; set; }

        [DataMember]
        public string Forest { get; set; }

        [DataMember]
        public string ServiceKey { get; set;  }

        /// <summary>
        /// The only optional member: IsValid does not check it, and a message without it still
        /// deserializes.
        /// </summary>
        [DataMember(IsRequired = false)]
        public string CloudServiceUrl { get; set; }

        public override string ToString()
        {
            // ServiceKey and CloudServiceUrl are left out of this text.
            return "ConnectorAuthToken[CustomerId:(" + CustomerId + "), Agent:(" + Agent + "), Forest:(" + Forest + ")]";
        }

        public static bool IsValid(ConnectorAuthToken token)
        {
            try
            {
                if (token == null)
                {
                    return false;
                }

                // A value made only of spaces fails just as null or empty does: Agent " " returns
                // false.
                if (string.IsNullOrWhiteSpace(token.CustomerId) || string.IsNullOrWhiteSpace(token.Agent) || string.IsNullOrWhiteSpace(token.Forest) || string.IsNullOrWhiteSpace(token.ServiceKey))
                {
                    return false;
                }
                
                return true;
            }
            catch
            {

            }
            return false;
        }
    }
}

using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Xml;

namespace Obrotro.Workspace.Client.SDK
{
    [DataContract]
    public class SFMessage
    {
        /// <summary>
        /// Message type
        /// </summary>
        [DataMember]
        public string Type { get; set; }

        /// <summary>
        /// SSO token
        /// </summary>
        [DataMember]
        public string SecondaryToken { get; set; }

        /// <summary>
        /// Reserved for future usage
        /// </summary>
        [DataMember]
        public string ShareFileData { get; set; }

        /// <summary>
        /// ShareFile username
        /// </summary>
        [DataMember]
        public string UserName { get; set; }

        /// <summary>
        /// ShareFile user displayname
        /// </summary>
        [DataMember]
        public string DisplayName { get; set; }

        /// <summary>
        /// ShareFile url without protocol
        /// </summary>
        [DataMember]
        public string Address { get; set; }

        /// <summary>
        /// true: logged-in account is primary account
        /// false: logged-in account is not a primary account
        /// </summary>
        [DataMember]
        public bool IsPrimary { get; set; }

        /// <summary>
        /// Error message from SSP
        /// </summary>
        [DataMember]
        public string ErrorMessage { get; set; }

        /// <summary>
        /// Error code from SSP
        /// </summary>
        [DataMember]
        public int ErrorCode { get; set; }   
        
        /// <summary>
        /// Method to convert string to SFmessage
        /// </summary>
        /// <param name="Msg">string message</param>
        /// <returns>SFmessage</returns>
        internal static SFMessage ToSFMessage(string Msg)
        {
            // The wire format is DataContract XML, not JSON.
            var serializer = new DataContractSerializer(typeof(SFMessage));
            using (var stringReader = new StringReader(Msg))
            {
                using (var reader = new XmlTextReader(stringReader))
                {
                   // Prohibiting DTDs makes a response that contains a DOCTYPE throw instead of
                   // being parsed.
                   reader.DtdProcessing = DtdProcessing.Prohibit;
                   // Members missing from the XML keep their defaults. A missing ErrorCode reads
                   // as 0, which is Success, and a missing IsPrimary reads as false.
                   return (SFMessage)serializer.ReadObject(reader);
                }
            }
        }

        /// <summary>
        /// Method to convert SFmessage to string
        /// </summary>
        /// <param name="sfMsg">SFmessage</param>
        /// <returns>string</returns>
        public static string ToXml(SFMessage sfMsg)
        {
            // DataContractSerializer writes members in alphabetical order by default. ToSFMessage
            // expects that same order, so renaming a member changes the wire layout.
            var serializer = new DataContractSerializer(typeof(SFMessage));
            using (var stringWriter = new StringWriter())
            {
                using (var writer = new XmlTextWriter(stringWriter))
                {
                    serializer.WriteObject(writer, sfMsg);
                    // The output is a single XML element with no line breaks here, which matters
                    // because the pipe protocol is line-based.
                    return stringWriter.GetStringBuilder().ToString();
                }
            }
        }
    }

    /// <summary>
    /// Consist of all possible error code SDK can return
    /// </summary>
    public static class ErrorMessageCode
    {
        /// <summary>
        /// Success code
        /// </summary>
        public const int Success = 0;

        /// <summary>
        /// No primary account is present in ShareFile
        /// </summary>
        public const int PrimaryAccountNotConfigured = 1;

        /// <summary>
        /// No response from AuthMan
        /// </summary>
        public const int AuthManNotResponded = 2;

        /// <summary>
        /// Token not received from ShareFile WebSite
        /// </summary>
        public const int SSODataNotReceivedfromSTF = 3;

        /// <summary>
        /// Version of VDA not supported for SSO 
        /// </summary>
        public const int Unsupported = 4;

        /// <summary>
        /// Authentication is Cancelled 
        /// </summary>
        public const int AuthCancelled = 5;

        /// <summary>
        /// No ShareFile Entitlement for the logged in ShareFile account
        /// </summary>
        public const int NoShareFileEntitlement = 6;
    }
}

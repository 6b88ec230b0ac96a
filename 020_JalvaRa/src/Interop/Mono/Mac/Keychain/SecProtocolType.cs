/*
 * Wraps each Keychain protocol type as a fixed, read-only instance whose Value is a 32-bit code
 * built from a four-character ASCII tag. The private constructor limits the set to the static
 * fields listed here, so code can only pick one of these instances. Each instance encodes its tag
 * to bytes and passes the first four to MacUtils.CreateFourCharCode, storing the result in Value.
 */
using System.Text;
using JalvaRa.Utils;

namespace JalvaRa.Interop.Mono.Mac.Keychain
{
   /// <summary>
    /// Determines the protocol accessed via an Internet Password. Refer
    /// to SecProtocolType refernce for more information.
    /// </summary>
    /// <remarks>
    /// The Security framework and Keychain both leverage CoreFoundation
    /// style enumerations where they force you to leverage strings instead
    /// of leveraging more defined enumerations. Within the Mono environment,
    /// we can do a bit better and better enforce strong typed enumerations.
    /// </remarks>
    internal class SecProtocolType {
        /// <summary>
        /// Every tag is exactly four characters, with a trailing space when shorter ("ftp ", "irc
        /// "), because the constructor reads bytes 0 to 3; the space is part of the code, so
        /// trimming it would change Value.
        /// </summary>
        public static readonly SecProtocolType kSecProtocolTypeFTP            = new SecProtocolType("ftp ");
        public static readonly SecProtocolType kSecProtocolTypeFTPAccount     = new SecProtocolType("ftpa");
        public static readonly SecProtocolType kSecProtocolTypeHTTP           = new SecProtocolType("http");
        public static readonly SecProtocolType kSecProtocolTypeIRC            = new SecProtocolType("irc ");
        public static readonly SecProtocolType kSecProtocolTypeNNTP           = new SecProtocolType("nntp");
        public static readonly SecProtocolType kSecProtocolTypePOP3           = new SecProtocolType("pop3");
        public static readonly SecProtocolType kSecProtocolTypeSMTP           = new SecProtocolType("smtp");
        public static readonly SecProtocolType kSecProtocolTypeSOCKS          = new SecProtocolType("sox ");
        public static readonly SecProtocolType kSecProtocolTypeIMAP           = new SecProtocolType("imap");
        public static readonly SecProtocolType kSecProtocolTypeLDAP           = new SecProtocolType("ldap");
        public static readonly SecProtocolType kSecProtocolTypeAppleTalk      = new SecProtocolType("atlk");
        public static readonly SecProtocolType kSecProtocolTypeAFP            = new SecProtocolType("afp ");
        public static readonly SecProtocolType kSecProtocolTypeTelnet         = new SecProtocolType("teln");
        public static readonly SecProtocolType kSecProtocolTypeSSH            = new SecProtocolType("ssh ");
        public static readonly SecProtocolType kSecProtocolTypeFTPS           = new SecProtocolType("ftps");
        public static readonly SecProtocolType kSecProtocolTypeHTTPS          = new SecProtocolType("htps");
        public static readonly SecProtocolType kSecProtocolTypeHTTPProxy      = new SecProtocolType("htpx");
        public static readonly SecProtocolType kSecProtocolTypeHTTPSProx      = new SecProtocolType("htsx");
        public static readonly SecProtocolType kSecProtocolTypeFTPProxy       = new SecProtocolType("ftpx");
        public static readonly SecProtocolType kSecProtocolTypeCIFS           = new SecProtocolType("cifs");
        public static readonly SecProtocolType kSecProtocolTypeSMB            = new SecProtocolType("smb ");
        public static readonly SecProtocolType kSecProtocolTypeRTSP           = new SecProtocolType("rtsp");
        public static readonly SecProtocolType kSecProtocolTypeRTSPProxy      = new SecProtocolType("rtsx");
        public static readonly SecProtocolType kSecProtocolTypeDAAP           = new SecProtocolType("daap");
        public static readonly SecProtocolType kSecProtocolTypeEPPC           = new SecProtocolType("eppc");
        public static readonly SecProtocolType kSecProtocolTypeIPP            = new SecProtocolType("ipp ");
        public static readonly SecProtocolType kSecProtocolTypeNNTPS          = new SecProtocolType("ntps");
        public static readonly SecProtocolType kSecProtocolTypeLDAPS          = new SecProtocolType("ldps");
        public static readonly SecProtocolType kSecProtocolTypeTelnetS        = new SecProtocolType("tels");
        public static readonly SecProtocolType kSecProtocolTypeIMAPS          = new SecProtocolType("imps");
        public static readonly SecProtocolType kSecProtocolTypeIRCS           = new SecProtocolType("ircs");
        public static readonly SecProtocolType kSecProtocolTypePOP3S          = new SecProtocolType("pops");
        public static readonly SecProtocolType kSecProtocolTypeCVSpserver     = new SecProtocolType("cvsp");
        public static readonly SecProtocolType kSecProtocolTypeSVN            = new SecProtocolType("svn ");
        /// <summary>
        /// Uses four NUL characters so that, like the others, it supplies the four bytes the
        /// constructor reads.
        /// </summary>
        public static readonly SecProtocolType kSecProtocolTypeAny            = new SecProtocolType("\0\0\0\0");

        /// <summary>
        /// Encoding.ASCII maps each non-ASCII character to '?', so only ASCII tags give distinct
        /// codes. A string shorter than four characters throws IndexOutOfRangeException on data[3],
        /// and characters past the fourth are ignored. Because the fields are static readonly, this
        /// runs once per field when the class is first used, and an exception here would surface as
        /// a TypeInitializationException.
        /// </summary>
        private SecProtocolType(string value)
        {
            byte[] data = Encoding.ASCII.GetBytes(value);
            this.Value = MacUtils.CreateFourCharCode(data[0], data[1], data[2], data[3]);
        }

        /// <summary>
        /// Set once in the constructor; the private setter keeps it fixed for the life of each
        /// shared instance.
        /// </summary>
        public uint Value { get; private set; }
    }
}

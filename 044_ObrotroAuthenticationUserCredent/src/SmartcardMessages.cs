/*
 * Defines five smartcard pipe messages. Each one has a fixed id, a parameterless constructor for
 * building a message, a constructor that reads its fields from a stream, and a Serialize method
 * that writes them. Serialize writes the id first and then the fields, but the reading constructor
 * starts at the first field, so the reader must remove the id from the stream before it picks the
 * class. The ProcessSecret returned by InitializeSmartcardSessionMessage is sent back in the
 * certificate, sign and decrypt messages.
 */
using System.IO;

namespace Obrotro.Authentication.UserCredentialServices
{
    /// <summary>
    /// Each message carries its request fields and then its reply fields. The server fills in the
    /// reply fields and writes the same message back, so both directions use one layout.
    /// </summary>
    public class RequestSmartcardHandleMessage : NamedPipeMessage
    {
        /// <summary>
        /// The ids 1 to 5 are each taken by one class here, so a new message needs an id that is
        /// not yet in use.
        /// </summary>
        public const int MessageId = 1;

        /// <summary>
        /// Sent over the pipe as an int.
        /// </summary>
        public enum ErrorCode
        {
            /// <summary>
            /// Members are numbered by position from 0, and that number is what goes over the pipe,
            /// so inserting or reordering members changes the meaning of values already in use;
            /// Success is 0.
            /// </summary>
            Success,
            UnknownError,
            GeneralFailure,
            InvalidHandle,
            NoFasServer,
            ProgramNotAuthorized,
            NoCredentialMapping,
            ClientNotEnrolled,
            FailedCommunication
        }

        public string CertificateThumbprint { get; set; }
        public int ProcessId { get; set; }
        public string ProcessName { get; set; }

        /// <summary>
        /// These are reply fields. A request still writes them in their default state, so they keep
        /// their place in the stream.
        /// </summary>
        public string UcsAddress { get; set; }
        public string SmartcardHandle { get; set; }
        public ErrorCode Error { get; set; }

        public RequestSmartcardHandleMessage()
        {
            // Every constructor sets this, the reading one included through this(), so a
            // deserialized message reports the id it was sent with.
            MessageNumber = MessageId;
        }

        public RequestSmartcardHandleMessage(Stream deserialize) : this()
        {
            // The reads must follow the exact order of the writes in Serialize, because a mismatch
            // shifts every later field.
            CertificateThumbprint = ReadString(deserialize);
            ProcessId = ReadInt(deserialize);
            ProcessName = ReadString(deserialize);
            UcsAddress = ReadString(deserialize);
            SmartcardHandle = ReadString(deserialize);
            // An int outside the defined members is cast without a check and gives an unnamed enum
            // value.
            Error = (ErrorCode)ReadInt(deserialize);
        }

        public override void Serialize(Stream stream)
        {
            WriteInt(stream, MessageNumber);
            WriteString(stream, CertificateThumbprint);
            WriteInt(stream, ProcessId);
            WriteString(stream, ProcessName);
            WriteString(stream, UcsAddress);
            WriteString(stream, SmartcardHandle);
            WriteInt(stream, (int)Error);
        }

        public override string ToString()
        {
            // Only the thumbprint, process id and error are logged; the process name, address and
            // handle are left out.
            return "[RequestSmartcardHandleMessage][Thumbprint: " + CertificateThumbprint + "][ProcessId: " + ProcessId + "][Error: " + Error + "]";
        }
    }

    /// <summary>
    /// Opens a CSP context for a certificate; the reply's ProcessSecret is the handle the later
    /// messages name.
    /// </summary>
    public class InitializeSmartcardSessionMessage : NamedPipeMessage
    {
        public const int MessageId = 2;

        public string CertificateThumbprint { get; set; }
        /// <summary>
        /// Stays at its default in a request, and the reply carries the value that later messages
        /// send back.
        /// </summary>
        public int ProcessSecret { get; set; }

        public InitializeSmartcardSessionMessage()
        {
            MessageNumber = MessageId;
        }

        public InitializeSmartcardSessionMessage(Stream deserialize) : this()
        {
            CertificateThumbprint = ReadString(deserialize);
            ProcessSecret = ReadInt(deserialize);
        }

        public override void Serialize(Stream stream)
        {
            WriteInt(stream, MessageNumber);
            WriteString(stream, CertificateThumbprint);
            WriteInt(stream, ProcessSecret);
        }

        public override string ToString()
        {
            return "[InitializeSmartcardSessionMessage][Thumbprint: " + CertificateThumbprint + "]";
        }
    }

    public class GetSmartcardCertificateMessage : NamedPipeMessage
    {
        public const int MessageId = 3;

        public int ProcessSecret { get; set; }
        /// <summary>
        /// Reply field that holds the certificate bytes for the session named by ProcessSecret.
        /// </summary>
        public byte[] Certificate { get; set; }

        public GetSmartcardCertificateMessage()
        {
            MessageNumber = MessageId;
        }

        public GetSmartcardCertificateMessage(Stream deserialize) : this()
        {
            ProcessSecret = ReadInt(deserialize);
            Certificate = ReadArray(deserialize);
        }

        public override void Serialize(Stream stream)
        {
            WriteInt(stream, MessageNumber);
            WriteInt(stream, ProcessSecret);
            WriteArray(stream, Certificate);
        }

        public override string ToString()
        {
            return "[GetSmartcardCertificateMessage]";
        }
    }

    public class PerformSmartcardSignMessage : NamedPipeMessage
    {
        public const int MessageId = 4;

        public int ProcessSecret { get; set; }
        public byte[] HashToSign { get; set; }
        public int HashType { get; set; }
        /// <summary>
        /// Reply field; the request sends it along with the hash, and the server puts the signature
        /// here.
        /// </summary>
        public byte[] SignedData { get; set; }

        public PerformSmartcardSignMessage()
        {
            MessageNumber = MessageId;
        }

        public PerformSmartcardSignMessage(Stream deserialize) : this()
        {
            ProcessSecret = ReadInt(deserialize);
            HashToSign = ReadArray(deserialize);
            HashType = ReadInt(deserialize);
            SignedData = ReadArray(deserialize);
        }

        public override void Serialize(Stream stream)
        {
            WriteInt(stream, MessageNumber);
            WriteInt(stream, ProcessSecret);
            WriteArray(stream, HashToSign);
            WriteInt(stream, HashType);
            WriteArray(stream, SignedData);
        }

        public override string ToString()
        {
            // Logs only the hash type and never the hash or signature bytes.
            return "[PerformSmartcardSignMessage][HashType: " + HashType + "]";
        }
    }

    public class PerformSmartcardDecryptMessage : NamedPipeMessage
    {
        public const int MessageId = 5;

        public int ProcessSecret { get; set; }
        public byte[] EncryptedData { get; set; }
        /// <summary>
        /// PaddingType and KeyAlgorithm are raw ints that this class never range-checks.
        /// </summary>
        public int PaddingType { get; set; }
        public int KeyAlgorithm { get; set; }
        /// <summary>
        /// Reply field that holds the decrypted bytes.
        /// </summary>
        public byte[] DecryptedBlock { get; set; }

        public PerformSmartcardDecryptMessage()
        {
            MessageNumber = MessageId;
        }

        public PerformSmartcardDecryptMessage(Stream deserialize) : this()
        {
            ProcessSecret = ReadInt(deserialize);
            EncryptedData = ReadArray(deserialize);
            PaddingType = ReadInt(deserialize);
            KeyAlgorithm = ReadInt(deserialize);
            DecryptedBlock = ReadArray(deserialize);
        }

        public override void Serialize(Stream stream)
        {
            WriteInt(stream, MessageNumber);
            WriteInt(stream, ProcessSecret);
            WriteArray(stream, EncryptedData);
            WriteInt(stream, PaddingType);
            WriteInt(stream, KeyAlgorithm);
            WriteArray(stream, DecryptedBlock);
        }

        public override string ToString()
        {
            // Logs only the two ints and never the encrypted or decrypted bytes.
            return "[PerformSmartcardDecryptMessage][PaddingType: " + PaddingType + "][KeyAlgorithm: " + KeyAlgorithm + "]";
        }
    }
}

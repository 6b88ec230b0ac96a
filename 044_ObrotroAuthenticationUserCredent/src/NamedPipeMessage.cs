/*
 * Binary framing for messages exchanged over a stream: each message starts with a 4-byte
 * big-endian id, followed by fields the subtype writes. Deserialize reads the id and hands the
 * stream to the matching subtype constructor, which reads the rest. Serialize on a subtype writes
 * its id first, then its fields. Integers travel as 4 big-endian bytes, strings as 16-bit
 * big-endian code units ended by two zero bytes, and byte arrays as a length followed by the
 * bytes.
 */
using System;
using System.IO;

namespace Obrotro.Authentication.UserCredentialServices
{
    public abstract class NamedPipeMessage
    {
        /// <summary>
        /// The message ids as int constants, so a switch on MessageNumber can name them.
        /// </summary>
        public static class NamedPipeMessageId
        {
            public const int KeepAlive = NopMessage.MessageId;
            public const int InitializeSmartcardSession = InitializeSmartcardSessionMessage.MessageId;
            public const int GetSmartcardCertificate = GetSmartcardCertificateMessage.MessageId;
            public const int PerformSmartcardSign = PerformSmartcardSignMessage.MessageId;
            public const int PerformSmartcardDecrypt = PerformSmartcardDecryptMessage.MessageId;
        }

        /// <summary>
        /// Set by each subtype constructor to its MessageId and written first by Serialize.
        /// </summary>
        public int MessageNumber { get; protected set; }

        public abstract void Serialize(Stream stream);

        public static NamedPipeMessage Deserialize(Stream stream)
        {
            // Only the id is consumed here; everything after it is read by the chosen constructor,
            // so the stream must sit at the start of a message, and an unknown id throws.
            var messageId = ReadInt(stream);

            switch (messageId)
            {
                case NopMessage.MessageId:
                    return new NopMessage(stream);

                case 1:
                    return new RequestSmartcardHandleMessage(stream);

                case 2:
                    return new InitializeSmartcardSessionMessage(stream);

                case 3:
                    return new GetSmartcardCertificateMessage(stream);

                case 4:
                    return new PerformSmartcardSignMessage(stream);

                case 5:
                    return new PerformSmartcardDecryptMessage(stream);

                default:    
                    throw new Exception("Unknown message " + messageId);
            }                        
        }

        protected static int ReadInt(Stream deserialize)
        {
            int ret = 0;
            for (int i = 0; i < 4; ++i)
            {
                // A negative ReadByte result means end of stream; a short id or length throws
                // rather than returning a partial value.
                int c = deserialize.ReadByte();
                if (c < 0)
                {
                    throw new Exception("Unexpected end of stream");
                }
                // Big-endian: bytes 00 00 01 02 give 258.
                ret = (ret << 8) | c;
            }
            return ret;
        }

        protected static void WriteInt(Stream serialize, int value)
        {
            // Inverse of ReadInt: 258 is written as 00 00 01 02.
            var bytes = new [] {  (byte)(value >> 24), (byte)(value >> 16), (byte)(value >> 8), (byte)value };
            serialize.Write(bytes, 0, bytes.Length);
        }

        protected static string ReadString(Stream deserialize)
        {
            var result = string.Empty;
            while (true)
            {
                var high = deserialize.ReadByte();
                var low = deserialize.ReadByte();
                if (high < 0 || low < 0)
                {
                    throw new Exception("Unexpected end of stream");
                }

                // Two zero bytes end the string; the terminator is consumed but not added.
                if (high == 0 && low == 0)
                {
                    break;
                }

                // For example, bytes 00 41 give 'A'.
                result += (char)((high << 8) | low);
            }
            return result;
        }

        protected static byte[] ReadArray(Stream deserialize)
        {
            var count = ReadInt(deserialize);
            // A negative length is rejected; a length larger than what the stream holds throws
            // once the stream runs out.
            if (count < 0)
            {
                throw new Exception("Invalid array length " + count);
            }

            using (var result = new MemoryStream())
            {
                for (int i = 0; i < count; ++i)
                {
                    var ch = deserialize.ReadByte();
                    if (ch < 0)
                    {
                        throw new Exception("Unexpected end of stream");
                    }
                    result.WriteByte((byte) ch);
                }
                return result.ToArray();
            }
        }

        protected static void WriteString(Stream serialize, string value)
        {
            // Null is written as an empty string, that is only the terminator, so it reads back as
            // "".
            var realValue = value ?? string.Empty;

            for (var i = 0; i < realValue.Length; i++)
            {
                var ch = realValue[i];
                var bytes = new [] { (byte)(ch >> 8), (byte)ch };
                serialize.Write(bytes, 0, bytes.Length);
                // A '\0' character would encode as the terminator and cut the string short on
                // read, so it is refused.
                if (bytes[0] == 0 && bytes[1] == 0)
                {
                    throw new Exception("String contains embedded null");
                }
            }

            var terminator = new[] { (byte)0, (byte)0 };
            serialize.Write(terminator, 0, terminator.Length);
        }

        protected static void WriteArray(Stream serialize, byte[] value)
        {
            // Null is written as length 0, so it reads back as an empty array, not null.
            if (value == null)
            {
                WriteInt(serialize, 0);
            }
            else
            {
                WriteInt(serialize, value.Length);
                serialize.Write(value, 0, value.Length);
            }
        }
    }

    public class NopMessage : NamedPipeMessage
    {
        /// <summary>
        /// The no-op message has no body: the stream constructor reads nothing past the id, and
        /// Serialize writes only the id.
        /// </summary>
        public const int MessageId = 0;

        public NopMessage()
        {
            MessageNumber = MessageId;
        }

        public NopMessage(Stream deserialize)
        {
            MessageNumber = MessageId;
        }

        public override void Serialize(Stream stream)
        {
            WriteInt(stream, MessageNumber);
        }

        public override string ToString()
        {
            return "[NopMessage]";
        }
    }        
}

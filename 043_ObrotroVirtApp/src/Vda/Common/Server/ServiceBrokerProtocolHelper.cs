/*
 * Frames Request and Response objects on a pipe stream as a four-byte length prefix followed by
 * XmlSerializer output. A client calls SendRequest, which writes and then blocks for the reply; a
 * server pairs ReadRequest with SendResponse.
 */
namespace Obrotro.VirtApp.Vda.Common.Server
{
    using System;
    using System.IO;
    using System.Xml.Serialization;

    /// <summary>
    /// The wire format of the service pipes: each message is a four-byte length followed by the
    /// XML form of a Request or a Response.
    /// </summary>
    public static class ServiceBrokerProtocolHelper
    {
        public static Response SendRequest(Request request, Stream pipeStream)
        {
            WriteMessage(request, pipeStream);
            return ReadMessage<Response>(pipeStream);
        }

        public static Request ReadRequest(Stream pipeStream)
        {
            return ReadMessage<Request>(pipeStream);
        }

        public static void SendResponse(Response response, Stream pipeStream)
        {
            WriteMessage(response, pipeStream);
        }

        private static void WriteMessage<T>(T message, Stream stream)
        {
            using (var buffer = new MemoryStream())
            {
                // Serializing into memory first makes the length known before any byte reaches the
                // pipe.
                new XmlSerializer(typeof(T)).Serialize(buffer, message);
                // BitConverter uses machine byte order, so both ends must run with the same
                // endianness.
                stream.Write(BitConverter.GetBytes((int)buffer.Length), 0, 4);
                buffer.WriteTo(stream);
                // Flushing ensures the peer sees the whole message before this side waits to read.
                stream.Flush();
            }
        }

        private static T ReadMessage<T>(Stream stream)
        {
            // Exactly the prefix and then exactly length bytes are consumed, so the next message
            // starts right after.
            var length = BitConverter.ToInt32(ReadBytes(stream, 4), 0);
            using (var buffer = new MemoryStream(ReadBytes(stream, length)))
            {
                return (T)new XmlSerializer(typeof(T)).Deserialize(buffer);
            }
        }

        private static byte[] ReadBytes(Stream stream, int count)
        {
            var bytes = new byte[count];
            // A pipe Read may return fewer bytes than asked, so reading repeats until count is
            // reached; a return of 0 means the other end closed.
            for (int read = 0, n; read < count; read += n)
            {
                n = stream.Read(bytes, read, count - read);
                if (n == 0)
                {
                    throw new EndOfStreamException("The pipe closed before the whole message was read.");
                }
            }
            return bytes;
        }
    }
}

/*
 * Round-trips each smartcard pipe message through a MemoryStream and checks the type and fields
 * that come back. It also checks that an unknown id or a truncated message throws, and that a
 * NamedPipeService subclass answers requests over a real named pipe and stops promptly.
 * HandleService overrides the pipe creation, message handling and no-op hooks of the base service.
 * It reads one message per connection, fills in the request's answer fields and writes the same
 * message back.
 */
using System;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using Obrotro.Authentication.UserCredentialServices;
using Obrotro.Authentication.UserCredentialServices.Pipes;
using Xunit;

namespace Tests.ObrotroAuthenticationUserCredent
{
    public class PipeMessageTests
    {
        static NamedPipeMessage RoundTrip(NamedPipeMessage message)
        {
            var stream = new MemoryStream();
            message.Serialize(stream);
            stream.Position = 0;
            var read = NamedPipeMessage.Deserialize(stream);
            // Position equal to Length proves Deserialize consumed exactly the bytes Serialize
            // wrote, so a field left unread or read twice fails here.
            Assert.Equal(stream.Length, stream.Position);
            return read;
        }

        [Fact]
        public void EachMessageReadsBackAsItsTypeWithItsFields()
        {
            var stream = new MemoryStream();
            new RequestSmartcardHandleMessage { ProcessId = 1 }.Serialize(stream);
            // Each message starts with a four-byte header, and for a handle request those bytes
            // are 0, 0, 0, 1; a change in its width or byte order shows up here.
            Assert.Equal(new byte[] { 0, 0, 0, 1 }, stream.ToArray().Take(4));

            // A non-ASCII process name checks that strings survive the encoding, and the error
            // code checks that the enum field is carried.
            var handle = (RequestSmartcardHandleMessage)RoundTrip(new RequestSmartcardHandleMessage
            {
                CertificateThumbprint = "AB12", ProcessId = 4711, ProcessName = "wörd", UcsAddress = "fas:8080",
                SmartcardHandle = "h", Error = RequestSmartcardHandleMessage.ErrorCode.NoFasServer
            });
            Assert.Equal(("AB12", 4711, "wörd", "fas:8080", "h", RequestSmartcardHandleMessage.ErrorCode.NoFasServer),
                (handle.CertificateThumbprint, handle.ProcessId, handle.ProcessName, handle.UcsAddress, handle.SmartcardHandle, handle.Error));

            var init = (InitializeSmartcardSessionMessage)RoundTrip(new InitializeSmartcardSessionMessage { CertificateThumbprint = "T", ProcessSecret = -2 });
            Assert.Equal(NamedPipeMessage.NamedPipeMessageId.InitializeSmartcardSession, init.MessageNumber);
            Assert.Equal(("T", -2), (init.CertificateThumbprint, init.ProcessSecret));

            var get = (GetSmartcardCertificateMessage)RoundTrip(new GetSmartcardCertificateMessage { ProcessSecret = 3 });
            Assert.Equal(3, get.ProcessSecret);
            // Certificate was never set, yet after the round trip it is empty rather than null;
            // Assert.Empty would throw on null.
            Assert.Empty(get.Certificate);

            var sign = (PerformSmartcardSignMessage)RoundTrip(new PerformSmartcardSignMessage { ProcessSecret = 4, HashToSign = new byte[] { 1, 2 }, HashType = 0x8004, SignedData = new byte[] { 9 } });
            Assert.Equal((4, 0x8004), (sign.ProcessSecret, sign.HashType));
            Assert.Equal(new byte[] { 1, 2 }, sign.HashToSign);
            Assert.Equal(new byte[] { 9 }, sign.SignedData);

            var decrypt = (PerformSmartcardDecryptMessage)RoundTrip(new PerformSmartcardDecryptMessage { ProcessSecret = 5, EncryptedData = new byte[] { 7 }, PaddingType = 2, KeyAlgorithm = 3, DecryptedBlock = new byte[] { 8, 8 } });
            Assert.Equal((5, 2, 3), (decrypt.ProcessSecret, decrypt.PaddingType, decrypt.KeyAlgorithm));
            Assert.Equal(new byte[] { 7 }, decrypt.EncryptedData);
            Assert.Equal(new byte[] { 8, 8 }, decrypt.DecryptedBlock);

            // Even a message with no fields set must come back as its own type.
            Assert.IsType<NopMessage>(RoundTrip(new NopMessage()));
        }

        [Fact]
        public void UnknownIdsAndCutMessagesThrow()
        {
            // The bytes 0, 0, 0, 6 are expected to match no message id. Assert.Throws demands
            // exactly Exception, so a more specific exception type would fail the check.
            Assert.Throws<Exception>(() => NamedPipeMessage.Deserialize(new MemoryStream(new byte[] { 0, 0, 0, 6 })));

            var stream = new MemoryStream();
            new RequestSmartcardHandleMessage { CertificateThumbprint = "AB" }.Serialize(stream);
            // Dropping the final byte leaves the last field one byte short. Reading past the end
            // must throw rather than return a partial message.
            var cut = new MemoryStream(stream.ToArray(), 0, (int)stream.Length - 1);
            Assert.Throws<Exception>(() => NamedPipeMessage.Deserialize(cut));
        }

        /// <summary>
        /// Answers a handle request the way the broker side does, over the service's own pipe.
        /// </summary>
        class HandleService : NamedPipeService
        {
            private readonly string _name;

            public HandleService(string name) : base("T044")
            {
                _name = name;
                SetPipeName(name);
            }

            /// <summary>
            /// Each server instance uses the unique test pipe name. The SDDL descriptor grants
            /// access to the Everyone (WD) trustee, so the test's client can connect.
            /// </summary>
            protected override IPipeInstance CreatePipeInstance() => new NativeNamedPipeServerStream(_name, 4, "D:(A;;0x1f019f;;;WD)");

            protected override void HandleMessage(IPipeInstance pipeInstance)
            {
                var pipe = (NativeNamedPipeServerStream)pipeInstance;
                var message = NamedPipeMessage.Deserialize(pipe);
                // Keep-alive messages get no reply. Returning leaves the connection without
                // writing anything back.
                if (message.MessageNumber == NamedPipeMessage.NamedPipeMessageId.KeepAlive)
                {
                    return;
                }
                // Any other message is cast as a handle request; a different message type would
                // throw InvalidCastException here.
                var request = (RequestSmartcardHandleMessage)message;
                request.UcsAddress = "fas";
                // Joining the name and the id lets each client see that its own request was read:
                // name p with id 2 gives p2.
                request.SmartcardHandle = request.ProcessName + request.ProcessId;
                request.Serialize(pipe);
                // Flush pushes the reply out before HandleMessage returns.
                pipe.Flush();
            }

            protected override void SendNoOp(Stream stream) => new NopMessage().Serialize(stream);
        }

        [Fact]
        public void PipeServiceAnswersRequestsUntilStopped()
        {
            // The GUID suffix keeps concurrent test runs from sharing a pipe.
            var name = "t044_" + Guid.NewGuid().ToString("N");
            var service = new HandleService(name);
            service.Start();
            // Two clients in turn show that the service keeps listening after answering its first
            // connection.
            for (var i = 1; i <= 2; i++)
            {
                using (var client = new NamedPipeClientStream(name))
                {
                    // Connect waits at most five seconds for the listener started above.
                    client.Connect(5000);
                    new RequestSmartcardHandleMessage { ProcessId = i, ProcessName = "p" }.Serialize(client);
                    var reply = (RequestSmartcardHandleMessage)NamedPipeMessage.Deserialize(client);
                    Assert.Equal(("fas", "p" + i), (reply.UcsAddress, reply.SmartcardHandle));
                }
            }

            // The no-op wakes the listener, so Stop returns without waiting out its join limit.
            var watch = System.Diagnostics.Stopwatch.StartNew();
            service.Stop();
            Assert.True(watch.ElapsedMilliseconds < 4000);
        }
    }
}

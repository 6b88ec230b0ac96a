/*
 * Tests NamedPipeSession's handling of each message type and CspServer's per-process ownership of
 * the certificate. Process runs one request through a session writing to a MemoryStream and reads
 * back the reply; null means no reply was written.
 */
using System.IO;
using Obrotro.Authentication.UserCredentialServices;
using Obrotro.Authentication.VirtualSmartcard.Agent;
using Xunit;

namespace Tests.ObrotroAuthenticationVirtualSmar
{
    /// <summary>
    /// The CSP pipe's request handling after the caller check (which needs Windows tokens).
    /// </summary>
    public class PipeSessionTests : IClassFixture<Fixture>
    {
        private static NamedPipeMessage Process(NamedPipeMessage request)
        {
            var stream = new MemoryStream();
            new NamedPipeSession(stream, request, 1).Process();
            // The session leaves the stream at its end, so it is rewound before the reply can be
            // read.
            stream.Position = 0;
            return stream.Length == 0 ? null : NamedPipeMessage.Deserialize(stream);
        }

        [Fact]
        public void InitializeOpensAHandleThatGetCertificateReads()
        {
            // A lower-case thumbprint still finds the certificate, and each Initialize hands out a
            // different ProcessSecret.
            var first = (InitializeSmartcardSessionMessage)Process(new InitializeSmartcardSessionMessage { CertificateThumbprint = Fixture.Certificate.Thumbprint.ToLowerInvariant() });
            var second = (InitializeSmartcardSessionMessage)Process(new InitializeSmartcardSessionMessage { CertificateThumbprint = Fixture.Certificate.Thumbprint });
            Assert.NotEqual(first.ProcessSecret, second.ProcessSecret);

            // GetCertificate with a secret from Initialize returns the stored certificate's raw
            // bytes.
            var reply = (GetSmartcardCertificateMessage)Process(new GetSmartcardCertificateMessage { ProcessSecret = second.ProcessSecret });
            Assert.Equal(Fixture.Certificate.RawData, reply.Certificate);
        }

        [Fact]
        public void RefusedRequestsGetNoReplyAndUnknownOnesANop()
        {
            // An unknown thumbprint, an unknown secret and a Nop get no reply at all, while a
            // handle request on this pipe gets a Nop back.
            Assert.Null(Process(new InitializeSmartcardSessionMessage { CertificateThumbprint = "00FF" }));
            Assert.Null(Process(new GetSmartcardCertificateMessage { ProcessSecret = -5 }));
            Assert.Null(Process(new NopMessage()));
            Assert.IsType<NopMessage>(Process(new RequestSmartcardHandleMessage()));
        }

        [Fact]
        public void OnlyTheOwningProcessMayUseTheCertificate()
        {
            var server = new CspServer();
            server.Initialize(100, "owner", Fixture.Certificate.Thumbprint);
            server.GetCertificate(100, out var bytes);
            Assert.Equal(Fixture.Certificate.RawData, bytes);

            // Process 101 never called Initialize, so both the certificate read and the hash throw
            // VirtualSmartcardException. Initializing with an unknown thumbprint throws the same
            // way.
            Assert.Throws<VirtualSmartcardException>(() => server.GetCertificate(101, out _));
            Assert.Throws<VirtualSmartcardException>(() => server.PerformCertificateHash(101, new byte[20], 0x8004, out _));
            Assert.Throws<VirtualSmartcardException>(() => new CspServer().Initialize(100, "owner", "00FF"));
        }
    }
}

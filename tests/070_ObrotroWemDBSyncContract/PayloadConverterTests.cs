using System;
using Dotmim.Sync.Enumerations;
using Obrotro.Wem.DBSync.Contract;
using Obrotro.Wem.DBSync.Contract.Message;
using Xunit;

namespace Tests.ObrotroWemDBSyncContract
{
    public class PayloadConverterTests
    {
        [Theory]
        [InlineData(SerializationFormat.Json)]
        [InlineData(SerializationFormat.Binary)]
        public void StepMessagesRoundTripInEitherFormat(SerializationFormat format)
        {
            byte[] payload = PayloadConverter.SerializeMessage(new GetLocalTimestampResponse { LocalTimestamp = 42 }, format);

            var back = PayloadConverter.DeserializeMessage<GetLocalTimestampResponse>(payload, format);
            Assert.Equal(42, back.LocalTimestamp);
        }

        [Fact]
        public void MissingPayloadOrUnknownFormatIsRefused()
        {
            Assert.Throws<ArgumentNullException>(() => PayloadConverter.DeserializeMessage<EndSessionResponse>(null, SerializationFormat.Json));
            Assert.Throws<NotSupportedException>(() => PayloadConverter.SerializeMessage(new EndSessionRequest(), (SerializationFormat)99));
        }
    }
}

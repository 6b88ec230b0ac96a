/*
 * Checks PayloadConverter's step-message payloads in JSON and binary form. Each message serialised
 * in either format reads back. A null payload throws ArgumentNullException, and a format outside
 * the enum throws NotSupportedException. A binary payload may hold sync messages and their nested
 * parts (context, scope, data-set surrogates and row values of many kinds), but a payload of any
 * other type is refused.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Dotmim.Sync;
using Dotmim.Sync.Batch;
using Dotmim.Sync.Data;
using Dotmim.Sync.Data.Surrogate;
using Dotmim.Sync.Enumerations;
using Dotmim.Sync.Messages;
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
            // A timestamp of 42 must come back as 42, whichever format is chosen.
            byte[] payload = PayloadConverter.SerializeMessage(new GetLocalTimestampResponse { LocalTimestamp = 42 }, format);

            var back = PayloadConverter.DeserializeMessage<GetLocalTimestampResponse>(payload, format);
            Assert.Equal(42, back.LocalTimestamp);
        }

        [Fact]
        public void MissingPayloadOrUnknownFormatIsRefused()
        {
            Assert.Throws<ArgumentNullException>(() => PayloadConverter.DeserializeMessage<EndSessionResponse>(null, SerializationFormat.Json));
            // 99 is outside the defined formats.
            Assert.Throws<NotSupportedException>(() => PayloadConverter.SerializeMessage(new EndSessionRequest(), (SerializationFormat)99));
        }

        [Fact]
        public void BinaryPayloadsReadTheStepMessagesAndNoOtherType()
        {
            var context = new SyncContext(Guid.NewGuid()) { StartTime = DateTime.UtcNow };
            var scope = new ScopeInfo { Id = Guid.NewGuid(), LastSync = DateTime.UtcNow, LastSyncTimestamp = 42 };
            // The row's values span string, int, long, bool, decimal, Guid, DateTime, byte array
            // and null, so all of them must survive binary reading.
            var rows = new DmSet { Tables = { new DmTable { TableName = "T", Columns = { new DmColumn { ColumnName = "A", DataType = typeof(string) } }, Rows = { new DmRow { ItemArray = new object[] { "a", 1, 2L, true, 1.5m, Guid.NewGuid(), DateTime.UtcNow, new byte[] { 1 }, null } } } } } };
            // Five message types, nesting the context, scope, filters, configuration, batch info
            // and surrogate sets that a binary payload has to admit.
            var messages = new BasicSyncMessage[]
            {
                new EnsureScopesRequest { SyncContext = context, MessageEnsureScopes = new MessageEnsureScopes { ClientReferenceId = scope.Id, ScopeName = "AgentCache" } },
                new GetChangeBatchRequest { SyncContext = context, MessageGetChangesBatch = new NetMessageGetChangesBatch { ScopeInfo = scope, Schema = new DmSetSurrogate(rows), Filters = new List<string> { "Site" } } },
                new WriteScopesRequest { SyncContext = context, MessageWriteScopes = new MessageWriteScopes { Scopes = new List<ScopeInfo> { scope } } },
                new BeginSessionResponse { SyncContext = context, SyncConfiguration = new SyncConfiguration() },
                new GetChangeBatchResponse { SyncContext = context, BatchPartInfo = new BatchPartInfo { IsLastBatch = true }, Set = new DmSetSurrogate(rows), ChangesSelected = new DatabaseChangesSelected() },
            };

            foreach (var message in messages)
            {
                // The payload is read as the base type, so the concrete message type must be
                // restored from the payload itself.
                var back = PayloadConverter.DeserializeMessage<BasicSyncMessage>(PayloadConverter.SerializeMessage(message, SerializationFormat.Binary), SerializationFormat.Binary);
                // Compared as tuples, so one assertion checks both the type and the session id.
                Assert.Equal((message.GetType(), context.SessionId), (back.GetType(), back.SyncContext.SessionId));
            }

            var set = PayloadConverter.DeserializeMessage<GetChangeBatchResponse>(PayloadConverter.SerializeMessage(messages.Last(), SerializationFormat.Binary), SerializationFormat.Binary).Set;
            // The surrogate's first record must hold the original row's values, null included.
            Assert.Equal(rows.Tables[0].Rows[0].ItemArray, set.Tables[0].Records[0]);

            // A payload holding a type that is not part of a sync message is refused.
            Assert.Throws<SerializationException>(() => PayloadConverter.DeserializeMessage<object>(PayloadConverter.SerializeMessage(new Version(1, 2), SerializationFormat.Binary), SerializationFormat.Binary));
        }
    }
}

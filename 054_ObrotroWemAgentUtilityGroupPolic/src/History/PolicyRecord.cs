/*
 * Holds one applied policy's GUID and revision; a record counts as valid only if it is non-null,
 * has a non-empty GUID and has a revision of at least 1.
 */
using System;

namespace Obrotro.Wem.AgentUtility.GroupPolicy.History
{
    public class PolicyRecord
    {
        public Guid GUID { get; set; }
        public long RevisionId { get; set; }

        public static bool IsValidRecord(PolicyRecord record)
        {
            if(record == null) { return false; }
            if(record.GUID == Guid.Empty || record.RevisionId < 1) { return false; }
            return true;
        }
    }
}

/*
 * Names one registry value by key path and value name; a record counts as valid only if the record
 * and both strings are non-null, and empty strings are accepted.
 */
namespace Obrotro.Wem.AgentUtility.GroupPolicy.History
{
    public class RegistryValueRecord
    {
        public string Key { get; set; }
        public string Value { get; set; }

        public static bool IsValidRecord(RegistryValueRecord record)
        {
            if(record == null) { return false; }
            if(record.Key == null || record.Value == null) { return false; }
            return true;
        }
    }
}

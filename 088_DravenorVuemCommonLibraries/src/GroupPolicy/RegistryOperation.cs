/*
 * Describes one registry change in a group policy object: an action and scope applied to a key, an
 * optional value name, and value data kept in packed form. Data comes in through JData or
 * SetValue, and both store what JsonHelper.PackRegValueData returns; GetValue unpacks it again.
 * IsValid checks the fields each action needs, and Pretty clears the fields an action does not use
 * and tidies the backslashes in the key.
 */
using System;
using System.Runtime.Serialization;
using System.Text.RegularExpressions;

using Obrotro.Wem.JsonUtilities;

namespace Dravenor.Vuem.Common.Libraries.GroupPolicy
{
    [Serializable]
    [DataContract]
    public class RegistryOperation
    {
        /// <summary>
        /// Holds the packed value data. SetValue writes it, and the JData setter may clear it to
        /// null.
        /// </summary>
        private string _data;

        public RegistryOperation() { }

        [DataMember]
        public long IdOperation { get; set; }

        [DataMember]
        public long IdObject { get; set; }

        [DataMember]
        public RegOperationAction Action { get; set; }
            
        [DataMember]
        public RegOperationScope Scope { get; set; }

        [DataMember]
        public string Key { get; set; }

        [DataMember]
        public string Value { get; set; }

        [DataMember]
        public string JData
        {
            get { return _data; }
            set
            {
                // Null or empty input clears the stored data.
                if (string.IsNullOrEmpty(value))
                {
                    _data = null;
                    return;
                }
                // The incoming text is unpacked and then packed again instead of being stored as
                // given, so the stored form is always what PackRegValueData produces. Any
                // exception during either step leaves the data null and does not reach the caller.
                try
                {
                    string valueType;
                    var val = JsonHelper.UnpackRegValueData(value, out valueType);
                    SetValue(valueType, val);
                }
                catch
                {
                    _data = null;
                }
            }
        }
        [DataMember]
        public string PolicyDefinition { get; set; }

        [DataMember]
        public long RevisionId { get; set; }

        [DataMember]
        public string Reserved01 { get; set; }

        /// <summary>
        /// Key is always required; value actions also need a Value name, and SetValue
        /// additionally needs data.
        /// </summary>
        public bool IsValid
        {
            get
            {
                if (Key == null) return false;
                if (Action == RegOperationAction.DeleteValue || Action == RegOperationAction.SetValue)
                {
                    if (Value == null) return false;
                }
                if (Action == RegOperationAction.SetValue && string.IsNullOrEmpty(JData)) return false;
                return true;
            }
        }

        /// <summary>
        /// This is the reverse of SetValue: it returns the unpacked data and gives back its type
        /// name.
        /// </summary>
        public object GetValue(out string valueType)
        {
            return JsonHelper.UnpackRegValueData(JData, out valueType);
        }

        public void SetValue(string valueType, object valueData)
        {
            this._data = JsonHelper.PackRegValueData(valueType, valueData);
        }

        public RegistryOperation Pretty()
        {
            // Key-level actions carry no value name or data. Setting JData to null goes through
            // the setter, which clears _data.
            if (Action == RegOperationAction.CreateKey || Action == RegOperationAction.DeleteKey || Action == RegOperationAction.DeleteAllValues)
            {
                Value = null;
                JData = null;
            }
            if (Action == RegOperationAction.DeleteValue)
            {
                JData = null;
            }
            if (Key != null)
            {
                // Runs of two or more backslashes become one, and leading and trailing backslashes
                // are removed, so \\Software\\\App\ becomes Software\App.
                Key = Regex.Replace(Key, @"(\\){2,}", @"\").TrimStart('\\').TrimEnd('\\');
            }
            return this;
        }
    }
}

using System;

namespace Dravenor.Vuem.Agent.Libraries.Tasks.Controllers
{
    /// <summary>
    /// A key and value pair that xml serialization can write and read (KeyValuePair has no
    /// setters). Generic entity files hold lists of them.
    /// </summary>
    [Serializable]
    public struct SerializableKeyValuePair<TKey, TValue>
    {
        public SerializableKeyValuePair(TKey key, TValue value)
        {
            Key = key;
            Value = value;
        }

        public TKey Key { get; set; }

        public TValue Value { get; set; }
    }
}

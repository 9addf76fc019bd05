// Stand-in for Il2CppSystem.Collections.Generic.Dictionary<TKey, TValue>: the game's native dictionary as the plug-in reads it.
using System.Collections;
using System.Collections.Generic;

namespace Il2CppSystem.Collections.Generic
{
    /// <summary>
    /// Forwards indexing, key checks, lookups and enumeration to a private managed Dictionary.
    /// </summary>
    public class Dictionary<TKey, TValue> : IEnumerable<KeyValuePair<TKey, TValue>>
    {
        private readonly System.Collections.Generic.Dictionary<TKey, TValue> _items =
            new System.Collections.Generic.Dictionary<TKey, TValue>();

        public TValue this[TKey key]
        {
            get => _items[key];
            set => _items[key] = value;
        }

        public bool ContainsKey(TKey key) => _items.ContainsKey(key);

        public bool TryGetValue(TKey key, out TValue value) => _items.TryGetValue(key, out value);

        public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator() => _items.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}

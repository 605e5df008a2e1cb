using System.Collections.Generic;

namespace CaldaNor
{
    /// <summary>
    /// One-to-one map that looks values up by key and keys up by value.
    /// </summary>
    public class BiDirectionalDictionary<TKey, TValue>
    {
        private readonly Dictionary<TKey, TValue> forward = new Dictionary<TKey, TValue>();
        private readonly Dictionary<TValue, TKey> reverse = new Dictionary<TValue, TKey>();

        public TValue this[TKey key]
        {
            get { return forward[key]; }
        }

        public TKey this[TValue value]
        {
            get { return reverse[value]; }
        }

        /// <summary>
        /// Adds a pair; throws ArgumentException when the key or the value is there already.
        /// </summary>
        public void Add(TKey key, TValue value)
        {
            if (reverse.ContainsKey(value))
            {
                throw new System.ArgumentException("The value is already in the dictionary.");
            }
            forward.Add(key, value);
            reverse.Add(value, key);
        }

        public bool TryGetValue(TKey key, out TValue value)
        {
            return forward.TryGetValue(key, out value);
        }

        public bool TryGetKey(TValue value, out TKey key)
        {
            return reverse.TryGetValue(value, out key);
        }
    }
}

/*
 * Builds a new dictionary with the same capacity and key comparer, cloning each value.
 */
using System;
using System.Collections.Generic;

namespace CaldaNor.Extensions
{
    public static class DictionaryExtensions
    {
        public static Dictionary<TKey, TValue> GetDeepClone<TKey, TValue>(this Dictionary<TKey, TValue> original) where TValue : ICloneable
        {
            var ret = new Dictionary<TKey, TValue>(original.Count, original.Comparer);
            foreach (var entry in original)
            {
                // Null values are added as null, since Clone cannot be called on them; keys are
                // reused as they are.
                ret.Add(entry.Key, entry.Value == null ? entry.Value : (TValue)entry.Value.Clone());
            }

            return ret;
        }
    }
}

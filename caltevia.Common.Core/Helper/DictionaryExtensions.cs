/*
 * Adds into a two-level dictionary and creates the inner dictionary for a new outer key on first
 * use.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace caltevia.Common.Core.Helper
{
    public static class DictionaryExtensions
    {
        /// <summary>
        /// Adds two keys and one value adding to a Dictionary of Dictionaries of type TValue
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Add<TDictInner, TKey1, TKey2, TValue>(this Dictionary<TKey1, TDictInner> dictOuter, TKey1 key1, TKey2 key2, TValue value)
            where TDictInner : Dictionary<TKey2, TValue>, new() {
            TDictInner dictInner;

            if (!dictOuter.TryGetValue(key1, out dictInner)) {
                dictInner = new TDictInner();
                dictOuter.Add(key1, dictInner);
            }

            // Dictionary.Add throws ArgumentException when key2 already exists in that inner
            // dictionary.
            dictInner.Add(key2, value);
        }
    }
}

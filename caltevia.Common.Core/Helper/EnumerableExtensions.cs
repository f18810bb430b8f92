/*
 * Lazily splits a sequence into lists of at most max items, starting a new list after each full
 * batch; five items with max 2 give lists of 2, 2 and 1.
 */
using System.Runtime.CompilerServices;
#region NamespaceHeader > Using...

namespace caltevia.Common.Core.Helper {
    using System.Collections.Generic;
    using System.Linq;
    

#endregion

    public static class EnumerableExtensions {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static IEnumerable<List<T>> InSetsOf<T>(
                this IEnumerable<T> source, int max) {
            var toReturn = new List<T>(max);
            foreach (var item in source) {
                toReturn.Add(item);
                if (toReturn.Count == max) {
                    yield return toReturn;
                    toReturn = new List<T>(max);
                }
            }
            // Skips an empty trailing batch, so an empty source yields no lists.
            if (toReturn.Any()) {
                yield return toReturn;
            }
        }
    }
}

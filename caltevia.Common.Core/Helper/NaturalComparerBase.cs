/*
 * Base for non-generic natural-order comparers: subclasses compare two non-null T values and may
 * use NativeCompareNatural for their strings.
 */
using System.Runtime.CompilerServices;
using Interop;
#region NamespaceHeader > Using...

namespace caltevia.Common.Core.Helper {
    using System.Collections;
    

#endregion

    public abstract class NaturalComparerBase<T> : IComparer where T : class {
        #region Methods

        [MethodImpl(MethodImplOptions.NoInlining)]
        public int Compare(object x, object y) {
            // The as casts turn objects that are not T into null, so they sort first, like nulls,
            // and compare equal to each other.
            var objX = x as T;
            var objY = y as T;

            if (objX == null) {
                return objY == null ? 0 : -1;
            }
            if (objY == null) {
                return 1;
            }
            return this.CompareInternal(objX, objY);
        }

        protected abstract int CompareInternal(T x, T y);

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected int NativeCompareNatural(string x, string y) {
            return ShlwapiInterop.StrCmpLogicalW(x, y);
        }
        #endregion
    }
}

/*
 * Non-generic comparer that orders objects by a string taken from each, in natural order via
 * StrCmpLogicalW, so "file2" sorts before "file10".
 */
using System.Runtime.CompilerServices;
using Interop;
#region NamespaceHeader > Using...

namespace caltevia.Common.Core.Helper {
    using System;
    using System.Collections;
    

#endregion

    public class NaturalComparer<T> : IComparer {
        #region Fields
        private readonly Func<T, string> mSortMemberFunc;
        #endregion

        #region Constructor
        [MethodImpl(MethodImplOptions.NoInlining)]
        public NaturalComparer(Func<T, string> sortMemberFunc = null) {
            // Without a selector, each object's ToString result is compared.
            mSortMemberFunc = sortMemberFunc ?? (o => o.ToString());
        }
        #endregion

        #region Methods
        [MethodImpl(MethodImplOptions.NoInlining)]
        public int Compare(object x, object y) {
            // Nulls sort first and two nulls are equal; a non-null argument that is not a T throws
            // InvalidCastException.
            if (x == null) {
                return y == null ? 0 : -1;
            }
            if (y == null) {
                return 1;
            }
            return ShlwapiInterop.StrCmpLogicalW(mSortMemberFunc((T)x), mSortMemberFunc((T)y));
        }
        #endregion
        
    }
}

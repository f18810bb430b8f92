/*
 * Generic comparers for sorting strings and FileInfo objects in natural order via StrCmpLogicalW.
 */
using System.Runtime.CompilerServices;
using Interop;
#region NamespaceHeader > Using...

namespace caltevia.Common.Core.Helper {
    using System.Collections.Generic;
    using System.IO;
    

#endregion

    public sealed class NaturalStringComparer : IComparer<string> {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public int Compare(string a, string b) {
            return ShlwapiInterop.StrCmpLogicalW(a, b);
        }
    }

    public sealed class NaturalFileInfoNameComparer : IComparer<FileInfo> {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public int Compare(FileInfo a, FileInfo b) {
            // Only the file name is compared, so same-named files in different directories compare
            // as equal.
            return ShlwapiInterop.StrCmpLogicalW(a.Name, b.Name);
        }
    }
}

/*
 * Reads a COMException's HRESULT as an unsigned number; the unchecked cast keeps the bits, so -1
 * becomes 4294967295.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
#region NamespaceHeader > Using...

namespace caltevia.Common.Core.Helper {

#endregion

    public static class COMExceptionExtension {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static uint ErrorCodeUInt(this COMException cex) {
            return unchecked((uint)cex.ErrorCode);
        }
    }

}

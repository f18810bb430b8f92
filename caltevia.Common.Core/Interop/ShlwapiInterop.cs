/*
 * Exposes the Windows Shell comparison that orders strings the way File Explorer does.
 */
using System.Runtime.InteropServices;
using System.Security;

namespace Interop
{
    [SuppressUnmanagedCodeSecurity]
    internal static class ShlwapiInterop
    {
        /// <summary>
        /// Digit runs compare as numbers, so "file2" sorts before "file10"; the result is negative,
        /// zero or positive.
        /// </summary>
        [DllImport("shlwapi.dll", CharSet = CharSet.Unicode, ExactSpelling = true)]
        public static extern int StrCmpLogicalW(string lpString1, string lpString2);
    }
}

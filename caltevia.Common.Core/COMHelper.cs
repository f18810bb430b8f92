/*
 * Collects objects obtained from COM calls and releases them when disposed, last added first.
 * Null and objects that are not COM objects are accepted and left alone, so callers can add every
 * result without checking it.
 */
namespace caltevia.Common.Core
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    /// <summary>
    /// Releases the COM objects handed to it on <see cref="Dispose"/>.
    /// </summary>
    public sealed class COMHelper : IDisposable
    {
        private readonly List<object> objects = new List<object>();

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Add(object comObject)
        {
            this.objects.Add(comObject);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Dispose()
        {
            for (int i = this.objects.Count - 1; i >= 0; i--)
            {
                if (this.objects[i] != null && Marshal.IsComObject(this.objects[i]))
                {
                    Marshal.ReleaseComObject(this.objects[i]);
                }
            }

            this.objects.Clear();
        }

        /// <summary>
        /// Releases an interface pointer, such as one returned by Marshal.QueryInterface.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void ReleaseComObject(IntPtr pointer)
        {
            if (pointer != IntPtr.Zero)
            {
                Marshal.Release(pointer);
            }
        }
    }
}

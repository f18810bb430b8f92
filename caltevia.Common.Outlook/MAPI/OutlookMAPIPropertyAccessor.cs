/*
 * Wraps an Outlook PropertyAccessor COM object behind IMAPIPropertyAccessor so that property
 * descriptions can read, write and delete MAPI properties through it. Each call passes the
 * description's Namespace string straight to the matching PropertyAccessor method, so the
 * description decides which property is addressed. The wrapper can own the COM object: disposing
 * it releases the accessor once when releaseOnDispose is true, and later Dispose calls do nothing.
 */
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

using caltevia.Common.MAPI;

namespace caltevia.Common.Outlook.MAPI {
    using Outlook = Microsoft.Office.Interop.Outlook;

    /// <summary>
    /// MAPIPropertyAccessor for Outlook COM Objects.
    /// </summary>
    public class OutlookMAPIPropertyAccessor : IDisposable, IMAPIPropertyAccessor {
        /// <summary>
        /// Set once in the constructor and shared by every call; the class keeps no other state
        /// about the COM object besides the two flags below.
        /// </summary>
        private readonly Outlook.PropertyAccessor propertyAccessor;

        /// <summary>
        /// When false the caller keeps ownership and Dispose leaves the COM object alone; the
        /// default of true hands ownership to this wrapper.
        /// </summary>
        private readonly bool releaseOnDispose;

        /// <summary>
        /// Guards Dispose so that ReleaseComObject runs at most once per wrapper, however often
        /// Dispose is called.
        /// </summary>
        private bool disposed;

        /// <summary>
        /// Creates a new instance of the <see cref="OutlookMAPIPropertyAccessor"/> class.
        /// </summary>
        /// <param name="olPropertyAccessor">The PropertyAccessor (e.g. retrieved from MailItem.PropertyAccessor)</param>
        /// <param name="releaseOnDispose">Indicates whether the given <paramref name="olPropertyAccessor"/> should be released or not.</param>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public OutlookMAPIPropertyAccessor(Outlook.PropertyAccessor olPropertyAccessor, bool releaseOnDispose = true) {
            propertyAccessor = olPropertyAccessor;
            this.releaseOnDispose = releaseOnDispose;
        }

        /// <summary>
        /// Get the MAPI Property value identified by the given <paramref name="propertyDescription"/>.
        /// </summary>
        /// <param name="propertyDescription">describes the property to get the value from.</param>
        /// <returns>the value identified by the given <paramref name="propertyDescription"/>.</returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public object GetValue(IPropertyDescription propertyDescription) {
            // The raw COM value is returned without conversion, and any COM error from GetProperty
            // reaches the caller unchanged.
            return propertyAccessor.GetProperty(propertyDescription.Namespace);
        }

        /// <summary>
        /// Set the MAPI Property value of <paramref name="value"/> identified by the given <paramref name="propertyDescription"/>.
        /// </summary>
        /// <param name="propertyDescription">describes the property to get the value from.</param>
        /// <param name="value">the value to set for the property identified by <paramref name="propertyDescription"/></param>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void SetValue(IPropertyDescription propertyDescription, object value) {
            // Writes through the accessor only; nothing here saves the owning item, and errors
            // from SetProperty propagate.
            propertyAccessor.SetProperty(propertyDescription.Namespace, value);
        }

        /// <summary>
        /// Tries to delete the MAPI property value identified by the given <paramref name="propertyDescription"/>.
        /// </summary>
        /// <param name="propertyDescription">describes the property to delete.</param>
        /// <remarks>
        /// NOTE: For a reason that is currently unknown, calling this method on certain properties leads to the <seealso cref="T:System.Runtime.InteropServices.COMException"/> 'The action failed inn Outlook' being thrown.
        /// For those cases no excpetion will be thrown when calling this method (exception will be suppressed).
        /// </remarks>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public bool TryDeleteProperty(IPropertyDescription propertyDescription) {
            // Any exception, not only COMException, is caught, so a false result does not tell
            // which failure occurred.
            try {
                propertyAccessor.DeleteProperty(propertyDescription.Namespace);
                return true;
            } catch {
                // Suppress exception to avoid COMException ('The action failed in Outlook')
                return false;
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void Dispose() {
            Dispose(true);
            GC.SuppressFinalize(this);                     
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        protected virtual void Dispose(bool disposing) {
            if (!disposed)
            {
                // Release happens only on an explicit Dispose, when an accessor exists and this
                // wrapper owns it; the disposing=false path leaves COM objects untouched.
                if (disposing && propertyAccessor != null && releaseOnDispose)
                {
                    Marshal.ReleaseComObject(propertyAccessor);
                }                   
          
                disposed = true;
            }
        }
    }
}

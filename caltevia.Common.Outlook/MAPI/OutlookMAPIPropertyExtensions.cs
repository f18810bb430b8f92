/*
 * Adds typed read, try-read, write and delete helpers to Outlook mail, appointment and contact
 * items by pairing each item's PropertyAccessor with a PropertyDescription<T>. Every method reads
 * the item's PropertyAccessor, wraps it in a new OutlookMAPIPropertyAccessor that owns and
 * releases it, and hands that wrapper to the description, which performs the actual operation. The
 * three item kinds share identical bodies; only the receiver type differs. No wrapper outlives its
 * call, so nothing is cached between calls and each call starts from a fresh accessor reference.
 */
using caltevia.Common.MAPI;

namespace caltevia.Common.Outlook.MAPI {
    using Outlook = Microsoft.Office.Interop.Outlook;

    /// <summary>
    /// This class provides extension methods for the interfaces defined in MAPI.NET for accessing
    /// the Outlook specific <see cref="OutlookMAPIPropertyAccessor"/>.
    /// </summary>
    public static class OutlookMAPIPropertyExtensions {
        /// <summary>
        /// Reads the MAPI Property identified by the given <paramref name="propertyDescription"/>.
        /// </summary>
        /// <typeparam name="T">the type of the property value</typeparam>
        /// <param name="propertyDescription">the description of the property.</param>
        /// <returns>Property value identified by the given <paramref name="propertyDescription"/>.</returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static T GetValue<T>(this Outlook._MailItem mailItem, PropertyDescription<T> propertyDescription) {
            // The wrapper is built with the default releaseOnDispose of true, so the COM accessor
            // obtained from mailItem.PropertyAccessor is released when the using block ends,
            // including when the description throws.
            using (var propertyAccessor = new OutlookMAPIPropertyAccessor(mailItem.PropertyAccessor))
            {
                // The value is fully produced before the return leaves the using block, so
                // disposal never happens before the read completes.
                return propertyDescription.GetValue(propertyAccessor);
            }     
        }

        /// <summary>
        /// Reads the MAPI Property identified by the given <paramref name="propertyDescription"/>.
        /// </summary>
        /// <typeparam name="T">the type of the property value</typeparam>
        /// <param name="propertyDescription">the description of the property.</param>
        /// <returns>Property value identified by the given <paramref name="propertyDescription"/>.</returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static T GetValue<T>(this Outlook._AppointmentItem appointmentItem, PropertyDescription<T> propertyDescription) {
            // Same ownership as the mail overload: a fresh accessor is taken from the appointment,
            // handed to the wrapper and released on leaving the block; the appointment itself is
            // never released here.
            using (var propertyAccessor = new OutlookMAPIPropertyAccessor(appointmentItem.PropertyAccessor))
            {
                // The same description instance can be used with mail, appointment or contact
                // items, since only the wrapper passed to it differs.
                return propertyDescription.GetValue(propertyAccessor);
            }    
        }

        /// <summary>
        /// Reads the MAPI Property identified by the given <paramref name="propertyDescription"/>.
        /// </summary>
        /// <typeparam name="T">the type of the property value</typeparam>
        /// <param name="propertyDescription">the description of the property.</param>
        /// <returns>Property value identified by the given <paramref name="propertyDescription"/>.</returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static T GetValue<T>(this Outlook._ContactItem contactItem, PropertyDescription<T> propertyDescription) {
            // Contact items follow the same pattern; the caller keeps ownership of contactItem,
            // and only the accessor obtained from it is released.
            using (var propertyAccessor = new OutlookMAPIPropertyAccessor(contactItem.PropertyAccessor))
            {
                return propertyDescription.GetValue(propertyAccessor);
            }     
        }

        /// <summary>
        /// Tries to read the MAPI Property identified by the given <paramref name="propertyDescription"/>.
        /// </summary>
        /// <typeparam name="T">the type of the property value</typeparam>
        /// <param name="propertyDescription">the description of the property.</param>
        /// <param name="value">the property value (on success)</param>
        /// <returns>true if the property was read successfully, false otherwise.</returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static bool TryGetValue<T>(this Outlook._MailItem mailItem, PropertyDescription<T> propertyDescription, out T value) {
            // The out value is written by the description's TryGetValue while the accessor is
            // still alive; the wrapper is disposed only after that call returns, whatever its
            // result.
            using (var propertyAccessor = new OutlookMAPIPropertyAccessor(mailItem.PropertyAccessor))
            {
                // Returning from inside the using block still disposes the wrapper, after the
                // description has filled value.
                return propertyDescription.TryGetValue(propertyAccessor, out value);
            }
        }

        /// <summary>
        /// Tries to read the MAPI Property identified by the given <paramref name="propertyDescription"/>.
        /// </summary>
        /// <typeparam name="T">the type of the property value</typeparam>
        /// <param name="propertyDescription">the description of the property.</param>
        /// <param name="value">the property value (on success)</param>
        /// <returns>true if the property was read successfully, false otherwise.</returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static bool TryGetValue<T>(this Outlook._AppointmentItem appointmentItem, PropertyDescription<T> propertyDescription, out T value) {
            // Whether a missing or unconvertible property yields false or an exception is decided
            // by the description; this overload adds only accessor ownership.
            using (var propertyAccessor = new OutlookMAPIPropertyAccessor(appointmentItem.PropertyAccessor))
            {
                return propertyDescription.TryGetValue(propertyAccessor, out value);
            }
        }

        /// <summary>
        /// Tries to read the MAPI Property identified by the given <paramref name="propertyDescription"/>.
        /// </summary>
        /// <typeparam name="T">the type of the property value</typeparam>
        /// <param name="propertyDescription">the description of the property.</param>
        /// <param name="value">the property value (on success)</param>
        /// <returns>true if the property was read successfully, false otherwise.</returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static bool TryGetValue<T>(this Outlook._ContactItem contactItem, PropertyDescription<T> propertyDescription, out T value) {
            // If the description throws, the exception leaves this method after the accessor has
            // been released.
            using (var propertyAccessor = new OutlookMAPIPropertyAccessor(contactItem.PropertyAccessor))
            {
                return propertyDescription.TryGetValue(propertyAccessor, out value);
            }
        }

        /// <summary>
        /// Writes the MAPI Property identified by the given <paramref name="propertyDescription"/> to the specified <paramref name="mailItem"/>.
        /// </summary>
        /// <typeparam name="T">the type of the property value</typeparam>
        /// <param name="propertyDescription">the description of the property.</param>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static void SetValue<T>(this Outlook._MailItem mailItem, PropertyDescription<T> propertyDescription, T value) {
            // The description performs the write through the wrapper; nothing here calls Save on
            // the mail item, so persisting the change is left to the caller.
            using (var propertyAccessor = new OutlookMAPIPropertyAccessor(mailItem.PropertyAccessor))
            {
                propertyDescription.SetValue(propertyAccessor, value);
            }
        }

        /// <summary>
        /// Writes the MAPI Property identified by the given <paramref name="propertyDescription"/> to the specified <paramref name="appointmentItem"/>.
        /// </summary>
        /// <typeparam name="T">the type of the property value</typeparam>
        /// <param name="propertyDescription">the description of the property.</param>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static void SetValue<T>(this Outlook._AppointmentItem appointmentItem, PropertyDescription<T> propertyDescription, T value) {
            // Each call takes its own accessor reference from the appointment, so several SetValue
            // calls in a row each create and release one wrapper.
            using (var propertyAccessor = new OutlookMAPIPropertyAccessor(appointmentItem.PropertyAccessor))
            {
                // The accessor is released right after the write, before control returns to the
                // caller.
                propertyDescription.SetValue(propertyAccessor, value);
            }
        }

        /// <summary>
        /// Writes the MAPI Property identified by the given <paramref name="propertyDescription"/> to the specified <paramref name="contactItem"/>.
        /// </summary>
        /// <typeparam name="T">the type of the property value</typeparam>
        /// <param name="propertyDescription">the description of the property.</param>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static void SetValue<T>(this Outlook._ContactItem contactItem, PropertyDescription<T> propertyDescription, T value) {
            // COM errors raised during the write are not caught here; they leave the method once
            // the accessor has been released.
            using (var propertyAccessor = new OutlookMAPIPropertyAccessor(contactItem.PropertyAccessor))
            {
                propertyDescription.SetValue(propertyAccessor, value);
            }
        }

        /// <summary>
        /// Tries to delete the MAPI Property identified by the given <paramref name="propertyDescription"/> from the specified <paramref name="mailItem"/>.
        /// </summary>
        /// <typeparam name="T">the type of the property value</typeparam>
        /// <param name="propertyDescription">the description of the property.</param>
        /// <remarks>
        /// NOTE: For a reason that is currently unknown, calling this method on certain properties leads to the <seealso cref="T:System.Runtime.InteropServices.COMException"/> 'The action failed inn Outlook' being thrown.
        /// For those cases no excpetion will be thrown when calling this method (exception will be suppressed); in this case the return value indicates whether the property was removed successfully.
        /// </remarks>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static bool TryDeleteValue<T>(this Outlook._MailItem mailItem, PropertyDescription<T> propertyDescription) {
            // The wrapper handed to the description turns any exception from DeleteProperty into
            // false in its TryDeleteProperty; the description's boolean is returned unchanged.
            using (var propertyAccessor = new OutlookMAPIPropertyAccessor(mailItem.PropertyAccessor))
            {
                return propertyDescription.TryDelete(propertyAccessor);
            }
        }

        /// <summary>
        /// Tries to delete the MAPI Property identified by the given <paramref name="propertyDescription"/> from the specified <paramref name="appointmentItem"/>.
        /// </summary>
        /// <typeparam name="T">the type of the property value</typeparam>
        /// <param name="propertyDescription">the description of the property.</param>
        /// <remarks>
        /// NOTE: For a reason that is currently unknown, calling this method on certain properties leads to the <seealso cref="T:System.Runtime.InteropServices.COMException"/> 'The action failed inn Outlook' being thrown.
        /// For those cases no excpetion will be thrown when calling this method (exception will be suppressed); in this case the return value indicates whether the property was removed successfully.
        /// </remarks>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static bool TryDeleteValue<T>(this Outlook._AppointmentItem appointmentItem, PropertyDescription<T> propertyDescription) {
            // A false result is returned without retry or logging, so callers that need the cause
            // must find it themselves.
            using (var propertyAccessor = new OutlookMAPIPropertyAccessor(appointmentItem.PropertyAccessor))
            {
                return propertyDescription.TryDelete(propertyAccessor);
            }
        }

        /// <summary>
        /// Tries to delete the MAPI Property identified by the given <paramref name="propertyDescription"/> from the specified <paramref name="contactItem"/>.
        /// </summary>
        /// <typeparam name="T">the type of the property value</typeparam>
        /// <param name="propertyDescription">the description of the property.</param>
        /// <remarks>
        /// NOTE: For a reason that is currently unknown, calling this method on certain properties leads to the <seealso cref="T:System.Runtime.InteropServices.COMException"/> 'The action failed inn Outlook' being thrown.
        /// For those cases no excpetion will be thrown when calling this method (exception will be suppressed); in this case the return value indicates whether the property was removed successfully.
        /// </remarks>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static bool TryDeleteValue<T>(this Outlook._ContactItem contactItem, PropertyDescription<T> propertyDescription) {
            // Like the other deletes, this only removes the property through the accessor; the
            // contact item is not saved and stays owned by the caller.
            using (var propertyAccessor = new OutlookMAPIPropertyAccessor(contactItem.PropertyAccessor))
            {
                return propertyDescription.TryDelete(propertyAccessor);
            }
        }
    }
}

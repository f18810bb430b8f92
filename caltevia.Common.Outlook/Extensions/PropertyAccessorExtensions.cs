/*
 * Reads and deletes item properties by MAPI schema name without letting failures escape. Each
 * method wraps a single accessor call in a catch-all and turns any exception into a null, a false
 * or a default value. As a result, a missing property, a failed conversion and a COM error look
 * the same to the caller. The two read overloads differ only in how they report the outcome: a
 * nullable result, or a bool with an out value.
 */
namespace caltevia.Common.Outlook.Extensions
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Runtime.CompilerServices;
    using outlook = Microsoft.Office.Interop.Outlook;

    /// <summary>
    /// Provide a set of <c>static</c> (<c>Shared</c> in Visual
    /// Basic) methods for the <see cref="outlook.PropertyAccessor"/> type.
    /// </summary>
    public static class PropertyAccessorExtensions
    {
        /// <summary>
        /// Tries to get a property by its MAPI schema definition name.
        /// </summary>
        /// <typeparam name="T">
        /// A struct type of the expected type of the underlying property value.
        /// All types supported by R<c>RecordObjectBase</c> are eligible.
        /// </typeparam>
        /// <param name="propertyAccessor">
        /// The source instance of <see cref="outlook.PropertyAccessor"/> to
        /// use for reading the value from the underlying object.
        /// </param>
        /// <param name="schemaName">
        /// The fully qualified MAPI schema name to read the value from.
        /// </param>
        /// <returns>
        /// <c>null</c> if the value does not exist or could not be read,
        /// otherwise the value converted to the specified type.
        /// </returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static T? TryGetProperty<T>(
            this outlook.PropertyAccessor propertyAccessor,
            string schemaName)
            where T : struct
        {
            try
            {
                // Convert.ChangeType turns the raw value into T. For example, an int 5 read with T
                // of long gives 5L, and a string "12" read with T of int gives 12. A value that
                // cannot be converted throws and ends in the null below.
                return (T)Convert.ChangeType(
                    propertyAccessor.GetProperty(schemaName),
                    typeof(T));
            }
            catch
            {
            }

            // Reached only when the read or the conversion threw, so callers cannot tell a missing
            // property from a value of the wrong type.
            return default(T?);
        }

        /// <summary>
        /// Tries to get a property by its MAPI schema definition name.
        /// </summary>
        /// <typeparam name="T">
        /// A struct type of the expected type of the underlying property value.
        /// All types supported by R<c>RecordObjectBase</c> are eligible.
        /// </typeparam>
        /// <param name="propertyAccessor">
        /// The source instance of <see cref="outlook.PropertyAccessor"/> to
        /// use for reading the value from the underlying object.
        /// </param>
        /// <param name="schemaName">
        /// The fully qualified MAPI schema name to read the value from.
        /// </param>
        /// <param name="result">
        /// Represents the param that holds the (optional) return value
        /// if the underlying property actually exists and its value was
        /// converted to the expected type successfully.
        /// </param>
        /// <returns>
        /// <c>true</c> if the property was found and the value could be
        /// converted successfully, otherwise <c>false</c>.
        /// </returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool TryGetProperty<T>(
            this outlook.PropertyAccessor propertyAccessor,
            string schemaName,
            out T result)
            where T : struct
        {
            try
            {
                // Same conversion as in the nullable overload; a null raw value also throws here,
                // because a value type cannot be made from null.
                result = (T)Convert.ChangeType(
                    propertyAccessor.GetProperty(schemaName),
                    typeof(T));
                return true;
            }
            catch
            {
                // The out parameter must be assigned on every path, so a failure sets it to the
                // default of T, for example 0 for int, before false is returned.
                result = default(T);
            }

            return false;
        }

        /// <summary>
        /// Tries to delete a property by its MAPI schema definition name.
        /// </summary>
        /// <param name="propertyAccessor">
        /// The source instance of <see cref="outlook.PropertyAccessor"/> to
        /// use for deleting the value from the underlying object.
        /// </param>
        /// <param name="schemaName">
        /// The fully qualified MAPI schema name of the value to delete.
        /// </param>
        /// <returns>
        /// <c>true</c> if the property was found and could be deleted
        /// successfully, otherwise <c>false</c>.
        /// </returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        public static bool TryDeleteProperty(
            this outlook.PropertyAccessor propertyAccessor,
            string schemaName)
        {
            try
            {
                // True means only that this call did not throw; any exception, whatever its cause,
                // is turned into false.
                propertyAccessor.DeleteProperty(schemaName);
                return true;
            }
            catch
            {
            }

            return false;
        }
    }
}

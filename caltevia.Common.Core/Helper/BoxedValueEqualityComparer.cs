/*
 * Compares two boxed value types that may be of different types. Values of one type use their own
 * Equals and CompareTo; numbers of different types are compared by value, as doubles when either
 * is a float or double and as decimals otherwise, so an int 5 equals a long 5 and 3 is less than
 * 4.5. Other pairs of different types are neither equal nor ordered.
 */
namespace caltevia.Common.Core.Helper
{
    using System;
    using System.Globalization;
    using System.Runtime.CompilerServices;

    public static class BoxedValueEqualityComparer
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static new bool Equals(object a, object b)
        {
            int comparison;
            if (a.GetType() == b.GetType())
            {
                return a.Equals(b);
            }

            return Compare(a, b, out comparison) && comparison == 0;
        }

        /// <summary>
        /// Returns false when the two values have no ordering; otherwise sets result to a negative
        /// number, zero or a positive number.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool Compare(object a, object b, out int result)
        {
            result = 0;
            if (a.GetType() == b.GetType() && a is IComparable)
            {
                result = ((IComparable)a).CompareTo(b);
                return true;
            }

            if (!IsNumber(a) || !IsNumber(b))
            {
                return false;
            }

            if (a is float || a is double || b is float || b is double)
            {
                result = Convert.ToDouble(a, CultureInfo.InvariantCulture).CompareTo(Convert.ToDouble(b, CultureInfo.InvariantCulture));
            }
            else
            {
                result = Convert.ToDecimal(a, CultureInfo.InvariantCulture).CompareTo(Convert.ToDecimal(b, CultureInfo.InvariantCulture));
            }

            return true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static bool IsNumber(object value)
        {
            var typeCode = Type.GetTypeCode(value.GetType());
            return typeCode >= TypeCode.SByte && typeCode <= TypeCode.Decimal;
        }
    }
}

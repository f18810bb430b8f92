/*
 * Wraps a value of type T together with a state flag, so a field can be known, null or explicitly
 * unknown, and still be serialized as a data contract through its two DataMember fields. Values
 * come in through the implicit conversion from T or through the Value setter, which sets the state
 * from whether the value is null. Null and Unknown are shared preset instances, built once for
 * each closed type. The equality and ordering operators accept any object and go through the
 * private Equals and ValueCompare helpers. These unwrap other ITriStateValue instances through
 * BoxedValue, so a TriState<int> can be compared directly with an int or with another wrapper.
 */
namespace caltevia.Common.Core
{
    using System;
    using System.Collections;
    using System.Diagnostics.CodeAnalysis;
    using System.Runtime.CompilerServices;
    using System.Runtime.Serialization;

    using Abstractions;

    using caltevia.Common.Core.Helper;

    /// <summary>
    /// Represents an nullable, unknownable structure.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    [DataContract]
    [SuppressMessage("Microsoft.Naming", "CA1724:TypeNamesShouldNotMatchNamespaces", Justification = "Because it is an indirect solution (Wrapper) for Nullable<>.")]
    public partial struct TriState<T> : ITriStateValue
    {
        /// <summary>
        /// Represents a null value.
        /// </summary>
        public static readonly TriState<T> Null;

        /// <summary>
        /// Represents a unknown value.
        /// </summary>
        public static readonly TriState<T> Unknown;

        /// <summary>
        /// The value
        /// </summary>
        [DataMember]
        private T value;

        /// <summary>
        /// The state
        /// </summary>
        [DataMember]
        private TriStateState state;

        /// <summary>
        /// static constructor
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        static TriState()
        {
            // Object initializers set only the state, so value stays default(T), for example 0 for
            // int or null for string. GetHashCode and ToString never read that value, because both
            // check for the Value state first.
            TriState<T>.Null = new TriState<T> { state = TriStateState.Null };
            TriState<T>.Unknown = new TriState<T> { state = TriStateState.UnknownValue };
        }

        /// <summary>
        /// Gets the state.
        /// </summary>
        /// <value>
        /// The state.
        /// </value>
        public TriStateState State
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return this.state; }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is null.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is null; otherwise, <c>false</c>.
        /// </value>
        public bool IsNull
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return this.state == TriStateState.Null; }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is unknown.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is unknown; otherwise, <c>false</c>.
        /// </value>
        public bool IsUnknown
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return this.state == TriStateState.UnknownValue; }
        }

        /// <summary>
        /// Gets a value indicating whether this instance has a value.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance has value; otherwise, <c>false</c>.
        /// </value>
        public bool HasValue
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return this.state == TriStateState.Value; }
        }

        /// <summary>
        /// Gets the value.
        /// </summary>
        /// <value>
        /// The value.
        /// </value>
        /// <exception cref="System.InvalidOperationException">Value is null</exception>
        public T Value
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                // Null and Unknown both throw instead of returning the stored default, so callers
                // must check State, IsNull or IsUnknown first. The explicit conversion to T
                // behaves the same way because it reads this property.
                if (this.state == TriStateState.Null)
                {
                    throw new InvalidOperationException("Value is null");
                }

                if (this.state == TriStateState.UnknownValue)
                {
                    throw new InvalidOperationException("Value is unknown");
                }

                return this.value;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                this.value = value;
                // The state follows the assigned value: assigning null to a TriState<string> gives
                // Null, while any non-null value, including 0 for an int, gives Value. This setter
                // never produces UnknownValue; that state only comes from the Unknown instance.
                this.state = value == null ? TriStateState.Null : TriStateState.Value;
            }
        }

        /// <summary>
        /// Gets the boxed value.
        /// </summary>
        /// <value>
        /// The boxed value.
        /// </value>
        object ITriStateValue.BoxedValue
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                // Only the Value state exposes the stored value. Null and UnknownValue both box to
                // null, which the Equals and ValueCompare helpers then treat as a non-match.
                if (this.state != TriStateState.Value)
                {
                    return null;
                }

                return value;
            }
        }

        /// <summary>
        /// Implemented explicitly so the state can also be read through ITriStateValue. Equals uses
        /// it to compare states when this instance holds no value.
        /// </summary>
        TriStateState ITriStateValue.State
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return this.state; }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="TriState&lt;T&gt;"/> struct.
        /// </summary>
        /// <param name="state">The state.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private TriState(TriStateState state)
            : this()
        {
            // The chained this() zero-initializes every field first, so value is default(T) and
            // only the state is set here.
            this.state = state;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="TriState&lt;T&gt;"/> struct holding a value.
        /// </summary>
        /// <param name="value">The value; null gives the Null state.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private TriState(T value)
            : this()
        {
            this.Value = value;
        }

        /// <summary>
        /// Implicit from T.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns>A <see cref="TriState&lt;T&gt;"/>.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static implicit operator TriState<T>(T value)
        {
            // Lets a bare T be assigned or passed wherever a TriState<T> is expected, for example
            // TriState<int> x = 5.
            return new TriState<T>(value);
        }

        /// <summary>
        /// Implicit from <see cref="TryStateConversionNoValue"/>.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns>
        /// A <see cref="TriState&lt;T&gt;" />.
        /// </returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static implicit operator TriState<T>(TryStateConversionNoValue value)
        {
            // The argument is ignored, so every TryStateConversionNoValue converts to Null. That
            // class has a private constructor, so callers outside it can only supply a null
            // reference.
            return TriState<T>.Null;
        }

        /// <summary>
        /// Explicit to T.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns>A T.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static explicit operator T(TriState<T> value)
        {
            return value.Value;
        }

        /// <summary>
        /// Implements the operator ==.
        /// </summary>
        /// <param name="o1">The o1.</param>
        /// <param name="o2">The o2.</param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool operator ==(TriState<T> o1, object o2)
        {
            // Uses the converting comparison, so x == null is true only in the Null state. Unknown
            // never equals a plain object, but it does equal another wrapper in the Unknown state,
            // because wrappers without a value are compared by state.
            return o1.ValueEquals(o2);
        }

        /// <summary>
        /// Implements the operator !=.
        /// </summary>
        /// <param name="o1">The o1.</param>
        /// <param name="o2">The o2.</param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool operator !=(TriState<T> o1, object o2)
        {
            return !o1.ValueEquals(o2);
        }

        /// <summary>
        /// Implements the operator &gt;.
        /// </summary>
        /// <param name="o1">The o1.</param>
        /// <param name="o2">The o2.</param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool operator >(TriState<T> o1, object o2)
        {
            int comparison;
            // When ValueCompare cannot order the operands, every ordering operator returns false.
            // For a Null x, both x > 3 and x <= 3 are therefore false, so these four operators are
            // not complements of each other.
            if (!o1.ValueCompare(o2, out comparison))
            {
                return false;
            }

            return comparison > 0;
        }

        /// <summary>
        /// Implements the operator &lt;.
        /// </summary>
        /// <param name="o1">The o1.</param>
        /// <param name="o2">The o2.</param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool operator <(TriState<T> o1, object o2)
        {
            int comparison;
            if (!o1.ValueCompare(o2, out comparison))
            {
                return false;
            }

            return comparison < 0;
        }

        /// <summary>
        /// Implements the operator &gt;=.
        /// </summary>
        /// <param name="o1">The o1.</param>
        /// <param name="o2">The o2.</param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool operator >=(TriState<T> o1, object o2)
        {
            int comparison;
            if (!o1.ValueCompare(o2, out comparison))
            {
                return false;
            }

            return comparison >= 0;
        }

        /// <summary>
        /// Implements the operator &lt;=.
        /// </summary>
        /// <param name="o1">The o1.</param>
        /// <param name="o2">The o2.</param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool operator <=(TriState<T> o1, object o2)
        {
            int comparison;
            if (!o1.ValueCompare(o2, out comparison))
            {
                return false;
            }

            return comparison <= 0;
        }

        /// <summary>
        /// Determines whether the specified <see cref="System.Object" />, is equal to this instance.
        /// </summary>
        /// <param name="other">The <see cref="System.Object" /> to compare with this instance.</param>
        /// <returns>
        /// <c>true</c> if the specified <see cref="System.Object" /> is equal to this instance; otherwise, <c>false</c>.
        /// </returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override bool Equals(object other)
        {
            // Object equality skips the value-type conversion path. A TriState<int> holding 5
            // compared with a boxed long 5 therefore falls to int.Equals and returns false,
            // whereas ValueEquals hands that pair to BoxedValueEqualityComparer.
            return this.Equals(other, false);
        }

        /// <summary>
        /// Determines whether the specified other is equal.
        /// </summary>
        /// <param name="other">The other.</param>
        /// <returns>
        ///   <c>true</c> if the specified <see cref="System.Object" /> is equal to this instance; otherwise, <c>false</c>.
        /// </returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool ValueEquals(object other)
        {
            return this.Equals(other, true);
        }

        /// <summary>
        /// Determines whether the specified object is equal to this instance.
        /// </summary>
        /// <param name="obj">The object, or another wrapper.</param>
        /// <param name="convertValueTypes">if set to <c>true</c> please convert obj if both are value types.</param>
        /// <returns>
        ///   <c>true</c> if the specified object is equal; otherwise, <c>false</c>.
        /// </returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool Equals(object obj, bool convertValueTypes)
        {
            // A wrapper argument is handled by state. If this instance holds a value, the other
            // wrapper is unwrapped to its boxed value and compared below. Otherwise equality means
            // both have the same state, so Null equals Null and Unknown equals Unknown.
            var other = obj as ITriStateValue;
            if (other != null)
            {
                if (this.state == TriStateState.Value)
                {
                    // box and compare
                    obj = other.BoxedValue;
                }
                else
                {
                    return other.State == this.state;
                }
            }
            else
            {
                // we have no value just compare if required
                if (this.state == TriStateState.UnknownValue)
                {
                    return false;
                }

                if (this.state == TriStateState.Null)
                {
                    return obj == null;
                }
            }

            // Reached only in the Value state. A null here, whether passed directly or unwrapped
            // from a wrapper with no value, cannot match a held value.
            if (obj == null)
            {
                return false;
            }

            // The flag convertValueTypes selects the converting path, which is taken only when both
            // T and the runtime type of obj are value types. Reference types always use T's own
            // Equals override.
            if (convertValueTypes && typeof(T).IsValueType && obj.GetType().IsValueType)
            {
                return BoxedValueEqualityComparer.Equals(this.Value, obj);
            }

            return this.Value.Equals(obj);
        }

        /// <summary>
        /// Orders this instance against the specified object.
        /// </summary>
        /// <param name="obj">The object, or another wrapper.</param>
        /// <param name="comparison">Negative, zero or positive when an ordering exists.</param>
        /// <returns>
        ///   <c>true</c> if the two can be ordered; otherwise, <c>false</c>.
        /// </returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool ValueCompare(object obj, out int comparison)
        {
            // comparison is set to 0 first so it is defined on every false return. A false result
            // means the operands have no ordering, not that they are equal.
            comparison = 0;
            if (obj is ITriStateValue)
            {
                // box and compare
                if (this.state != TriStateState.Value)
                {
                    return false;
                }

                obj = ((ITriStateValue)obj).BoxedValue;
            }
            else
            {
                // we have no value just compare if required
                if (this.state == TriStateState.UnknownValue)
                {
                    return false;
                }

                if (this.state == TriStateState.Null)
                {
                    return false;
                }
            }

            if (obj == null)
            {
                return false;
            }

            // Pairs of value types go to BoxedValueEqualityComparer.Compare even when their types
            // differ, such as int and double, and its return value decides whether an ordering
            // exists.
            if (typeof(T).IsValueType && obj.GetType().IsValueType)
            {
                return BoxedValueEqualityComparer.Compare(this.Value, obj, out comparison);
            }

            // Reference values must have exactly the same runtime type, so a derived instance is
            // never ordered against its base. Comparer.Default then requires that type to
            // implement IComparable and throws ArgumentException if it does not.
            if (this.Value.GetType() != obj.GetType())
            {
                return false;
            }

            comparison = Comparer.Default.Compare(this.Value, obj);
            return true;
        }

        /// <summary>
        /// Returns a hash code for this instance.
        /// </summary>
        /// <returns>
        /// A hash code for this instance, suitable for use in hashing algorithms and data structures like a hash table. 
        /// </returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override int GetHashCode()
        {
            // Every state without a value hashes to 0, which matches Equals treating two Null or
            // two Unknown wrappers as equal. A held value hashes like the raw value, so a wrapper
            // and its plain value land in the same bucket.
            if (this.state != TriStateState.Value)
            {
                return 0;
            }

            return this.value.GetHashCode();
        }

        /// <summary>
        /// Returns a <see cref="System.String"/> that represents this instance.
        /// </summary>
        /// <returns>
        /// A <see cref="System.String"/> that represents this instance.
        /// </returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override string ToString()
        {
            // States without a value print the enum member name, such as Null or UnknownValue,
            // instead of a value.
            if (this.state != TriStateState.Value)
            {
                return this.state.ToString();
            }

            return this.value.ToString();
        }
    }
}

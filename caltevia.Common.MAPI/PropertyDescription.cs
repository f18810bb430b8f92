/*
 * Typed descriptions of item properties that read and write through an accessor which takes the
 * description itself as the key. The non-generic base holds the namespace provider and a static
 * table from CLR types to MAPI property types. The generic layer below does plain get, set,
 * try-get and delete by unboxing whatever the accessor returns. The nested classes override only
 * where the stored form differs from T: currency as a scaled integer, a GUID as text, small
 * numbers widened, and bytes as an object array.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using caltevia.Common.MAPI.NamespaceProvider;

namespace caltevia.Common.MAPI
{
	public class PropertyDescription : IPropertyDescription
	{
		readonly
		NamespaceProviderBase provider;

		/// <summary>
		/// Guid maps to PT_UNICODE because it is stored as text, and decimal maps to PT_CURRENCY.
		/// byte[] has no entry here, so SupportedTypes does not list it.
		/// </summary>
		protected
		static
		readonly
		Dictionary<Type, MAPIPropertyType>
		MAPIPropertyTypeMapping;

		protected
		PropertyDescription( NamespaceProviderBase namespaceProvider )
		{
			// The provider is kept, not copied, and Namespace is read from it on every access.
			this.provider = namespaceProvider;
		}

		public
		string
		Namespace => provider.Namespace;

		public
		static
		IEnumerable<Type>
		SupportedTypes => MAPIPropertyTypeMapping.Keys;

		static PropertyDescription()
		{
			MAPIPropertyTypeMapping = new Dictionary<Type, MAPIPropertyType>
			{
				{ typeof( short )           , MAPIPropertyType.PT_SHORT    },
				{ typeof( int )             , MAPIPropertyType.PT_LONG     },
				{ typeof( float )           , MAPIPropertyType.PT_FLOAT    },
				{ typeof( double )          , MAPIPropertyType.PT_DOUBLE   },
				{ typeof( decimal )         , MAPIPropertyType.PT_CURRENCY },
				{ typeof( System.DateTime ) , MAPIPropertyType.PT_SYSTIME  },
				{ typeof( bool )            , MAPIPropertyType.PT_BOOLEAN  },
				{ typeof( long )            , MAPIPropertyType.PT_LONGLONG },
				{ typeof( string )          , MAPIPropertyType.PT_UNICODE  },
				{ typeof( System.Guid )     , MAPIPropertyType.PT_UNICODE  },
			};
		}

		public
		class
		Bool :
			PropertyDescription< bool >
		{
			public Bool( NamespaceProviderBase namespaceProvider ) : base( namespaceProvider ) { }
		}

		public
		class
		DateTime :
			PropertyDescription< System.DateTime >
		{
			public DateTime( NamespaceProviderBase namespaceProvider ) : base( namespaceProvider ) { }
		}

		public
		class
		Decimal :
			PropertyDescription< decimal >
		{
			public Decimal( NamespaceProviderBase namespaceProvider ) : base( namespaceProvider ) { }

			/// <summary>
			/// The accessor yields a boxed decimal holding the scaled currency integer. For
			/// example, 125000 becomes the long 125000, which FromOACurrency divides by 10,000 to
			/// give 12.5.
			/// </summary>
			public override decimal GetValue( IMAPIPropertyAccessor mapiPropertyAccessor )
					=> 
					System.Decimal.FromOACurrency( (long)(decimal)mapiPropertyAccessor.GetValue( this ) )
					; 

			/// <summary>
			/// ToOACurrency(12.5m) gives the long 125000, which widens back to decimal for the base
			/// call, so GetValue reads the same scaled form back.
			/// </summary>
			public override void SetValue( IMAPIPropertyAccessor mapiPropertyAccessor, decimal value )
					=> 
					base.SetValue( mapiPropertyAccessor, System.Decimal.ToOACurrency( value ) )
					;

			/// <summary>
			/// The base reads the scaled integer, which is converted back as in GetValue.
			/// </summary>
			public override bool TryGetValue( IMAPIPropertyAccessor mapiPropertyAccessor, out decimal value )
			{
				if( !base.TryGetValue( mapiPropertyAccessor, out value ) ) return false;
				value = System.Decimal.FromOACurrency( (long)value );
				return true;
			}
		}

		public
		class
		Double :
			PropertyDescription< double >
		{
			public Double( NamespaceProviderBase namespaceProvider ) : base( namespaceProvider ) { }
		}

		public
		class
		Float :
			PropertyDescription< float >
		{
			public Float( NamespaceProviderBase namespaceProvider ) : base( namespaceProvider ) { }

			/// <summary>
			/// The accessor returns a boxed double, and unboxing needs the exact type, so the value
			/// is unboxed to double first and then narrowed, which can lose precision.
			/// </summary>
			public override float GetValue( IMAPIPropertyAccessor mapiPropertyAccessor )
					=>
					(float)(double)mapiPropertyAccessor.GetValue( this )
					; 

			/// <summary>
			/// The base test "is float" would fail for the boxed double, so the value is read
			/// through GetValue; any failure gives 0 and false.
			/// </summary>
			public override bool TryGetValue( IMAPIPropertyAccessor mapiPropertyAccessor, out float value )
			{
				try
				{
					value = GetValue( mapiPropertyAccessor );
					return true;
				}
				catch
				{ }
				value = 0;
				return false;
			}
		}

		public
		class
		Guid :
			PropertyDescription< System.Guid >
		{
			public Guid( NamespaceProviderBase namespaceProvider ) : base( namespaceProvider ) { }

			/// <summary>
			/// The GUID is written with Guid.ToString(), the hyphenated 36-character form that
			/// Guid.TryParse reads back.
			/// </summary>
			public override void SetValue( IMAPIPropertyAccessor mapiPropertyAccessor, System.Guid value )
					=>
					mapiPropertyAccessor.SetValue( this, value.ToString() )
					;

			/// <summary>
			/// A missing, null or unparsable value gives Guid.Empty, so that result cannot tell an
			/// absent value from a stored empty GUID.
			/// </summary>
			public override System.Guid GetValue( IMAPIPropertyAccessor mapiPropertyAccessor )
					=>
					System.Guid.TryParse( mapiPropertyAccessor.GetValue( this ) as string, out var value ) ? value : System.Guid.Empty
					;

			public override bool TryGetValue( IMAPIPropertyAccessor mapiPropertyAccessor, out System.Guid value )
			{
				// The base succeeds only if the accessor returns a boxed Guid. Otherwise the value
				// is read a second time and parsed as text, and any exception in that read gives
				// false.
				if( base.TryGetValue( mapiPropertyAccessor, out value ) ) return true;
				try
				{
					var stringValue = mapiPropertyAccessor.GetValue( this ) as string;
					if( stringValue != null )
					{
						return System.Guid.TryParse( stringValue, out value );
					}
				}
				catch { }
				return false;
			}
		}

		public
		class
		Int :
			PropertyDescription< int >
		{
			public Int( NamespaceProviderBase namespaceProvider ) : base( namespaceProvider ) { }
		}

		public
		class
		Long :
			PropertyDescription< long >
		{
			public Long( NamespaceProviderBase namespaceProvider ) : base( namespaceProvider ) { }
		}

		public
		class
		Short :
			PropertyDescription< short >
		{
			public Short( NamespaceProviderBase namespaceProvider ) : base( namespaceProvider ) { }

			/// <summary>
			/// The accessor returns a boxed int, so it is unboxed to int before narrowing to short.
			/// </summary>
			public override short GetValue( IMAPIPropertyAccessor mapiPropertyAccessor )
					=>
					(short)(int)mapiPropertyAccessor.GetValue( this )
					;

			/// <summary>
			/// The base test "is short" would fail for the boxed int, so the value is read through
			/// GetValue; any failure gives 0 and false.
			/// </summary>
			public override bool TryGetValue( IMAPIPropertyAccessor mapiPropertyAccessor, out short value )
			{
				try
				{
					value = GetValue( mapiPropertyAccessor );
					return true;
				}
				catch
				{ }
				value = 0;
				return false;
			}
		}

		public
		class
		String :
			PropertyDescription< string >
		{
			public String( NamespaceProviderBase namespaceProvider ) : base( namespaceProvider ) { }
		}

		public
		class
		Bytes :
			PropertyDescription< byte[] >
		{
			public Bytes( NamespaceProviderBase namespaceProvider )  : base( namespaceProvider ) { }

			/// <summary>
			/// The accessor yields an object array of boxed bytes. Cast&lt;byte&gt; unboxes each
			/// element, and any element that is not a byte throws an InvalidCastException during
			/// ToArray.
			/// </summary>
			public override byte[] GetValue( IMAPIPropertyAccessor mapiPropertyAccessor )
					=>
					((object[])mapiPropertyAccessor.GetValue( this )).Cast<byte>().ToArray()
					;

			/// <summary>
			/// This override is needed because the base test "is byte[]" would fail for an object
			/// array. Any failure, including a missing property or a wrong element, gives null and
			/// false.
			/// </summary>
			public override bool TryGetValue( IMAPIPropertyAccessor mapiPropertyAccessor, out byte[] value )
			{
				try
				{
					value = GetValue( mapiPropertyAccessor );
					return true;
				}
				catch
				{ }
				value = null;
				return false;
			}

			public override void SetValue( IMAPIPropertyAccessor mapiPropertyAccessor, byte[] value )
			{
				base.SetValue( mapiPropertyAccessor, value );
			}
		}
	}

	public
	partial class
	PropertyDescription< T > : PropertyDescription
	{
		/// <summary>
		/// A name-based provider takes the MAPI type mapped to T, so its address names the type.
		/// </summary>
		protected
		PropertyDescription( NamespaceProviderBase namespaceProvider )
			: base( namespaceProvider )
		{
			var stringNamespaceProvider = namespaceProvider as StringNamespaceProvider;
			if( stringNamespaceProvider != null && MAPIPropertyTypeMapping.TryGetValue( typeof( T ), out var mapiPropertyType ) )
				stringNamespaceProvider.SetPropertyType( mapiPropertyType );
		}

		/// <summary>
		/// This is a direct unbox, so a null or a differently typed value throws instead of
		/// converting.
		/// </summary>
		public
		virtual
		T
		GetValue( IMAPIPropertyAccessor mapiPropertyAccessor )
				=>
				(T)mapiPropertyAccessor.GetValue( this )
				;

		public
		virtual
		void
		SetValue( IMAPIPropertyAccessor mapiPropertyAccessor, T value )
		{
			mapiPropertyAccessor.SetValue( this, value );
		}

		public
		virtual
		bool
		TryDelete( IMAPIPropertyAccessor mapiPropertyAccessor )
		{
			return mapiPropertyAccessor.TryDeleteProperty( this );
		}

		public
		virtual
		bool
		TryGetValue( IMAPIPropertyAccessor mapiPropertyAccessor, out T value )
		{
			// Exceptions from the accessor are swallowed, and a null or wrongly typed value also
			// ends in default(T) and false, so a caller cannot tell these cases from an absent
			// property.
			try
			{
				var objectValue = mapiPropertyAccessor.GetValue( this );
				if( objectValue is T )
				{
					value = (T)objectValue;
					return true;
				}
			}
			catch { }
			value = default( T );
			return false; 
		}
	}
}

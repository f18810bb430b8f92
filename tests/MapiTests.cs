/*
 * Checks how MAPI property addresses are built and how typed property descriptions convert values
 * on their way to and from a property accessor. Namespace providers turn a property set plus a
 * numeric id, a raw property tag, or a set plus a string name into a namespace string and a MAPI
 * type. Descriptions wrap a provider and read or write through any IMAPIPropertyAccessor.
 * DictionaryAccessor keys its store by that namespace string, so two descriptions built on equal
 * tags reach the same entry. The round-trip tests rely on this by writing with one instance and
 * reading with another.
 */
using System;
using System.Collections.Generic;
using caltevia.Common.MAPI;
using caltevia.Common.MAPI.NamespaceProvider;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The accessor a caller of the MAPI library hands in: values kept by address, as given.
    /// </summary>
    public sealed class DictionaryAccessor : IMAPIPropertyAccessor
    {
        /// <summary>
        /// Public so tests can seed raw values, including wrongly typed ones, and can inspect
        /// exactly what a description wrote without going through its conversion.
        /// </summary>
        public readonly Dictionary<string, object> Values = new Dictionary<string, object>();

        /// <summary>
        /// The dictionary indexer throws KeyNotFoundException for an absent namespace, and that
        /// exception is what GetValue on a missing property surfaces in these tests.
        /// </summary>
        public object GetValue(IPropertyDescription propertyDescription) => Values[propertyDescription.Namespace];

        public void SetValue(IPropertyDescription propertyDescription, object value) => Values[propertyDescription.Namespace] = value;

        /// <summary>
        /// Remove returns false for an absent key, which is what TryDelete reports back for a
        /// property that was never set.
        /// </summary>
        public bool TryDeleteProperty(IPropertyDescription propertyDescription) => Values.Remove(propertyDescription.Namespace);
    }

    public class NamespaceProviderTests
    {
        /// <summary>
        /// Shared property set for the id and name providers; its text form appears uppercased
        /// inside the expected namespaces.
        /// </summary>
        private static readonly Guid Set = new Guid("00020329-0000-0000-c000-000000000046");

        /// <summary>
        /// The id provider splits a full tag: 0x8001001F keeps 0x8001 as the id (0x80010000) and
        /// reads the low word 0x001F as PT_UNICODE, while the namespace keeps all eight hex digits.
        /// Given a tag with an empty low word plus PT_LONG, 0x80020000 becomes 0x80020003, so the
        /// explicit type fills the low word. The raw tag provider prints hex without leading zeros,
        /// so 0x0037001F gives "0x37001F".
        /// </summary>
        [Fact]
        public void AddressesFromIdTagAndName()
        {
            var id = new IdNamespaceProvider(Set, 0x8001001Fu);
            Assert.Equal(0x80010000u, id.ID);
            Assert.Equal(MAPIPropertyType.PT_UNICODE, id.MAPIPropertyType);
            Assert.Equal("http://schemas.caltevia.com/mapi/propertyset/00020329-0000-0000-C000-000000000046/id/8001001F", id.Namespace);
            Assert.Equal(0x80020003u, new IdNamespaceProvider(Set, 0x80020000u, MAPIPropertyType.PT_LONG).PropertyTag);

            var tag = new PropertyTagNamespaceProvider(0x0037001F);
            Assert.Equal("http://schemas.caltevia.com/mapi/proptag/0x37001F", tag.Namespace);
            Assert.Equal(MAPIPropertyType.PT_UNICODE, tag.MAPIPropertyType);

            var name = new StringNamespaceProvider(Set, "Keywords");
            Assert.Equal("http://schemas.caltevia.com/mapi/propertyset/00020329-0000-0000-C000-000000000046/name/Keywords", name.Namespace);
        }

        /// <summary>
        /// Building a Long description over a name provider sets that provider's type to
        /// PT_LONGLONG and appends "/type/14" to the namespace. A Bytes description leaves the
        /// provider's type at its default, so not every description assigns a type.
        /// </summary>
        [Fact]
        public void DescriptionGivesANamedPropertyItsType()
        {
            var name = new StringNamespaceProvider(Set, "Count");
            var description = new PropertyDescription.Long(name);
            Assert.Equal(MAPIPropertyType.PT_LONGLONG, name.MAPIPropertyType);
            Assert.EndsWith("/name/Count/type/14", description.Namespace);

            var bytes = new StringNamespaceProvider(Set, "Blob");
            new PropertyDescription.Bytes(bytes);
            Assert.Equal(default(MAPIPropertyType), bytes.MAPIPropertyType);
            Assert.Contains(typeof(Guid), PropertyDescription.SupportedTypes);
        }
    }

    public class PropertyDescriptionTests
    {
        /// <summary>
        /// xUnit creates a new class instance for each test, so every test starts with an empty
        /// accessor.
        /// </summary>
        private readonly DictionaryAccessor accessor = new DictionaryAccessor();

        /// <summary>
        /// These tags carry their type in the low word, so no explicit type is passed.
        /// </summary>
        private static PropertyTagNamespaceProvider Tag(uint tag) => new PropertyTagNamespaceProvider(tag);

        /// <summary>
        /// Each value is written with one description and read back with a fresh one on the same
        /// tag, which works because the accessor keys by namespace text, not by description
        /// instance.
        /// </summary>
        [Fact]
        public void PlainTypesRoundTrip()
        {
            var when = new DateTime(2026, 12, 18, 4, 0, 0);
            new PropertyDescription.Bool(Tag(0x8000000B)).SetValue(accessor, true);
            new PropertyDescription.DateTime(Tag(0x80010040)).SetValue(accessor, when);
            new PropertyDescription.Double(Tag(0x80020005)).SetValue(accessor, 2.5);
            new PropertyDescription.Int(Tag(0x80030003)).SetValue(accessor, 7);
            new PropertyDescription.Long(Tag(0x80040014)).SetValue(accessor, 1L << 40);
            new PropertyDescription.String(Tag(0x8005001F)).SetValue(accessor, "text");
            Assert.True(new PropertyDescription.Bool(Tag(0x8000000B)).GetValue(accessor));
            Assert.Equal(when, new PropertyDescription.DateTime(Tag(0x80010040)).GetValue(accessor));
            Assert.Equal(2.5, new PropertyDescription.Double(Tag(0x80020005)).GetValue(accessor));
            Assert.Equal(7, new PropertyDescription.Int(Tag(0x80030003)).GetValue(accessor));
            Assert.Equal(1L << 40, new PropertyDescription.Long(Tag(0x80040014)).GetValue(accessor));
            Assert.Equal("text", new PropertyDescription.String(Tag(0x8005001F)).GetValue(accessor));
        }

        /// <summary>
        /// A missing property gives false from TryGetValue with the default 0, false from
        /// TryDelete, and a KeyNotFoundException from GetValue.
        /// </summary>
        [Fact]
        public void TryGetAndDelete()
        {
            var number = new PropertyDescription.Int(Tag(0x80030003));
            Assert.False(number.TryGetValue(accessor, out var missing));
            Assert.Equal(0, missing);
            Assert.False(number.TryDelete(accessor));
            Assert.Throws<KeyNotFoundException>(() => number.GetValue(accessor));

            // A string under an Int description makes TryGetValue return false, but GetValue
            // throws InvalidCastException, so only the Try form tolerates wrongly typed data.
            accessor.SetValue(number, "not a number");
            Assert.False(number.TryGetValue(accessor, out _));
            Assert.Throws<InvalidCastException>(() => number.GetValue(accessor));

            number.SetValue(accessor, 9);
            Assert.True(number.TryGetValue(accessor, out var value));
            Assert.Equal(9, value);
            Assert.True(number.TryDelete(accessor));
            // After one delete the store is empty, showing the description removed the same key it
            // wrote.
            Assert.Empty(accessor.Values);
        }

        /// <summary>
        /// Currency is handed to the accessor multiplied by 10000: 12.5 is stored as 125000 and
        /// divided back to 12.5 by both GetValue and TryGetValue.
        /// </summary>
        [Fact]
        public void CurrencyIsStoredScaled()
        {
            var money = new PropertyDescription.Decimal(Tag(0x80060006));
            money.SetValue(accessor, 12.5m);
            Assert.Equal(125000m, accessor.GetValue(money));
            Assert.Equal(12.5m, money.GetValue(accessor));
            Assert.True(money.TryGetValue(accessor, out var read));
            Assert.Equal(12.5m, read);
        }

        /// <summary>
        /// The accessor returns a double and an int, and the Float and Short descriptions narrow
        /// them, 1.5d to 1.5f and 7 to (short)7. Text that is not a number, such as "seven", makes
        /// TryGetValue return false.
        /// </summary>
        [Fact]
        public void FloatAndShortNarrowWhatTheAccessorGives()
        {
            var ratio = new PropertyDescription.Float(Tag(0x80070004));
            var small = new PropertyDescription.Short(Tag(0x80080002));
            accessor.SetValue(ratio, 1.5d);
            accessor.SetValue(small, 7);
            Assert.Equal(1.5f, ratio.GetValue(accessor));
            Assert.Equal((short)7, small.GetValue(accessor));
            Assert.True(ratio.TryGetValue(accessor, out var ratioRead));
            Assert.Equal(1.5f, ratioRead);
            Assert.True(small.TryGetValue(accessor, out var smallRead));
            Assert.Equal((short)7, smallRead);
            accessor.SetValue(small, "seven");
            Assert.False(small.TryGetValue(accessor, out _));
        }

        /// <summary>
        /// A Guid is stored as its ToString text and parsed on read. Text that cannot be parsed
        /// gives false from TryGetValue, yet GetValue returns Guid.Empty instead of throwing,
        /// unlike the Int case above.
        /// </summary>
        [Fact]
        public void GuidIsStoredAsText()
        {
            var id = new PropertyDescription.Guid(Tag(0x8009001F));
            var guid = Guid.NewGuid();
            Assert.False(id.TryGetValue(accessor, out _));
            id.SetValue(accessor, guid);
            Assert.Equal(guid.ToString(), accessor.GetValue(id));
            Assert.Equal(guid, id.GetValue(accessor));
            Assert.True(id.TryGetValue(accessor, out var read));
            Assert.Equal(guid, read);
            accessor.SetValue(id, "no guid");
            Assert.False(id.TryGetValue(accessor, out _));
            Assert.Equal(Guid.Empty, id.GetValue(accessor));
        }

        /// <summary>
        /// Byte arrays arrive as an object[] of boxed bytes and are copied into a byte[]. A missing
        /// property yields false with a null array, and an element that is a boxed int (1) instead
        /// of a byte makes TryGetValue fail.
        /// </summary>
        [Fact]
        public void BytesComeAsAnObjectArray()
        {
            var blob = new PropertyDescription.Bytes(Tag(0x800A0102));
            Assert.False(blob.TryGetValue(accessor, out var none));
            Assert.Null(none);
            accessor.SetValue(blob, new object[] { (byte)1, (byte)255 });
            Assert.Equal(new byte[] { 1, 255 }, blob.GetValue(accessor));
            Assert.True(blob.TryGetValue(accessor, out var bytes));
            Assert.Equal(2, bytes.Length);
            accessor.SetValue(blob, new object[] { 1 });
            Assert.False(blob.TryGetValue(accessor, out _));
        }
    }
}

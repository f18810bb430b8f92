/*
 * Reads, writes and deletes the MAPI properties of one item, each addressed by a property
 * description. The library's caller hands an implementation in, such as the Outlook accessor.
 */
namespace caltevia.Common.MAPI
{
    public interface IMAPIPropertyAccessor
    {
        object GetValue(IPropertyDescription propertyDescription);

        void SetValue(IPropertyDescription propertyDescription, object value);

        bool TryDeleteProperty(IPropertyDescription propertyDescription);
    }
}

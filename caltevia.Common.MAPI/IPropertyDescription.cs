/*
 * Describes one MAPI property by the address string an accessor looks it up under.
 */
namespace caltevia.Common.MAPI
{
    public interface IPropertyDescription
    {
        string Namespace { get; }
    }
}

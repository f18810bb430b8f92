/*
 * Gives every address provider a common shape: each one reports its property's data type and an
 * address string that its subclass supplies.
 */
namespace caltevia.Common.MAPI.NamespaceProvider {
    public abstract class NamespaceProviderBase
    {
        #region Properties

        /// <summary>
        /// Returns the MAPI property type this Namespace provides.
        /// </summary>
        public abstract MAPIPropertyType MAPIPropertyType { get; }

        public virtual string Namespace { get; protected set; }

        #endregion
    }
}

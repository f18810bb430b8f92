/*
 * Builds an address from a single full property tag, written in hex with a 0x prefix, and reads
 * the data type back out of that same tag.
 */
using System;

namespace caltevia.Common.MAPI.NamespaceProvider
{
    public class PropertyTagNamespaceProvider : NamespaceProviderBase
    {
        #region Construction

        public PropertyTagNamespaceProvider(uint propertyTag)
        {
            this.PropertyTag = propertyTag;

            Namespace = String.Format("http://schemas.caltevia.com/mapi/proptag/{0}", String.Format("0x{0}", propertyTag.ToString("X").ToUpper()));
        }

        #endregion

        #region Properties

        /// <summary>
        /// Returns the MAPI property type this Namespace provides.
        /// </summary>
        public override MAPIPropertyType MAPIPropertyType { get { return (MAPIPropertyType)(PropertyTag & 0x0000ffff); } }

        /// <summary>
        /// The low 16 bits of this tag hold the type, so tag 0x0037001F reports type 0x1F.
        /// </summary>
        public uint PropertyTag { get; private set; }

        #endregion
    }
}

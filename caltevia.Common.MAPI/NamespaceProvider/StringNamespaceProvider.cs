/*
 * Builds an address for a property identified by name within a property set. The type starts unset
 * and can be filled in later through the internal setter. The address is rebuilt on every read, so
 * it always reflects the current type.
 */
using System;

namespace caltevia.Common.MAPI.NamespaceProvider
{
    public class StringNamespaceProvider : NamespaceProviderBase
    {
        #region Initialization

        public StringNamespaceProvider(Guid propertySet, string name)
        {
            PropertySet = propertySet;
            Name = name;
        }

        #endregion

        #region Fields

        /// <summary>
        /// This field stays at the enum default until SetPropertyType is called, and the default
        /// value is treated as no type.
        /// </summary>
        private MAPIPropertyType mapiPropertyType;

        #endregion

        #region Properties

        /// <summary>
        /// Returns the MAPI property type this Namespace provides.
        /// </summary>
        public override MAPIPropertyType MAPIPropertyType { get { return GetPropertyType(); } }

        internal MAPIPropertyType GetPropertyType()
        {
            return mapiPropertyType;
        }

        internal void SetPropertyType(MAPIPropertyType value)
        {
            mapiPropertyType = value;
        }

        public string Name { get; private set; }

        public override string Namespace
        {
            get
            {
                string result = String.Format("http://schemas.caltevia.com/mapi/propertyset/{0}/name/{1}",
                // do not use lower case here as some schemas are defined starting with upper case
                                              this.PropertySet.ToString().ToUpper(),
                        Name);

                // A type segment is added only once a non-default type is set, so the same name
                // gives two different addresses before and after SetPropertyType. For example,
                // type 0x1F adds a segment ending in 1F.
                if (this.MAPIPropertyType != default(MAPIPropertyType))
                    result += String.Format("/type/{0}", ((int)MAPIPropertyType).ToString("X").ToUpper());

                return result;
            }
            // The address is always derived from the set, the name and the type, so assigning it
            // directly throws.
            protected set { throw new InvalidOperationException(); }
        }

        public Guid PropertySet { get; private set; }

        #endregion
    }
}

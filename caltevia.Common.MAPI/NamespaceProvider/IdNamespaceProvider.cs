/*
 * Builds an address for a property identified by a numeric id within a property set. The tag is
 * split or recombined so that the id, the type and the full tag always agree.
 */
using System;

namespace caltevia.Common.MAPI.NamespaceProvider
{
    public class IdNamespaceProvider : NamespaceProviderBase
    {
        #region Constructors

        /// <summary>
        /// Splits a full tag so that the high 16 bits become the id and the low 16 bits the type.
        /// For example, 0x8001001F gives id 0x80010000 and type 0x1F.
        /// </summary>
        public IdNamespaceProvider(Guid propertySet, uint propertyTag)
            : this(propertySet, propertyTag & 0xffff0000, (MAPIPropertyType)(propertyTag & 0x0000ffff))
        {
        }

        public IdNamespaceProvider(Guid propertySet, uint id, MAPIPropertyType mapiPropertyType)
        {
            PropertySet = propertySet;
            this.mapiPropertyType = mapiPropertyType;
            this.ID = id;

            // Adding the type back onto the id rebuilds the full tag, which the address shows in
            // hex with no prefix.
            this.PropertyTag = id + (uint)this.MAPIPropertyType;

            this.Namespace = String.Format("http://schemas.caltevia.com/mapi/propertyset/{0}/id/{1}", propertySet.ToString().ToUpper(), this.PropertyTag.ToString("X").ToUpper());
        }

        #endregion

        #region Fields

        private MAPIPropertyType mapiPropertyType;

        #endregion

        #region Properties

        public uint ID { get; private set; }

        public uint PropertyTag { get; private set; }

        /// <summary>
        /// Gets the MAPI property type.
        /// </summary>
        public override MAPIPropertyType MAPIPropertyType { get { return mapiPropertyType; } }

        /// <summary>
        /// Gets the ID of the property set this id namespace uri refers to.
        /// </summary>
        public Guid PropertySet { get; private set; }

        #endregion
    }
}

/*
 * Stand-in for Outlook's PropertyAccessor (Microsoft.Office.Interop.Outlook), kept in memory: it
 * stores MAPI properties by schema name (without regard to case), throws a COMException with
 * MAPI_E_NOT_FOUND for one that is not there, gives the object it belongs to as Parent, and turns
 * bytes into upper-case hex in BinaryToString.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Outlook
{
    public interface _PropertyAccessor
    {
        object Parent { get; }
    }

    public class PropertyAccessor : _PropertyAccessor
    {
        private const int MAPI_E_NOT_FOUND = unchecked((int)0x8004010F);

        private readonly Dictionary<string, object> properties = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        public PropertyAccessor(object parent)
        {
            Parent = parent;
        }

        public object Parent { get; }

        public object GetProperty(string SchemaName)
        {
            object value;
            if (!properties.TryGetValue(SchemaName, out value))
            {
                throw NotFound(SchemaName);
            }

            return value;
        }

        public void SetProperty(string SchemaName, object Value)
        {
            properties[SchemaName] = Value;
        }

        public void DeleteProperty(string SchemaName)
        {
            if (!properties.Remove(SchemaName))
            {
                throw NotFound(SchemaName);
            }
        }

        public string BinaryToString(object Value)
        {
            return string.Concat(((byte[])Value).Select(b => b.ToString("X2")));
        }

        private static COMException NotFound(string schemaName)
        {
            return new COMException(string.Format("The property \"{0}\" is unknown or cannot be found.", schemaName), MAPI_E_NOT_FOUND);
        }
    }
}

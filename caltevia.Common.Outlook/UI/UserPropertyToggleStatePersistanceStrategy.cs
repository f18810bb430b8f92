/*
 * Stores a toggle's state as "Yes" or "No" in a named text user property on the item. Each method
 * reaches the item's UserProperties by reflection, so any item type that exposes them works. Every
 * COM object touched is handed to a COMHelper that is disposed at the end of the method. Writes
 * create the property on first use, while reads and deletes swallow failures.
 */
using System;
using caltevia.Common.Core;
using caltevia.Common.Outlook.Extensions;
using Microsoft.Office.Interop.Outlook;

namespace caltevia.Common.Outlook.UI
{
    /// <summary>
    /// A simple toggle state persistance strategy that records states to a User Property on an item.
    /// </summary>
    public class UserPropertyToggleStatePersistanceStrategy : IToggleStatePersistanceStrategy
    {
        /// <summary>
        /// Distinct names let several toggles keep separate values on the same item.
        /// </summary>
        private readonly String _propertyName;

        /// <summary>
        /// Constructs this strategy with the provided name for the user property. Users customization
        /// of this string can be used so that many may coexist.
        /// 
        /// The Item must respond to UserProperties, so Appointment, Mail, Contact, etc.
        /// </summary>
        public UserPropertyToggleStatePersistanceStrategy(String propertyName)
        {
            _propertyName = propertyName;
        }

        /// <summary>
        /// Persists the state to a user property.
        /// </summary>
        public void PersistToggleState(Object item, Boolean state)
        {
            using (COMHelper helper = new COMHelper())
            {
                try
                {
                    UserProperties userprops = (UserProperties)item.GetType().InvokeMember("UserProperties", System.Reflection.BindingFlags.GetProperty, null, item, new object[] { });
                    helper.Add(userprops);

                    // Find returns null when no property of this name exists yet.
                    UserProperty foundProp = userprops.Find(_propertyName);
                    helper.Add(foundProp);

                    if (foundProp == null)
                    {
                        // Created as a text property, so the state is kept as the literal strings
                        // below rather than as a boolean.
                        foundProp = userprops.Add(_propertyName, OlUserPropertyType.olText);
                        helper.Add(foundProp);
                    }
                    foundProp.Value = state ? "Yes" : "No";
                }
                catch (System.Exception e)
                {
                    // Any failure while reaching UserProperties, or while finding, adding or
                    // setting the property, is reported as ArgumentException with the cause as
                    // inner exception.
                    throw new ArgumentException("The supplied Outlook item does not have user properties.", e);
                }
            }
        }

        /// <summary>
        /// Retrieves the persisted state of this toggle for the specified item.
        /// </summary>
        public Boolean GetPersistedToggleState(Object item, Boolean defaultValue)
        {
            using (COMHelper helper = new COMHelper())
            {
                try
                {
                    UserProperties userprops = (UserProperties)item.GetType().InvokeMember("UserProperties", System.Reflection.BindingFlags.GetProperty, null, item, new object[] { });
                    helper.Add(userprops);

                    UserProperty foundProp = userprops.Find(_propertyName);
                    helper.Add(foundProp);

                    if (foundProp != null)
                    {
                        // Only an exact "Yes" reads as on. Any other stored text, including "No"
                        // or a different letter case, reads as off rather than as the default.
                        return foundProp.Value.ToString() == "Yes";
                    }
                }
                catch
                {
                    // In case the field hasn't been set yet.
                }
                // The default applies when the property is missing or when reading it threw.
                return defaultValue;
            }
        }

        /// <summary>
        /// Removes the persisted state.
        /// </summary>
        public void RemoveToggleState(Object item)
        {
            using (COMHelper helper = new COMHelper())
            {
                try
                {
                    UserProperties userprops = (UserProperties)item.GetType().InvokeMember("UserProperties", System.Reflection.BindingFlags.GetProperty, null, item, new object[] { });
                    helper.Add(userprops);
                    UserProperty foundProp = userprops.Find(_propertyName);
                    helper.Add(foundProp);

                    if (foundProp != null)
                    {
                        // A missing property is left alone, and errors from Delete or from
                        // reaching UserProperties are dropped.
                        foundProp.Delete();
                    }
                }
                catch
                {
                    // Got an exception. Just drop it.
                }
            }
        }
    }
}

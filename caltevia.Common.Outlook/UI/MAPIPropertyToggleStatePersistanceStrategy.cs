/*
 * Stores a toggle's state in a bool MAPI property on the item, reached through the item's
 * PropertyAccessor. The item is late-bound via reflection, so any item type that exposes
 * PropertyAccessor works. Reads fall back to a default, while writes and deletes let errors
 * propagate to the caller.
 */
using System;
using System.Reflection;
using caltevia.Common.Outlook.MAPI;
using Microsoft.Office.Interop.Outlook;

namespace caltevia.Common.Outlook.UI
{
    /// <summary>
    /// This toggle state persistance strategy that persists the value in a simple bool MAPI property.
    /// </summary>
    public class MAPIPropertyToggleStatePersistanceStrategy : IToggleStatePersistanceStrategy
    {
        private readonly caltevia.Common.MAPI.PropertyDescription.Bool _propertyDescription;

        /// <summary>
        /// Property description doesn't actually have to be bool, but semantically we won't support anything
        /// but.
        /// </summary>
        public MAPIPropertyToggleStatePersistanceStrategy(caltevia.Common.MAPI.PropertyDescription.Bool propertyDescription)
        {
            _propertyDescription = propertyDescription;
        }

        /// <summary>
        /// Persists the state.
        /// </summary>
        public void PersistToggleState(Object item, Boolean state)
        {
            // The PropertyAccessor is fetched by reflection because the item arrives as a plain
            // object. The wrapper is disposed when the write finishes.
            using (OutlookMAPIPropertyAccessor accessor = new OutlookMAPIPropertyAccessor((PropertyAccessor) item.GetType().InvokeMember("PropertyAccessor", BindingFlags.GetProperty, null, item, new object[] { }), true))
            {
                _propertyDescription.SetValue(accessor, state);
            }
        }

        /// <summary>
        /// Retrieves the persisted state of this toggle for the specified item.
        /// </summary>
        public Boolean GetPersistedToggleState(Object item, Boolean defaultValue)
        {
            try
            {
                // Any failure is swallowed and turns into defaultValue. This includes a property
                // that was never written and an item without PropertyAccessor.
                using (OutlookMAPIPropertyAccessor accessor = new OutlookMAPIPropertyAccessor((PropertyAccessor) item.GetType().InvokeMember("PropertyAccessor", BindingFlags.GetProperty, null, item, new object[] { }), true))
                {
                    return _propertyDescription.GetValue(accessor);
                }
            }
            // In case the field hasn't been set yet.
            catch {}
            return defaultValue;
        }

        /// <summary>
        /// Removes the persisted state.
        /// </summary>
        /// <param name="item"></param>
        public void RemoveToggleState(Object item)
        {
            // Unlike in GetPersistedToggleState, errors getting the accessor or deleting are not
            // caught here.
            using (OutlookMAPIPropertyAccessor accessor = new OutlookMAPIPropertyAccessor((PropertyAccessor) item.GetType().InvokeMember("PropertyAccessor", BindingFlags.GetProperty, null, item, new object[] { }), true))
            {
                _propertyDescription.TryDelete(accessor);
            }
        }
    }
}

/*
 * Keeps a toggle button's state on an Outlook item, so that it is there again when the item is
 * opened later.
 */
using System;

namespace caltevia.Common.Outlook.UI
{
    public interface IToggleStatePersistanceStrategy
    {
        void PersistToggleState(Object item, Boolean state);

        /// <summary>
        /// Returns defaultValue when the item carries no readable state.
        /// </summary>
        Boolean GetPersistedToggleState(Object item, Boolean defaultValue);

        void RemoveToggleState(Object item);
    }
}

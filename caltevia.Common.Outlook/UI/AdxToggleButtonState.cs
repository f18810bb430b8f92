/*
 * Keeps one ribbon toggle button's pressed state for each inspector window, keyed by window
 * handle, and mirrors it onto the open item through an optional persistence strategy. When the
 * ribbon asks for the pressed value, the state comes from the dictionary; the first time a window
 * is seen, it is read from the item and cached. Clicks and SetStateOnInspector write the
 * dictionary, switch linked companion buttons off or on, raise Pressed or Unpressed on a change,
 * and persist the new value. Activating an inspector invalidates the button, so the ribbon asks
 * again for the window now in front.
 */
using System;
using System.Collections.Generic;
using AddinExpress.MSO;
using caltevia.Common.Core;
using caltevia.Common.Outlook.Extensions;
using Microsoft.Office.Interop.Outlook;
using Inspector = Microsoft.Office.Interop.Outlook.Inspector;

namespace caltevia.Common.Outlook.UI
{
    /// <summary>
    /// Maintains the current state of a toggle button for each inspector (even on pooled ones), handling
    /// requests from the ribbon UI to get the current state and updating the UI when the action is toggled.
    /// </summary>
    public class AdxToggleButtonState
    {
        private const ADXRibbonControlPropertyType PressedPropertyType = (ADXRibbonControlPropertyType)4;

        /// <summary>
        /// HWND -> Value
        /// </summary>
        private readonly System.Collections.Generic.Dictionary<IntPtr, bool> _inspectorStatuses;
        private readonly ADXRibbonButton _toggleButton;

        /// <summary>
        /// Used for windows with no dictionary entry and for items whose state cannot be read. It
        /// is also taken as the previous state when a window is updated for the first time.
        /// </summary>
        private bool _initialState;
        /// <summary>
        /// May be null. Reads then fall back to the initial state, GetStateFromItem and
        /// RemoveStateFromItem throw, and nothing is written to items.
        /// </summary>
        private readonly IToggleStatePersistanceStrategy _persistanceStrategy;
        private readonly ADXOutlookAppEvents _addInModule;

        /// <summary>
        /// Buttons switched off for a window, without further cascading, when this one turns on
        /// there.
        /// </summary>
        private readonly System.Collections.Generic.List<AdxToggleButtonState> _mutuallyExclusiveCompanionButtons;
        /// <summary>
        /// Buttons switched on for a window, without further cascading, when this one turns on
        /// there.
        /// </summary>
        private readonly System.Collections.Generic.List<AdxToggleButtonState> _requiredCompanionButtons;

        /// <summary>
        /// This event is raised when any inspector has its toggle button pressed.
        /// </summary>
        public event EventHandler Pressed;

        /// <summary>
        /// This event is raised when any inspector has its toggle button unpressed.
        /// </summary>
        public event EventHandler Unpressed;


        /// <summary>
        /// This must be constructed when the components are constructed, not lazily.
        /// </summary>
        public AdxToggleButtonState(ADXRibbonButton toggleButton, ADXOutlookAppEvents addInModule, Boolean initialState, IToggleStatePersistanceStrategy persistanceStrategy)
        {
            _inspectorStatuses = new Dictionary<IntPtr, Boolean>();

            _addInModule = addInModule;
            _toggleButton = toggleButton;

            _initialState = initialState;
            _persistanceStrategy = persistanceStrategy;

            _mutuallyExclusiveCompanionButtons = new List<AdxToggleButtonState>();
            _requiredCompanionButtons = new List<AdxToggleButtonState>();

            // Both ribbon callbacks are bound here, which is why the object must exist before the
            // ribbon first asks for the button state.
            toggleButton.OnGetPressed += actionButton_OnGetPressed;
            toggleButton.OnClick += actionButton_OnClick;

            _addInModule.OnInspectorActivate += _addInModule_OnInspectorActivate;
            _addInModule.OnInspectorClose += _addInModule_OnInspectorClose;
        }

        void _addInModule_OnInspectorActivate(object sender, object args, string ExceptionMessageTag)
        {
            // Invalidating makes the ribbon call OnGetPressed again, so the single shared button
            // shows the state stored for the window that just came to the front.
            _toggleButton.Invalidate();
        }

        /// <summary>
        /// Removes any remembered state for the provided inspector.
        /// Typically used when the inspector is closed.
        /// </summary>
        void _addInModule_OnInspectorClose(object sender, object args, string ExceptionMessageTag)
        {
            // Try to get the specified Inspector
            Inspector inspector = args as Inspector;
            if (inspector != null)
            {
                ForgetInspector(inspector);
            }
        }

        /// <summary>
        /// The initial state when the component is constructed.
        /// </summary>
        public Boolean InitialState
        {
            get { return _initialState; }
            // Changing this affects only windows that have no entry yet; stored entries keep their
            // values.
            set { _initialState = value; }
        }


        /// <summary>
        /// Adds a button that is mutually exclusive to this button. Mutual exclusivity means that
        /// setting this buttons state to ON automatically sets the state of any mutually exclusive button to Off.
        /// The relationship is bidirectional meaning that this method only needs to be called
        /// on one button when setting up a bidirectional mutually exclusive relationship.
        /// NOTE: This will cause the ON button's state to be persisted, but not the mutually exclusive buttons.
        /// It is expected that only one button is backed by a persistent state strategy and when either 
        /// is toggled, the state of the other will be reset to the value read from the persistent state strategy.
        /// </summary>
        /// <param name="button"></param>
        public void AddMutuallyExclusiveCompanionButton(AdxToggleButtonState button)
        {
            // The companion is given the link back, so pressing either switches the other off.
            _mutuallyExclusiveCompanionButtons.Add(button);
            button._mutuallyExclusiveCompanionButtons.Add(this);
        }


        /// <summary>
        /// Adds a button that must be on whenever this button is on. Does not add a reciprocal link - so in order
        /// that the companion button doesn't toggle this button off as a result of activation, call this method
        /// on the companion button for this button first.
        /// </summary>
        /// <param name="button"></param>
        public void AddRequiredCompanionButton(AdxToggleButtonState button)
        {
            _requiredCompanionButtons.Add(button);
        }

        /// <summary>
        /// Retrieves the current state of this toggle for the provided inspector.
        /// </summary>
        public Boolean GetStateFromInspector(Inspector inspector)
        {
            // Try to get the current state from the dictionary
            IntPtr windowHandle = inspector.GetWindowHandle();
            Boolean resultState;
            // Unlike OnGetPressed, a miss here is not cached and the item is not consulted; the
            // initial state is simply returned.
            if (_inspectorStatuses.TryGetValue(windowHandle, out resultState))
            {
                return resultState;
            }

            // If that didn't work, return the initial state
            return InitialState;
        }

        /// <summary>
        /// Forgets the remembered state for the provided inspector.
        /// </summary>
        public void ForgetInspector(Inspector inspector)
        {
            IntPtr windowHandle = inspector.GetWindowHandle();
            // Removing a handle that has no entry does nothing.
            _inspectorStatuses.Remove(windowHandle);
        }

        /// <summary>
        /// Gets the initial state from the item in the supplied inspector in a crash proof manner, 
        /// like InspectorActivate.
        /// Does not return a state if the Inspector does not actually have an item.
        /// </summary>
        /// <param name="inspector"></param>
        /// <returns>Returns true if an initial state could be set.</returns>
        private Boolean TryGetStateFromInspector(Inspector inspector, out Boolean initialState)
        {
            // Preset so the out value is usable even when the item is missing or reading it
            // throws.
            initialState = InitialState;
            // don't take down the root app
            try
            {
                using (COMHelper helper = new COMHelper())
                {
                    Object outlookItem = inspector.CurrentItem;

                    // The item is handed to the helper before the null check, so any returned COM
                    // reference is released when the block ends.
                    helper.Add(outlookItem);

                    if (outlookItem != null)
                    {
                        // This throws InvalidOperationException when no strategy is set. The
                        // exception is caught below, so the caller gets the initial state and
                        // false.
                        initialState = GetStateFromItem(outlookItem);
                        return true;
                    }
                }
            }
            catch
            {
                // ignored
            }
            // Reached when the inspector has no current item or any step threw.
            return false;
        }

        /// <summary>
        /// Retrieves the persisted state of this toggle for the specified item (or
        /// the initial state if unable to)
        /// </summary>
        public Boolean GetStateFromItem(Object item)
        {
            if (_persistanceStrategy == null)
            {
                throw new InvalidOperationException("No persistance strategy configured to support item toggle state.");
            }

            // The strategy itself returns InitialState when the item carries no readable value.
            return _persistanceStrategy.GetPersistedToggleState(item, InitialState);
        }

        /// <summary>
        /// Removes the persisted state of this toggle for the provided item.
        /// </summary>
        /// <param name="item"></param>
        public void RemoveStateFromItem(Object item)
        {
            // generic error
            if (_persistanceStrategy == null)
            {
                throw new InvalidOperationException("No persistance strategy configured to support item toggle state.");
            }

            _persistanceStrategy.RemoveToggleState(item);
        }

        /// <summary>
        /// Sets the state of the toggle button on the specified inspector. This also
        /// updates the persisted state.
        /// </summary>
        /// <param name="inspector"></param>
        /// <param name="state"></param>
        /// <param name="suppressDependentUpdates"></param>
        public void SetStateOnInspector(Inspector inspector, Boolean state, Boolean suppressDependentUpdates = false)
        {
            // If the set state is the active inspector, then immediately update the button state.
            if (BelongsToActiveInspector(inspector))
            {
                // The one ribbon button shows only the active window's state. Other windows pick
                // up their stored value through OnGetPressed once they are activated and the
                // button is invalidated.
                _toggleButton.Pressed = state;
            }

            // Update the current inspector state
            UpdateCurrentInspectorToggleState(inspector, state, suppressDependentUpdates);
        }


        #region GetPressed

        /// <summary>
        /// Handles OnGetPressed for the ribbon button to modify their visibility 
        /// when the inspectors change ribbon contexts. Also computes a default visibility - upon 
        /// first sight of the inspector
        /// </summary>
        void actionButton_OnGetPressed(object sender, ADXRibbonPropertyChangingEventArgs e)
        {
            // Only the pressed-state request is answered; requests for other properties are left
            // untouched.
            if (e.PropertyType != PressedPropertyType)
            {
                return;
            }

            Inspector inspector = e.Context as Inspector;

            if (inspector != null)
            {
                Boolean initialState;
                IntPtr windowHandle = inspector.GetWindowHandle();

                // A zero handle cannot key the dictionary. Such a window has its state read from
                // the item on every request, and nothing is cached.
                if (windowHandle != IntPtr.Zero)
                {
                    // On the first request for this window, the item's persisted value is read (or
                    // InitialState if that fails) and cached, so later requests don't touch the
                    // item.
                    if (!_inspectorStatuses.TryGetValue(windowHandle, out initialState))
                    {
                        // Derive the state from the item
                        TryGetStateFromInspector(inspector, out initialState);
                        _inspectorStatuses.Add(windowHandle, initialState);
                    }
                }
                else
                {
                    TryGetStateFromInspector(inspector, out initialState);
                }
                // The value given to the ribbon is also written back to the item below, so an item
                // with no stored value gets one the first time it is shown.
                e.Value = initialState;

                //Make sure all the toggles are in sync with the persistant state
                UpdatePersistantItemState(inspector, initialState);
            }
        }
        #endregion

        #region OnClick
        /// Handles OnClick for the ribbon button.
        private void actionButton_OnClick(object sender, IRibbonControl e, Boolean pressed)
        {
            // pressed is the state the ribbon already shows after the click. Only the stored and
            // persisted state need updating, not the button itself.
            using (COMHelper helper = new COMHelper())
            {
                Inspector inspector = e.Context as Inspector;
                helper.Add(inspector);

                // Not sure this happens - really - odd null argument signature.
                if (inspector != null)
                {
                    // Update the dictionary, persist this toggles value to the item's field
                    UpdateCurrentInspectorToggleState(inspector, pressed);
                }
            }
        }
        #endregion

        #region Utility Functions
        /// <summary>
        /// Determines if the inspector is the application's active inspector.
        /// </summary>
        private Boolean BelongsToActiveInspector(Inspector inspector)
        {
            using (COMHelper helper = new COMHelper())
            {
                // A null inspector is never active; the helper is still disposed on return.
                if (inspector == null)
                    return false;

                Application outlookApp = inspector.Application;
                helper.Add(outlookApp);
                Inspector currentInspector = outlookApp.ActiveInspector();
                helper.Add(currentInspector);

                // Windows are compared by handle. When there is no active inspector, the result is
                // false.
                return currentInspector != null &&
                       inspector.GetWindowHandle() == currentInspector.GetWindowHandle();
            }
        }
        #endregion

        /// <summary>
        /// Updates the current state of the toggle to match the specified state in the dictionary.
        /// This acts like a toggle button on the Inspector in question that gets updated when the
        /// underlying data source changes.
        /// </summary>
        private void UpdateCurrentInspectorToggleState(Inspector inspector, Boolean state, Boolean suppressDependantUpdates = false)
        {
            IntPtr windowHandle = inspector.GetWindowHandle();

            // ignore!
            if (windowHandle == IntPtr.Zero)
            {
                return;
            }

            // An unseen window is assumed to have been in the initial state. Example: with
            // InitialState false and no entry, setting true counts as a change, so companions
            // update and Pressed fires. With InitialState true, the same call changes only the
            // stored value and the item.
            Boolean previousState = _initialState;
            if (_inspectorStatuses.ContainsKey(windowHandle))
            {
                previousState = _inspectorStatuses[windowHandle];

                _inspectorStatuses[windowHandle] = state;
            }
            else
            {
                _inspectorStatuses.Add(windowHandle, state);
            }

            // Update any mutual exclusive buttons
            if (state && previousState != state && !suppressDependantUpdates)
            {
                // Companions react only when this button goes from off to on. Passing true for
                // suppression stops them from cascading to their own companions, so a pair linked
                // both ways doesn't bounce back and switch this button off.
                _mutuallyExclusiveCompanionButtons.ForEach(x => x.SetStateOnInspector(inspector, false, true));

                // Required companions are switched on for the same window. If a button is in both
                // lists, this later call wins and it ends up on.
                _requiredCompanionButtons.ForEach(x => x.SetStateOnInspector(inspector, true, true));
            }

            // Fire off any events
            if (state && previousState != state)
            {
                // Events fire on any change of this window's state, even when dependent updates
                // are suppressed. Companion buttons changed above therefore raise their own events
                // before this one does.
                RaisePressed();
            }
            else if (state == false && previousState != state)
            {
                RaiseUnpressed();
            }


            //Make sure all the toggles are in sync with the persistant state
            UpdatePersistantItemState(inspector, state);
        }

        /// <summary>
        /// Updates the persisted state for the specified inspector. No-op if it fails.
        /// </summary>
        private Boolean UpdatePersistantItemState(Inspector inspector, Boolean state)
        {
            using (COMHelper helper = new COMHelper())
            {
                if (_persistanceStrategy != null)
                {
                    Object outlookItem = inspector.CurrentItem;
                    helper.Add(outlookItem);
                    if (outlookItem != null)
                    {
                        // Written every time, even when the state did not change, so the item
                        // always matches the value last shown or set.
                        _persistanceStrategy.PersistToggleState(outlookItem, state);
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Raises the Pressed event
        /// </summary>
        protected virtual void RaisePressed()
        {
            // Copying the delegate to a local first avoids calling null if the last handler
            // unsubscribes between the check and the call.
            EventHandler handler = Pressed;
            if (handler != null)
                handler(this, EventArgs.Empty);
        }

        /// <summary>
        /// Raises the Unpressed event
        /// </summary>
        protected virtual void RaiseUnpressed()
        {
            EventHandler handler = Unpressed;
            if (handler != null)
                handler(this, EventArgs.Empty);
        }
    }
}

/*
 * Stand-in for Add-in Express (AddinExpress.MSO): the add-in module, Outlook's application events
 * and a ribbon button with the members the project uses. The Raise methods are the host's part:
 * Outlook and its ribbon call them to fire each event, and a ribbon asks a button again through
 * its OnGetPressed handlers when the button is invalidated.
 */
using System;

namespace AddinExpress.MSO
{
    public enum OutlookShutdownBehavior
    {
        Normal,
        Fast
    }

    public enum ADXRibbonControlPropertyType
    {
        Pressed = 4
    }

    public interface IRibbonControl
    {
        object Context { get; }
    }

    public class ADXRibbonBeforeLoadEventArgs : EventArgs
    {
        public ADXRibbonBeforeLoadEventArgs(string ribbonId, string xml)
        {
            RibbonId = ribbonId;
            Xml = xml;
        }

        public string RibbonId { get; }

        public string Xml { get; set; }
    }

    public class ADXRibbonPropertyChangingEventArgs : EventArgs
    {
        public ADXRibbonPropertyChangingEventArgs(ADXRibbonControlPropertyType propertyType, object context, object value)
        {
            PropertyType = propertyType;
            Context = context;
            Value = value;
        }

        public ADXRibbonControlPropertyType PropertyType { get; }

        public object Context { get; }

        public object Value { get; set; }
    }

    public delegate void ADXRibbonBeforeLoad_EventHandler(object sender, ADXRibbonBeforeLoadEventArgs e);

    public delegate void ADXRibbonPropertyChanging_EventHandler(object sender, ADXRibbonPropertyChangingEventArgs e);

    public delegate void ADXRibbonOnAction_EventHandler(object sender, IRibbonControl control, bool pressed);

    public delegate void ADXOlInspector_EventHandler(object sender, object args, string ExceptionMessageTag);

    public class ADXAddinModule
    {
        public int HostMajorVersion { get; set; }

        public OutlookShutdownBehavior OutlookShutdownBehavior { get; set; }

        public event EventHandler AddinBeginShutdown;

        public event EventHandler AddinFinalize;

        public event ADXRibbonBeforeLoad_EventHandler OnRibbonBeforeLoad;

        public void RaiseAddinBeginShutdown()
        {
            AddinBeginShutdown?.Invoke(this, EventArgs.Empty);
        }

        public void RaiseAddinFinalize()
        {
            AddinFinalize?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Returns the ribbon XML as the handlers leave it.
        /// </summary>
        public string RaiseRibbonBeforeLoad(string ribbonId, string xml)
        {
            var e = new ADXRibbonBeforeLoadEventArgs(ribbonId, xml);
            OnRibbonBeforeLoad?.Invoke(this, e);
            return e.Xml;
        }
    }

    public class ADXOutlookAppEvents
    {
        public event EventHandler Quit;

        public event ADXOlInspector_EventHandler OnInspectorActivate;

        public event ADXOlInspector_EventHandler OnInspectorClose;

        public void RaiseQuit()
        {
            Quit?.Invoke(this, EventArgs.Empty);
        }

        public void RaiseInspectorActivate(object inspector)
        {
            OnInspectorActivate?.Invoke(this, inspector, string.Empty);
        }

        public void RaiseInspectorClose(object inspector)
        {
            OnInspectorClose?.Invoke(this, inspector, string.Empty);
        }
    }

    public class ADXRibbonButton
    {
        private object context;

        public bool Pressed { get; set; }

        public event ADXRibbonPropertyChanging_EventHandler OnGetPressed;

        public event ADXRibbonOnAction_EventHandler OnClick;

        /// <summary>
        /// The ribbon asks for the pressed state in the window given as context; the answer is what
        /// the button then shows.
        /// </summary>
        public bool RaiseGetPressed(object context)
        {
            this.context = context;
            var e = new ADXRibbonPropertyChangingEventArgs(ADXRibbonControlPropertyType.Pressed, context, Pressed);
            OnGetPressed?.Invoke(this, e);
            Pressed = (bool)e.Value;
            return Pressed;
        }

        public void RaiseClick(object context, bool pressed)
        {
            Pressed = pressed;
            OnClick?.Invoke(this, new RibbonControl(context), pressed);
        }

        /// <summary>
        /// The ribbon asks again for the window it last asked about.
        /// </summary>
        public void Invalidate()
        {
            RaiseGetPressed(context);
        }

        private sealed class RibbonControl : IRibbonControl
        {
            public RibbonControl(object context)
            {
                Context = context;
            }

            public object Context { get; }
        }
    }
}

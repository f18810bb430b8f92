/*
 * Returns the native window handle of an inspector by the same steps as the explorer version. It
 * queries the inspector's COM object for the window interface, wraps the returned pointer as
 * IOleWindow and asks it for its window. The queried pointer is released in the finally block
 * after the handle is read.
 */
namespace caltevia.Common.Outlook.Extensions
{
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;
    using caltevia.Common.Core;
    using caltevia.Common.Outlook.Internal;
    using Outlook = Microsoft.Office.Interop.Outlook;

    /// <summary>
    /// Provide a set of <c>static</c> (<c>Shared</c> in Visual
    /// Basic) methods for the <see cref="Outlook.Inspector"/> type.
    /// </summary>
    public static class InspectorExtensions
    {
        /// <summary>
        /// Gets the handle of the window that owns the current instance
        /// of <see cref="Outlook.Inspector"/>
        /// </summary>
        /// <param name="inspector">
        /// The instance of <see cref="Outlook.Inspector"/> that owns the window.
        /// </param>
        /// <returns>
        /// The window handle of the inspector.
        /// </returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static IntPtr GetWindowHandle(this Outlook._Inspector inspector)
        {
            var oleWindowGuid = new Guid(IntrospectionSystemConstants.GetInspectorOleWindowGuid);

            var inspectorUnknown = Marshal.GetIUnknownForObject(inspector);

            IntPtr ppUnk;
            // ppUnk receives the interface for the ID above and is the pointer released at the
            // end.
            Marshal.QueryInterface(inspectorUnknown, ref oleWindowGuid, out ppUnk);
            // The queried pointer holds its own reference, so the IUnknown is released here.
            COMHelper.ReleaseComObject(inspectorUnknown);

            var oleWindow =
                (IOleWindow)Marshal.GetTypedObjectForIUnknown(ppUnk, typeof(IOleWindow));

            // Without a wrapper there is no window to ask, so this is reported as an argument
            // error about the inspector.
            if (oleWindow == null)
            {
                throw new ArgumentException(DefaultErrorMessages.CouldNotResolveOwningWindowOfOutlookInspector);
            }

            try
            {
                IntPtr windowHandle;
                oleWindow.GetWindow(out windowHandle);

                return windowHandle;
            }
            catch (Exception ex)
            {
                // Any exception from GetWindow is rethrown as a COMException, with the original
                // kept as the inner exception.
                throw new COMException(DefaultErrorMessages.InteropCallFailed, ex);
            }
            finally
            {
                COMHelper.ReleaseComObject(ppUnk);
            }
        }
    }
}

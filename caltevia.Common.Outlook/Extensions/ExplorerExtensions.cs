/*
 * Obtains the native window handle behind an explorer by asking its COM object for the window
 * interface and calling that interface's GetWindow. The interface pointer gained from the query is
 * released in the finally block once the handle has been read. Any failure of the native call
 * reaches the caller as a COMException that carries the original error.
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
    /// Provides a set of <c>static</c> (<c>Shared</c> in Visual
    /// Basic) methods for the <see cref="Outlook.Explorer"/> type.
    /// </summary>
    public static class ExplorerExtensions
    {
        /// <summary>
        /// Gets the handle of the window that owns the current instance of
        /// <see cref="Outlook.Explorer"/> in the desktop window manager.
        /// </summary>
        /// <param name="explorer">
        /// The instance of <see cref="Outlook.Explorer"/> that owns the window.
        /// </param>
        /// <returns>
        /// The window handle of the explorer.
        /// </returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static IntPtr GetWindowHandle(this Outlook._Explorer explorer)
        {
            // The interface ID comes from the same constant the inspector version uses, so both
            // extensions query the same window interface.
            var oleWindowGuid = new Guid(IntrospectionSystemConstants.GetInspectorOleWindowGuid);

            var explorerUnknown = Marshal.GetIUnknownForObject(explorer);

            IntPtr ppUnk;
            // The out pointer is the interface looked up by that ID, and it is the reference
            // released at the end of the method.
            Marshal.QueryInterface(explorerUnknown, ref oleWindowGuid, out ppUnk);
            // The queried pointer holds its own reference, so the IUnknown is released here.
            COMHelper.ReleaseComObject(explorerUnknown);

            var oleWindow =
                (IOleWindow)Marshal.GetTypedObjectForIUnknown(ppUnk, typeof(IOleWindow));

            // A null wrapper means the explorer could not be viewed through the window interface,
            // so the caller gets an ArgumentException instead of a handle.
            if (oleWindow == null)
            {
                throw new ArgumentException(DefaultErrorMessages.CouldNotResolveOwningWindowOfOutlookExplorer);
            }

            try
            {
                IntPtr windowHandle;
                oleWindow.GetWindow(out windowHandle);

                return windowHandle;
            }
            catch (Exception ex)
            {
                // Wrapping keeps the original exception as the inner exception, so every failure
                // of the native call surfaces as one exception type.
                throw new COMException(DefaultErrorMessages.InteropCallFailed, ex);
            }
            finally
            {
                COMHelper.ReleaseComObject(ppUnk);
            }
        }
    }
}

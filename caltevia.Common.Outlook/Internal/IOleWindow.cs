/*
 * The OLE window interface that Outlook's explorer and inspector objects answer to, with the
 * constants and messages the window-handle extensions use.
 */
namespace caltevia.Common.Outlook.Internal
{
    using System;
    using System.Runtime.InteropServices;

    [ComImport]
    [Guid(IntrospectionSystemConstants.GetInspectorOleWindowGuid)]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface IOleWindow
    {
        void GetWindow(out IntPtr phwnd);
    }

    internal static class IntrospectionSystemConstants
    {
        public const string GetInspectorOleWindowGuid = "00000114-0000-0000-C000-000000000046";
    }

    internal static class DefaultErrorMessages
    {
        public const string CouldNotResolveOwningWindowOfOutlookExplorer = "Could not resolve the window owning the Outlook explorer.";

        public const string CouldNotResolveOwningWindowOfOutlookInspector = "Could not resolve the window owning the Outlook inspector.";

        public const string InteropCallFailed = "The interop call failed; see the inner exception.";
    }
}

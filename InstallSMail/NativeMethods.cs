/*
 * Declares Win32 interop: a version-information structure in the native layout, and kernel32 entry
 * points for GetVersionEx and for a server check.
 */
using System;
using System.Runtime.ConstrainedExecution;
using System.Security;
using System.Security.Principal;
using System.Windows.Forms;
using Microsoft.Win32;
using Microsoft.Win32.SafeHandles;
using System.Runtime.InteropServices;

namespace InstallSMail
{
	internal static class NativeMethods
	{
	    /// <summary>
	    /// Field order and the 128-character inline string must match the native layout, and
	    /// dwOSVersionInfoSize must hold the marshaled size before the call.
	    /// </summary>
	    public struct OSVERSIONINFO
		{
		    public int dwOSVersionInfoSize     ;
		    public int dwMajorVersion          ;
		    public int dwMinorVersion          ;
		    public int dwBuildNumber           ;
		    public int dwPlatformId            ;
		    [MarshalAs(UnmanagedType.ByValTStr,SizeConst=128)]
		    public string szCSDVersion         ;
		}

		#region PInvokes

		[DllImport("Kernel32.Dll", EntryPoint = "GetVersionEx")]
		public static extern Int16 GetVersionEx(
			ref OSVERSIONINFO o);

		[DllImport("kernel32.dll", CharSet = CharSet.Unicode)]
		[return: MarshalAs(UnmanagedType.Bool)]
		internal static extern bool IsWindowsServer();
		#endregion
	}

}

/*
 * Checks the preconditions for installing: whether the Windows version is supported and which
 * Outlook version is registered. GetNotSupportedOsVersion returns an empty string for a supported
 * system and a description otherwise, asking the shell's server test for versions 6.0 and 6.2.
 * GetInstalledOfficeVersion returns the highest registered Outlook version number, or an empty
 * string. Program stops on any non-empty OS text and on an empty Office text.
 */
using System;
using System.Runtime.InteropServices;
using System.Diagnostics;
using System.Security.Principal;
using System.Windows.Forms;
using Microsoft.Win32;


namespace InstallSMail
{
	public class InstallingConditions
	{
		private const int OS_ANYSERVER = 29;

		/// <summary>
		/// Imported from shlwapi by ordinal rather than by name, and called with OS_ANYSERVER to
		/// ask whether the system is a server edition.
		/// </summary>
		[DllImport("shlwapi.dll", SetLastError = true, EntryPoint = "#437")]
		private static extern bool IsOS(int os);
		internal static bool IsWindowsServer()
		{
			Trace.WriteFunctionStart(1, "");
			// IsOS is called once for the trace line and again for the returned value.
			Trace.WriteFunctionEnd(1, IsOS(OS_ANYSERVER).ToString());
			return IsOS(OS_ANYSERVER);
		}
		/// <summary>
		/// True exactly when pointers are 8 bytes, so it reflects the bitness of this process.
		/// </summary>
		public static bool IsOs64Bit()
		{
			bool bRet = false;
			Trace.WriteFunctionStart(3, "");
			if (IntPtr.Size == 8)
			{
				bRet = true;
			}
			Trace.WriteFunctionEnd(3, bRet.ToString());
			return bRet;
		}

		public static string GetNotSupportedOsVersion()
		{
			string sError = "";
			Trace.WriteFunctionStart(1, "");

			var major = Environment.OSVersion.Version.Major;
			var minor = Environment.OSVersion.Version.Minor;
			Trace.WriteInfo(1, string.Format("Betriebssystem-Version {0}.{1}", major, minor));
			// Example: 6.1 yields an empty string, 6.2 on a non-server system yields Windows 8,
			// and 7.0 falls to default and yields the unknown-version text.
			switch (major)
			{
				case 3:
				case 4:
				case 5:
					sError = "Win95, Win98, Win98SE, WinMe, Win200, WinXP";
					break;
				case 6:
					switch (minor)
					{
						case 0:
							if (IsWindowsServer())
							{
								sError = ""; // Windows-Server 2008
							}
							else
							{
								sError = "Windows Vista";
							}
							break;
						case 1:
							sError = ""; // Windows 7
							break;
						case 2:
							if (IsWindowsServer())
							{
								sError = ""; // Windows-Server 2012
							}
							else
							{
								sError = "Windows 8";
							}
							break;
						case 3:
							sError = ""; // Windows 8.1 , Windows Server 2012 R2
							break;
						default:
							sError = string.Format("unbekannte Version {0}.{1} des Betriebssystems", major, minor);
							break;
					}
					break;
				case 10:
					sError = ""; // Windows 10
					break;
				default:
					sError = string.Format("unbekannte Version {0}.{1} des Betriebssystems", major, minor);
					break;
			}
			if (sError != "")
			{
				Trace.WriteLog(1, sError);
			}
			Trace.WriteFunctionEnd(1, sError);
			return sError;
		}
		public static string GetInstalledOfficeVersion()
		{
			string sError = "";
			string sWhere = "";
			string sRet = "";
			Trace.WriteFunctionStart(1, "");
			try
			{
				// Scans versions 16 down to 12. Because sRet is set only on the first hit, the
				// highest version with a non-empty Path wins, e.g. 15 and 14 both present give
				// "15".
				for (int i = 16; i > 11; i--)
				{

					// The WoW6432Node segment is inserted only for a 64-bit process; a 32-bit
					// process reads the path without it.
					string sRegPath =
						string.Format(@"Software{0}\Microsoft\Office\{1}.0\Outlook\InstallRoot",
						              IsOs64Bit() ? @"\WoW6432Node" : "",
						              i);
					sWhere = "OpenSubKey (" + sRegPath + ")";
					using (var
						rkInstallRoot = Registry.LocalMachine.OpenSubKey(sRegPath, RegistryKeyPermissionCheck.ReadSubTree))
					{
						if (rkInstallRoot != null)
						{
							sWhere = "GetValue (Path)";
							string sPath = rkInstallRoot.GetValue("Path") as string;
							if (!string.IsNullOrEmpty(sPath))
							{
								if (sRet == "")
								{
									sRet = i.ToString();
								}
								// if exist version 14 (2010) and version 15 (2013) => 15
							}
						}
					}
				}
			}
			catch (ArgumentNullException exc) { sError = string.Format("{0}:{1}", sWhere, exc.Message); }
			catch (ArgumentException exc) { sError = string.Format("{0}:{1}", sWhere, exc.Message); }
			catch (ObjectDisposedException exc) { sError = string.Format("{0}:{1}", sWhere, exc.Message); }
			catch (System.Security.SecurityException exc) { sError = string.Format("{0}:{1}", sWhere, exc.Message); }

			if (sError != "")
			{
				string sLog = "-> Fehler: " + sError;
				Trace.WriteLog(1, sLog);
			}

			Trace.WriteFunctionEnd(1, sRet);
			return sRet;
		}
    }
}

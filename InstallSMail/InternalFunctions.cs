/*
 * Provides helpers for the installer's checks and actions. They find which earlier add-in builds
 * are registered for uninstall, tell whether any Outlook process is running, and run a helper
 * program while the Windows Forms UI stays responsive. Every method reports its start and end to
 * Trace, and turns caught errors into log lines, so callers get a plain string, bool or
 * DialogResult. FindInstalledPreVersions builds its result by passing each found key to
 * MapGuidToLetter, so the two GUID lists must stay in step.
 */
using System;
using System.Collections.Specialized;
using System.Diagnostics;
using System.IO;
using System.Runtime.ConstrainedExecution;
using System.Security;
using System.Security.Principal;
using System.Windows.Forms;
using Microsoft.Win32;
using Microsoft.Win32.SafeHandles;

namespace InstallSMail
{
	public class InternalFunctions
    {
		/// <summary>
		/// Returns true exactly when IntPtr.Size is 8, that is when the current process runs as
		/// 64-bit; this picks the registry view and GUID list used below.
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
		// Prüft, welche TORDEREL-eigenen Add-In-Versionen installiert sind (je Version ein Buchstabe)
		public static string FindInstalledPreVersions()
		{
			string sError = "";
			string sWhere = "";
			Trace.WriteFunctionStart(2, "");

			// Candidate uninstall keys, checked in insertion order; that order fixes the order of
			// letters in the result.
			StringCollection softwareGuids = new StringCollection();
			string sRet = "";
			try
			{
				string sRegPath = @"Software\WoW6432Node\Microsoft\Windows\CurrentVersion\Uninstall";
				// A 32-bit process reads the plain Uninstall key and also looks for the three
				// GUIDs that map to A, B and C; a 64-bit process reads the WoW6432Node view and
				// only the later GUIDs.
				if (!IsOs64Bit())
				{
					sRegPath = @"Software\Microsoft\Windows\CurrentVersion\Uninstall";
					softwareGuids.Add("{D94B674D-B1EC-4C35-A106-9B06570A8702}");
					softwareGuids.Add("{6611C686-26DE-47A1-B6C5-33BC201EBD5D}");
					softwareGuids.Add("{B8AC0CAC-D54C-42B3-8FC6-B2AB58A8891A}");
				}
				softwareGuids.Add("{3E8284B2-7CC8-473A-834F-09DB2E4B3D76}");
				softwareGuids.Add("{2C004CE8-5581-4BD5-880E-D11CF4FB4397}");
				softwareGuids.Add("{4C6C36F5-11A2-4F75-B92D-0CB030BD8649}");
				softwareGuids.Add("{D885F21B-3369-4E06-9171-48B60091AB2A}");
				softwareGuids.Add("{1ED3E7B9-EFC9-4222-A97A-BCB021E859C7}");
				softwareGuids.Add("{826B155B-6FA6-4B9B-A490-B324FF350785}");
				softwareGuids.Add("{0197499F-9E76-468C-98B8-774378F5374C}");
				softwareGuids.Add("{5093DAC4-44F6-4D88-BCAD-E6EE265F74C9}");
				softwareGuids.Add("{9CA0E28D-50F6-4204-84A4-57A27C51DB1B}");
				softwareGuids.Add("{846FD584-4255-4F18-8977-9A18277B59AE}");
				softwareGuids.Add("{7BF695F3-9048-433C-B27F-6C62CB5E0273}");
				softwareGuids.Add("{15486FE8-D345-420E-8C25-11B208954723}");

				sWhere = "OpenSubKey (" + sRegPath  + ")";
				using RegistryKey rkUninstall = Registry.LocalMachine.OpenSubKey(sRegPath);
				if (rkUninstall != null)
				{
					foreach (string sKey in softwareGuids)
					{
						sWhere = "OpenSubKey (" + sKey  + ")";
						// Only the existence of the subkey counts, and its values are not read; the
						// subkey is closed again. Example: if the keys for D and F exist, the loop
						// appends D then F and returns "DF".
						using (RegistryKey rkVersion = rkUninstall.OpenSubKey(sKey))
						{
							if (rkVersion != null)
							{
								sRet += MapGuidToLetter(sKey);
							}
						}
					}
				}
			}
			catch (ArgumentNullException exc) {sError = string.Format("{0}:{1}", sWhere, exc.Message);}
			catch (ArgumentException exc)     {sError = string.Format("{0}:{1}", sWhere, exc.Message);}
			catch (ObjectDisposedException exc){sError = string.Format("{0}:{1}", sWhere, exc.Message);}
			catch (SecurityException exc)     {sError = string.Format("{0}:{1}", sWhere, exc.Message);}

			// After a caught registry error, the letters found so far are still returned, and the
			// error goes only to the log.
			if (sError != "")
			{
				string sLog = "-> Fehler: " + sError;
				Trace.WriteLog(2, sLog);
			}
			Trace.WriteFunctionEnd(2, "");
			return sRet;
		}

		/// <summary>
		/// Returns false if at least one process named Outlook exists, and also false when the
		/// process list cannot be read.
		/// </summary>
		public static bool IsOutlook32NotRunning()
		{
			string sError = "";

			bool bRet = true;
			Trace.WriteFunctionStart(1, "");
			try
			{
				Process[] processes;
				processes = Process.GetProcessesByName("Outlook");
				if (processes.Length != 0)
				{
					bRet = false;
				}
			}
			catch (InvalidOperationException exe)
			{
				bRet = false;
				sError = string.Format("{0}", exe.Message);
			}
			if (sError != "")
			{
				string sLog = "-> Fehler: " + sError;
				Trace.WriteLog(1, sLog);
			}

			Trace.WriteFunctionEnd(1, bRet.ToString());
			return bRet;
		}

		//Ordnen der TORDEREL-eigenen Add-In's-GUID's in Großbuchstaben
		public static string MapGuidToLetter(string sGUID)
		{
			string sRet = "";
			// The match is exact and case-sensitive, so any other spelling falls through and
			// yields an empty string, which adds nothing to the caller's result.
			switch (sGUID)
			{
				case "{D94B674D-B1EC-4C35-A106-9B06570A8702}":
					sRet = "A";
					break;
				case "{6611C686-26DE-47A1-B6C5-33BC201EBD5D}":
					sRet = "B";
					break;
				case "{B8AC0CAC-D54C-42B3-8FC6-B2AB58A8891A}":
					sRet = "C";
					break;

				case "{3E8284B2-7CC8-473A-834F-09DB2E4B3D76}":
					sRet = "D";
					break;
				case "{2C004CE8-5581-4BD5-880E-D11CF4FB4397}":
					sRet = "E";
					break;
				case "{4C6C36F5-11A2-4F75-B92D-0CB030BD8649}":
					sRet = "F";
					break;
				case "{D885F21B-3369-4E06-9171-48B60091AB2A}":
					sRet = "G";
					break;
				case "{1ED3E7B9-EFC9-4222-A97A-BCB021E859C7}":
					sRet = "H";
					break;
				case "{826B155B-6FA6-4B9B-A490-B324FF350785}":
					sRet = "I";
					break;
				case "{0197499F-9E76-468C-98B8-774378F5374C}":
					sRet = "J";
					break;
				case "{5093DAC4-44F6-4D88-BCAD-E6EE265F74C9}":
					sRet = "K";
					break;
				case "{9CA0E28D-50F6-4204-84A4-57A27C51DB1B}":
					sRet = "L";
					break;
				case "{846FD584-4255-4F18-8977-9A18277B59AE}":
					sRet = "M";
					break;
				case "{7BF695F3-9048-433C-B27F-6C62CB5E0273}":
					sRet = "N";
					break;
				case "{15486FE8-D345-420E-8C25-11B208954723}":
					sRet = "O";
					break;
			}
			return sRet;
		}

		/// <summary>
		/// Returns OK only when the program exists, starts and exits with code 0. It returns Cancel
		/// when starting throws Win32Exception, which the log reports as a declined UAC prompt, and
		/// Abort for every other failure, including a non-zero exit code.
		/// </summary>
		public static DialogResult StartProcess(string sProgPathname, string sArgs)
		{
			DialogResult drRet = DialogResult.Abort;
			string sError = "";

			Trace.WriteFunctionStart(2, string.Format("<{0}> : <{1}>", sProgPathname, sArgs));
			// Logs only the text after the last backslash, e.g. C:\Setup\tool.exe gives tool.exe;
			// with no backslash, LastIndexOf returns -1 and the whole string is kept.
			Trace.WriteLog(2, string.Format("Starte Programm {0}...", 
				sProgPathname.Substring(sProgPathname.LastIndexOf(@"\", StringComparison.OrdinalIgnoreCase) + 1, sProgPathname.Length - sProgPathname.LastIndexOf(@"\", StringComparison.OrdinalIgnoreCase) - 1)));
			//Prozeß starten und auf Beendigung warten
			try
			{
				if (!File.Exists(sProgPathname))
				{
					sError = "Das Programm wurde nicht gefunden.";
				}
				else
				{
					// An empty sArgs starts the program without arguments.
					Process pr = Process.Start(sProgPathname,sArgs);
					if (pr != null)
					{
						// Waits in 200 ms slices and pumps window messages between them, so the
						// calling dialog keeps repainting; the loop ends only once the process has
						// exited.
						do
						{
						//Warte 200ms und prüfe Prozeß-Ende
							if (pr.WaitForExit(200))
							{
								drRet = DialogResult.OK;
							}
							else
							{
								Application.DoEvents();
							}
						} while (drRet == DialogResult.Abort);

						// ExitCode is read after the exit, and any non-zero code turns OK back
						// into Abort.
						if (pr.ExitCode != 0)
						{
							sError = string.Format("Das Programm wurde mit Fehlercode ({0}) beendet.", pr.ExitCode);
							drRet = DialogResult.Abort;
						}
						pr.Close();
					}
					else
					{
						sError = "Das Programm kann nicht gestartet werden.";
					}
				}
			}
			catch (System.ComponentModel.Win32Exception exc)
			{
				drRet = DialogResult.Cancel;
				sError = string.Format("<{0}>:<{1}>", exc.Source, exc.Message);
			}
			catch (ObjectDisposedException exc)
			{
				sError = string.Format("<{0}>:<{1}>", exc.Source, exc.Message);
			}
			catch (FileNotFoundException exc)
			{
				sError = string.Format("<{0}>:<{1}>", exc.Source, exc.Message);
			}
			catch (InvalidOperationException exc)
			{
				sError = string.Format("<{0}>:<{1}>", exc.Source, exc.Message);
			}
			finally
			{
				string sLog = "";
				// ObjectDisposed, FileNotFound and InvalidOperation failures keep Abort, so their
				// message is logged as an error.
				switch (drRet)
				{
					case DialogResult.OK:
						sLog = "-> Ok";
						break;
					case DialogResult.Cancel:
						sLog = "-> Die Benutzerkontensteuerung (UAC-Dialog) wurde mit Nein quittiert.";
						break;
					case DialogResult.Abort:
						sLog = "-> Fehler: " + sError;
						break;
				}
				Trace.WriteLog(2, sLog);
			}
			Trace.WriteFunctionEnd(2, drRet.ToString());
			return drRet;
        }
    }
}

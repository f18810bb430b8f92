/*
 * Turns one installer run into a numeric exit code. It restricts the DLL search path, starts
 * tracing, handles a help switch, then checks the Windows version and for a 32-bit Outlook before
 * showing the main dialog, whose result maps to the code. Each step runs only while the code is
 * still 0, and every run ends with the Finish dialog showing the closing text and code.
 */
using System;
using System.Windows.Forms;
using System.CodeDom.Compiler;
using System.Runtime.InteropServices;

namespace InstallSMail
{
	static class Program
	{
		[DllImport("kernel32.dll", SetLastError = true)]
		[return: MarshalAs(UnmanagedType.Bool)]
		static extern bool SetDllDirectory(string path);

		[STAThread]
		static int Main(string[] asArgs)
		{
			int iRet = 0;
			string sClosing = "";
			var sProductName = "Installation des Outlook-Add-Ins für die TORDEREL E-Mail-Verschlüsselung";
			Environment.CurrentDirectory = Application.StartupPath;
			// An empty string removes the current directory from the DLL search order; if that
			// fails, the run stops with code 4.
			if (SetDllDirectory("") == false)
			{
				iRet = 4;
				sClosing = string.Format("Wichtige Sicherheitseinstellungen konnten nicht gesetzt werden. \nFehlerdetails: {0}", Marshal.GetLastWin32Error());
			}
			// With empty arguments, detailed tracing starts only when an .ini marker exists in the
			// temp folder; the later call opens the plain log unless tracing is already on.
			Trace.On("", "");
			Trace.WriteFunctionStart(0, "");
			if (iRet == 4)
			{
				Trace.WriteInfo(0, sClosing);
			}

			if (iRet == 0)
			{
				var tfcTempFiles = new TempFileCollection();
				// Cuts BasePath after its last backslash, e.g. C:\Temp\abc123 gives C:\Temp\.
				var sTempDirectory = tfcTempFiles.BasePath.Substring(0, tfcTempFiles.BasePath.LastIndexOf(@"\", StringComparison.OrdinalIgnoreCase) + 1);
				Trace.On(sTempDirectory, "TORRIVO_Inst_1v3");
				for (var i = 0; i < asArgs.Length; i++)
				{
					// An argument starting with - or / whose second character is ? sets code 1, so
					// only the exit-code help text is shown; shorter arguments are passed over.
					if (asArgs[i].Length > 1 && (asArgs[i].Substring(0, 1) == "-" || asArgs[i].Substring(0, 1) == "/"))
			        {
			            if (asArgs[i].Substring(1,1) == "?")
			            {
						    sClosing = sProductName + " V.1.0 (v017)" +
						        " \n\nRückgabewerte: \n0   Fehlerfreie Installation \n1   Info-Fenster (keine Installation) \n2   Benutzerabbruch (Keine Installation) \n3   - \n4" +
						        "   DLL-Suchpfad kann nicht gesetzt werden \n5   - \n6   Nicht unterstütztes Betriebssystem erkannt \n7   Keine 32-Bit Outlook-Version erkannt \n8   Abbruch durch das Programm wegen Fehler\n         Details im Temp-Verzeichnis: \n         " +
						        sTempDirectory + " \n         - TORRIVO_Inst_1v3.log" + " \n         - TORRIVO_Inst_2v3.log" +
								" \n         - " +
						        "TORRIVO_Inst_3v3.log" + " \n";
						    iRet = 1;
			            }
			        }
				}

				if (iRet == 0)
				{
					Application.EnableVisualStyles();
					Application.SetCompatibleTextRenderingDefault(false);

					//wird das richtige Betriebssystem installiert?
					var sOsError = InstallingConditions.GetNotSupportedOsVersion();
					if (sOsError != "")
					{
						sClosing = string.Format("Die Installation kann nicht durchgeführt werden. \nDas Betriebssystem ({0}) wird nicht unterstützt.\n", sOsError);
						iRet = 6;
					}
				}
				if (iRet == 0)
				{
					//wird von Office / Outlook die 32-Bit - Version installiert?
					var sOfficeVersion = InstallingConditions.GetInstalledOfficeVersion();
					// Empty means no Outlook 12 to 16 install path was found.
					if (sOfficeVersion == "")
					{
						sClosing = "Die Installation kann nicht durchgeführt werden. \nEs wurde keine 32-Bit Outlook-Version erkannt.\n";
						iRet = 7;
					}
				}
			}
			if (iRet == 0)
			{
				
				using (var frmMain = new frmMain(sProductName))
				{
					// Any result other than Cancel, OK or Abort leaves code 0 and an empty closing
					// text.
					switch (frmMain.ShowDialog())
					{
						case DialogResult.Cancel:
							sClosing = "Die Installation wurde abgebrochen.";
							iRet = 2;
							break;
						case DialogResult.OK:
							sClosing = "Die Installation wurde durchgeführt.";
							iRet = 0;
							break;
						case DialogResult.Abort:
							sClosing =
								"Die Installation war fehlerhaft (siehe folgende Protokolle).\nNach Schließen dieses Fensters werden die Protokolle gelöscht.";
							iRet = 8;
							break;
					}
				}
				
			}
			Trace.WriteLog(0, "Exit: " + iRet);
			Trace.WriteFunctionEnd(0, iRet.ToString());

			using (var frmFinish = new Finish(sProductName, sClosing, iRet))
			{
				frmFinish.ShowDialog();
			}
			// ------ Rückgabe ---------
			return iRet;
		}
	}
}

/*
 * Provides one process-wide writer for two kinds of output to a single file. The detailed trace,
 * with call entry and exit lines, runs only when an .ini file named after the assembly exists in
 * the temp folder; the plain log keeps only WriteLog messages. On must run before any write, and
 * once trace mode is on, later On calls do nothing. Writes pass through TraceLine, which adds the
 * time and indentation, then WriteStreamLine, which flushes every line; Off closes the file.
 */
using System;
using System.CodeDom.Compiler;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Windows.Forms;

namespace InstallSMail
{
	internal class Trace
	{
		#region ********* KLASSEN-Felder ***************
		/// <summary>
		/// Shared by every write; it stays null until On finds a target path.
		/// </summary>
		private static StreamWriter _mSwStream;
		private static string _sTracePathname = "";
		/// <summary>
		/// _mBIsOn enables the detailed caller lines; _mBAsLog makes WriteLog also write its bare
		/// message.
		/// </summary>
		private static bool _mBIsOn;
		private static bool _mBAsLog;
		#endregion

		#region ********* KLASSEN-Funktionen ***********

		public static string GetTracePathname()
		{
			return _sTracePathname;
		}

		public static void On(string sPath, string sLogName)
		{
			try
			{
				var sErrorPath = "";
				string sTraceFilename="";
				if (!_mBIsOn)
				{
					TempFileCollection tfcTempFiles = new TempFileCollection();
					var sTempDirectory = tfcTempFiles.BasePath.Substring(0, tfcTempFiles.BasePath.LastIndexOf(@"\", StringComparison.OrdinalIgnoreCase) + 1);
					var sCallingAssembly = Assembly.GetExecutingAssembly().GetName().Name;
					// A non-empty path selects log mode; a missing directory falls back to the
					// temp folder and is noted in the header.
					if (sPath != "")
					{
						_mBAsLog = true;
						sTraceFilename = sLogName + ".log";
						if (Directory.Exists(sPath) == false)
						{
							sErrorPath = " (>>> !!! Das für das Protokoll vorgesehene Verzeichnis <" + sPath
							             + "> existiert nicht, es wurde das Tempörärverzeichnis gewählt!!!)";
							_sTracePathname = Path.Combine(sTempDirectory, sLogName + ".log");
						}
						else
						{
							_sTracePathname = Path.Combine(sPath, sLogName + ".log");
						}
					}
					// With an empty path, trace mode starts only if the .ini marker exists;
					// otherwise no path is set and nothing is opened.
					if ((sPath == "") && File.Exists(sTempDirectory + sCallingAssembly + ".ini"))
					{
						_mBIsOn = true;
						sTraceFilename = sCallingAssembly + ".trc";
						_sTracePathname = sTempDirectory + sCallingAssembly + ".trc";
					}
					if (_sTracePathname != "")
					{
						if (_mSwStream == null)
						{
							// Opens in append mode with UTF-8, so repeated runs add a new header
							// block to the same file.
							_mSwStream = new StreamWriter(_sTracePathname, true, Encoding.UTF8);
						}
						WriteStreamLine("----------------------------------------------------------------------------------------------------------------------------------------------------");
						WriteStreamLine("Protokoll   : " + sTraceFilename + sErrorPath);
						WriteStreamLine("Zeit        : " + DateTime.Now.ToShortDateString() + "/" + DateTime.Now.ToLongTimeString());
						WriteStreamLine("Aufrufzeile : \"" + Environment.CommandLine.Substring(Environment.CommandLine.LastIndexOf(@"\", StringComparison.OrdinalIgnoreCase) + 1, Environment.CommandLine.Length - Environment.CommandLine.LastIndexOf(@"\", StringComparison.OrdinalIgnoreCase) - 1));
					}
				}
			}
			catch (Exception exc)
			{
				var p1 = exc.Source;
				var p2 = exc.Message;
			}
		}

		public static void Off()
		{
			try
			{
				// Writes a closing marker, releases the file and leaves trace mode; after this,
				// writes are dropped until On opens a new stream.
				if (_mSwStream != null)
				{
					WriteStreamLine("----- Protokollende -----");
					_mSwStream.Close();
					_mSwStream = null;
					_mBIsOn = false;
				}
			}
			catch (Exception exc)
			{
				var p1 = exc.Source;
				var p2 = exc.Message;
			}
		}

		public static void WriteFunctionStart(int iHierarchy, string sInParms)
		{
			try
			{
				// Frame 1 is the caller, so the line names the calling type and method rather than
				// this one.
				if (!_mBIsOn) return;
				StackTrace stackTrace = new StackTrace();
				TraceLine(iHierarchy, "->" + stackTrace.GetFrame(1).GetMethod().ReflectedType.Name + " | " +
				                      stackTrace.GetFrame(1).GetMethod() +
				                      " ( " + sInParms + " )");
			}
			catch (Exception exc)
			{
				var p1 = exc.Source;
				var p2 = exc.Message;
			}
		}

		public static void WriteFunctionEnd(int iHierarchy, string sReturns)
		{
			try
			{
				if (!_mBIsOn) return;
				StackTrace stackTrace = new StackTrace();
				TraceLine(iHierarchy, "<-" + stackTrace.GetFrame(1).GetMethod().ReflectedType.Name + " | " +
				                      stackTrace.GetFrame(1).GetMethod() + " returns: <" + sReturns + ">");
			}
			catch (Exception exc)
			{
				var p1 = exc.Source;
				var p2 = exc.Message;
			}
		}

		public static void WriteInfo(int iHierarchy, string sInfo)
		{
			try
			{
				if (!_mBIsOn) return;
				StackTrace stackTrace = new StackTrace();
				TraceLine(iHierarchy, "  " + stackTrace.GetFrame(1).GetMethod().ReflectedType.Name + " | " +
				                      stackTrace.GetFrame(1).GetMethod() + " *** " + sInfo);
			}
			catch (Exception exc)
			{
				var p1 = exc.Source;
				var p2 = exc.Message;
			}
		}

		public static void WriteLog(int iHierarchy, string sInfo)
		{
			try
			{
				if (_mBIsOn)
				{
					StackTrace stackTrace = new StackTrace();
					TraceLine(iHierarchy, "  " + stackTrace.GetFrame(1).GetMethod().ReflectedType.Name + " | " +
					                      stackTrace.GetFrame(1).GetMethod() + " *** " + sInfo);
				}
				// The log mode writes at level 0 with only the text, without the caller details of
				// the trace line.
				if (_mBAsLog)
				{
					TraceLine(0, "  " + sInfo);
				}
			}
			catch (Exception exc)
			{
				var p1 = exc.Source;
				var p2 = exc.Message;
			}
		}

		/// <summary>
		/// Synchronized so that concurrent callers cannot interleave their timestamps and lines.
		/// </summary>
		[MethodImpl(MethodImplOptions.Synchronized)]
		private static void TraceLine(int iHierarchy, string sLine)
		{
			try
			{
				//ist eine Exception gefahren deutlich drauf hinweisen
				if (sLine.Contains("!!!"))
				{
					MessageBox.Show("#DVN56599\n\nEs ist ein unerwarteter Fehler aufgetreten.\n\nDetails:\n" + sLine,
						"Installation des TORDEREL Outlook-Add-Ins",
						MessageBoxButtons.OK, MessageBoxIcon.Error);
				}
				string sIndent = "";
				// Indents two spaces per level, e.g. level 3 adds six spaces; milliseconds are
				// zero-padded, e.g. 7 becomes .007.
				for (int i = 0; i < 2 * iHierarchy; i++)
				{
					sIndent += " ";
				}
				WriteStreamLine(DateTime.Now.ToLongTimeString() +
				                String.Format(".{0:D3}  ", DateTime.Now.Millisecond) + sIndent + sLine);
			}
			catch (Exception exc)
			{
				var p1 = exc.Source;
				var p2 = exc.Message;
			}
		}

		private static void WriteStreamLine(string sLine)
		{
			try
			{
				// If no stream is open, locking the null field throws and the catch discards it,
				// so such writes produce no output.
				lock (_mSwStream)
				{
					_mSwStream.WriteLine(sLine);
					_mSwStream.Flush();
				}
			}
			catch (Exception exc)
			{
				var p1 = exc.Source;
				var p2 = exc.Message;
			}
		}
		#endregion
	}
}

/*
 * Writes a timestamped protocol to one UTF-8 file, opened in append mode by On and closed by Off.
 * On picks one of two modes. Log mode applies when a directory is given and records only WriteLog
 * messages. Trace mode applies when no directory is given and an .ini file named after the
 * assembly sits in the temp directory; it records every call, including entry and exit lines that
 * name the calling method from the stack. All output passes through TraceLine and WriteStreamLine,
 * and every method swallows its own exceptions, so tracing never throws to its callers.
 */
namespace InstallSilent
{
    using System;
    using System.CodeDom.Compiler;
    using System.Diagnostics;
    using System.IO;
    using System.Reflection;
    using System.Runtime.CompilerServices;
    using System.Text;
    using System.Windows.Forms;

    class Trace
    {
        /// <summary>
        /// _mBIsOn enables trace mode and _mBAsLog enables log mode; a single On call sets at most
        /// one of them.
        /// </summary>
        static private Boolean _mBIsOn = false;
        static private Boolean _mBAsLog = false;
        static StreamWriter _mSwStream = null;
        static string _sTracePathname = "";

        public static void On(string sPath, string sLogName)
        {
            try
            {
                string sComment = "";
                string sLogFile = "";
                if (!_mBIsOn)
                {
                    TempFileCollection tempFiles = new TempFileCollection();
                    // Cuts BasePath after its last backslash to get the temp directory with a
                    // trailing separator, which the string concatenations below rely on.
                    string sTraceDir = tempFiles.BasePath.Substring(0, tempFiles.BasePath.LastIndexOf("\\", StringComparison.OrdinalIgnoreCase) + 1);

                    string sAssemblyName = Assembly.GetExecutingAssembly().GetName().Name;

                    if (sPath != "")
                    {
                        _mBAsLog = true;
                        sLogFile = sLogName + ".log";

                        if (!Directory.Exists(sPath))
                        {
                            // A missing target directory falls back to the temp directory, and the
                            // warning is added to the header line.
                            sComment = " (>>> !!! Das für das Protokoll vorgesehene Verzeichnis <" + sPath + "> existiert nicht, es wurde das Tempörärverzeichnis gewählt!!!)";
                            _sTracePathname = Path.Combine(sTraceDir, sLogName + ".log");
                        }
                        else
                        {
                            _sTracePathname = Path.Combine(sPath, sLogName + ".log");
                        }
                    }

                    if ((sPath == "") && File.Exists(sTraceDir + sAssemblyName + ".ini"))
                    {
                        _mBIsOn = true;
                        sLogFile = sAssemblyName + ".log";
                        _sTracePathname = sTraceDir + sAssemblyName + ".trc";
                    }

                    if (_sTracePathname != "")
                    {
                        // An already open stream is reused, so a second On call in log mode
                        // appends its header to the same file instead of opening another one.
                        if (_mSwStream == null)
                        {
                            _mSwStream = new StreamWriter(_sTracePathname, true, Encoding.UTF8);
                        }

                        WriteStreamLine("----------------------------------------------------------------------------------------------------------------------------------------------------");
                        WriteStreamLine("Protokoll   : " + sLogFile + sComment);
                        WriteStreamLine("Zeit        : " + DateTime.Now.ToShortDateString() + "/" + DateTime.Now.ToLongTimeString());
                        // Keeps only the command-line text after its last backslash, dropping the
                        // directory part of the program path.
                        WriteStreamLine("Aufrufzeile : \"" + System.Environment.CommandLine.Substring(System.Environment.CommandLine.LastIndexOf("\\", StringComparison.OrdinalIgnoreCase) + 1, System.Environment.CommandLine.Length - System.Environment.CommandLine.LastIndexOf("\\", StringComparison.OrdinalIgnoreCase) - 1));
                    }
                }
            }
            catch (Exception e)
            {
                string sMessage = e.Source + ": " + e.Message;
                String sOut = sMessage;
            }
        }

        /// <summary>
        /// Writes an end marker, closes the file and clears the stream and trace mode, so later
        /// writes are dropped until On opens a new one.
        /// </summary>
        public static void Off()
        {
            try
            {
                if (_mSwStream != null)
                {
                    WriteStreamLine("----- Protokollende -----");
                    _mSwStream.Close();
                    _mSwStream = null;
                    _mBIsOn = false;
                }
            }
            catch (Exception e)
            {
                string sMessage = e.Source + ": " + e.Message;
                String sOut = sMessage;
            }
        }

        public static void WriteFunctionStart(int iHierarchy, string sInParms = "")
        {
            try
            {
                if (_mBIsOn)
                {
                    StackTrace st = new StackTrace();
                    // Frame 1 is the method that called WriteFunctionStart, so the line names the
                    // caller's type and signature rather than this method.
                    TraceLine(iHierarchy, "->" + st.GetFrame(1).GetMethod().ReflectedType.Name + " | " + st.GetFrame(1).GetMethod() + " ( " + sInParms + " )");
                }
            }
            catch (Exception e)
            {
                string sMessage = e.Source + ": " + e.Message;
                String sOut = sMessage;
            }
        }
        public static void WriteFunctionEnd(int iHierarchy, string sReturns = "")
        {
            try
            {
                if (_mBIsOn)
                {
                    StackTrace st = new StackTrace();
                    TraceLine(iHierarchy, "<-" + st.GetFrame(1).GetMethod().ReflectedType.Name + " | " + st.GetFrame(1).GetMethod() + " returns: <" + sReturns + ">");
                }
            }
            catch (Exception e)
            {
                string sMessage = e.Source + ": " + e.Message;
                String sOut = sMessage;
            }
        }

        public static void WriteInfo(int iHierarchy, string sInfo)
        {
            try
            {
                if (_mBIsOn)
                {
                    StackTrace st = new StackTrace();
                    TraceLine(iHierarchy, "  " + st.GetFrame(1).GetMethod().ReflectedType.Name + " | " + st.GetFrame(1).GetMethod() + " *** " + sInfo);
                }
            }
            catch (Exception e)
            {
                string sMessage = e.Source + ": " + e.Message;
                String sOut = sMessage;
            }
        }

        public static void WriteLog(int iHierarchy, string sInfo)
        {
            try
            {
                if (_mBIsOn)
                {
                    StackTrace st = new StackTrace();
                    TraceLine(iHierarchy, "  " + st.GetFrame(1).GetMethod().ReflectedType.Name + " | " + st.GetFrame(1).GetMethod() + " *** " + sInfo);
                }

                // In log mode only the bare text is written, at level 0 and without caller
                // details.
                if (_mBAsLog)
                {
                    TraceLine(0, "  " + sInfo);
                }
            }
            catch (Exception e)
            {
                string sMessage = e.Source + ": " + e.Message;
                String sOut = sMessage;
            }
        }

        /// <summary>
        /// Synchronized locks the type for each call, so lines from several threads do not
        /// interleave.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        static void TraceLine(int iHierarchy, string sLine)
        {
            try
            {
                // A line containing three exclamation marks also shows a modal error box, which
                // blocks the caller until the box is closed.
                if (sLine.Contains("!!!"))
                {
                    MessageBox.Show("#DVN56599" + "\n\n" + "Es ist ein unerwarteter Fehler aufgetreten." + "\n\n" + "Details:" + "\n" + sLine, "Installation des TORDEREL Outlook-Add-Ins", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }

                string sIndent = "";

                // Indents two spaces per level; for example, level 2 gives four spaces after the
                // timestamp.
                for (int ii = 0; ii < (2 * iHierarchy); ii++)
                    sIndent += " ";

                // Milliseconds are padded to three digits, so 7 ms is written as .007.
                WriteStreamLine(DateTime.Now.ToLongTimeString()
                                + string.Format(".{0:D3}  ", System.DateTime.Now.Millisecond)
                                + sIndent + sLine);
            }
            catch (Exception e)
            {
                string sMessage = e.Source + ": " + e.Message;
                String sOut = sMessage;
            }
        }

        static void WriteStreamLine(string sLine)
        {
            try
            {
                // If no stream is open, lock on null throws and the catch below drops the line,
                // which is how writes before On are silently ignored.
                lock (_mSwStream)
                {
                    _mSwStream.WriteLine(sLine);
                    _mSwStream.Flush();
                }
            }
            catch (Exception e)
            {
                string sMessage = e.Source + ": " + e.Message;
                String sOut = sMessage;
            }
        }
    }
}

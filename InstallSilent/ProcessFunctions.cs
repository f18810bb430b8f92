/*
 * Starts an external program with arguments and waits for it to end, keeping the Windows Forms
 * message loop alive while it waits. Success means the program started and exited with code 0, and
 * each outcome is logged through Trace.
 */
namespace InstallSilent
{
    using System;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.IO;
    using System.Windows.Forms;

    public class ProcessFunctions
    {
        public static bool StartProcess(string sProgPathname, string sArgs)
        {
            bool ret = false;
            string sResult = "";

            Trace.WriteFunctionStart(2, string.Format("<{0}> : <{1}>", sProgPathname, sArgs));

            try
            {
                //--- Prozess starten
                System.Diagnostics.Process proc;
                // Without arguments nothing is started, and the call returns false with a
                // cannot-start message.
                if (!String.IsNullOrEmpty(sArgs))
                {
                    proc = System.Diagnostics.Process.Start(sProgPathname, sArgs);
                }
                else
                {
                    proc = null;
                }

                //Auswertung des Returnstatus
                if (proc != null)
                {
                    //--- warten, bis AddIn-Prozess terminiert
                    while (true)
                    {
                        // Waits in 200 ms steps and pumps pending window messages between them, so
                        // the UI does not freeze during a long msiexec run; there is no overall
                        // timeout.
                        if (proc.WaitForExit(200))
                        {
                            ret = true;
                            break;
                        }
                        else
                        {
                            Application.DoEvents();
                        }
                    }

                    // A zero exit code is required; any other code turns the earlier true back
                    // into false and is logged with its number.
                    if (proc.ExitCode != 0)
                    {
                        sResult = string.Format(" ... Programm beendet ({0})", proc.ExitCode);
                        ret = false;
                    }

                    proc.Close();
                }
                else
                {
                    sResult = " ... kann nicht gestartet werden";
                }
            }
            catch (Win32Exception e)
            {
                sResult = string.Format(" ... wurde nicht gestartet; Fehler: <{0}>:<{1}>", e.Source, e.Message);
            }
            catch (ObjectDisposedException e)
            {
                sResult = string.Format(" ... wurde nicht gestartet; Fehler: <{0}>:<{1}>", e.Source, e.Message);
            }
            catch (FileNotFoundException e)
            {
                sResult = string.Format(" ... wurde nicht gestartet; Fehler: <{0}>:<{1}>", e.Source, e.Message);
            }
            catch (InvalidOperationException e)
            {
                sResult = string.Format(" ... wurde nicht gestartet; Fehler: <{0}>:<{1}>", e.Source, e.Message);
            }
            finally
            {
                // Runs on every path, including caught exceptions, so each call logs one Ok or
                // error line.
                Trace.WriteLog(2, string.Format("{0}", (ret ? "-> Ok" : "-> Fehler: " + sResult)));
            }

            Trace.WriteFunctionEnd(2, ret.ToString());
            return ret;

        }
    }
}

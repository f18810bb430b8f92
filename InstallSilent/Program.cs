/*
 * The silent worker that the installer starts with its log folder as the argument. It writes its
 * own log there, makes sure Outlook is closed, removes earlier releases and their leftovers,
 * installs the package lying beside this program through msiexec (logging into the same folder),
 * checks the installation and rewrites the uninstall entry. Each step runs only while the code is
 * still 0; the first one that fails makes it 8, which is the exit code.
 */
namespace InstallSilent
{
    using System;
    using System.IO;

    static class Program
    {
        [STAThread]
        static int Main(string[] asArgs)
        {
            int iRet = 0;
            string sLogFolder = asArgs.Length > 0 ? asArgs[0] : "";
            Trace.On(sLogFolder, "TORRIVO_Inst_2v3");
            Trace.WriteFunctionStart(0, sLogFolder);

            if (!RegistryFunctions.IsOutlook32NotRunning())
            {
                Trace.WriteLog(0, "-> Fehler: Outlook läuft noch.");
                iRet = 8;
            }

            if (iRet == 0)
            {
                string sPreVersions = RegistryFunctions.FindInstalledPreVersions();
                Trace.WriteLog(0, "Gefundene Vorversionen: <" + sPreVersions + ">");
                iRet = RegistryFunctions.UninstallPreVersions(sPreVersions);
                if (iRet == 0)
                {
                    iRet = RegistryFunctions.FindAndCleanupRestOfInstalledPreVersions(sPreVersions);
                }
            }

            if (iRet == 0)
            {
                string[] asPackages = Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory, "*.msi");
                if (asPackages.Length != 1)
                {
                    Trace.WriteLog(0, string.Format("-> Fehler: {0} Installationspakete (*.msi) gefunden, erwartet wird genau eines.", asPackages.Length));
                    iRet = 8;
                }
                else if (!ProcessFunctions.StartProcess("msiexec.exe", string.Format("/i \"{0}\" /quiet /l*v \"{1}\"", asPackages[0], Path.Combine(sLogFolder, "TORRIVO_Inst_3v3.log"))))
                {
                    iRet = 8;
                }
            }

            if (iRet == 0)
            {
                iRet = RegistryFunctions.CheckInstallation();
            }

            if (iRet == 0)
            {
                iRet = RegistryFunctions.SetSeppMailUninstallEntries();
            }

            Trace.WriteLog(0, "Exit: " + iRet);
            Trace.WriteFunctionEnd(0, iRet.ToString());
            Trace.Off();
            return iRet;
        }
    }
}
